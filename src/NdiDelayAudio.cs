/*
 * Sets an echo filter's delay from the gap between the video and audio timecodes that an NDI
 * receiver reports. Update watches the target frame rate and the vSync count, and any change
 * clears _delayIsSet. A cleared flag starts a coroutine that samples the gap every frame for about
 * one second and keeps the largest value. The coroutine then writes that maximum plus an offset
 * chosen by frame rate into the filter and sets _delayIsSet again. isMeasuring stops a second
 * measurement from starting while one is running.
 */
using System;
using System.Collections;
using Klak.Ndi;
using UnityEngine;

public class NdiDelayAudio : MonoBehaviour
{
    // ============================ VARIABLES ===============================
    public NdiReceiver _ndiReceiver;
    public AudioEchoFilter _echoFilter;

    // ND
    private bool _delayIsSet;
    /// <summary>
    /// These snapshots are compared with the current settings each frame to detect a change that
    /// calls for measuring again.
    /// </summary>
    private int previousFrameRate;
    private int previousVSyncCount;
    
    // Time Codes
    public long _v_timeCode;
    public long _a_timeCode;
    public long _timeCodeDifference;

    // Max Value
    private long maxTimeCodeDifference = 0;
    private bool isMeasuring = false;

    // ============================ START FUNCTION ===============================
    private void Start()
    {
        _delayIsSet = false;
        isMeasuring = false;

        // Because these start from the current settings, the first measurement is started by the
        // cleared _delayIsSet flag alone and not by a false change.
        previousFrameRate = Application.targetFrameRate;
        previousVSyncCount = QualitySettings.vSyncCount;
    }

    // ============================ UPDATE FUNCTION ===============================
    private void Update()
    {
        int frameRate = Application.targetFrameRate;
        int vSyncCount = QualitySettings.vSyncCount;

        if (frameRate != previousFrameRate || vSyncCount != previousVSyncCount)
        {
            _delayIsSet = false;
            previousFrameRate = frameRate;
            previousVSyncCount = vSyncCount;
        }

        if (!_delayIsSet && !isMeasuring)
        {
            // The frame rate read now is the one used to pick the offset when the measurement
            // ends.
            StartCoroutine(CalculateMaxTimeCodeDifference(frameRate));
        }
    }

    // ========================= COROUTINE - Calculate Max Time Code Difference =========================
    private IEnumerator CalculateMaxTimeCodeDifference(int frameRate)
    {
        isMeasuring = true;
        // Resetting here keeps a previous window's peak from carrying into this one.
        maxTimeCodeDifference = 0;
        float elapsedTime = 0f;

        // The loop runs once per frame until the summed deltaTime reaches 1 s, so the number of
        // samples depends on the frame rate.
        while (elapsedTime < 1f)
        {
            _v_timeCode = _ndiReceiver._v_timeCode;
            _a_timeCode = _ndiReceiver._a_timeCode;
            // Dividing the absolute gap by 10000 gives the figure the logs label ms. For example,
            // video 5,000,000 and audio 4,600,000 give 40.
            _timeCodeDifference = Math.Abs(_v_timeCode - _a_timeCode) / 10000;

            maxTimeCodeDifference = Math.Max(maxTimeCodeDifference, _timeCodeDifference);
            elapsedTime += Time.deltaTime;
            yield return null;
        }

        ApplyEchoFilterDelay(frameRate);
        isMeasuring = false;
        _delayIsSet = true;
    }

    // ========================= FUNCTION - Apply Echo Filter Delay =========================
    private void ApplyEchoFilterDelay(int frameRate)
    {
        // Only the exact integer target frame rates listed here change the delay. Any other value,
        // including -1 for the platform default, leaves the delay as it was and only logs a
        // warning. For example, a maximum of 40 at rate 25 gives a delay of 120.
        switch (frameRate)
        {
            case 23:
                _echoFilter.delay = (int)maxTimeCodeDifference + 100;
                Debug.Log(string.Format("Frame rate: 23 - Max TimeCode Difference: {0} ms", maxTimeCodeDifference));
                break;
            case 24:
                _echoFilter.delay = (int)maxTimeCodeDifference + 90;
                Debug.Log(string.Format("Frame rate: 24 - Max TimeCode Difference: {0} ms", maxTimeCodeDifference));
                break;
            case 25:
                _echoFilter.delay = (int)maxTimeCodeDifference + 80;
                Debug.Log(string.Format("Frame rate: 25 - Max TimeCode Difference: {0} ms", maxTimeCodeDifference));
                break;
            case 29:
                _echoFilter.delay = (int)maxTimeCodeDifference + 70;
                Debug.Log(string.Format("Frame rate: 29 - Max TimeCode Difference: {0} ms", maxTimeCodeDifference));
                break;
            case 30:
                _echoFilter.delay = (int)maxTimeCodeDifference + 60;
                Debug.Log(string.Format("Frame rate: 30 - Max TimeCode Difference: {0} ms", maxTimeCodeDifference));
                break;
            case 50:
                _echoFilter.delay = (int)maxTimeCodeDifference + 29;
                Debug.Log(string.Format("Frame rate: 50 - Max TimeCode Difference: {0} ms", maxTimeCodeDifference));
                break;
            case 60:
                _echoFilter.delay = (int)maxTimeCodeDifference + 35;
                Debug.Log(string.Format("Frame rate: 60 - Max TimeCode Difference: {0} ms", maxTimeCodeDifference));
                break;
            case 59:
                _echoFilter.delay = (int)maxTimeCodeDifference + 32;
                Debug.Log(string.Format("Frame rate: 59 - Max TimeCode Difference: {0} ms", maxTimeCodeDifference));
                break;
            default:
                Debug.LogWarning(string.Format("Unsupported frame rate: {0}. Max TimeCode Difference: {1} ms", frameRate, maxTimeCodeDifference));
                break;
        }
    }
}

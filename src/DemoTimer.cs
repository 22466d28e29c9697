/*
 * Runs a fifteen-minute demo countdown that shows the remaining time, then blocks the UI and
 * quits, unless an activation code is accepted. A code is accepted when AES decryption of it with
 * the stored key yields this machine's unique identifier. Either outcome is written into the video
 * rack data and saved through VideoRackUI.
 */
using UnityEngine;
using TMPro;

public class DemoTimer : MonoBehaviour
{
    [Header("Settings")]
    public bool isDemoMode = true;

    [Header("UI Elements")]
    public TMP_Text DemoText;
    public TMP_Text timerText;
    public Canvas demoBlocker;
    public TMP_InputField _iDMachine;
    public TMP_InputField _code;

    /// <summary>
    /// Demo length in seconds: 15 * 60 = 900.
    /// </summary>
    private float demoDuration = 15 * 60;
    private float timeRemaining;
    public string deviceID;
    private string aesKey = "AES_KEY_PLACEHOLDER";
    public string encryptedText;
    public bool isTimerActive;

    public VideoRackUI _videoRackUI;
    private VideoRack.VideoRackData _videoRackData;

    public VideoRack.VideoRackData VideoRackData { get; internal set; }

    void Start()
    {
        // VideoRackUI's data must already exist when this Start runs, since its stored activation
        // is read below.
        _videoRackData = _videoRackUI.VideoRackData;

        deviceID = SystemInfo.deviceUniqueIdentifier;
        _iDMachine.text = deviceID;
        timeRemaining = demoDuration;
        demoBlocker.gameObject.SetActive(false);
        if (isDemoMode)
        {
            isTimerActive = true;
        }

        _code.onEndEdit.AddListener(ValidateAESCode);

        // Fills encryptedText with this machine's identifier, encrypted under the same key that
        // validation uses.
        GenerateAESCode();

        // A saved activation is checked again at startup, so a code accepted earlier ends demo
        // mode without user input.
        if (_videoRackData.Activation != null)
        {
            _code.text = _videoRackData.Activation;
            ValidateAESCode(_code.text);
        }
    }

    void Update()
    {
        if (isDemoMode && isTimerActive)
        {
            UpdateTimer();
        }
    }

    void UpdateTimer()
    {
        // The countdown ends once one second or less remains. Display uses whole minutes and
        // seconds, so 899.5 s shows 14:59.
        if (timeRemaining > 1)
        {
            timeRemaining -= Time.deltaTime;
            System.TimeSpan time = System.TimeSpan.FromSeconds(timeRemaining);
            timerText.text = string.Format("{0:D2}:{1:D2}", time.Minutes, time.Seconds);
        }
        else
        {
            timeRemaining = 0;
            demoBlocker.gameObject.SetActive(true);
            isTimerActive = false;
            // Application.Quit has no effect inside the Unity editor, so there only the blocker
            // shows.
            Application.Quit();
        }
    }

    public void ValidateAESCode(string userCode)
    {
        try
        {
            string decryptedCode = Crypto.AES.Decrypt(userCode, aesKey);

            if (decryptedCode == deviceID)
            {
                isDemoMode = false;
                isTimerActive = false;
                demoBlocker.gameObject.SetActive(false);
                DemoText.text = "";
                timerText.text = "";

                // Both outcomes are saved below, so a wrong code replaces any earlier stored
                // activation with "Demo".
                _videoRackData.Activation = userCode;
            }
            else
            {
                _videoRackData.Activation = "Demo";
                DemoText.text = "Demo";
            }
        }
        catch (System.Exception)
        {
            // Any exception raised while decrypting is handled the same way as a code that does
            // not match.
            _videoRackData.Activation = "Demo";
            DemoText.text = "Demo";
        }

        _videoRackUI.SaveVideoRackData();
    }

    public string GenerateAESCode()
    {
        try 
        {
            encryptedText = Crypto.AES.Encrypt(deviceID, aesKey);
            return encryptedText;
        }
        catch (System.Exception e)
        {
            Debug.LogError("Erreur AES : " + e.Message);
            return null;
        }
    }

    public void RestartDemo()
    {
        // Resets to the full 900 seconds and restarts counting; Update only counts while
        // isDemoMode is also true.
        timeRemaining = demoDuration;
        demoBlocker.gameObject.SetActive(false);
        isTimerActive = true;
        timerText.text = "15:00";
    }
}

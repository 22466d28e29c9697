// Stand-in for AudioStream, written for this project: records a stand-in input device into this
// object's AudioSource. Nothing is captured, so the source plays silence; Record, Pause and Stop
// keep the state and raise the events the scene wires.
using System;
using FMOD;
using AudioStreamSupport;
using UnityEngine;

namespace AudioStream
{
    public class AudioStreamInput2D : MonoBehaviour
    {
        private const uint DspBufferLength = 1024;
        private const uint DspBufferCount = 4;

        public LogLevel logLevel = LogLevel.WARNING;
        public EventWithStringParameter OnRecordingStarted = new EventWithStringParameter();
        public EventWithStringBoolParameter OnRecordingPaused = new EventWithStringBoolParameter();
        public EventWithStringParameter OnRecordingStopped = new EventWithStringParameter();
        public EventWithStringStringParameter OnError = new EventWithStringStringParameter();
        public EventWithStringParameter OnRecordDevicesChanged = new EventWithStringParameter();

        [NonSerialized] private RESULT _lastResult = RESULT.OK;
        [NonSerialized] private string _lastError = string.Empty;
        [NonSerialized] private FMOD_SystemW.INPUT_DEVICE_INFO _device;

        [field: NonSerialized] public bool ready { get; private set; }

        [field: NonSerialized] public bool isRecording { get; private set; }

        [field: NonSerialized] public bool isPaused { get; private set; }

        public string fmodVersion
        {
            get { return "FMOD stand-in"; }
        }

        public float latencyAverage
        {
            get { return isRecording ? DspBufferLength * 1000f / _device.samplerate : 0f; }
        }

        public bool useUnityToResampleAndMapChannels { get; set; } = true;

        public float recordGain { get; set; } = 1f;

        public int recordDeviceId { get; set; }

        /// <summary>
        /// This stub returns fixed values. The real component reads the buffer size from its FMOD
        /// system.
        /// </summary>
        public void GetDSPBufferSize(out uint bufferLength, out uint numBuffers)
        {
            bufferLength = DspBufferLength;
            numBuffers = DspBufferCount;
        }

        public string GetLastError(ref RESULT result)
        {
            result = _lastResult;
            return _lastError;
        }

        // Rows are output channels, columns the device's input channels; a mono input feeds every output.
        public float[,] GetMixMatrix()
        {
            if (!isRecording)
            {
                return null;
            }
            int outputs = UnityAudio.ChannelsFromUnityDefaultSpeakerMode();
            int inputs = _device.channels;
            float[,] matrix = new float[outputs, inputs];
            for (int o = 0; o < outputs; o++)
            {
                for (int i = 0; i < inputs; i++)
                {
                    matrix[o, i] = (inputs == 1 || i == o) ? 1f : 0f;
                }
            }
            return matrix;
        }

        public void Record()
        {
            if (isRecording)
            {
                return;
            }

            bool found = false;
            foreach (FMOD_SystemW.INPUT_DEVICE_INFO info in FMOD_SystemW.AvailableInputs(logLevel, gameObject.name, OnError, true))
            {
                if (info.id == recordDeviceId)
                {
                    _device = info;
                    found = true;
                }
            }
            if (!found)
            {
                _lastResult = RESULT.ERR_INVALID_PARAM;
                _lastError = "No recording device with id " + recordDeviceId;
                OnError.Invoke(gameObject.name, _lastError);
                return;
            }

            _lastResult = RESULT.OK;
            _lastError = string.Empty;
            isRecording = true;
            isPaused = false;
            AudioSource source = GetComponent<AudioSource>();
            if (source != null)
            {
                source.Play();
            }
            OnRecordingStarted.Invoke(gameObject.name);
        }

        public void Pause(bool pause)
        {
            if (!isRecording || isPaused == pause)
            {
                return;
            }
            isPaused = pause;
            OnRecordingPaused.Invoke(gameObject.name, pause);
        }

        public void Stop()
        {
            if (!isRecording)
            {
                return;
            }
            isRecording = false;
            isPaused = false;
            AudioSource source = GetComponent<AudioSource>();
            if (source != null)
            {
                source.Stop();
            }
            OnRecordingStopped.Invoke(gameObject.name);
        }

        private void Awake()
        {
            if (GetComponent<AudioSource>() == null)
            {
                gameObject.AddComponent<AudioSource>();
            }
            if (GetComponent<AudioSourceMute>() == null)
            {
                gameObject.AddComponent<AudioSourceMute>();
            }
        }

        private void Start()
        {
            ready = true;
        }

        private void OnDestroy()
        {
            Stop();
        }
    }
}

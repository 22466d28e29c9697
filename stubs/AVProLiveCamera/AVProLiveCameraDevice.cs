// Stand-in for AVPro Live Camera, written for this project: the stand-in capture device. Start
// gives a blank texture of the chosen mode; the capture rate is the mode's, the display rate
// counts the Render calls per second.
using UnityEngine;

namespace RenderHeads.Media.AVProLiveCamera
{
    public class AVProLiveCameraDevice
    {
        private readonly AVProLiveCameraDeviceMode[] _modes;
        private readonly string[] _videoInputs;

        private RenderTexture _outputTexture;
        private AVProLiveCameraDeviceMode _mode;
        private bool _running;
        private int _renders;
        private float _renderWindowStart;

        internal AVProLiveCameraDevice(string name)
        {
            Name = name;
            _modes = new[]
            {
                new AVProLiveCameraDeviceMode(640, 480, 30f, "YUY2"),
                new AVProLiveCameraDeviceMode(1280, 720, 30f, "YUY2"),
                new AVProLiveCameraDeviceMode(1280, 720, 60f, "MJPG"),
                new AVProLiveCameraDeviceMode(1920, 1080, 25f, "UYVY"),
                new AVProLiveCameraDeviceMode(1920, 1080, 30f, "MJPG"),
            };
            _videoInputs = new[] { "HDMI", "Composite" };
        }

        public string Name { get; }

        public int NumModes
        {
            get { return _modes.Length; }
        }

        public int NumVideoInputs
        {
            get { return _videoInputs.Length; }
        }

        public bool UpdateHotSwap { get; set; }

        public bool UpdateFrameRates { get; set; }

        // The stand-in device is always plugged in.
        public bool IsConnected
        {
            get { return true; }
        }

        public Texture OutputTexture
        {
            get { return _outputTexture; }
        }

        public int CurrentWidth
        {
            get { return _mode != null ? _mode.Width : 0; }
        }

        public int CurrentHeight
        {
            get { return _mode != null ? _mode.Height : 0; }
        }

        public string CurrentDeviceFormat
        {
            get { return _mode != null ? _mode.Format : string.Empty; }
        }

        // Blank frames arrive at the mode's rate while the device runs.
        public float CaptureFPS
        {
            get { return _running && UpdateFrameRates ? _mode.FPS : 0f; }
        }

        public float DisplayFPS { get; private set; }

        public string GetVideoInputName(int index)
        {
            if (index < 0 || index >= _videoInputs.Length)
            {
                return string.Empty;
            }
            return _videoInputs[index];
        }

        public AVProLiveCameraDeviceMode GetMode(int index)
        {
            if (index < 0 || index >= _modes.Length)
            {
                return null;
            }
            return _modes[index];
        }

        // There is no driver property page behind the stand-in device.
        public bool CanShowConfigWindow()
        {
            return false;
        }

        public bool ShowConfigWindow()
        {
            Debug.Log("[LiveCamera] " + Name + " has no configuration window");
            return false;
        }

        // An index outside the lists (such as a "none" entry) takes the device's first mode or input.
        public bool Start(int modeIndex, int videoInputIndex)
        {
            Stop();
            _mode = GetMode(modeIndex) ?? _modes[0];
            int input = videoInputIndex >= 0 && videoInputIndex < _videoInputs.Length ? videoInputIndex : 0;
            _outputTexture = new RenderTexture(_mode.Width, _mode.Height, 0);
            _renders = 0;
            _renderWindowStart = Time.time;
            DisplayFPS = 0f;
            _running = true;
            Debug.Log("[LiveCamera] " + Name + " started " + _mode.Width + "x" + _mode.Height + " " + _mode.FPS + " " + _mode.Format + " on " + _videoInputs[input]);
            return true;
        }

        public void Stop()
        {
            if (!_running)
            {
                return;
            }
            _running = false;
            if (_outputTexture != null)
            {
                _outputTexture.Release();
                _outputTexture = null;
            }
            DisplayFPS = 0f;
        }

        // Nothing to poll: the stand-in device has no driver queue.
        public void Update()
        {
        }

        public bool Render()
        {
            if (!_running)
            {
                return false;
            }
            _renders++;
            float span = Time.time - _renderWindowStart;
            if (span >= 1f)
            {
                if (UpdateFrameRates)
                {
                    DisplayFPS = _renders / span;
                }
                _renders = 0;
                _renderWindowStart = Time.time;
            }
            return true;
        }
    }
}

// Stand-in for AVPro DeckLink, written for this project: a capture component. Begin starts the
// card's input in the chosen mode; it gives a blank texture of the mode size and a running timecode.
using System;
using UnityEngine;

namespace RenderHeads.Media.AVProDeckLink
{
    public class DeckLinkInput : MonoBehaviour
    {
        public int _deviceIndex;
        public bool _exactDeviceName;
        public bool _autoDetectMode;
        public bool _playOnStart;
        public bool _enableTimeCodeCapture;
        public bool _muteAudio;
        public float _audioVolume = 1f;
        public float _modeFPS;

        private int _modeIndex = -1;
        [NonSerialized] private RenderTexture _outputTexture;
        [NonSerialized] private AudioSource _audioSource;

        public int DeviceIndex
        {
            get { return _deviceIndex; }
            set { _deviceIndex = value; }
        }

        public int ModeIndex
        {
            get { return _modeIndex; }
            set { _modeIndex = value; }
        }

        public bool IgnoreAlphaChannel { get; set; }

        [field: NonSerialized] public DeckLinkDevice Device { get; private set; }

        public Texture OutputTexture
        {
            get { return _outputTexture; }
        }

        public void Begin(bool restart = false)
        {
            StopCapture();

            DeckLinkManager manager = DeckLinkManager.Instance;
            DeckLinkDevice device = manager != null ? manager.GetDeviceByDeviceIndex(_deviceIndex) : null;
            if (device == null)
            {
                Debug.LogWarning("[DeckLink] no device with index " + _deviceIndex);
                return;
            }

            DeckLinkMode mode = null;
            if (_modeIndex >= 0 && _modeIndex < device.NumInputModes)
            {
                mode = device.InputModes[_modeIndex];
            }
            else if (_autoDetectMode)
            {
                // Auto-detection here just takes the first mode; the library detects the incoming
                // format.
                mode = device.InputModes[0];
            }
            if (mode == null)
            {
                Debug.LogWarning("[DeckLink] no input mode with index " + _modeIndex + " on " + device.Name);
                return;
            }

            Device = device;
            _modeIndex = mode.Index;
            _modeFPS = mode.FrameRate;
            // This texture stays blank; the library fills it with captured video.
            _outputTexture = new RenderTexture(mode.Width, mode.Height, 0);
            device.StartInput(this, mode);
        }

        private void StopCapture()
        {
            if (Device != null)
            {
                Device.ReleaseInput(this);
                Device = null;
            }
            if (_outputTexture != null)
            {
                _outputTexture.Release();
                _outputTexture = null;
            }
        }

        private void Awake()
        {
            _audioSource = GetComponent<AudioSource>();
            if (_audioSource == null)
            {
                _audioSource = gameObject.AddComponent<AudioSource>();
            }
        }

        private void Start()
        {
            if (_playOnStart && Device == null)
            {
                Begin();
            }
        }

        private void Update()
        {
            if (_audioSource != null)
            {
                _audioSource.volume = _audioVolume;
                _audioSource.mute = _muteAudio;
            }
        }

        private void OnDestroy()
        {
            StopCapture();
        }
    }
}

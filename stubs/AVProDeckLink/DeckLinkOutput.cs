// Stand-in for AVPro DeckLink, written for this project: a playout component. Begin starts the
// card's output in the chosen mode; each frame it sends the picture it is fed and counts it.
using System;
using UnityEngine;

namespace RenderHeads.Media.AVProDeckLink
{
    public class DeckLinkOutput : MonoBehaviour
    {
        public enum NoCameraMode
        {
            UseDefaultTexture,
        }

        public bool _muteOutputAudio;
        public bool _enableTimeCodeCapture;
        public NoCameraMode _noCameraMode;
        public Texture _defaultTexture;

        [NonSerialized] private Camera _camera;

        public int DeviceIndex { get; set; }

        public int ModeIndex { get; set; }

        [field: NonSerialized] public DeckLinkDevice Device { get; private set; }

        public void SetCamera(Camera camera)
        {
            _camera = camera;
        }

        public void Begin()
        {
            StopOutput();

            DeckLinkManager manager = DeckLinkManager.Instance;
            DeckLinkDevice device = manager != null ? manager.GetDeviceByDeviceIndex(DeviceIndex) : null;
            if (device == null)
            {
                Debug.LogWarning("[DeckLink] no device with index " + DeviceIndex);
                return;
            }
            if (ModeIndex < 0 || ModeIndex >= device.NumOutputModes)
            {
                Debug.LogWarning("[DeckLink] no output mode with index " + ModeIndex + " on " + device.Name);
                return;
            }

            Device = device;
            device.StartOutput(this, device.OutputModes[ModeIndex]);
        }

        private void StopOutput()
        {
            if (Device != null)
            {
                Device.ReleaseOutput(this);
                Device = null;
            }
        }

        private void Update()
        {
            if (Device == null)
            {
                return;
            }
            // Without a camera the output sends the default texture.
            bool hasPicture = _camera != null || _defaultTexture != null;
            Device.OutputFrame(this, hasPicture);
        }

        private void OnDestroy()
        {
            StopOutput();
        }
    }
}

// Stand-in for AVPro Live Camera, written for this project: the scene's capture manager, holding
// the one stand-in DirectShow device.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace RenderHeads.Media.AVProLiveCamera
{
    public class AVProLiveCameraManager : MonoBehaviour
    {
        private static AVProLiveCameraManager _instance;

        public bool _supportHotSwapping;

        [NonSerialized] private List<AVProLiveCameraDevice> _devices;

        public static AVProLiveCameraManager Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = FindFirstObjectByType<AVProLiveCameraManager>();
                }
                return _instance;
            }
        }

        public int NumDevices
        {
            get { return Devices.Count; }
        }

        private List<AVProLiveCameraDevice> Devices
        {
            get
            {
                if (_devices == null)
                {
                    // This stub always holds exactly one device, where the library lists the
                    // capture devices found on the machine; _supportHotSwapping has no effect
                    // here.
                    _devices = new List<AVProLiveCameraDevice> { new AVProLiveCameraDevice("Capture Stand-in") };
                }
                return _devices;
            }
        }

        public AVProLiveCameraDevice GetDevice(int index)
        {
            if (index < 0 || index >= Devices.Count)
            {
                return null;
            }
            return Devices[index];
        }

        private void Awake()
        {
            if (_instance == null)
            {
                _instance = this;
            }
        }

        private void OnDestroy()
        {
            if (_instance == this)
            {
                _instance = null;
            }
            foreach (AVProLiveCameraDevice device in Devices)
            {
                device.Stop();
            }
        }
    }
}

// Stand-in for AVPro DeckLink, written for this project: the scene's DeckLink manager, holding
// the one stand-in card.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace RenderHeads.Media.AVProDeckLink
{
    public class DeckLinkManager : MonoBehaviour
    {
        private static DeckLinkManager _instance;

        [NonSerialized] private List<DeckLinkDevice> _devices;

        public static DeckLinkManager Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = FindFirstObjectByType<DeckLinkManager>();
                }
                return _instance;
            }
        }

        public int NumDevices
        {
            get { return Devices.Count; }
        }

        private List<DeckLinkDevice> Devices
        {
            get
            {
                if (_devices == null)
                {
                    // This stub always holds one device with index 0; the library lists the
                    // DeckLink cards installed on the machine.
                    _devices = new List<DeckLinkDevice> { new DeckLinkDevice(0, "DeckLink Stand-in") };
                }
                return _devices;
            }
        }

        public DeckLinkDevice GetDeviceByDeviceIndex(int deviceIndex)
        {
            foreach (DeckLinkDevice device in Devices)
            {
                if (device.DeviceIndex == deviceIndex)
                {
                    return device;
                }
            }
            return null;
        }

        public DeckLinkDevice GetDeviceByIndex(int index)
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
        }
    }
}

/*
 * Plain monitor settings, held in VideoRackData.Monitor and saved with it. XmlSerializer runs the
 * parameterless constructor first, so members missing from the file keep these defaults. Every
 * enable flag starts false.
 */
using System;
using VideoUtilities;

namespace VideoRack
{
    /// <summary>
    /// Settings of the rack monitor: full screen output, NDI output and input, BMD input and the
    /// Videohub output it follows.
    /// </summary>
    [Serializable]
    public class MonitorData
    {
        public MonitorData()
        {
            DisplayEnable = false;
            DisplayIndex = 0;
            DisplayTimecode = false;
            NdiOutputEnable = false;
            NdiOutputName = "VideoRack Monitor";
            // A new instance for each MonitorData, so editing it affects no other object's
            // standard.
            NdiOutputVideoStandard = new VideoStandards.VideoStandard(1920, 1080, 25f, false);
            NdiInputEnable = false;
            BmdInputEnable = false;
            BmdInputDeviceIndex = 0;
            BmdInputDeviceModeIndex = 0;
            BmdInputVolume = 1f;
            VideohubEnable = false;
            // Loopback until another address is entered.
            VideohubAddress = "127.0.0.1";
            VideohubOutputIndex = 0;
        }

        public bool DisplayEnable { get; set; }

        public int DisplayIndex { get; set; }

        public bool DisplayTimecode { get; set; }

        public bool NdiOutputEnable { get; set; }

        public string NdiOutputName { get; set; }

        public VideoStandards.VideoStandard NdiOutputVideoStandard { get; set; }

        public bool NdiInputEnable { get; set; }

        public bool BmdInputEnable { get; set; }

        public int BmdInputDeviceIndex { get; set; }

        public int BmdInputDeviceModeIndex { get; set; }

        public float BmdInputVolume { get; set; }

        public bool VideohubEnable { get; set; }

        public string VideohubAddress { get; set; }

        // 0-based Videohub output.
        public int VideohubOutputIndex { get; set; }
    }
}

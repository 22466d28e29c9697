/*
 * Machine-wide settings: view mode, last project, interface display, default video standard and
 * timecode rate, NetworCardIndex and RemotePort, the sync and MediaFundation/DirectShow flags, and
 * the monitor. XmlSerializer runs the parameterless constructor first, so any member missing from
 * the settings file keeps the default set here.
 */
using System;
using VideoUtilities;

namespace VideoRack
{
    /// <summary>
    /// Settings of this machine, kept in the settings file apart from the projects.
    /// </summary>
    [Serializable]
    public class VideoRackData
    {
        /// <summary>
        /// XmlSerializer writes enum names, so renaming a member stops older settings files from
        /// loading that value.
        /// </summary>
        public enum ViewModes
        {
            List,
            Grid,
            Timeline
        }

        public VideoRackData()
        {
            ViewMode = ViewModes.List;
            AppVersion = string.Empty;
            // Null until a licence code has been entered.
            Activation = null;
            LastProjectPath = string.Empty;
            LastProjectName = string.Empty;
            InterfaceDisplayIndex = 0;
            VideoStandard = new VideoStandards.VideoStandard(1920, 1080, 25f, false);
            TimecodeFramerate = 25f;
            NetworCardIndex = 0;
            RemotePort = 8080;
            // The same four sync flags also exist in ProjectData, with the same false defaults.
            VSync = false;
            HalfVSync = false;
            MaxSpeed = false;
            CustomSync = false;
            MediaFundation = true;
            DirectShow = false;
            // Created here, so Monitor is not null after construction even when the file has no
            // monitor section.
            Monitor = new MonitorData();
        }

        public ViewModes ViewMode { get; set; }

        public string AppVersion { get; set; }

        public string Activation { get; set; }

        public string LastProjectPath { get; set; }

        public string LastProjectName { get; set; }

        public int InterfaceDisplayIndex { get; set; }

        public VideoStandards.VideoStandard VideoStandard { get; set; }

        public float TimecodeFramerate { get; set; }

        public int NetworCardIndex { get; set; }

        public int RemotePort { get; set; }

        public bool VSync { get; set; }

        public bool HalfVSync { get; set; }

        public bool MaxSpeed { get; set; }

        public bool CustomSync { get; set; }

        public bool MediaFundation { get; set; }

        public bool DirectShow { get; set; }

        public MonitorData Monitor { get; set; }
    }
}

using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace VideoRack
{
    /// <summary>
    /// The open project: its modules, the mixer levels and the sync settings. Saved as the
    /// project file.
    /// </summary>
    [Serializable]
    public class ProjectData
    {
        // Main mixer buses are 1-based in the modules ("Audio 1" is index 0); device buses are
        // 0-based ("DeviceAudio0" is index 0).
        private const int AudioBusCount = 16;
        private const int DevicesAudioBusCount = 20;

        private ModuleData _moduleSelected;

        public event EventHandler ModuleSelectedChanged;

        public ProjectData()
        {
            ProjectName = string.Empty;
            // An empty path means the project has never been saved.
            ProjectPath = string.Empty;
            ProjectPort = string.Empty;
            ModulesData = new List<ModuleData>();
            PlaylistEditorPlayer = null;
            MasterAudioLevel = 0f;
            SliderAudiolevel = new float[AudioBusCount];
            DelayAudioLevel = new float[AudioBusCount];
            DevicesSliderAudiolevel = new float[DevicesAudioBusCount];
            DelayDevices = new float[DevicesAudioBusCount];
            VSync = false;
            HalfVSync = false;
            MaxSpeed = false;
            CustomSync = false;
            MixerSoftMode = true;
        }

        public string ProjectName { get; set; }

        public string ProjectPath { get; set; }

        public string ProjectPort { get; set; }

        public List<ModuleData> ModulesData { get; set; }

        /// <summary>
        /// Raises ModuleSelectedChanged on every assignment, also when the module is the same.
        /// </summary>
        [XmlIgnore]
        public ModuleData ModuleSelected
        {
            get { return _moduleSelected; }
            set
            {
                _moduleSelected = value;
                ModuleSelectedChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public ModuleData PlaylistEditorPlayer { get; set; }

        public float MasterAudioLevel { get; set; }

        public float[] SliderAudiolevel { get; set; }

        public float[] DelayAudioLevel { get; set; }

        public float[] DevicesSliderAudiolevel { get; set; }

        public float[] DelayDevices { get; set; }

        public bool VSync { get; set; }

        public bool HalfVSync { get; set; }

        public bool MaxSpeed { get; set; }

        public bool CustomSync { get; set; }

        public bool MixerSoftMode { get; set; }
    }
}

/*
 * Describes one rack module: its kind, its player, library, input, recorder, remote and output
 * settings, its mixer buses and its master enables. Assigning Index, Name or Status raises
 * ModuleDataEvent synchronously on every assignment, even when the value is unchanged; Id and the
 * other properties raise nothing. XmlIgnore keeps Status, ModuleUI and Timecode out of the saved
 * file, so a loaded module starts Stopped with no UI link. The nested types hold the module-type
 * catalogue, the status and event enums and the monitor settings.
 */
using System;
using System.Xml.Serialization;

namespace VideoRack
{
    /// <summary>
    /// One module of the rack (player, input or remote) with its settings. Index, Name and Status
    /// raise ModuleDataEvent when they are set.
    /// </summary>
    [Serializable]
    public class ModuleData
    {
        #region Nested types

        /// <summary>
        /// Each entry's Name is the matching ModuleTypeNames constant, and its PrefabName picks the
        /// Resources prefabs.
        /// </summary>
        public static class ModuleTypeList
        {
            /// <summary>
            /// Constants for comparing with ModuleType.Name, the string that is saved in the
            /// project file.
            /// </summary>
            public static class ModuleTypeNames
            {
                public const string MediaPlayerRenderHeads = "MediaPlayerRenderHeads";
                public const string MediaPlayerVlc = "MediaPlayerVlc";
                public const string BmdInput = "BmdInput";
                public const string DirectShow = "DirectShow";
                public const string Ndi = "Ndi";
                public const string Hyperdeck = "Hyperdeck";
                public const string VideoRackUI = "VideoRackUI";
                public const string Videohub = "Videohub";
            }

            [Serializable]
            public class ModuleType
            {
                /// <summary>
                /// XmlSerializer needs this parameterless constructor to read a saved Type back.
                /// </summary>
                public ModuleType()
                {
                    Name = string.Empty;
                    Label = string.Empty;
                    PrefabName = string.Empty;
                }

                public ModuleType(string name, string label, string prefabName)
                {
                    Name = name;
                    Label = label;
                    PrefabName = prefabName;
                }

                public string Name { get; set; }

                public string Label { get; set; }

                // Resources path part: "Modules/" + PrefabName and "Modules/" + PrefabName + "GridItem".
                public string PrefabName { get; set; }
            }

            // Each read gives a new instance, so a module never shares its type object.
            public static ModuleType MediaPlayerModuleRenderHeads => new ModuleType(ModuleTypeNames.MediaPlayerRenderHeads, "Media player", "MediaPlayerModuleRenderHeads");

            public static ModuleType MediaPlayerModuleVlc => new ModuleType(ModuleTypeNames.MediaPlayerVlc, "Media player VLC", "MediaPlayerModuleVlc");

            public static ModuleType BmdInputModule => new ModuleType(ModuleTypeNames.BmdInput, "BMD input", "BmdInputModule");

            public static ModuleType DirectShowModule => new ModuleType(ModuleTypeNames.DirectShow, "DirectShow input", "DirectShowModule");

            public static ModuleType NdiModule => new ModuleType(ModuleTypeNames.Ndi, "NDI input", "NdiModule");

            public static ModuleType HyperdeckModule => new ModuleType(ModuleTypeNames.Hyperdeck, "Hyperdeck", "HyperdeckModule");

            public static ModuleType VideoRackModule => new ModuleType(ModuleTypeNames.VideoRackUI, "VideoRack remote", "VideoRackModule");

            public static ModuleType VideohubModule => new ModuleType(ModuleTypeNames.Videohub, "Videohub", "VideohubModule");
        }

        /// <summary>
        /// Status is XmlIgnore, so these values are never written to a project file.
        /// </summary>
        public enum StatusStates
        {
            Stopped,
            Playing,
            Paused,
            Seeking,
            Recording,
            Connected,
            Disconnected,
            Error
        }

        /// <summary>
        /// Carries only which property changed; handlers read the new value from the sender.
        /// </summary>
        public class ModuleDataEventArgs : EventArgs
        {
            public enum ModuleDataEventTypes
            {
                Index,
                Name,
                Status
            }

            public ModuleDataEventArgs(ModuleDataEventTypes moduleDataEventType)
            {
                ModuleDataEventType = moduleDataEventType;
            }

            public ModuleDataEventTypes ModuleDataEventType { get; }
        }

        [Serializable]
        public class MonitorSettingsData
        {
            // The declaration order is the order of the monitor source dropdown.
            public enum MonitorTypes
            {
                Direct,
                BMD
            }

            public MonitorSettingsData()
            {
                MonitorType = MonitorTypes.Direct;
                RouterInputIndex = 0;
                // Empty string here, while NdiInputData starts its SourceName at null.
                NdiSourceName = string.Empty;
            }

            public MonitorTypes MonitorType { get; set; }

            // 0-based Videohub input.
            public int RouterInputIndex { get; set; }

            public string NdiSourceName { get; set; }
        }

        #endregion

        /// <summary>
        /// Backing fields, so the setters can store the value before raising ModuleDataEvent.
        /// </summary>
        private int _index;
        private string _name;
        private StatusStates _status;

        public event EventHandler<ModuleDataEventArgs> ModuleDataEvent;

        /// <summary>
        /// XmlSerializer runs this before filling properties, so any member absent from the file
        /// keeps the value set here.
        /// </summary>
        public ModuleData()
        {
            Id = 0;
            _index = 0;
            _name = string.Empty;
            _status = StatusStates.Stopped;
            Type = null;
            // Outputs and monitor settings always exist after construction; MediaPlayer,
            // MediaLibrary, Input, Recorder and Remote stay null until assigned.
            NdiOutput = new NdiOutputData();
            BmdOutput = new BmdOutputData();
            DisplayOutput = new DisplayOutputData();
            MonitorSettings = new MonitorSettingsData();
            // Main mixer buses start at 1.
            AudioBus = 1;
            // Example: AudioBus 3 is ProjectData.SliderAudiolevel[2], while DevAudioBus 3 is
            // DevicesSliderAudiolevel[3] and the mixer parameter DeviceAudio3.
            DevAudioBus = 0;
            AutoMute = false;
            VideoDelay = 0;
            MasterPlaybackEnable = true;
            MasterRecordEnable = true;
            MasterMacroEnable = true;
        }

        /// <summary>
        /// Writes _name directly, so construction raises no Name event; no handler could be
        /// subscribed yet anyway.
        /// </summary>
        public ModuleData(int id, ModuleTypeList.ModuleType type, string name) : this()
        {
            Id = id;
            Type = type;
            _name = name;
        }

        public int Id { get; set; }

        /// <summary>
        /// No range check; any int is stored and announced.
        /// </summary>
        public int Index
        {
            get { return _index; }
            set
            {
                _index = value;
                OnModuleDataEvent(new ModuleDataEventArgs(ModuleDataEventArgs.ModuleDataEventTypes.Index));
            }
        }

        public string Name
        {
            get { return _name; }
            set
            {
                _name = value;
                OnModuleDataEvent(new ModuleDataEventArgs(ModuleDataEventArgs.ModuleDataEventTypes.Name));
            }
        }

        /// <summary>
        /// Not saved; a loaded module is Stopped until this is set.
        /// </summary>
        [XmlIgnore]
        public StatusStates Status
        {
            get { return _status; }
            set
            {
                _status = value;
                OnModuleDataEvent(new ModuleDataEventArgs(ModuleDataEventArgs.ModuleDataEventTypes.Status));
            }
        }

        /// <summary>
        /// Null after the parameterless constructor until assigned; saved with its three strings.
        /// </summary>
        public ModuleTypeList.ModuleType Type { get; set; }

        /// <summary>
        /// Runtime link only; null after a load until something assigns it.
        /// </summary>
        [XmlIgnore]
        public ModuleUI ModuleUI { get; set; }

        [XmlIgnore]
        public string Timecode { get; set; }

        /// <summary>
        /// Declared as the abstract base; the XmlInclude on MediaPlayerData lets the concrete
        /// player subclass be saved here.
        /// </summary>
        public MediaPlayerData MediaPlayer { get; set; }

        public MediaLibraryData MediaLibrary { get; set; }

        public InputData Input { get; set; }

        public RecorderData Recorder { get; set; }

        public RemoteData Remote { get; set; }

        /// <summary>
        /// Typed as OutputData though the constructor puts a BmdOutputData here; XmlInclude on
        /// OutputData lets the serializer record the subclass.
        /// </summary>
        public OutputData BmdOutput { get; set; }

        public NdiOutputData NdiOutput { get; set; }

        public DisplayOutputData DisplayOutput { get; set; }

        public MonitorSettingsData MonitorSettings { get; set; }

        // 1-based main mixer bus ("Audio 1").
        public int AudioBus { get; set; }

        // 0-based device mixer bus ("DeviceAudio0").
        public int DevAudioBus { get; set; }

        public bool AutoMute { get; set; }

        public int VideoDelay { get; set; }

        public bool MasterPlaybackEnable { get; set; }

        public bool MasterRecordEnable { get; set; }

        public bool MasterMacroEnable { get; set; }

        /// <summary>
        /// Private, so only the Index, Name and Status setters raise ModuleDataEvent.
        /// </summary>
        private void OnModuleDataEvent(ModuleDataEventArgs args)
        {
            ModuleDataEvent?.Invoke(this, args);
        }
    }
}

using System;
using System.Xml.Serialization;

namespace VideoRack
{
    /// <summary>
    /// Settings of a module that remote-controls another VideoRack.
    /// </summary>
    [Serializable]
    public class VideoRackRemoteData : RemoteData
    {
        private const int PresetCount = 3;

        private string[] _presetName;

        public VideoRackRemoteData()
        {
            Local = false;
            Address = "127.0.0.1";
            Port = 8080;
            _presetName = new string[PresetCount];
            for (int i = 0; i < PresetCount; i++)
            {
                _presetName[i] = "Preset " + (i + 1);
            }
            PlayerSource = null;
        }

        // When true, address and port are those of this rack.
        public bool Local { get; set; }

        public string Address { get; set; }

        public int Port { get; set; }

        /// <summary>
        /// Always at least three names; a shorter table read from a file is completed.
        /// </summary>
        public string[] PresetName
        {
            get { return _presetName; }
            set
            {
                if (value != null && value.Length >= PresetCount)
                {
                    _presetName = value;
                    return;
                }
                string[] names = new string[PresetCount];
                for (int i = 0; i < PresetCount; i++)
                {
                    names[i] = value != null && i < value.Length ? value[i] : "Preset " + (i + 1);
                }
                _presetName = names;
            }
        }

        [XmlIgnore]
        public MediaPlayerData PlayerSource { get; set; }
    }
}

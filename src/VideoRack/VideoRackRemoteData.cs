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

        public VideoRackRemoteData()
        {
            Local = false;
            Address = "127.0.0.1";
            Port = 8080;
            PresetName = new string[PresetCount];
            for (int i = 0; i < PresetCount; i++)
            {
                PresetName[i] = "Preset " + (i + 1);
            }
            PlayerSource = null;
        }

        // When true, address and port are those of this rack.
        public bool Local { get; set; }

        public string Address { get; set; }

        public int Port { get; set; }

        public string[] PresetName { get; set; }

        [XmlIgnore]
        public MediaPlayerData PlayerSource { get; set; }
    }
}

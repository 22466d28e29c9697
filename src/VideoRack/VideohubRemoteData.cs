using System;
using System.Collections.Generic;

namespace VideoRack
{
    /// <summary>
    /// Settings of a Videohub router module: its address and the stored routing presets.
    /// </summary>
    [Serializable]
    public class VideohubRemoteData : RemoteData
    {
        /// <summary>
        /// One route of the router: output (Destination) fed by input (Source), both 0-based.
        /// </summary>
        [Serializable]
        public struct CrossPoint
        {
            public int Destination { get; set; }

            public int Source { get; set; }
        }

        [Serializable]
        public class Preset
        {
            public Preset()
            {
                Name = "Preset";
                CrossPoints = new List<CrossPoint>();
            }

            public string Name { get; set; }

            public List<CrossPoint> CrossPoints { get; set; }
        }

        public VideohubRemoteData()
        {
            Address = "127.0.0.1";
            Presets = new List<Preset>();
            PresetStoreEnable = new List<bool>();
        }

        public string Address { get; set; }

        public List<Preset> Presets { get; set; }

        // Indexed by router output.
        public List<bool> PresetStoreEnable { get; set; }
    }
}

using System;
using VideoUtilities;

namespace VideoRack
{
    [Serializable]
    public class NdiInputData : InputData
    {
        public NdiInputData()
        {
            // Null: no source chosen yet.
            SourceName = null;
            // Own instance: the input UI writes the received size into it.
            VideoStandard = new VideoStandards.VideoStandard(1920, 1080, 25f, false);
        }

        public string SourceName { get; set; }

        public VideoStandards.VideoStandard VideoStandard { get; set; }
    }
}

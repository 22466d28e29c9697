/*
 * NDI sender settings held in ModuleData.NdiOutput; the sender starts disabled with a 1920x1080,
 * 25 fps, non-interlaced standard.
 */
using System;
using VideoUtilities;

namespace VideoRack
{
    [Serializable]
    public class NdiOutputData : OutputData
    {
        public NdiOutputData()
        {
            Enable = false;
            // The sender is named OutputName followed by the module number.
            OutputName = "VideoRack";
            VideoStandard = new VideoStandards.VideoStandard(1920, 1080, 25f, false);
        }

        public bool Enable { get; set; }

        public string OutputName { get; set; }

        public VideoStandards.VideoStandard VideoStandard { get; set; }
    }
}

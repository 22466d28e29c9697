/*
 * Holds recording settings as a serializable object: output path, codec name, video standard,
 * timecode source with a preset string, and several numeric and flag values. All of them get their
 * starting values in the constructor.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using VideoUtilities;

namespace VideoRack
{
    [Serializable]
    public class RecorderData
    {
       
        /// <summary>
        /// Selects where the timecode comes from; TimecodePreset holds the text kept for the Preset
        /// choice.
        /// </summary>
        public enum TimecodeSources
        {
            Internal,
            External,
            Preset
        }

        /// <summary>
        /// Starts with an empty path, HEVC, Internal timecode, zero averages and interval, quality
        /// 1 and the hardware decoder flag on.
        /// </summary>
        public RecorderData()
        {
            Path = string.Empty;
            CodecName = "HEVC";
            VideoStandard = new VideoStandards.VideoStandard();
            TimecodeSource = TimecodeSources.Internal;
            TimecodePreset = "01:00:00:00";
            average = 0;
            maximum = 0;
            quality = 1f;
            hardDdecoder = true;
            frameInterval = 0;
        }

        public string Path { get; set; }

        public string CodecName { get; set; }

        public VideoStandards.VideoStandard VideoStandard { get; set; }

        public TimecodeSources TimecodeSource { get; set; }

        public string TimecodePreset { get; set; }

        public float average { get; set; }

        public float maximum { get; set; }

       

        public float quality { get; set; }

        public bool hardDdecoder { get; set; }

        public float frameInterval { get; set; }
    }
}

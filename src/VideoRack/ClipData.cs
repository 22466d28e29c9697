using System;
using VideoUtilities;

namespace VideoRack
{
    /// <summary>
    /// One playlist entry. In and Out are absolute media times in seconds (they include the
    /// media start time).
    /// </summary>
    [Serializable]
    public class ClipData
    {
        // The declaration order is the order of the end mode dropdown.
        public enum EndModes
        {
            Chain,
            Hold,
            Loop,
            Stop,
            Goto,
            First,
            Last
        }

        public ClipData()
        {
            Id = 0;
            Name = string.Empty;
            Media = null;
            In = 0f;
            Out = 0f;
            EndMode = EndModes.Chain;
            NextClipIndex = 0;
            Volume = 1f;
            MediaError = false;
        }

        public int Id { get; set; }

        public string Name { get; set; }

        public MediaData Media { get; set; }

        public float In { get; set; }

        public float Out { get; set; }

        public EndModes EndMode { get; set; }

        public int NextClipIndex { get; set; }

        public float Volume { get; set; }

        public bool MediaError { get; set; }

        /// <summary>
        /// A new clip with the same values and its own copy of the media.
        /// </summary>
        public ClipData DeepCopy()
        {
            ClipData copy = (ClipData)MemberwiseClone();
            if (Media != null)
            {
                MediaData media = new MediaData();
                media.Path = Media.Path;
                media.Filename = Media.Filename;
                media.Duration = Media.Duration;
                media.StartTime = Media.StartTime;
                media.MediaLibraryIndex = Media.MediaLibraryIndex;
                if (Media.VideoStandard != null)
                {
                    VideoStandards.VideoStandard standard = Media.VideoStandard;
                    media.VideoStandard = new VideoStandards.VideoStandard(standard.Width, standard.Height, standard.Framerate, standard.Interlaced);
                }
                else
                {
                    media.VideoStandard = null;
                }
                copy.Media = media;
            }
            return copy;
        }
    }
}

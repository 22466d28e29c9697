using System;
using VideoUtilities;

namespace VideoRack
{
    /// <summary>
    /// One media file: folder, file name, duration and start time in seconds, and its video standard.
    /// </summary>
    [Serializable]
    public class MediaData
    {
        public MediaData()
        {
            Path = string.Empty;
            Filename = string.Empty;
            Duration = 0f;
            StartTime = 0f;
            VideoStandard = new VideoStandards.VideoStandard(1920, 1080, 25f, false);
            // -1: not taken from a media library.
            MediaLibraryIndex = -1;
        }

        public string Path { get; set; }

        public string Filename { get; set; }

        public float Duration { get; set; }

        public float StartTime { get; set; }

        public VideoStandards.VideoStandard VideoStandard { get; set; }

        public int MediaLibraryIndex { get; set; }
    }
}

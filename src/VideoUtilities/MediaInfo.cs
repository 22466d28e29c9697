namespace VideoUtilities
{
    /// <summary>
    /// Result of a media probe: duration and start timecode in seconds, and the video standard.
    /// </summary>
    public class MediaInfo
    {
        public MediaInfo()
        {
            Duration = 0f;
            StartTime = 0f;
            VideoStandard = new VideoStandards.VideoStandard(1920, 1080, 25f, false);
        }

        public float Duration { get; set; }

        public float StartTime { get; set; }

        public VideoStandards.VideoStandard VideoStandard { get; set; }
    }
}

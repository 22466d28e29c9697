// Stand-in for the AVPro Movie Capture plug-in's encoder hints, written for this project: the
// video settings the code writes; the stand-in capture lists them in its file header.
namespace RenderHeads.Media.AVProMovieCapture
{
    public class VideoEncoderHints
    {
        public uint averageBitrate;
        public uint maximumBitrate;
        public float quality = 1f;
        public uint keyframeInterval;
        public bool useHardwareEncoding = true;
    }

    public class EncoderHints
    {
        public VideoEncoderHints videoHints = new VideoEncoderHints();
    }
}

// Stand-in for AVPro DeckLink, written for this project: a video mode of the stand-in card
// (what InputModes[i], OutputModes[i], CurrentMode and CurrentOutputMode hold).
namespace RenderHeads.Media.AVProDeckLink
{
    public class DeckLinkMode
    {
        internal DeckLinkMode(int index, string description, int width, int height, float frameRate, bool interlaced)
        {
            Index = index;
            ModeDescription = description;
            Width = width;
            Height = height;
            FrameRate = frameRate;
            InterlacedFieldMode = interlaced;
            PixelFormat = "8bitYUV";
            PixelFormatDescription = "8-bit YUV 4:2:2";
        }

        public int Index { get; }

        public string ModeDescription { get; }

        public string PixelFormat { get; }

        public string PixelFormatDescription { get; }

        public int Width { get; }

        public int Height { get; }

        // Frames per second (an interlaced mode counts whole frames: 1080i50 runs at 25).
        public float FrameRate { get; }

        public bool InterlacedFieldMode { get; }

        // Frames counted per timecode second: the nominal rate, 30 for 29.97.
        internal int TimecodeBase
        {
            get { return (int)System.Math.Round(FrameRate); }
        }

        internal static DeckLinkMode[] CreateModes()
        {
            return new[]
            {
                new DeckLinkMode(0, "1080i50", 1920, 1080, 25f, true),
                new DeckLinkMode(1, "1080i59.94", 1920, 1080, 29.97f, true),
                new DeckLinkMode(2, "1080p25", 1920, 1080, 25f, false),
                new DeckLinkMode(3, "1080p29.97", 1920, 1080, 29.97f, false),
                new DeckLinkMode(4, "1080p50", 1920, 1080, 50f, false),
                new DeckLinkMode(5, "720p50", 1280, 720, 50f, false),
                new DeckLinkMode(6, "720p59.94", 1280, 720, 59.94f, false),
            };
        }
    }
}

// Stand-in for AVPro DeckLink, written for this project: the timecode of the frame an input
// is showing.
namespace RenderHeads.Media.AVProDeckLink
{
    public struct FrameTimeCode
    {
        public int hours;
        public int minutes;
        public int seconds;
        public int frames;
    }
}

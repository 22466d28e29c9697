// Stand-in for AVPro Live Camera, written for this project: a capture mode of the stand-in device
// (what GetMode(i) returns).
namespace RenderHeads.Media.AVProLiveCamera
{
    public class AVProLiveCameraDeviceMode
    {
        internal AVProLiveCameraDeviceMode(int width, int height, float fps, string format)
        {
            Width = width;
            Height = height;
            FPS = fps;
            Format = format;
        }

        public int Width { get; }

        public int Height { get; }

        public float FPS { get; }

        public string Format { get; }
    }
}

// Stand-in for the AVPro Video plug-in's Windows platform options and its Windows enums, written
// for this project: the settings the code writes before opening media. They are kept, not acted on.
namespace RenderHeads.Media.AVProVideo
{
    public class OptionsWindows
    {
        public Windows.VideoApi videoApi = Windows.VideoApi.MediaFoundation;
        public Windows.AudioOutput audioOutput = Windows.AudioOutput.Unity;
        public bool useHardwareDecoding = true;
        public bool use10BitTextures;
        public bool useFacebookAudio360Support;
        public bool useTextureMips;
        public bool useTextTrackSupport;
        public bool useStereoDetection;
        public bool useLowLatency;
    }
}

// A namespace, not a class: the clip editor imports it with a using directive.
namespace RenderHeads.Media.AVProVideo.Windows
{
    public enum VideoApi
    {
        MediaFoundation,
        DirectShow
    }

    public enum AudioOutput
    {
        Unity
    }
}

// Stand-in for LibVLCSharp's VLCState and VideoAdjustOption enums, written for this project.
namespace LibVLCSharp
{
    public enum VLCState
    {
        NothingSpecial,
        Opening,
        Playing,
        Paused,
        Stopped,
        Ended,
        Error
    }

    public enum VideoAdjustOption
    {
        Enable,
        Contrast,
        Brightness,
        Hue,
        Saturation,
        Gamma
    }
}

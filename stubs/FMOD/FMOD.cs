// Stand-in for the FMOD low-level API, written for this project: the result codes and speaker
// modes that the AudioStream stand-in reports.
namespace FMOD
{
    public enum RESULT
    {
        OK,
        ERR_INVALID_PARAM,
        ERR_RECORD,
    }

    public enum SPEAKERMODE
    {
        DEFAULT,
        MONO,
        STEREO,
    }
}

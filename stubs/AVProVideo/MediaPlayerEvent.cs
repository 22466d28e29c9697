// Stand-in for the AVPro Video plug-in's MediaPlayerEvent and ErrorCode, written for this
// project: the event a MediaPlayer raises from its Update, with the event types it raises.
using UnityEngine.Events;

namespace RenderHeads.Media.AVProVideo
{
    public enum ErrorCode
    {
        None,
        LoadFailed,
        DecodeFailed
    }

    public class MediaPlayerEvent : UnityEvent<MediaPlayer, MediaPlayerEvent.EventType, ErrorCode>
    {
        public enum EventType
        {
            MetaDataReady,
            ReadyToPlay,
            Started,
            FirstFrameReady,
            FinishedPlaying,
            Closing,
            Error,
            ResolutionChanged
        }
    }
}

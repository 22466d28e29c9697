// Stand-in for the AVPro Video plug-in's control, info and texture-producer objects of a
// MediaPlayer, written for this project: the media is probed with ffprobe and its audio decoded
// with ffmpeg on worker threads, a clock follows real time while playing, and the texture is a
// blank one of the video size. The events are queued here and raised by MediaPlayer.Update.
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using StandIns;
using UnityEngine;

namespace RenderHeads.Media.AVProVideo
{
    public interface IMediaControl
    {
        bool IsPlaying();
        double GetCurrentTime();
        void Seek(double time);
        void SeekFast(double time);
        void Play();
        void Pause();
        void Stop();
        void SetPlaybackRate(float rate);
        float GetPlaybackRate();
    }

    public interface IMediaInfo
    {
        float GetVideoFrameRate();
        int GetVideoWidth();
        int GetVideoHeight();
        double GetDuration();
    }

    public interface ITextureProducer
    {
        Texture GetTexture(int index = 0);
        bool RequiresVerticalFlip();
    }

    internal sealed class MediaPlayerControl : IMediaControl, IMediaInfo, ITextureProducer
    {
        private readonly MediaClock _clock = new MediaClock();
        private readonly List<KeyValuePair<MediaPlayerEvent.EventType, ErrorCode>> _pending = new List<KeyValuePair<MediaPlayerEvent.EventType, ErrorCode>>();
        private Task<MediaProbeResult> _probe;
        private Task<float[]> _audio;
        private MediaProbeResult _media;
        private Texture _texture;
        private bool _opened;
        private bool _playRequested;
        private bool _started;
        private bool _finished;

        public bool Open(string pathOrUrl, bool autoPlay)
        {
            if (_opened)
            {
                Close();
                Queue(MediaPlayerEvent.EventType.Closing, ErrorCode.None);
            }
            _opened = true;
            _playRequested = autoPlay;

            string localPath = MediaProbe.ToLocalPath(pathOrUrl);
            // Only local files open in this stub. AVPro Video can also play network URLs and
            // streams.
            if (localPath == null || !File.Exists(localPath))
            {
                Debug.LogWarning("[AVPro Video] cannot open " + pathOrUrl + (localPath == null ? " (only local files play here)" : " (file not found)"));
                Queue(MediaPlayerEvent.EventType.Error, ErrorCode.LoadFailed);
                return false;
            }
            _probe = Task.Run(() => MediaProbe.Probe(localPath));
            _audio = Task.Run(() => MediaProbe.DecodeAudio(localPath));
            return true;
        }

        public void Close()
        {
            _probe = null;
            _audio = null;
            _media = null;
            _texture = null;
            _opened = false;
            _playRequested = false;
            _started = false;
            _finished = false;
            _clock.Reset(0);
        }

        // Called from MediaPlayer.Update: takes in the probe result and the clock's progress and
        // hands out the events to raise, in order.
        public void Poll(List<KeyValuePair<MediaPlayerEvent.EventType, ErrorCode>> events)
        {
            if (_probe != null && _probe.IsCompleted)
            {
                MediaProbeResult result = _probe.Result;
                _probe = null;
                if (!result.Ok)
                {
                    Debug.LogWarning("[AVPro Video] " + result.Error);
                    _playRequested = false;
                    Queue(MediaPlayerEvent.EventType.Error, ErrorCode.DecodeFailed);
                }
                else
                {
                    Ready(result);
                }
            }

            if (_media != null && _clock.Running)
            {
                if (!_started)
                {
                    _started = true;
                    Queue(MediaPlayerEvent.EventType.Started, ErrorCode.None);
                }
                if (_clock.AtEnd)
                {
                    _clock.Stop();
                    _playRequested = false;
                    if (_clock.Rate > 0)
                    {
                        _finished = true;
                        Queue(MediaPlayerEvent.EventType.FinishedPlaying, ErrorCode.None);
                    }
                }
            }

            events.AddRange(_pending);
            _pending.Clear();
        }

        private void Ready(MediaProbeResult result)
        {
            _media = result;
            _clock.Reset(result.Duration);
            Queue(MediaPlayerEvent.EventType.MetaDataReady, ErrorCode.None);
            Queue(MediaPlayerEvent.EventType.ReadyToPlay, ErrorCode.None);
            if (result.HasVideo && result.Width > 0 && result.Height > 0)
            {
                _texture = new Texture2D(result.Width, result.Height);
                Queue(MediaPlayerEvent.EventType.ResolutionChanged, ErrorCode.None);
                Queue(MediaPlayerEvent.EventType.FirstFrameReady, ErrorCode.None);
            }
            if (_playRequested)
            {
                _clock.Start();
            }
        }

        private void Queue(MediaPlayerEvent.EventType eventType, ErrorCode errorCode)
        {
            _pending.Add(new KeyValuePair<MediaPlayerEvent.EventType, ErrorCode>(eventType, errorCode));
        }

        public bool IsPlaying()
        {
            return _media != null && _clock.Running;
        }

        // The decoded samples of that channel that end at the clock's position; zeros while not
        // playing or when the file has no audio.
        public void ReadAudio(float[] samples, int channel)
        {
            float[] audio = _audio != null && _audio.IsCompletedSuccessfully ? _audio.Result : null;
            if (audio == null || !IsPlaying())
            {
                return;
            }
            long end = (long)(_clock.Position * MediaProbe.AudioRate);
            for (int i = 0; i < samples.Length; i++)
            {
                long index = (end - samples.Length + i) * 2 + channel;
                samples[i] = index >= 0 && index < audio.Length ? audio[index] : 0f;
            }
        }

        public double GetCurrentTime()
        {
            return _clock.Position;
        }

        public void Seek(double time)
        {
            if (_media == null)
            {
                return;
            }
            _clock.Seek(time);
            _finished = false;
        }

        /// <summary>
        /// SeekFast lands on the exact time here, just as Seek does. In AVPro Video it may stop at
        /// a nearby keyframe to be faster.
        /// </summary>
        public void SeekFast(double time)
        {
            Seek(time);
        }

        public void Play()
        {
            if (_media == null)
            {
                // Still opening: playback starts once the media is ready.
                if (_probe != null)
                {
                    _playRequested = true;
                }
                return;
            }
            if (_finished || (_clock.Rate > 0 && _clock.Position >= _clock.Duration))
            {
                _clock.Seek(0);
                _finished = false;
            }
            _playRequested = true;
            _clock.Start();
        }

        public void Pause()
        {
            _playRequested = false;
            _clock.Stop();
        }

        public void Stop()
        {
            Pause();
            if (_media != null)
            {
                _clock.Seek(0);
                _finished = false;
            }
        }

        public void SetPlaybackRate(float rate)
        {
            _clock.Rate = rate;
        }

        public float GetPlaybackRate()
        {
            return _clock.Rate;
        }

        public float GetVideoFrameRate()
        {
            return _media != null ? _media.FrameRate : 0f;
        }

        public int GetVideoWidth()
        {
            return _media != null ? _media.Width : 0;
        }

        public int GetVideoHeight()
        {
            return _media != null ? _media.Height : 0;
        }

        public double GetDuration()
        {
            return _media != null ? _media.Duration : 0;
        }

        public Texture GetTexture(int index = 0)
        {
            return index == 0 ? _texture : null;
        }

        public bool RequiresVerticalFlip()
        {
            return false;
        }
    }
}

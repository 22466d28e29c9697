// Stand-in for the AVPro Video plug-in's MediaPlayer component, written for this project: opens a
// local file (path or file:// URL), reads its duration, frame rate and size with ffprobe, runs a
// real-time clock while playing and raises its events from Update. Its audio is decoded with
// ffmpeg for the AudioOutputs bound to it; no picture is decoded, the texture is blank.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace RenderHeads.Media.AVProVideo
{
    public class MediaPlayer : MonoBehaviour
    {
        private readonly MediaPlayerControl _control = new MediaPlayerControl();
        private readonly OptionsWindows _platformOptionsWindows = new OptionsWindows();
        private readonly MediaPlayerEvent _events = new MediaPlayerEvent();
        private readonly List<AudioOutput> _audioOutputs = new List<AudioOutput>();
        private readonly List<KeyValuePair<MediaPlayerEvent.EventType, ErrorCode>> _raised = new List<KeyValuePair<MediaPlayerEvent.EventType, ErrorCode>>();

        public bool AutoOpen { get; set; } = true;

        public bool AutoStart { get; set; } = true;

        public float AudioVolume { get; set; } = 1f;

        public OptionsWindows PlatformOptionsWindows
        {
            get { return _platformOptionsWindows; }
        }

        public MediaPlayerEvent Events
        {
            get { return _events; }
        }

        public MediaPath MediaPath { get; private set; }

        public IMediaControl Control
        {
            get { return _control; }
        }

        public IMediaInfo Info
        {
            get { return _control; }
        }

        public ITextureProducer TextureProducer
        {
            get { return _control; }
        }

        // The source of the AudioOutput bound last to this player and still bound; null when none is.
        public AudioSource AudioSource
        {
            get
            {
                for (int i = _audioOutputs.Count - 1; i >= 0; i--)
                {
                    if (_audioOutputs[i] != null && _audioOutputs[i].HeldAudioSource != null)
                    {
                        return _audioOutputs[i].HeldAudioSource;
                    }
                }
                return null;
            }
        }

        public bool OpenMedia(MediaPath path, bool autoPlay = true)
        {
            MediaPath = path;
            return _control.Open(path != null ? path.Path : null, autoPlay);
        }

        internal void ReadAudio(float[] samples, int channel)
        {
            _control.ReadAudio(samples, channel);
        }

        internal void AttachOutput(AudioOutput output)
        {
            _audioOutputs.Remove(output);
            _audioOutputs.Add(output);
        }

        internal void DetachOutput(AudioOutput output)
        {
            _audioOutputs.Remove(output);
        }

        private void Update()
        {
            _control.Poll(_raised);
            if (_raised.Count == 0)
            {
                return;
            }
            var raised = _raised.ToArray();
            _raised.Clear();
            foreach (var pair in raised)
            {
                // A failing listener is logged and does not hold back the events after it.
                try
                {
                    _events.Invoke(this, pair.Key, pair.Value);
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
        }

        private void OnDestroy()
        {
            _control.Close();
        }
    }
}

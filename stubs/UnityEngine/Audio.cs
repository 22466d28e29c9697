// Stand-in for the Unity engine, written for this project: audio sources give what feeds them (a
// media player's audio) or silence; the listener and filters hold their settings.
using System;
using UnityEngine.Audio;

namespace UnityEngine
{
    public class AudioSource : Behaviour
    {
        private float _volume = 1f;
        private bool _playing;

        public float volume
        {
            get { return _volume; }
            set { _volume = Math.Clamp(value, 0f, 1f); }
        }

        public bool mute { get; set; }

        public AudioMixerGroup outputAudioMixerGroup { get; set; }

        public bool bypassEffects { get; set; }

        public bool bypassListenerEffects { get; set; }

        public bool bypassReverbZones { get; set; }

        public bool isPlaying
        {
            get { return _playing && isActiveAndEnabled; }
        }

        public void Play()
        {
            _playing = true;
        }

        public void Stop()
        {
            _playing = false;
        }

        // What plays through the source: a media player's AudioOutput fills a channel's last
        // samples; nothing feeds the sources of devices, which stay silent.
        internal Action<float[], int> Feed { get; set; }

        // The samples last played on that channel, times the volume; zeros when muted or disabled.
        public void GetOutputData(float[] samples, int channel)
        {
            Array.Clear(samples, 0, samples.Length);
            if (Feed != null && isActiveAndEnabled && !mute)
            {
                Feed(samples, channel);
                for (int i = 0; i < samples.Length; i++)
                {
                    samples[i] *= _volume;
                }
            }
        }
    }

    public sealed class AudioListener : Behaviour
    {
    }

    public sealed class AudioEchoFilter : Behaviour
    {
        public float delay { get; set; } = 500f;
    }
}

// Stand-in for the AVPro Video plug-in's AudioOutput component, written for this project: holds
// the AudioSource found on its GameObject and binds it to a MediaPlayer, whose AudioSource it
// then is and which feeds it the media's decoded audio while this output is enabled.
using UnityEngine;

namespace RenderHeads.Media.AVProVideo
{
    public class AudioOutput : MonoBehaviour
    {
        private MediaPlayer _mediaPlayer;
        private AudioSource _audioSource;

        internal AudioSource HeldAudioSource
        {
            get
            {
                if (_audioSource == null)
                {
                    _audioSource = GetComponent<AudioSource>();
                }
                return _audioSource;
            }
        }

        private void Awake()
        {
            _audioSource = GetComponent<AudioSource>();
        }

        public void ChangeMediaPlayer(MediaPlayer newPlayer)
        {
            if (_mediaPlayer != null)
            {
                _mediaPlayer.DetachOutput(this);
            }
            _mediaPlayer = newPlayer;
            if (_mediaPlayer != null)
            {
                _mediaPlayer.AttachOutput(this);
            }
            if (HeldAudioSource != null)
            {
                HeldAudioSource.Feed = ReadAudio;
            }
        }

        private void ReadAudio(float[] samples, int channel)
        {
            if (enabled && _mediaPlayer != null)
            {
                _mediaPlayer.ReadAudio(samples, channel);
            }
        }

        private void OnDestroy()
        {
            if (_mediaPlayer != null)
            {
                _mediaPlayer.DetachOutput(this);
            }
            _mediaPlayer = null;
        }
    }
}

// Stand-in for AudioStream's support components, written for this project: output mute,
// per-channel level to cube transforms, and the audio texture holders.
using UnityEngine;

namespace AudioStreamSupport
{
    public class AudioSourceMute : MonoBehaviour
    {
        public bool mute
        {
            get
            {
                AudioSource source = GetComponent<AudioSource>();
                return source != null && source.mute;
            }
            set
            {
                AudioSource source = GetComponent<AudioSource>();
                if (source != null)
                {
                    source.mute = value;
                }
            }
        }
    }

    public class RMSPerChannelToTransforms : MonoBehaviour
    {
        public Vector3[] scale = new Vector3[0];
        public Quaternion[] rotation = new Quaternion[0];

        private float[] _samples = new float[512];

        public void SetChannels(int channels)
        {
            scale = new Vector3[channels];
            rotation = new Quaternion[channels];
            for (int i = 0; i < channels; i++)
            {
                scale[i] = Vector3.one;
                rotation[i] = Quaternion.identity;
            }
        }

        // Each channel's RMS level of this object's AudioSource grows the cube and turns it.
        private void Update()
        {
            AudioSource source = GetComponent<AudioSource>();
            if (source == null)
            {
                return;
            }
            for (int channel = 0; channel < scale.Length; channel++)
            {
                source.GetOutputData(_samples, channel);
                float sum = 0f;
                for (int i = 0; i < _samples.Length; i++)
                {
                    sum += _samples[i] * _samples[i];
                }
                float rms = Mathf.Sqrt(sum / _samples.Length);
                scale[channel] = Vector3.one * (1f + rms * 10f);
                rotation[channel] = Quaternion.Euler(0f, rms * 360f, 0f);
            }
        }
    }

    public class AudioTexture_OutputData : MonoBehaviour
    {
    }

    public class AudioTexture_SpectrumData : MonoBehaviour
    {
    }
}

using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.UI;

namespace VideoRack
{
    /// <summary>
    /// The devices mixer panel: one level and one delay fader per device bus. Buses are 0-based:
    /// bus 0 is the group "DeviceAudio0", with the exposed parameters "DeviceAudio0" (level, dB)
    /// and "DeviceAudioDelai0" (delay). Fader changes are kept in the project
    /// (DevicesSliderAudiolevel, DelayDevices).
    /// </summary>
    public class DevicesMixerUI : MonoBehaviour
    {
        public AudioMixer audioMixer;
        public List<Slider> _sliders;
        public List<Slider> _vu_meters;
        public List<Slider> _delaySliders;

        private ProjectUI _projectUI;

        private void Start()
        {
            var project = GameObject.Find("Project");
            _projectUI = project.GetComponent<ProjectUI>();

            // The faders start at the mixer's values; the listeners are added afterwards so this
            // does not write into the project.
            for (int i = 0; i < _sliders.Count; i++)
            {
                if (audioMixer.GetFloat(LevelParameter(i), out float currentValue))
                {
                    _sliders[i].value = currentValue;
                }
            }
            for (int i = 0; i < _delaySliders.Count; i++)
            {
                if (audioMixer.GetFloat(DelayParameter(i), out float currentDelayValue))
                {
                    _delaySliders[i].value = currentDelayValue;
                }
            }

            for (int i = 0; i < _sliders.Count; i++)
            {
                int index = i;
                _sliders[i].onValueChanged.AddListener((float value) => SetAudioVolumeLocal(index, value));
            }
            for (int i = 0; i < _delaySliders.Count; i++)
            {
                int index = i;
                _delaySliders[i].onValueChanged.AddListener((float value) => SetAudioDelayLocal(index, value));
            }
        }

        /// <summary>
        /// Applies the level and delay of device bus index to the mixer and moves its faders.
        /// </summary>
        public void SetAudioVolume(int index, float value, float delay)
        {
            if (index < 0)
            {
                return;
            }
            audioMixer.SetFloat(LevelParameter(index), value);
            audioMixer.SetFloat(DelayParameter(index), delay);
            if (index < _sliders.Count)
            {
                _sliders[index].SetValueWithoutNotify(value);
            }
            if (index < _delaySliders.Count)
            {
                _delaySliders[index].SetValueWithoutNotify(delay);
            }
            StoreLevel(index, value);
            StoreDelay(index, delay);
        }

        private void SetAudioVolumeLocal(int index, float value)
        {
            audioMixer.SetFloat(LevelParameter(index), value);
            StoreLevel(index, value);
        }

        private void SetAudioDelayLocal(int index, float value)
        {
            audioMixer.SetFloat(DelayParameter(index), value);
            StoreDelay(index, value);
        }

        private void StoreLevel(int index, float value)
        {
            float[] levels = _projectUI?.ProjectData?.DevicesSliderAudiolevel;
            if (levels != null && index < levels.Length)
            {
                levels[index] = value;
            }
        }

        private void StoreDelay(int index, float value)
        {
            float[] delays = _projectUI?.ProjectData?.DelayDevices;
            if (delays != null && index < delays.Length)
            {
                delays[index] = value;
            }
        }

        private static string LevelParameter(int index)
        {
            return "DeviceAudio" + index.ToString();
        }

        private static string DelayParameter(int index)
        {
            return "DeviceAudioDelai" + index.ToString();
        }
    }
}

/*
 * Holds serializable settings classes for capture inputs, outputs, displays and media players,
 * each with defaults set in its constructor, along with a Unity audio mixer panel. At Start,
 * AudioMixerUI reads the mixer's exposed parameters into its sliders. It then wires each slider so
 * that moving it writes the mixer and, while the pointer is held on it, the project data;
 * SliderPointerHandler supplies that press state, and SliderDoubleClickHandler triggers a smooth
 * reset to 0. Level parameters are named Audio and delay parameters AudioDelai, each followed by a
 * 1-based number, so slider i drives parameter i + 1.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using System.Collections.Generic;
using System.Collections;
using System;

namespace VideoRack
{
    [Serializable]
    public class BmdInputData : InputData
    {
        public int DeviceIndex { get; set; }
        public int ModeIndex { get; set; }
        /// <summary>
        /// Both indexes start at 0, so a new instance points at the first device and the first
        /// mode.
        /// </summary>
        public BmdInputData()
        {
            DeviceIndex = 0;
            ModeIndex = 0;
        }
    }

    [Serializable]
    public class BmdOutputData : OutputData
    {
        public int DeviceIndex { get; set; }
        public int ModeIndex { get; set; }
        public bool Enable { get; set; }

        /// <summary>
        /// Starts disabled and pointing at the first device and the first mode.
        /// </summary>
        public BmdOutputData()
        {
            DeviceIndex = 0;
            ModeIndex = 0;
            Enable = false;
        }
    }
}

namespace VideoRack
{
    public class AudioMixerUI : MonoBehaviour
    {
        public UnityEngine.Audio.AudioMixer audioMixer; // Référence à l'AudioMixer
        private ProjectUI _projectUI;
        /// <summary>
        /// Level sliders in the order of the mixer parameters Audio1, Audio2 and so on.
        /// </summary>
        public List<Slider> _sliders;
        public List<Slider> _vu_meters;
        /// <summary>
        /// Must already hold at least as many entries as _sliders, because it is written by index
        /// and never grown here.
        /// </summary>
        public List<float> _slidersCurentValue;
        public List<Slider> _delaySliders; // Sliders pour le délai
        /// <summary>
        /// Start appends one value per delay slider; the list is then written by index.
        /// </summary>
        public List<float> _delaySlidersCurrentValue; // Valeurs des Sliders pour le délai
        private bool[] _isDelayUserInteracting; //Détecteur de click pour le delai

        public Slider masterSlider; // Slider pour le volume global
        
        public float masterSliderCurentValue;
        private bool[] _isUserInteracting;  //Détecteur de click pour le Level

        /// <summary>
        /// Needs a GameObject named Project that carries ProjectUI. The sliders are synced from the
        /// mixer before any listener is attached, so these assignments do not call the Set methods
        /// and write nothing into the project data.
        /// </summary>
        private void Start()
        {
            var project = GameObject.Find("Project");
            _projectUI = project.GetComponent<ProjectUI>();

            _isUserInteracting = new bool[_sliders.Count];
            _isDelayUserInteracting = new bool[_delaySliders.Count];

            float currentValue;
            // Récupérer la valeur actuelle du volume global
            audioMixer.GetFloat("MasterVolume", out currentValue);
            masterSlider.value = currentValue; // Synchroniser le slider avec la valeur actuelle

            for (int i = 0; i < _sliders.Count; i++)
            {
                audioMixer.GetFloat("Audio" + (i + 1).ToString(), out currentValue);
                _sliders[i].value = currentValue; // Synchroniser le slider avec la valeur actuelle
            }
            for (int i = 0; i < _delaySliders.Count; i++)
            {
                float currentDelayValue;
                audioMixer.GetFloat("AudioDelai" + (i + 1).ToString(), out currentDelayValue);
                _delaySliders[i].value = currentDelayValue;
                _delaySlidersCurrentValue.Add(currentDelayValue);
            }


            // Ajouter les listeners pour les sliders
            masterSlider.onValueChanged.AddListener(SetMasterVolume);
            for (int i = 0; i < _sliders.Count; i++)
            {
                // A copy for each iteration; without it, all the lambdas would share i and see its
                // final value.
                int index = i;
                _sliders[i].onValueChanged.AddListener((float value) => SetAudioVolumeLocal(index, value));

                // Added at runtime: press and release set or clear this slider's flag, which
                // decides whether its changes are saved to the project.
                SliderPointerHandler pointerHandler = _sliders[i].gameObject.AddComponent<SliderPointerHandler>();
                pointerHandler.OnPointerDownCallback = () => { _isUserInteracting[index] = true; };
                pointerHandler.OnPointerUpCallback = () => { _isUserInteracting[index] = false; };
                //Détection du doublte Clickage !
                SliderDoubleClickHandler doubleClickHandler = _sliders[i].gameObject.AddComponent<SliderDoubleClickHandler>();
                doubleClickHandler.OnDoubleClickCallback = () => ResetSliderValue(index);
            }

            for (int i = 0; i < _delaySliders.Count; i++)
            {
                int index = i;
                _delaySliders[i].onValueChanged.AddListener((float value) => SetAudioDelayLocal(index, value));

                // Delay sliders get press tracking but no double-click reset.
                SliderPointerHandler pointerHandler = _delaySliders[i].gameObject.AddComponent<SliderPointerHandler>();
                pointerHandler.OnPointerDownCallback = () => { _isDelayUserInteracting[index] = true; };
                pointerHandler.OnPointerUpCallback = () => { _isDelayUserInteracting[index] = false; };
            }
        }


        /// <summary>
        /// Always stores the master level in the project, whether or not the slider is pressed,
        /// unlike the per-channel setters.
        /// </summary>
        public void SetMasterVolume(float value)
        {
            // Modifier le volume général
            audioMixer.SetFloat("MasterVolume", value);
            masterSliderCurentValue = value;
            _projectUI.ProjectData.MasterAudioLevel = value;
        }

        /// <summary>
        /// Listener for slider index: writes mixer parameter Audio(index + 1). The value reaches
        /// the project's saved levels only while that slider is pressed, so changes made from code
        /// update the mixer without being saved here.
        /// </summary>
        public void SetAudioVolumeLocal(int index, float value)
        {
            audioMixer.SetFloat("Audio" + (index + 1).ToString(), value);
            _sliders[index].value = value;
            _slidersCurentValue[index] = value;
            if (_isUserInteracting[index])
            {
                _projectUI.ProjectData.SliderAudiolevel[index] = value;
            }
        }

        /// <summary>
        /// Same pattern for delay: writes parameter AudioDelai(index + 1) and saves to
        /// DelayAudioLevel only while the slider is pressed.
        /// </summary>
        public void SetAudioDelayLocal(int index, float value)
        {
            audioMixer.SetFloat("AudioDelai" + (index + 1).ToString(), value);
            _delaySliders[index].value = value;
            _delaySlidersCurrentValue[index] = value;
            if (_isDelayUserInteracting[index])
            {
                _projectUI.ProjectData.DelayAudioLevel[index] = value;
            }
        }
        /// <summary>
        /// Applies a level and a delay from code; a negative index is ignored. The level is saved
        /// directly. The delay is only put on the slider, whose listener then sets the mixer delay,
        /// and it is saved to DelayAudioLevel only if that slider is pressed.
        /// </summary>
        public void SetAudioVolume(int index, float value,float Delay)
        {
            if (index >= 0)
            {
                audioMixer.SetFloat("Audio" + (index + 1).ToString(), value);
                _sliders[index].value = value;
                _slidersCurentValue[index] = value;
                _delaySlidersCurrentValue[index] = Delay;
                _delaySliders[index].value = Delay;
                _projectUI.ProjectData.SliderAudiolevel[index] = value;
            }
        }

        private void ResetSliderValue(int index)
        {
            // Démarrer la coroutine pour une transition en douceur
            StartCoroutine(SmoothSliderReset(index, 0.5f));
        }
        /// <summary>
        /// Lerps from the mixer's current level to 0 over the given duration, one step per frame.
        /// With a start of -20 and a duration of 0.5, a frame at 0.25 s sets -10. Each slider
        /// assignment also fires SetAudioVolumeLocal.
        /// </summary>
        private IEnumerator SmoothSliderReset(int index, float duration)
        {
            // Obtenir la valeur actuelle
            float currentValue;
            audioMixer.GetFloat("Audio" + (index + 1).ToString(), out currentValue);

            float timeElapsed = 0;
            float targetValue = 0f;

            while (timeElapsed < duration)
            {
                timeElapsed += Time.deltaTime;
                float newValue = Mathf.Lerp(currentValue, targetValue, timeElapsed / duration);
                audioMixer.SetFloat("Audio" + (index + 1).ToString(), newValue);
                _sliders[index].value = newValue;

                yield return null;
            }

            // Sets exactly 0 after the loop and saves it to the project, which the per-frame steps
            // do not do unless the slider is pressed.
            audioMixer.SetFloat("Audio" + (index + 1).ToString(), targetValue);
            _sliders[index].value = targetValue;
            _slidersCurentValue[index] = targetValue;
            _projectUI.ProjectData.SliderAudiolevel[index] = targetValue;
            
        }

        
    }

    /// <summary>
    /// Forwards press and release on this object to the assigned actions; an unassigned action is
    /// skipped.
    /// </summary>
    public class SliderPointerHandler : MonoBehaviour, IPointerDownHandler, IPointerUpHandler
    {
        public Action OnPointerDownCallback;
        public Action OnPointerUpCallback;

        public void OnPointerDown(PointerEventData eventData)
        {
            OnPointerDownCallback?.Invoke();
        }

        public void OnPointerUp(PointerEventData eventData)
        {
            OnPointerUpCallback?.Invoke();
        }
    }

    public class SliderDoubleClickHandler : MonoBehaviour, IPointerClickHandler
    {
        public Action OnDoubleClickCallback;  // Action pour gérer le double-clic
        private float lastClickTime = 0f;  // Dernier moment où l'utilisateur a cliqué
        /// <summary>
        /// Two clicks less than 0.3 s apart fire the callback. Clicks at 5.10 and 5.35 s trigger
        /// it, and a third click at 5.50 s triggers it again, since each click becomes the new
        /// reference. Because lastClickTime starts at 0, a first click before 0.3 s of game time
        /// also fires it.
        /// </summary>
        public void OnPointerClick(PointerEventData eventData)
        {
            // Vérifier si le double-clic est détecté
            if (Time.time - lastClickTime < _timelimite)
            {
                OnDoubleClickCallback?.Invoke();
            }
            lastClickTime = Time.time;  // Mise à jour du dernier temps de clic
        }
        private float _timelimite = 0.3f;  // Limite de 0.3 secondes pour considérer un double clic
    }

    public class DirectShowInputData : InputData
    {
        public int DeviceIndex { get; set; }
        public int ModeIndex { get; set; }
        public int InputIndex { get; set; }
        /// <summary>
        /// All indexes start at -1, unlike the 0 defaults of the Bmd input and output classes.
        /// </summary>
        public DirectShowInputData()
        {
            DeviceIndex = -1;
            ModeIndex = -1;
            InputIndex = -1;
        }
    }

    public class DisplayOutputData : OutputData
    {
        public int DisplayIndex { get; set; }
        public bool DisplayEnable { get; set; }
        public bool DisplayTimecode{ get; set; }
        /// <summary>
        /// Only the index is set; both flags keep the bool default of false.
        /// </summary>
        public DisplayOutputData()
        {
            DisplayIndex = 0;
        }
    }

    [Serializable]
    public class MediaPlayerDataRenderHeads : MediaPlayerData
    {
        public bool CodecMediaFundation { get; set; }
        public bool HardwareAcceleration { get; set; }

        /// <summary>
        /// Both options start enabled.
        /// </summary>
        public MediaPlayerDataRenderHeads()
        {
            CodecMediaFundation = true;
            HardwareAcceleration = true;
        }
    }

    [Serializable]
    public class MediaPlayerDataVlc : MediaPlayerData
    {
        public bool HardwareAcceleration { get; set; }
        public float Contrast { get; set; }
        public float Brightness { get; set; }
        public float Hue { get; set; }
        public float Saturation { get; set; }
        public float Gamma { get; set; }

        /// <summary>
        /// Starts with hardware acceleration on, contrast, brightness and gamma at 1, hue at 0 and
        /// saturation at 1.5.
        /// </summary>
        public MediaPlayerDataVlc()
        {
            HardwareAcceleration = true;
            Contrast = 1f;
            Brightness = 1f;
            Hue = 0f;
            Saturation = 1.5f;
            Gamma = 1f;
        }
    }

    [Serializable]
    public class MediaPlayerDataHyperdeck : MediaPlayerData
    {
        public string Address { get; set; }
        public string RecordFilenamePrefix;

        /// <summary>
        /// Sets a default network address and a default prefix for recorded file names.
        /// </summary>
        public MediaPlayerDataHyperdeck()
        {
            Address = "192.168.0.1";
            RecordFilenamePrefix = "New Hyperdeck";
        }
    }
}

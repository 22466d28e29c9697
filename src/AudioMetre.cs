using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using VideoRack;



/// <summary>
/// Drives one device meter: averages the RMS loudness of its AudioSources into volumeSlider and
/// applies controlSlider, in dB, to their volume.
/// </summary>
public class AudioMetre : MonoBehaviour
    {
        /// Slider positionné sur un emplacement du canvas UI
        public Slider volumeSlider;



        /// Slider utilisé pour controler manuellement le volume
        public Slider controlSlider;



        /// Ce tableau permet de stocker les Audio Sources attribuées aux dispositifsmMedias
        public AudioSource[] audioSources = new AudioSource[10];



        ///Sert à mesurer les échantillons audio 
        private float[] samples;
        /// <summary>
        /// Start sizes the sample buffer from this, so changing it after Start leaves samples at
        /// the old length and the loops in Update go out of range.
        /// </summary>
        public int sampleSize = 256;

        // Facteur de lissage pour les valeurs audio
        public float smoothingSpeed = 0.1f; // Ajustez ou désactivez si nécessaire
        private float smoothedValue;
                              

        ///Ce dictionnaire associer les Audio Sources au ModuleUI 
        /// qui correspondond à un dispositif Media (VideoPlayer,...)
        public Dictionary<AudioSource, ModuleUI> sourceToModule = new Dictionary<AudioSource, ModuleUI>();





        ///Cycle du script
        private void Start()
        {
            // Allocated once and reused every frame, so Update makes no per-frame garbage.
            samples = new float[sampleSize];

            // On parametre les valeurs mini et maxi des sliders
            controlSlider.minValue = -80;
            // The control range is -80 to +20 dB. Update maps the same -80..20 span, so both
            // places must change together.
            controlSlider.maxValue = 20;



            // On parametre la valeur du slider de controle 
            // pour un niveau de volume égale à celui de la premiere AudioSource de l'array
            if (audioSources.Length > 0 && audioSources[0] != null)
            {
                // Convertir la valeur en décibels du displositif
                controlSlider.value = Mathf.Log10(audioSources[0].volume) * 20;
            }

            // Added after the initial value is set, so setting that value in Start does not push a
            // volume back onto the sources.
            controlSlider.onValueChanged.AddListener(SetGlobalAudioVolume);

            // Initialiser la valeur lissée à 0
            smoothedValue = 0;
        }

        /// <summary>
        /// Null slots add no loudness but still count in the divisor, so removed sources pull the
        /// average down. For example, one source at RMS 0.5 among ten slots gives 0.05, about -26
        /// dB.
        /// </summary>
        void Update()
        {
            float totalVolume = 0; // Somme des volumes calculés
            foreach (AudioSource source in audioSources)
            {

                if (source != null)
                {
                    // Reads the latest output samples on channel 0 only. The buffer length sets
                    // how many samples are read.
                    source.GetOutputData(samples, 0);
                    float sum = 0;

                    for (int i = 0; i < sampleSize; i++)
                    {
                        sum += samples[i] * samples[i];
                    }

                    // RMS of the block. A full-scale sine gives about 0.707.
                    float rms = Mathf.Sqrt(sum / sampleSize);
                    totalVolume += rms;

                }
            }

            // With every source silent or null the average is 0 and Log10 gives negative infinity.
            // The clamp that follows turns it into -80.
            if (audioSources.Length > 0)
            {
                // Diviser par le nombre de sources pour la moyenne
                float averageVolume = totalVolume / audioSources.Length;

                // Convertir en décibels 
                float currentDB = 20 * Mathf.Log10(averageVolume);

                // Contraindre les valeurs entre -80Db pour le silence et 0Dg pour le maxi, 
                //(avec la meter bridge crée par RenderHeads, il y a  max + "headroom",
                // car le seuil d'écretage sera défini dans la suite.
                currentDB = Mathf.Clamp(currentDB, -80f, 0f);

                // Normaliser entre -80 dB et 0 dB pour la slider
                float normalizedValue = Mathf.InverseLerp(-80f, 0f, currentDB);

                // Multipliser par l'offset du slider de controle
                float adjustedVolume;

                // Si slider de controle est en position positive
                if (controlSlider.value > 0)
                {
                    // Gain above 0 dB scales the meter by 10^(offset/80). At +20 this is 10^0.25,
                    // about 1.78, and the result can go past the slider's 1.
                    float offset = controlSlider.value; // Reste positif

                    // Amplifier les valeurs de VuMetre par le gain du slider de controle
                    adjustedVolume = normalizedValue * Mathf.Pow(10, offset / 80);
                }
                // Si non, la slider est en position negative ou a 0
                else
                {
                    // Mappage de -80 dB à 20 dB pour le VuMetre
                    adjustedVolume = Mathf.InverseLerp(-80f, 20f, controlSlider.value);

                    // On prend le plus petit des deux signaux adjustedVolume ou normalizedVolume
                    // de manière à ce que le signal du slider de controlSlider
                    // aplatit celui du VuMetre
                    adjustedVolume = Mathf.Min(normalizedValue, adjustedVolume);
                }


                // Appliquer un lissage au slider (interpolation entre l'ancienne et la nouvelle valeur)
                smoothedValue = Mathf.Lerp(smoothedValue, adjustedVolume, smoothingSpeed);

                // Mettre à jour le slider graphique
                volumeSlider.value = smoothedValue;
            }
        }


        // Regler le niveau de volume de toutes les Audio Source de l'array
        void SetGlobalAudioVolume(float dbValue)
        {
            // Convertit la valeur attendue en décibels uniquement pour la modification du volume
            float linearVolume = Mathf.Pow(10, dbValue / 20);

            // Every non-null source gets the same volume. At -80 dB the linear value is 10^-4, and
            // anything above 0 dB clamps to 1.
            foreach (AudioSource source in audioSources)
            {
                if (source != null)
                {
                    // Gain above 0 dB cannot raise source volume beyond 1. It only boosts the
                    // meter display.
                    source.volume = Mathf.Clamp01(linearVolume); // Contraint entre 0 et 1
                }
            }

        }

        // Retirer une Audio Source spécifique de l’array.

        public void RemoveAudioSource(AudioSource audioSource)
        {
            // Parcourir l'array pour trouver l'élément à supprimer
            for (int i = 0; i < audioSources.Length; i++)
            {
                // Vérifier si l'élément actuel est celui que l'on cherche à supprimer
                if (audioSources[i] == audioSource)
                {
                    // Clears only the first match. Duplicates of the same source stay in the
                    // array.
                    Debug.Log(" Supp Audio Source" + i);

                    // The slot is left null, not compacted, so the array length and the averaging
                    // divisor stay unchanged.
                    audioSources[i] = null;
                    // Arrêter la boucle une fois l'élément supprimé
                    break;
                }
            }
        }

    }

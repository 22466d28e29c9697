using UnityEngine;
using UnityEngine.UI;



/// <summary>
/// Shows the loudest device meter's displayed value, scaled by its own control slider. It does not
/// change any audio volume.
/// </summary>
public class DevicesMasterVuMetre : MonoBehaviour
    {

        /// Ce tableau permet de stocker les AudioMetres attribués aux dispositifs Medias
        public AudioMetre[] audioMetres; // Tableau des AudioMetres pour chaque module



        /// Slider positionné sur un emplacement du canvas UI
        public Slider volumeSlider;

        /// Slider utilisé pour controler manuellement le volume
        public Slider controlSlider;



        /// Cycle du script
        void Start()
        {



            //Initialisation des valeurs du slider
            controlSlider.minValue = -80;
            // Same -80..+20 dB range as the device meters, starting at 0 dB, which leaves the peak
            // unchanged.
            controlSlider.maxValue = 20;
            controlSlider.value = 0;


        }

        /// <summary>
        /// Starting at 0 means an empty or all-null array shows 0.
        /// </summary>
        void Update()
        {
            // Calculer le volume maximal des volumes indexés dans l'array audioMetres
            float peakVolume = 0f;

            foreach (var metre in audioMetres)
            {
                if (metre != null && metre.volumeSlider != null)
                {
                    float metreVolume = metre.volumeSlider.value; // Dernier volume utilisé

                    // Takes the peak, not the mean.
                    if (metreVolume > peakVolume)
                    {
                        peakVolume = metreVolume; // Garder la plus haute valeur
                    }
                }
            }

            // Appliquer le contrôle du slider du VuMetre
            float volume = peakVolume;


            // Obtenir la valeur du slider de contrôle
            float controlValue = controlSlider.value;

            // Convertir les décibels en un facteur de contrôle (-80 à +20 dB)
            float decibelRange = 80f;  // Plage de la slider de contrôle en Db

            // The same 10^(dB/80) factor on both sides. At -80 it divides by 10, and at +20 it
            // multiplies by about 1.78. Exactly 0 applies no change.
            if (controlValue > 0)
            {
                // Valeurs positives : amplifier le signal
                volume *= Mathf.Pow(10, controlValue / decibelRange);
            }
            else if (controlValue < 0)
            {
                // Valeurs négatives : aplatir le signal
                volume /= Mathf.Pow(10, -controlValue / decibelRange);
            }

            // Éviter les valeurs extrêmes
            volume = Mathf.Clamp(volume, 0, 1);


            // Mettre à jour le VolumeSlider avec le volume calculé
            volumeSlider.value = volume;
        }


    }

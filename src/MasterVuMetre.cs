using UnityEngine;
using UnityEngine.UI;



/// <summary>
/// Same logic as DevicesMasterVuMetre: the peak of the device meter displays, scaled by the master
/// control slider, with no effect on audio.
/// </summary>
public class MasterVuMetre : MonoBehaviour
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
            // -80 to +20 dB, starting at 0 dB so no scaling is applied until the user moves it.
            controlSlider.maxValue = 20;
            controlSlider.value = 0;


        }

        /// <summary>
        /// An empty or all-null audioMetres array leaves the meter at 0.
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

            // The factor is 10^(dB/80). For example, +20 gives about 1.78 and -40 divides by about
            // 3.16. The result is then clamped to 0..1.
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

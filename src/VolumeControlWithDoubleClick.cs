using UnityEngine;



using UnityEngine.EventSystems;

using System.Collections;
using TMPro;
using UnityEngine.UI;



/// <summary>
/// Shows the control slider's value as text and, on the master slider only, eases it back to 0 on
/// double-click.
/// </summary>
public class VolumeControlWithDoubleClick : MonoBehaviour, IPointerClickHandler
{
    public Slider controlSlider; // Slider pour contrôler le volume (généralement en dB)
    public float doubleClickThreshold = 0.3f; // Intervalle pour détecter un double clic
    public float resetDuration = 0.5f; // Durée pour réinitialiser la valeur du curseur
    public TMP_Text SliderValueText;

    private float lastClickTime;

    /// <summary>
    /// The text updates only from the first change after Start. It does not show the initial value.
    /// </summary>
    private void Start()
    {
        // Ajouter un listener pour mettre à jour la valeur de l'UI TMP en temps réel
        controlSlider.onValueChanged.AddListener(UpdateCursseurValue);  
    }

    // Méthode appelée chaque fois que la valeur du slider change
    private void UpdateCursseurValue(float value)
    {
        // Afficher la nouvelle valeur avec deux chiffres (format "00")
        SliderValueText.text = value.ToString("00");
    }


    /// <summary>
    /// Any click arrives here, so the first click only records its time.
    /// </summary>
    public void OnPointerClick(PointerEventData eventData)
    {

        // Double-click reset applies only to the slider with this exact GameObject name. Renaming
        // it in the scene turns the reset off.
        if (controlSlider.name == "AudioMasterSlider")
        {
            // Vérifie si le temps écoulé entre deux clics est inférieur au seuil de double clic
            if (Time.time - lastClickTime <= doubleClickThreshold)
            {
                // A second double-click during a reset starts another coroutine. Both write the
                // value until each finishes, and both end at 0.
                StartCoroutine(SmoothSliderReset(resetDuration)); // Lance la réinitialisation fluide de la valeur du curseur
                Debug.Log("Double clic détecté : Slider réinitialisé à 0"); // Message de débogage
            }

            // Updated after the check, so a third quick click also counts as a double-click with
            // the second.
            lastClickTime = Time.time; // Met à jour le temps du dernier clic
        }

    }

    // Coroutine pour réinitialiser le slider de manière fluide
    private IEnumerator SmoothSliderReset(float duration)
    {
        // Lerps from the value at reset time. A zero or negative duration skips the loop and jumps
        // straight to 0.
        float startValue = controlSlider.value; // Valeur de départ du slider
        float elapsed = 0f; // Temps écoulé depuis le début de la réinitialisation

        // Boucle de réinitialisation fluide du slider
        while (elapsed < duration)
        {
            elapsed += Time.deltaTime; // Incrémente le temps écoulé
            // elapsed/duration can go past 1 on the last frame. Mathf.Lerp clamps t, so the value
            // does not overshoot 0.
            controlSlider.value = Mathf.Lerp(startValue, 0f, elapsed / duration); // Réinitialise progressivement la valeur du slider à 0
            yield return null; // Attendre la prochaine frame
        }

        // Guarantees the exact end value in case the last frame did not land on it.
        controlSlider.value = 0f; // Assure que la valeur finale du slider est 0
    }
}

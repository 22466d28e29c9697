/*
 * Copies the slider's current value into a text label each time the slider value changes.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class DelaySliderUpdateUIValue : MonoBehaviour
{
    public Slider _delaySlider;
    public TMP_Text _value;

    void Start()
    {
        _delaySlider.onValueChanged.AddListener(updateUiValue);
    }

    void updateUiValue(float value)
    {
        _value.text = _delaySlider.value.ToString();
    }
}

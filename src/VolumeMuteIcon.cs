/*
 * Swaps an Image between volume and mute sprites as the Slider on the same GameObject changes.
 */
using UnityEngine;
using UnityEngine.UI;

public class VolumeMuteIcon : MonoBehaviour
{
    [SerializeField]
    Image _icon;
    
    [SerializeField]
    Sprite _volumeIcon;
    
    [SerializeField]
    Sprite _volumeIconMute;

    private Slider _volumeSlider;
    

    private void Start()
    {
        _volumeSlider = gameObject.GetComponent<Slider>();

        _volumeSlider.onValueChanged.AddListener(VolumeChanged);
    }

    private void VolumeChanged(float value)
    {

        // Exact comparison: only 0 shows mute, and even 0.001 shows the normal icon.
        if (value == 0)
        {
            _icon.sprite = _volumeIconMute;
            return;
        }
        _icon.sprite = _volumeIcon;
    }
}

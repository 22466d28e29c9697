/*
 * Switches the image between a dimmed colour and its starting colour every Time seconds while
 * Enable is set. Once Enable is cleared, the image returns to its original colour within one
 * half-cycle and stays there.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Image))]
public class ImageBlinking : MonoBehaviour
{
    [SerializeField] private Color _dimmedColor = new Color (0.5f, 0.5f, 0.5f);

    [SerializeField]
    public float Time = 0.5f;
    [SerializeField]
    public bool Enable;

    Image _image;
    Color _originalColor;
    void Start()
    {
        _image = GetComponent<Image>();
        _originalColor = _image.color;
        StartCoroutine(nameof(Blincking));
    }

    IEnumerator Blincking()
    {
        while (true)
        {
            if (Enable)
            {
                _image.color = _dimmedColor;
            }
            yield return new WaitForSeconds(Time);
            // Restores the colour only when it is still dimmed, so a colour set elsewhere in the
            // meantime is not overwritten.
            if(_image.color == _dimmedColor)
            {
                _image.color = _originalColor;
            }
            yield return new WaitForSeconds(Time);
        }
    }
}

/*
 * Shows the assigned mask image, fades its alpha from opaque toward transparent in small steps,
 * and then destroys the mask object.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class AutoFadeOut : MonoBehaviour
{
    [SerializeField]
    private Image _mask;
    private Color _maskColor;
    private Image _maskImage;

    void Start()
    {
        _mask.gameObject.SetActive(true);
        _maskImage = _mask.GetComponent<Image>();
        _maskColor = _maskImage.color;
        StartCoroutine(nameof(ModuleFadeIn));
    }

    IEnumerator ModuleFadeIn()
    {
        yield return new WaitForEndOfFrame();
        // Alpha goes 1.00, 0.98, … 0.02 over 50 steps, each waiting at least 0.01 seconds; the
        // loop stops before zero, and destroying the mask removes the last faint step.
        for (int i = 100; i > 0; i -= 2)
        {
            _maskColor.a = i * 0.01f;
            _maskImage.color = _maskColor;

            yield return new WaitForSeconds(0.01f);
        }

        Destroy(_mask.gameObject);
    }
}

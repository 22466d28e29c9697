/*
 * Highlights a UI button while the pointer is over it and, after a half-second hover, spawns a
 * tooltip prefab from Resources on the root canvas near the entry point. Leaving the button or
 * disabling it restores the stored colour, stops the pending coroutine and destroys any tooltip.
 */
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class ButtonTools : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
    [SerializeField] private string _tooltipMessage;
    [SerializeField] private float _padding = 20;
    [SerializeField] private Color _highlightColor = new Color(1, 1, 1, 1);

    private Color _originalColor;
    private GameObject _tooltip;
    private Vector2 _enterPosition;
    private GameObject _originObject;

    private void Start()
    {
        // Exit and disable restore the colour captured here, so a colour set on the image later is
        // undone on the next exit.
        _originalColor = gameObject.GetComponent<Image>().color;
        _originObject = gameObject;
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        gameObject.GetComponent<Image>().color = _highlightColor;

        _enterPosition = eventData.position;
        // The tooltip only starts when the raycast hits this object itself, not a child of it.
        if (eventData.pointerCurrentRaycast.gameObject == _originObject)
            StartCoroutine(nameof(DisplayToolTip));
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        gameObject.GetComponent<Image>().color = _originalColor;
        HideToolTip();
    }

    IEnumerator DisplayToolTip()
    {
        var rootCanvas = gameObject.GetComponentInParent<Canvas>().rootCanvas;
        var rectTransformRootCanvas = rootCanvas.GetComponent<RectTransform>();
        Vector2 tooltipPosition = new Vector2();
        // The result is relative to the root canvas pivot; a null camera suits a Screen Space
        // Overlay canvas.
        RectTransformUtility.ScreenPointToLocalPointInRectangle(rectTransformRootCanvas, _enterPosition, null, out tooltipPosition);

        // Moves the origin from a centred pivot to the bottom-left corner: on a 1920×1080 canvas,
        // the local point (-960, -540) becomes (0, 0).
        tooltipPosition += new Vector2(rectTransformRootCanvas.rect.width / 2, rectTransformRootCanvas.rect.height / 2);


        yield return new WaitForSeconds(0.5f);
        _tooltip = Instantiate(Resources.Load("UI/Tooltip"), rootCanvas.transform) as GameObject;
        // Match position and text with tooltip parameters
        _tooltip.GetComponentInChildren<TextMeshProUGUI>().text = _tooltipMessage;

        float width = _tooltip.GetComponentInChildren<TextMeshProUGUI>().GetPreferredValues(_tooltipMessage).x;
        float height = _tooltip.GetComponentInChildren<TextMeshProUGUI>().GetPreferredValues(_tooltipMessage).y;

        // Flips the tooltip to the pointer's left if it would pass the right edge; canvas 1920, x
        // 1800, width 200, padding 20 gives 2020 > 1920, so x becomes 1580.
        if (tooltipPosition.x + width + _padding > rectTransformRootCanvas.rect.width)
        {
            tooltipPosition.x = tooltipPosition.x - width - _padding;
        }
        else
        {
            tooltipPosition.x = tooltipPosition.x + _padding;
        }

        // The tooltip normally sits below the pointer, but if its bottom would fall under zero it
        // is shifted up by the padding instead.
        if (tooltipPosition.y - height - _padding < 0)
        {
            tooltipPosition.y = tooltipPosition.y + _padding;
        }
        else
        {
            tooltipPosition.y = tooltipPosition.y - _padding;
        }

        _tooltip.GetComponent<RectTransform>().anchoredPosition = tooltipPosition;
        yield return null;
    }

    void HideToolTip()
    {
        // Stopping coroutines cancels a tooltip still in its half-second wait, so none appears
        // after the pointer has left.
        StopAllCoroutines();
        Destroy(_tooltip);
    }

    void OnDisable()
    {
        gameObject.GetComponent<Image>().color = _originalColor;
        HideToolTip();
    }
}

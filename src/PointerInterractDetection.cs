/*
 * PointerInteraction is true from a pointer press or drag until release or drag end. Leaving the
 * object clears it only when no drag is in progress, so a drag outside the object keeps it set.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class PointerInterractDetection : MonoBehaviour, IPointerDownHandler, IPointerExitHandler, IDragHandler, IEndDragHandler, IPointerUpHandler 
{
    /// <summary>
    /// Set during a drag so that exit events do not clear the flag.
    /// </summary>
    bool _drag;
    public bool PointerInteraction { get; set; }

    private void Start()
    {
        PointerInteraction = false;
    }
    public void OnPointerDown(PointerEventData eventData)
    {
        PointerInteraction = true;
    }
    public void OnPointerUp(PointerEventData eventData)
    {
        PointerInteraction = false;
    }
    public void OnPointerExit(PointerEventData eventData)
    {
        if(_drag == false)
            PointerInteraction = false;
    }
    public void OnDrag(PointerEventData eventData)
    {
        _drag = true;
        PointerInteraction = true;
    }

    public void OnEndDrag(PointerEventData eventData)
    {
        _drag = false;
        PointerInteraction = false;
    }
}

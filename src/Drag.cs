/*
 * Moves its RectTransform by pointer drag deltas converted from screen pixels to root-canvas
 * units, only along the axes enabled in the inspector. Any step that would cross an enabled min or
 * max limit is rejected. It raises DragEvent at drag begin, for each applied move with the new
 * anchored position, and at drag end.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using static Drag;

public class Drag : MonoBehaviour, IDragHandler, IBeginDragHandler, IEndDragHandler
{
    [SerializeField] private bool _horizontal;
    [SerializeField] private bool _vertical;

    /// <summary>
    /// Holds the last applied step in canvas units; a rejected step leaves it unchanged.
    /// </summary>
    public float DeltaX { get; internal set; }
    public float DeltaY { get; internal set; }

    /// <summary>
    /// Each limit applies only while its Enable flag is true, and it is compared against
    /// localPosition.
    /// </summary>
    public bool LimitXmaxEnable { get; set; }
    public float LimitXmax { get; set; }

    public bool LimitYmaxEnable { get; set; }
    public float LimitYmax { get; set; }

    public bool LimitXminEnable { get; set; }
    public float LimitXmin { get; set; }

    public bool LimitYminEnable { get; set; }
    public float LimitYmin { get; set; }

    private RectTransform _rectTransform;
    private Vector2 _canvasScaleFactor;

    public event EventHandler<DragEventArgs> DragEvent;

    protected virtual void OnDragEvent(DragEventArgs args)
    {
        if (DragEvent != null)
            DragEvent(this, args);
    }

    void Start()
    {
        _rectTransform = gameObject.GetComponent<RectTransform>();
    }

    public void OnDrag(PointerEventData eventData)
    {
        var rootCanvas = gameObject.GetComponentInParent<Canvas>().rootCanvas;
        if (!rootCanvas)
            return;

        var rectTransformRootCanvas = rootCanvas.GetComponent<RectTransform>();
        // The factor is canvas size over display rendering size: a 1920-wide canvas on a
        // 3840-pixel display gives 0.5, so a 100-pixel drag moves 50 units. A disabled axis gets
        // factor 0 and never moves.
        var displayRootCanvas = Display.displays[rootCanvas.targetDisplay];
        _canvasScaleFactor = new Vector2(_horizontal ? rectTransformRootCanvas.sizeDelta.x / displayRootCanvas.renderingWidth : 0,
            _vertical ? rectTransformRootCanvas.sizeDelta.y / displayRootCanvas.renderingHeight : 0
        );

        // Compute delta
        Vector2 delta = new Vector2(eventData.delta.x * _canvasScaleFactor.x, eventData.delta.y * _canvasScaleFactor.y);

        // Compute future object position
        var futurPos = _rectTransform.localPosition + (Vector3)delta;
        // Check limits
        if (LimitXminEnable && futurPos.x < LimitXmin) return;
        // A step that breaks any limit is dropped on both axes instead of being clamped, so a fast
        // drag can stop short of a limit.
        if (LimitXmaxEnable && futurPos.x > LimitXmax) return;
        if (LimitYminEnable && futurPos.y < LimitYmin) return;
        if (LimitYmaxEnable && futurPos.y > LimitYmax) return;

        // Set new position
        DeltaX = delta.x;
        DeltaY = delta.y;
        _rectTransform.anchoredPosition += delta;

        OnDragEvent(new DragEventArgs(DragEventArgs.DragEventTypes.Drag, _rectTransform.anchoredPosition));
    }

    public void OnBeginDrag(PointerEventData eventData)
    {
        OnDragEvent(new DragEventArgs(DragEventArgs.DragEventTypes.BeginDrag));
    }

    public void OnEndDrag(PointerEventData eventData)
    {
        OnDragEvent(new DragEventArgs(DragEventArgs.DragEventTypes.EndDrag));
    }

    /// <summary>
    /// Holds the event kind and, only for Drag events, the anchored position after the move; begin
    /// and end leave the position at zero.
    /// </summary>
    public class DragEventArgs : EventArgs
    {
        public DragEventTypes DragEventType;
        public enum DragEventTypes { BeginDrag, Drag, EndDrag, };
        public Vector2 AnchoredPosition;

        public DragEventArgs(DragEventTypes dragEventTypes)
        {
            DragEventType = dragEventTypes;
        }
        public DragEventArgs(DragEventTypes dragEventTypes, Vector2 anchoredPosition)
        {
            DragEventType = dragEventTypes;
            AnchoredPosition = anchoredPosition;
        }
    }
}

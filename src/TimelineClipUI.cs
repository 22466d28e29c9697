/*
 * Drives one clip block on a timeline strip, whose pixel width is the clip's Out minus In times
 * the timeline's pixels-per-second scale, and whose edits come from three Drag components: the
 * left handle, the right handle and the body. Init must run first, because it stores the timeline,
 * clip data and RectTransform that the later methods use, and it subscribes to the timeline's
 * events. Start then hooks up the toggle and the three Drag events. A handle drag resizes the
 * block, writes the new In or Out back into the clip data within the media's range, and recomputes
 * the handle limits. A body drag reorders the clip among the timeline's children, and every change
 * is reported through ClipEvent.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using TMPro;
using UnityEngine.UI;

public class TimelineClipUI : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler
{
    [SerializeField] private Drag _leftHandleDrag;
    [SerializeField] private Drag _rightHandleDrag;
    [SerializeField] private Drag _bodyDrag;
    [SerializeField] private TMP_Text _textClipName;

    public event Action<Vector2> OnDragEvent;


    private TimelineUI _timelineUI;
    private RectTransform _clipRectTransform;
    private RectTransform _leftHandleRecTransform;
    private RectTransform _rightHandleRecTransform;
    /// <summary>
    /// Slot the clip held among the timeline's children when a body drag began; both marks are
    /// first placed at this slot.
    /// </summary>
    private int            _origineSiblingIndex;
    /// <summary>
    /// The two marks exist only during a body drag: the origin mark keeps the vacated slot and its
    /// width, and the insert mark shows where the clip will land.
    /// </summary>
    private GameObject     _originMark;
    private GameObject     _insertMark;
    private RectTransform  _timelineRectTransform;

    /// <summary>
    /// Pixels per second, used to convert between clip durations and block widths.
    /// </summary>
    private float          _scale;

    #region pointer event
    public void OnBeginDrag(PointerEventData eventData)
    {
       
    }

    /// <summary>
    /// Forwards the raw pointer delta of each drag step to OnDragEvent listeners; the begin and end
    /// callbacks do nothing.
    /// </summary>
    public void OnDrag(PointerEventData eventData)
    {
        OnDragEvent?.Invoke(eventData.delta);
    }

    public void OnEndDrag(PointerEventData eventData)
    {
        
    }
    #endregion

    public VideoRack.ClipData Clip { get; internal set; }
    public Toggle ToggleClip { get; set; }

    /// <summary>
    /// Which fields are filled depends on the constructor: EndEdit carries only the type, Moved
    /// carries the clip id and new sibling index, and EditIn and EditOut carry the clip id and the
    /// new In or Out in seconds.
    /// </summary>
    public class ClipEventArgs : EventArgs
    {
        public enum ClipEventTypes
        {
            Moved,
            EditIn,
            EditOut,
            EndEdit,
        }

        public ClipEventTypes ClipEventType { get; set; }
        public int ClipId { get; set; }
        public int NewIndex { get; set; }
        public float NewPosition { get; set; }

        public ClipEventArgs(ClipEventTypes clipEventTypes)
        {
            ClipEventType = clipEventTypes;
        }

        public ClipEventArgs(ClipEventTypes clipEventTypes, int clipId, int newIndex)
        {
            ClipEventType = clipEventTypes;
            ClipId = clipId;
            NewIndex = newIndex;
        }

        public ClipEventArgs(ClipEventTypes clipEventTypes, int clipId, float newPosition)
        {
            ClipEventType = clipEventTypes;
            ClipId = clipId;
            NewPosition = newPosition;
        }
    }

    public event EventHandler<ClipEventArgs> ClipEvent;
    protected virtual void OnClipEvent(ClipEventArgs args)
    {
        ClipEvent?.Invoke(this, args);
    }

    private void Start()
    {
        ToggleClip = GetComponent<Toggle>();
        ToggleClip.onValueChanged.AddListener((bool value) =>
        {
            // Only a toggle turning on updates the timeline's selection; turning off leaves
            // ClipSelectedId as it was.
            if (value)
            {
                _timelineUI.ClipSelectedId = Clip.Id;
            }
        });

        _leftHandleRecTransform = _leftHandleDrag.GetComponent<RectTransform>();
        _rightHandleRecTransform = _rightHandleDrag.GetComponent<RectTransform>();

        _leftHandleDrag.DragEvent += OnLeftHandleDragEvent;
        _rightHandleDrag.DragEvent += OnRightHandleDragEvent;
        _bodyDrag.DragEvent += OnBodyDragEvent;
    }

    public void Init(TimelineUI timelineUI, VideoRack.ClipData clip, float scale, RectTransform timelineRectTransform)
    {
        _timelineUI = timelineUI;
        Clip = clip;
        _scale = scale;
        _timelineRectTransform = timelineRectTransform;

        _textClipName.SetText("Clip " + clip.Id);

        _clipRectTransform = GetComponent<RectTransform>();

        // Both handles are bounded on both sides: the inner bounds are fixed here, and the outer
        // bounds come from SetDragLimits and follow the media range.
        _leftHandleDrag.LimitXmaxEnable = true;
        _leftHandleDrag.LimitXminEnable = true;
        _rightHandleDrag.LimitXmaxEnable = true;
        _rightHandleDrag.LimitXminEnable = true;

        _leftHandleDrag.LimitXmax = -25; // minimum clip width
        _rightHandleDrag.LimitXmin = +25; // minimum clip width

        // SetScale sizes the block from the clip's In and Out and sets the outer limits, so the
        // clip data and RectTransform must be assigned before this call.
        SetScale(_scale);
        _textClipName.SetText(clip.Name);

        _timelineUI.TimelineEvent += OnTimelineEvent;
    }

    /// <summary>
    /// With a centre pivot, shrinking the width by delta while moving the centre by half of delta
    /// keeps the right edge fixed. Example: width 200 and delta -10 give width 210 and a centre 5
    /// px further left, so the left edge moves 10 px left.
    /// </summary>
    private void DragLeftHandle(float delta)
    {
        float x = _clipRectTransform.anchoredPosition.x + delta / 2;
        float grow = _clipRectTransform.sizeDelta.x - delta;
        
        _clipRectTransform.anchoredPosition = new Vector2(x, _clipRectTransform.anchoredPosition.y);
        _clipRectTransform.sizeDelta = new Vector2(grow, _clipRectTransform.sizeDelta.y);
        // The layout is rebuilt at once, so the timeline's children take the new width within this
        // drag step.
        LayoutRebuilder.ForceRebuildLayoutImmediate(_timelineRectTransform);

        // Width in pixels divided by pixels-per-second gives seconds, so with scale 2 a 190 px
        // clip is 95 s and In becomes Out - 95.
        var newDuration = grow / _scale;
        Clip.In = Clip.Out - newDuration;

        if (Clip.In < Clip.Media.StartTime)
        {
            Clip.In = Clip.Media.StartTime;
        }

        // keep handle at extrimity of clip
        _leftHandleRecTransform.anchoredPosition = new Vector2(0, _leftHandleRecTransform.anchoredPosition.y);
        _rightHandleRecTransform.anchoredPosition = new Vector2(0, _rightHandleRecTransform.anchoredPosition.y);

        // The limits are recomputed after every step because they depend on the In and Out just
        // written.
        SetDragLimits();
    }

    /// <summary>
    /// Mirrors the left-handle case: the width grows by delta and the centre moves by half of it,
    /// so the left edge stays put. Example at scale 2: a 210 px block gives Out = In + 105 s,
    /// capped at the media's end.
    /// </summary>
    private void DragRightHandle(float delta)
    {
        float x = _clipRectTransform.anchoredPosition.x + delta / 2;
        float grow = _clipRectTransform.sizeDelta.x + delta;

        _clipRectTransform.anchoredPosition = new Vector2(x, _clipRectTransform.anchoredPosition.y);
        _clipRectTransform.sizeDelta = new Vector2(grow, _clipRectTransform.sizeDelta.y);
        LayoutRebuilder.ForceRebuildLayoutImmediate(_timelineRectTransform);

        var newDuration = grow / _scale;
        Clip.Out = newDuration + Clip.In;

        var mediaEndTime = Clip.Media.StartTime + Clip.Media.Duration;
        if (Clip.Out > mediaEndTime)
        {
            Clip.Out = mediaEndTime;
        }

        // keep handle at extrimity of clip
        _leftHandleRecTransform.anchoredPosition = new Vector2(0, _leftHandleRecTransform.anchoredPosition.y);
        _rightHandleRecTransform.anchoredPosition = new Vector2(0, _rightHandleRecTransform.anchoredPosition.y);

        SetDragLimits();
    }

    /// <summary>
    /// Called from Init and on every timeline scale change. Example: In 10 s, Out 60 s and scale 4
    /// give a block 200 px wide.
    /// </summary>
    public void SetScale(float scale)
    {
        _scale = scale;
        _clipRectTransform.sizeDelta = new Vector2((Clip.Out - Clip.In) * _scale, _clipRectTransform.sizeDelta.y);

        SetDragLimits();
    }

    private void SetDragLimits()
    {
        // Limits are half the reachable span in pixels because the centre moves by only half the
        // handle delta. Example: Out - StartTime = 100 s at scale 2 gives a left limit of
        // -100.
        _leftHandleDrag.LimitXmin = -((Clip.Out - Clip.Media.StartTime) * _scale) / 2;

        var mediaEndTime = Clip.Media.StartTime + Clip.Media.Duration;
        // Example: media end 120 s, In 20 s and scale 2 give a right limit of 100.
        _rightHandleDrag.LimitXmax = ((mediaEndTime - Clip.In) * _scale) / 2;
    }

    #region event handlers

    public void OnBodyDragEvent(object o, Drag.DragEventArgs arg)
    {
        switch (arg.DragEventType)
        {
            case Drag.DragEventArgs.DragEventTypes.BeginDrag:
                // memorize origine siblingIndex
                _origineSiblingIndex = transform.GetSiblingIndex();

                // put clip to superior hierarchy to avoid croping clip by parent
                transform.SetParent(GetComponentInParent<Canvas>().rootCanvas.transform, true);

                // instanciate a origin mark
                _originMark = Instantiate(Resources.Load("TimelineEditor/OriginMark"), _timelineRectTransform.transform) as GameObject;
                // The origin mark takes the vacated slot and the clip's width, so that slot keeps
                // its size while the clip is away.
                _originMark.transform.SetSiblingIndex(_origineSiblingIndex);
                _originMark.GetComponent<RectTransform>().sizeDelta = GetComponent<RectTransform>().sizeDelta;

                // instanciate an insert mark
                _insertMark = Instantiate(Resources.Load("TimelineEditor/InsertMark"), _timelineRectTransform.transform) as GameObject;
                // Because it is set to the same index after the origin mark, the insert mark ends
                // up just before it, at the original slot.
                _insertMark.transform.SetSiblingIndex(_origineSiblingIndex);

                // render clip over UI
                GetComponent<Canvas>().overrideSorting = true;
                break;

            case Drag.DragEventArgs.DragEventTypes.Drag:
                // Keeps the dragged clip last under the root canvas, so it draws after its
                // siblings there.
                transform.SetAsLastSibling();

                int detectionForMove = 20; // pixel
                int detectionForInserting = 60; // pixel

                foreach (var clipUI in _timelineUI.Clips)
                {
                    // Clips are centre-pivoted: the left edge is half a width before the position.
                    var xPos = clipUI.gameObject.transform.position.x - clipUI.GetComponent<RectTransform>().sizeDelta.x / 2;
                    var xWidth = clipUI.GetComponent<RectTransform>().sizeDelta.x;

                    var thisPos = transform.position.x;
                    // The insert mark's own slot is not counted when it sits before the clip.
                    var clipIndex = clipUI.transform.GetSiblingIndex() - (_insertMark.transform.GetSiblingIndex() < clipUI.transform.GetSiblingIndex() ? 1 : 0);

                    // A target (not the dragged clip itself) is tested only when the pointer is
                    // more than 20 px inside a clip; within 60 px of a clip's left or right edge
                    // the insert mark moves before or after that clip, and the middle band changes
                    // nothing.
                    if (clipUI != this && (thisPos > xPos + detectionForMove) && (thisPos < xPos + xWidth - detectionForMove))
                    {
                        // Example: for a clip whose left edge is at 300 and whose width is 200,
                        // only pointer x between 320 and 480 is tested. Below 360 the mark goes
                        // before that clip, and above 440 it goes after it.
                        if (thisPos < (xPos + detectionForInserting))
                        {
                            _insertMark.transform.SetSiblingIndex(clipIndex);
                        }
                        if (thisPos > xPos + xWidth - detectionForInserting)
                        {
                            _insertMark.transform.SetSiblingIndex(clipIndex + 1);
                        }
                    }
                }
                break;

            case Drag.DragEventArgs.DragEventTypes.EndDrag:
                // Undoes the sorting override set at drag start, so the clip draws in normal order
                // again.
                GetComponent<Canvas>().overrideSorting = false;

                transform.SetParent(_timelineRectTransform.transform);
                // The clip takes the insert mark's slot. The index reported below is read while
                // both marks are still children of the timeline, since Destroy takes effect only
                // at the end of the frame.
                transform.SetSiblingIndex(_insertMark.transform.GetSiblingIndex());
                OnClipEvent(new ClipEventArgs(ClipEventArgs.ClipEventTypes.Moved, Clip.Id, transform.GetSiblingIndex()));

                Destroy(_originMark);
                Destroy(_insertMark);
                break;

            default:
                break;
        }
    }

    public void OnLeftHandleDragEvent(object o, Drag.DragEventArgs arg)
    {
        switch (arg.DragEventType)
        {
            // Each step uses the handle's own DeltaX and reports the In value after the
            // media-start clamp. EndEdit is sent only when the drag ends.
            case Drag.DragEventArgs.DragEventTypes.Drag:
                DragLeftHandle(((Drag)o).DeltaX);
                OnClipEvent(new ClipEventArgs(ClipEventArgs.ClipEventTypes.EditIn, Clip.Id, Clip.In));
                break;

            case Drag.DragEventArgs.DragEventTypes.BeginDrag:
                break;

            case Drag.DragEventArgs.DragEventTypes.EndDrag:
                OnClipEvent(new ClipEventArgs(ClipEventArgs.ClipEventTypes.EndEdit));
                break;

            default:
                break;
        }
    }

    public void OnRightHandleDragEvent(object o, Drag.DragEventArgs arg)
    {
        switch (arg.DragEventType)
        {
            // Each step reports the Out value after the media-end cap, and ending the drag sends
            // EndEdit as on the left handle.
            case Drag.DragEventArgs.DragEventTypes.Drag:
                DragRightHandle(((Drag)o).DeltaX);
                OnClipEvent(new ClipEventArgs(ClipEventArgs.ClipEventTypes.EditOut, Clip.Id, Clip.Out));
                break;

            case Drag.DragEventArgs.DragEventTypes.BeginDrag:
                break;

            case Drag.DragEventArgs.DragEventTypes.EndDrag:
                OnClipEvent(new ClipEventArgs(ClipEventArgs.ClipEventTypes.EndEdit));
                break;

            default:
                break;
        }
    }

    public void OnTimelineEvent(object o, TimelineUI.TimelineEventArgs arg)
    {
        switch (arg.TimelineEventType)
        {
            case TimelineUI.TimelineEventArgs.TimelineEventTypes.NewClipSelected:
                // SetIsOnWithoutNotify changes the toggle without raising onValueChanged, so this
                // sync does not write ClipSelectedId back to the timeline.
                if (Clip.Id == ((TimelineUI)o).ClipSelectedId)
                {
                    ToggleClip.SetIsOnWithoutNotify(true);
                }
                else
                {
                    ToggleClip.SetIsOnWithoutNotify(false);
                }
                break;

            case TimelineUI.TimelineEventArgs.TimelineEventTypes.ScaleChanged:
                // Resizes the block from the timeline's current scale and leaves the clip's In and
                // Out unchanged.
                SetScale(_timelineUI.Scale);
                break;

            default:
                break;
        }
    }
    #endregion

    private void OnDestroy()
    {
        // Detaches the drag and timeline handlers so their sources no longer call into this
        // destroyed component.
        _leftHandleDrag.DragEvent -= OnLeftHandleDragEvent;
        _rightHandleDrag.DragEvent -= OnRightHandleDragEvent;
        _bodyDrag.DragEvent -= OnBodyDragEvent;
        _timelineUI.TimelineEvent -= OnTimelineEvent;
    }
}

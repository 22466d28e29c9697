/*
 * Timeline editor for one module's media player playlist. Init binds the module data and builds
 * one prefab item per clip, plus a time scale of one cell per minute. Scale turns seconds into
 * timeline units and follows the zoom slider. Split, duplicate and remove change PlayList
 * directly, then rebuild or update the items and raise NewPlaylist on the media player data.
 * Events from clip items select clips, seek to their in or out point, or reorder them. Dragging
 * the play marker scrubs the playlist, and while the marker is held, SetTimelinePosition leaves it
 * where the user put it.
 */
using System.Collections;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using TriLibCore.SFB;
using System.Linq;
using VideoRack;

public class TimelineUI : MonoBehaviour
{
    [SerializeField]
    Transform _timeline;
    [SerializeField]
    Transform _timeScale;
    [SerializeField]
    Slider _sliderScale;
    [SerializeField]
    ToggleGroup _toggleGroupClips;
    [SerializeField]
    Button _buttonSplitClip;
    [SerializeField]
    Button _buttonDuplicateClip;
    [SerializeField]
    Button _buttonRemoveClip;
    [SerializeField]
    RectTransform _playMarker;
    bool _isDragingClip = false;

    /// <summary>
    /// Clip items in the order UpdateTimeline built them. ClearTimeline and RemoveClipSelected
    /// remove entries from this list together with their objects.
    /// </summary>
    public List<TimelineClipUI> Clips { get; internal set; }

    int _clipSelectedId;
    /// <summary>
    /// The setter raises NewClipSelected on every assignment, even when the id does not change.
    /// </summary>
    public int ClipSelectedId 
    {
        get => _clipSelectedId;
        set
        {
            _clipSelectedId = value;
            OnTimelineEvent(new TimelineEventArgs(TimelineEventArgs.TimelineEventTypes.NewClipSelected));
        }
    }

    float _scale;
    /// <summary>
    /// Timeline units per second of media. Positions are multiplied by it, and marker offsets are
    /// divided by it.
    /// </summary>
    public float Scale
    {
        get => _scale;
        set
        {
            _scale = value;
            OnTimelineEvent(new TimelineEventArgs(TimelineEventArgs.TimelineEventTypes.ScaleChanged));
        }
    }

    /// <summary>
    /// Carries only the kind of change. Listeners read the new value from ClipSelectedId or Scale.
    /// </summary>
    public class TimelineEventArgs : EventArgs
    {
        public enum TimelineEventTypes
        {
            NewClipSelected,
            ScaleChanged
        }
        public TimelineEventTypes TimelineEventType { get; set; }
        public TimelineEventArgs(TimelineEventTypes timelineEventType)
        {
            TimelineEventType = timelineEventType;
        }
    }

    public event EventHandler<TimelineEventArgs> TimelineEvent;

    protected virtual void OnTimelineEvent(TimelineEventArgs args)
    {
        TimelineEvent?.Invoke(this, args);
    }

    VideoRack.ModuleData _modulePlayerData;
    GridLayoutGroup _timeScaleGridLayout;
    /// <summary>
    /// Width of one time scale cell at zoom 1, read once in Start. One cell stands for one minute
    /// of playlist.
    /// </summary>
    float _timeScaleCellSize;

    public float Framerate { get; internal set; }

    Drag _playMarkerDrag;
    /// <summary>
    /// True between BeginDrag and EndDrag of the play marker.
    /// </summary>
    bool _scrubbing = false;

    void Start()
    {
        _buttonSplitClip.onClick.AddListener(SplitClip);
        _buttonDuplicateClip.onClick.AddListener(DuplicateClipSelected);
        _buttonRemoveClip.onClick.AddListener(RemoveClipSelected);
        _sliderScale.onValueChanged.AddListener(SetScale);

        Clips = new List<TimelineClipUI>();
        _timeScaleGridLayout = _timeScale.GetComponentInChildren<GridLayoutGroup>();
        _timeScaleCellSize = _timeScaleGridLayout.cellSize.x;
        // Cell width per minute divided by 60 gives units per second. For example, a 120-wide cell
        // at zoom 1 gives a Scale of 2.
        Scale = _sliderScale.value * _timeScaleCellSize / 60;
        // Cells widen with the zoom, so each one still spans one minute at the new Scale.
        _timeScaleGridLayout.cellSize = new Vector2(_timeScaleCellSize * _sliderScale.value, _timeScaleGridLayout.cellSize.y);
        _playMarkerDrag = _playMarker.GetComponent<Drag>();
        _playMarkerDrag.DragEvent += OnPlayMarkerDragEvent;
        foreach (var clip in Clips)
        {
            clip.OnDragEvent += HandleClipDrag;
        }
    }
    public void Init(VideoRack.ModuleData modulePlayerData)
    {
        _modulePlayerData = modulePlayerData;
        // After one second the coroutine sets the zoom slider to 1. If that changes the value, the
        // slider's listener runs SetScale.
        StartCoroutine(ResetScaleAfterDelay());
        UpdateTimeline();
        UpdateTimeScale();
    }
    public void UpdateTimeline()
    {
        // With no module, player or playlist, nothing is drawn and the items stay as they are.
        var playlist = _modulePlayerData?.MediaPlayer?.PlayList;
        if (playlist == null) return;

        var clipIndex = playlist.FindIndex(clip => clip.Id == ClipSelectedId);

        // Full rebuild: every item is dropped, then one is added per clip in playlist order. The
        // selected clip's item is switched on again through ClipSelectedId in AddClipItem.
        ClearTimeline();

        foreach (VideoRack.ClipData clip in playlist)
        {
            AddClipItem(clip);
        }
    }

    void AddClipItem(VideoRack.ClipData clip)
    {
        var clipPrefab = Resources.Load<GameObject>("TimelineEditor/Clip");
        if (clipPrefab == null)
        {
            Debug.LogError("Failed to load clip prefab.");
            return;
        }

        var clipObject = Instantiate(clipPrefab, _timeline);
        if (clipObject == null)
        {
            Debug.LogError("Failed to instantiate clip object.");
            return;
        }

        // All items share one toggle group, so only one shows as selected. The item whose clip
        // matches ClipSelectedId starts switched on.
        if (clipObject.TryGetComponent<Toggle>(out var toggle))
        {
            toggle.group = _toggleGroupClips;
            toggle.isOn = clip.Id == ClipSelectedId;
        }
        else
        {
            Debug.LogError("Toggle component missing on clip prefab.");
        }

        if (clipObject.TryGetComponent<TimelineClipUI>(out var clipUI))
        {
            // Each item is given this timeline, its clip, the current Scale and the timeline's
            // RectTransform. It is added to Clips only when it has a TimelineClipUI.
            clipUI.Init(this, clip, Scale, _timeline.GetComponent<RectTransform>());
            clipUI.ClipEvent += OnClipEvent;
            Clips.Add(clipUI);
            clipUI.OnDragEvent += HandleClipDrag;
        }
        else
        {
            Debug.LogError("TimelineClipUI component missing on clip prefab.");
        }

        clipObject.name = string.Format("Clip {0}", clip.Id);
    }
    void SetScale(float scale)
    {
        // Example: zoom 2 with a 120-wide base cell gives a Scale of 4 units per second and cells
        // 240 wide.
        Scale = scale * (_timeScaleCellSize / 60f);
        _timeScaleGridLayout.cellSize = new Vector2(_timeScaleCellSize * scale, _timeScaleGridLayout.cellSize.y);
        UpdateTimeScale();
    }
    void UpdateTimeScale()
    {
        // Also returns with no player data yet, e.g. a zoom change before Init.
        if (!(_modulePlayerData?.MediaPlayer?.PlaylistDuration > 0)) return;

        ClearTimeScaleElements();

        // Minute cells cover the playlist plus ten extra minutes. For example, 120 s of playlist
        // gives 12 cells.
        var totalMinutes = Mathf.CeilToInt(10 + _modulePlayerData.MediaPlayer.PlaylistDuration / 60);
        for (var i = 0; i < totalMinutes; i++)
        {
            CreateTimeScaleElement(i);
        }

        // Seconds the scale now covers. Update rebuilds the scale once the playlist grows past
        // this.
        _timeScaleDuration = totalMinutes * 60;
    }

    void ClearTimeScaleElements()
    {
        // Destroy takes effect at the end of the frame, so the old elements remain under
        // _timeScale until then.
        foreach (Transform child in _timeScale.transform)
        {
            Destroy(child.gameObject);
        }
    }

    void CreateTimeScaleElement(int index)
    {
        var timeScaleElementInstance = Instantiate(Resources.Load("TimelineEditor/TimeScaleElement"), _timeScale) as GameObject;
        if (timeScaleElementInstance == null)
        {
            Debug.LogWarning("Failed to load TimeScaleElement prefab.");
            return;
        }

        var timeScaleElementUI = timeScaleElementInstance.GetComponent<TimelineScaleElementUI>();

        if (timeScaleElementUI != null)
        {
            timeScaleElementUI.Init(this, index);
        }
        else
        {
            Debug.LogWarning("TimelineScaleElementUI component is missing on the instantiated TimeScaleElement.");
        }
    }

    public void ClearTimeline()
    {
        // Because Destroy is deferred, childCount does not shrink while the loop runs, so every
        // child is reached.
        Clips.Clear();
        for (var i = 0; i < _timeline.childCount; i++)
        {
            Destroy(_timeline.GetChild(i).gameObject);
        }
    }

    void MoveClip(int clipId, int newIndex)
    {
         // newIndex is the slot of the clip the moved one should precede. With A,B,C,D, moving A
         // to 2 gives B,A,C,D, and moving D to 1 gives A,D,B,C. When newIndex equals the current
         // index, nothing changes.
         var clip = _modulePlayerData.MediaPlayer.PlayList.Find(clip => clip.Id == clipId);
        
        var index = _modulePlayerData.MediaPlayer.PlayList.IndexOf(clip);
     
        if (newIndex > index )
        {
            _modulePlayerData.MediaPlayer.PlayList.Insert(newIndex, clip);
            _modulePlayerData.MediaPlayer.PlayList.RemoveAt(index);
        }
        if (newIndex < index)
        {
            _modulePlayerData.MediaPlayer.PlayList.Insert(newIndex, clip);
            _modulePlayerData.MediaPlayer.PlayList.RemoveAt(index+1);
        }
    }

    void SplitClip()
    {
        if (_modulePlayerData?.MediaPlayer?.PlayList == null || _modulePlayerData.MediaPlayer.PlayList.Count == 0)
        {
            return;
        }
        
        // currentPosition counts seconds across the whole playlist. The loop adds up each clip's
        // Out minus In until the running total passes that position.
        var currentPosition = _modulePlayerData.MediaPlayer.currentPosition;
        var clipIndex = -1;
        float accumulatedDuration = 0;

        for (var i = 0; i < _modulePlayerData.MediaPlayer.PlayList.Count; i++)
        {
            var clip = _modulePlayerData.MediaPlayer.PlayList[i];
            var clipDuration = clip.Out - clip.In;

            // Example: clips lasting 10 s and 20 s, position 15. The first clip fails (0+10 is not
            // above 15) and the total becomes 10. The second passes (10+20 > 15), so clip 1 is
            // split 5 s in.
            if (accumulatedDuration + clipDuration > currentPosition)
            {
                clipIndex = i;
                break;
            }
            accumulatedDuration += clipDuration;
        }

        // The position is at or past the end of the playlist, so no clip is split.
        if (clipIndex == -1)
        {
            return;
        }

        var originalClip = _modulePlayerData.MediaPlayer.PlayList[clipIndex];
        var newClip = originalClip.DeepCopy();
        // The new id is one above the highest id in the playlist, which keeps ids distinct.
        newClip.Id = (_modulePlayerData.MediaPlayer.PlayList.Max<ClipData>(clip => clip.Id)) + 1;
        newClip.Name += " - copy";

        var splitTime = currentPosition - accumulatedDuration;
        // Example: In 2, Out 22, split 5. The original becomes 2–7, and the copy keeps Out 22 and
        // starts at 7.
        originalClip.Out = originalClip.In + splitTime;
        newClip.In += splitTime;

        // The second half is placed right after the first before the items are rebuilt.
        _modulePlayerData.MediaPlayer.PlayList.Insert(clipIndex + 1, newClip);

        UpdateTimeline();
        _modulePlayerData.MediaPlayer.OnMediaPlayerDataEvent(new MediaPlayerData.MediaPlayerDataEventArgs(MediaPlayerData.MediaPlayerDataEventType.NewPlaylist));
    }

    void RemoveClipSelected()
    {
        // Only the matching clip and its item are removed. The other items are kept, not rebuilt.
        var clip = _modulePlayerData.MediaPlayer.PlayList.Find(clip => clip.Id == ClipSelectedId);

        if (clip == null)
        {
            Debug.LogWarning(string.Format("Clip with ID {0} not found in playlist.", ClipSelectedId));
            return;
        }

        _modulePlayerData.MediaPlayer.PlayList.Remove(clip);
        Debug.Log(string.Format("Removed clip with ID {0} from playlist.", ClipSelectedId));

        var clipUI = Clips.Find(timelineClipUI => timelineClipUI.Clip.Id == ClipSelectedId);
        if (clipUI != null)
        {
            Destroy(clipUI.gameObject);
            Clips.Remove(clipUI);
            Debug.Log(string.Format("Removed UI element for clip with ID {0}.", ClipSelectedId));
        }
        else
        {
            Debug.LogWarning(string.Format("UI element for clip with ID {0} not found.", ClipSelectedId));
        }

        _modulePlayerData.MediaPlayer.OnMediaPlayerDataEvent(new MediaPlayerData.MediaPlayerDataEventArgs(MediaPlayerData.MediaPlayerDataEventType.NewPlaylist));
    }

    void DuplicateClipSelected()
    {
        var clip = _modulePlayerData.MediaPlayer.PlayList.FirstOrDefault(clip => clip.Id == ClipSelectedId);
        if (clip == null) return;

        var newClip = clip.DeepCopy();
        newClip.Id = _modulePlayerData.MediaPlayer.PlayList.Max<ClipData>(clip => clip.Id) + 1;
        newClip.Name += " - copy";
        var index = _modulePlayerData.MediaPlayer.PlayList.IndexOf(clip);
        // The copy goes directly after its source clip.
        _modulePlayerData.MediaPlayer.PlayList.Insert(index + 1, newClip);

        // Set before the rebuild, which builds the new items with it: they can't take the event yet.
        ClipSelectedId = newClip.Id;
        UpdateTimeline();
        _modulePlayerData.MediaPlayer.OnMediaPlayerDataEvent(new MediaPlayerData.MediaPlayerDataEventArgs(MediaPlayerData.MediaPlayerDataEventType.NewPlaylist));
    }

    public void SetTimelinePosition(float position)
    {
        if (_scrubbing) return;
        // Marker x is seconds times Scale. For example, 30 s at a Scale of 2 puts the marker at
        // 60.
        _playMarker.anchoredPosition = new Vector2(position * Scale, _playMarker.anchoredPosition.y);

    }

    public void SetPlaylistPosition(float position)
    {
        // The position goes to the media player UI and to the Hyperdeck remote. Each is skipped
        // when it is null.
        _modulePlayerData?.ModuleUI?.MediaPlayerUI?.MediaPlayer.SetPlaylistPosition(position);
        _modulePlayerData?.ModuleUI?.HyperdeckRemoteUI?.SetPlaylistPosition(position);
    }

    public void OnClipEvent(object o, TimelineClipUI.ClipEventArgs arg)
    {
        switch (arg.ClipEventType)
        {
            case TimelineClipUI.ClipEventArgs.ClipEventTypes.EditIn:
                ClipSelectedId = arg.ClipId;
                // EditIn and EditOut select the clip and move the player to its in or out point,
                // then announce the playlist change.
                _modulePlayerData.ModuleUI.MediaPlayerUI.MediaPlayer.GotoClipIn(arg.ClipId);
                _modulePlayerData.MediaPlayer.OnMediaPlayerDataEvent(new MediaPlayerData.MediaPlayerDataEventArgs(MediaPlayerData.MediaPlayerDataEventType.NewPlaylist));

                break;
                
            case TimelineClipUI.ClipEventArgs.ClipEventTypes.EditOut:
                ClipSelectedId = arg.ClipId;
                _modulePlayerData.ModuleUI.MediaPlayerUI.MediaPlayer.GotoClipOut(arg.ClipId);
                _modulePlayerData.MediaPlayer.OnMediaPlayerDataEvent(new MediaPlayerData.MediaPlayerDataEventArgs(MediaPlayerData.MediaPlayerDataEventType.NewPlaylist));

                break;

            case TimelineClipUI.ClipEventArgs.ClipEventTypes.EndEdit:
                _modulePlayerData.MediaPlayer.OnMediaPlayerDataEvent(new MediaPlayerData.MediaPlayerDataEventArgs(MediaPlayerData.MediaPlayerDataEventType.NewPlaylist));
                break;
            // The clip is reordered in the data only. The items are not rebuilt here.
            case TimelineClipUI.ClipEventArgs.ClipEventTypes.Moved:
                MoveClip(arg.ClipId, arg.NewIndex);
                _modulePlayerData.MediaPlayer.OnMediaPlayerDataEvent(new MediaPlayerData.MediaPlayerDataEventArgs(MediaPlayerData.MediaPlayerDataEventType.NewPlaylist));

                break;

        }
    }

      void OnPlayMarkerDragEvent(object o, Drag.DragEventArgs arg)
    {
        switch (arg.DragEventType)
        {
            case Drag.DragEventArgs.DragEventTypes.BeginDrag:
                // While this is set, playback updates through SetTimelinePosition leave the marker
                // where the user drags it.
                _scrubbing = true;
                break;
            case Drag.DragEventArgs.DragEventTypes.Drag:
                // The inverse of SetTimelinePosition. For example, x 60 at a Scale of 2 seeks to
                // 30 s.
                SetPlaylistPosition(arg.AnchoredPosition.x / Scale);
                break;
            case Drag.DragEventArgs.DragEventTypes.EndDrag:
                _scrubbing = false;
                break;
        }
    }

    float _timeScaleDuration;
    private float edgeHoldTime;
    private const float holdThreshold = 0.2f;

    void Update()
    {
        if (!(_modulePlayerData?.MediaPlayer?.PlaylistDuration > 0)) return;
        {
            // Rebuilds the scale once the playlist is longer than the seconds the scale covers.
            if (_timeScaleDuration < _modulePlayerData.MediaPlayer.PlaylistDuration)
            {
                UpdateTimeScale();
            }

            var canvas = gameObject.GetComponentInParent<Canvas>().rootCanvas;

            var canvasRectTransform = canvas.GetComponent<RectTransform>();
            Display display = Display.displays[canvas.targetDisplay];

            float canvasScaleFactor = canvasRectTransform.sizeDelta.x / display.renderingWidth;
            ScrollRect scrollRect = GetComponentInChildren<ScrollRect>();
            var contentPosition = _playMarker.position;
            var viewRect = scrollRect.viewport.rect;

            var viewPositionMax = canvasRectTransform.sizeDelta.x/2 + viewRect.x + viewRect.width;
        }
    }

    IEnumerator ResetScaleAfterDelay()
    {
        yield return new WaitForSeconds(1);
        // Resets the zoom to 1, which also resets Scale and the cell width through the slider
        // listener.
        _sliderScale.value = 1f;
        ResetScaleAfterDelay();
    }
    private void HandleClipDrag(Vector2 dragDelta)
    {
        var canvas = gameObject.GetComponentInParent<Canvas>().rootCanvas;

        var canvasRectTransform = canvas.GetComponent<RectTransform>();
        Display display = Display.displays[canvas.targetDisplay];

        float canvasScaleFactor = canvasRectTransform.sizeDelta.x / display.renderingWidth;
        ScrollRect scrollRect = GetComponentInChildren<ScrollRect>();
        RectTransform contentRectTransform = scrollRect.content;
        RectTransform viewportRectTransform = scrollRect.viewport;

        var contentPosition = contentRectTransform.position;
        var timelinePosition = contentRectTransform.position;
        var contentWidth = contentRectTransform.rect.width;
        var viewRect = viewportRectTransform.rect;

        var viewPositionMax = canvasRectTransform.sizeDelta.x / 2 + viewRect.x + viewRect.width;

        // Drag direction picks the scroll direction. Dragging right passes -1, which moves the
        // content left and shows later parts of the timeline.
        if (dragDelta.x > 0f) // Dragging to the right (towards the end of the timeline)
        {
            ScrollTimeline(-1f);
        }
        else if (dragDelta.x < 0f) // Dragging to the left (towards the start of the timeline)
        {
            ScrollTimeline(1f);
        }
    }


    private void ScrollTimeline(float direction)
    {
        ScrollRect scrollRect = GetComponentInChildren<ScrollRect>();
        float scrollSpeed = 500f;
        Vector2 contentPosition = scrollRect.content.anchoredPosition;
        // The move is 500 units per second times the frame time, so the speed does not depend on
        // frame rate. For example, one call at 50 fps moves 10 units.
        contentPosition.x += direction * scrollSpeed * Time.deltaTime;
        scrollRect.content.anchoredPosition = contentPosition;
    }
    private void OnDestroy()
    {
        // Unsubscribes from the marker's Drag events, so the handler is no longer called once the
        // timeline is destroyed.
        _playMarkerDrag.DragEvent -= OnPlayMarkerDragEvent;
    }
}

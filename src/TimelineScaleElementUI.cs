/*
 * Labels one ruler segment of the timeline, switches its level of detail, and turns clicks on it
 * into playback positions. Init, called with the segment index, writes the minute label and the
 * ten-second labels. Update shows the ten-second labels only while the segment is wider than
 * sizeMin10Seconds, and shows the minute label otherwise. A click from ClickCountDetector is
 * converted from screen pixels to timeline seconds and passed to the timeline.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class TimelineScaleElementUI : MonoBehaviour
{
    [SerializeField] private Transform  _scaleMinute;
    [SerializeField] private Transform  _scale10Seconds;
    /// <summary>
    /// Width in pixels above which the ten-second labels replace the minute label.
    /// </summary>
    [SerializeField] private  float sizeMin10Seconds = 600;

    private TimelineUI _timelineUI;
    private ClickCountDetector _clickCountDetector;
    

    private void Start()
    {
        _clickCountDetector = GetComponent<ClickCountDetector>(); 
        _clickCountDetector.ClickCountDetectorEvent += OnClickEvent;
    }

    public void Init(TimelineUI timelineUI, int index)
    {
        _timelineUI = timelineUI;

        // set minute timecode
        float timeSeconds = index * 60;
        string timecode = VideoUtilities.Timecode.SecondsToTimecode(timeSeconds, 25);

        _scaleMinute.GetComponentInChildren<TMP_Text>().SetText(timecode);

        // set 10th second timecode
        foreach (Transform child in _scale10Seconds.transform)
        {
            // Each child's sibling index counts ten-second steps: segment index 3 starts at 180 s,
            // so the child at index 2 is labelled for 200 s.
            int i = child.GetSiblingIndex();

            float time10Seconds = timeSeconds + i * 10;
            string timecode10Seconds = VideoUtilities.Timecode.SecondsToTimecode(time10Seconds, 25);

            child.GetComponentInChildren<TMP_Text>().SetText(timecode10Seconds);
        }
    }

    private void Update()
    {
        if (GetComponent<RectTransform>().sizeDelta.x > sizeMin10Seconds)
        {
            _scaleMinute.gameObject.SetActive(false);
            _scale10Seconds.gameObject.SetActive(true);
        }
        else
        {
            _scaleMinute.gameObject.SetActive(true);
            _scale10Seconds.gameObject.SetActive(false);
        }
    }

    private void OnClickEvent(object o, ClickCountDetector.ClickCountDetectorEventArgs args)
    {
        switch (args.ClickCountDetectorEventType)
        {
            case ClickCountDetector.ClickCountDetectorEventArgs.ClickCountDetectorEventTypes.Click:
                var rootCanvas = gameObject.GetComponentInParent<Canvas>().rootCanvas;
                var canvaRoot = rootCanvas.GetComponent<RectTransform>();
                var display = Display.displays[rootCanvas.targetDisplay];
                // Converts screen pixels to canvas units: a canvas 1920 units wide on a 3840 px
                // display gives 0.5, so a click at x 1000 is 500 units in.
                var scaleFactor = canvaRoot.sizeDelta.x / display.renderingWidth;
                var clickPositionInTimeline = args.Position.x * scaleFactor;
                
                // Adding the scroll offset and dividing by pixels per second gives seconds: with
                // offset 300 and scale 4, (300 + 500) / 4 = 200 s.
                var offset = Mathf.Abs(_timelineUI.GetComponentInChildren<ScrollRect>().content.anchoredPosition.x);                
                _timelineUI.SetPlaylistPosition((offset + clickPositionInTimeline) / _timelineUI.Scale);
                break;
            default:
                break;
        }
    }
}

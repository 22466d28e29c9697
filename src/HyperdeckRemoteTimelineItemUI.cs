/*
 * One clip row in a remote deck's timeline list. Initialize has to run before Start, because Start
 * subscribes to the remote UI's event through the reference Initialize stores. Turning the row's
 * toggle on sets the remote's selected clip, and a double click sends the deck to this clip. Each
 * remote UI event recolors the row and scrolls to it when its clip is the one playing.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class HyperdeckRemoteTimelineItemUI : MonoBehaviour
{
    [SerializeField]
    public TMP_Text TextId;

    [SerializeField]
    public TMP_Text TextName;

    [SerializeField]
    public TMP_Text TextStart;

    [SerializeField]
    public TMP_Text TextEnd;

    [SerializeField]
    public TMP_Text TextDuration;

    [SerializeField]
    private Color _playingColor;

    [SerializeField]
    private Image _colorItemImage;

    private ScrollViewItemFocus _scrollViewItemFocus;
    private HyperdeckRemoteUI _hyperdeckRemoteUI;
    private int _clipId;
    private Color _originalColor;
    private ClickCountDetector _clickCountDetector;
    private Toggle _toggleTimelineItem;

    private void Awake()
    {
        // Both helpers are added at runtime, so the row prefab does not need to carry them.
        _scrollViewItemFocus = gameObject.AddComponent<ScrollViewItemFocus>();
        _clickCountDetector = gameObject.AddComponent<ClickCountDetector>();
    }

    private void Start()
    {
        _hyperdeckRemoteUI.HyperdeckRemoteUIEvent += OnHyperdeckRemoteUIEvent;
        _clickCountDetector.ClickCountDetectorEvent += OnClickEvent;

        // Captured before any event can recolor the row, so it can be restored later.
        _originalColor = _colorItemImage.color;
    }

    public void Initialize(HyperdeckRemoteUI hyperdeckRemoteUI, int clipId)
    {
        _hyperdeckRemoteUI = hyperdeckRemoteUI;
        _clipId = clipId;

        _toggleTimelineItem = gameObject.GetComponent<Toggle>();
        _toggleTimelineItem.onValueChanged.AddListener((bool value) => 
        {
            if (value)
            {
                // Clip ids start at 1 while the selected index starts at 0, so clip 3 selects
                // index 2; turning the toggle off changes nothing.
                _hyperdeckRemoteUI.ClipSelectedIndex = _clipId - 1;
            }
        });
    }

    public void OnHyperdeckRemoteUIEvent(object sender, System.EventArgs args)
    {
        // Inactive rows are skipped and keep whatever color they had.
        if (gameObject.activeSelf)
        {
            // Focus is cleared first, so only the playing row keeps scrolling into view.
            _scrollViewItemFocus.StopFocus();

            if (_clipId == _hyperdeckRemoteUI.PlayingClipId)
            {
                _colorItemImage.color = _playingColor;
                _scrollViewItemFocus.StartFocus();
            }
            else
            {
                _colorItemImage.color = _originalColor;
            }
        }
    }

    public void OnClickEvent(object sender, ClickCountDetector.ClickCountDetectorEventArgs args)
    {
        if(args.ClickCountDetectorEventType == ClickCountDetector.ClickCountDetectorEventArgs.ClickCountDetectorEventTypes.DoubleClick)
        {
            _hyperdeckRemoteUI.HyperdeckRemote.GotoClip(_clipId);
        }
    }

    private void OnDestroy()
    {
        // Unsubscribing stops the remote UI's event from calling into this destroyed row.
        _hyperdeckRemoteUI.HyperdeckRemoteUIEvent -= OnHyperdeckRemoteUIEvent;
        _clickCountDetector.ClickCountDetectorEvent -= OnClickEvent;
    }
}

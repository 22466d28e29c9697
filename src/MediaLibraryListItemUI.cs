/*
 * Shows one media file as a numbered row in the library's toggle list, and passes selection and
 * double clicks to the owning MediaLibraryUI. The library instantiates the row and calls
 * Initialize at once, so the owner, media and number are set before Start wires the toggle and
 * click listeners.
 */
using TMPro;
using UnityEngine;
using VideoRack;

public class MediaLibraryListItemUI : MonoBehaviour
{
    [SerializeField] TMP_Text _textItemNumber;
    [SerializeField] TMP_Text _textFilename;

    private MediaData _media;
    private MediaLibraryUI _mediaLibraryUI;
    private int _itemNumber;
    private ScrollViewItemFocus _scrollViewItemFocus;
    private ClickCountDetector _clickCountDetector;

    private void Awake()
    {
        _scrollViewItemFocus = gameObject.AddComponent<ScrollViewItemFocus>();
        _clickCountDetector = gameObject.AddComponent<ClickCountDetector>();
    }

    private void Start()
    {
        // onValueChanged also fires when this toggle is switched off, for example by another
        // toggle in its group, so only the on state updates the library's selection.
        gameObject.GetComponent<UnityEngine.UI.Toggle>().onValueChanged.AddListener(delegate
        {
            if (gameObject.GetComponent<UnityEngine.UI.Toggle>().isOn)
            {
                _mediaLibraryUI.MediaSelected = _media;
            }
        });

        _clickCountDetector.ClickCountDetectorEvent += OnClickEvent;
    }

    public void Initialize(MediaLibraryUI mediaLibraryUI, MediaData mediaData, int itemNumber)
    {
        _mediaLibraryUI = mediaLibraryUI;
        _media = mediaData;
        _itemNumber = itemNumber;

        UpdateUI();
    }

    private void UpdateUI()
    {
        _textItemNumber.SetText(_itemNumber.ToString());
        _textFilename.SetText(_media.Filename);
    }

    public void OnClickEvent(object sender, ClickCountDetector.ClickCountDetectorEventArgs args)
    {
        if (args.ClickCountDetectorEventType == ClickCountDetector.ClickCountDetectorEventArgs.ClickCountDetectorEventTypes.DoubleClick)
        {
            // Adds the library's current selection, which is this row's media once its toggle has
            // turned on.
            _mediaLibraryUI.AddSelectedToMediaPlayer();
        }
    }

    private void OnDestroy()
    {
        _clickCountDetector.ClickCountDetectorEvent -= OnClickEvent;
    }
}

/*
 * Drives one row of a playlist list view, showing a clip's position, name, duration and end
 * behaviour, and writing dropdown, toggle and double-click input back to the player's shared data.
 * The row needs MediaPlayerUI and Clip assigned before Start runs, because Start reads both to
 * build its dropdowns and subscribe to player events. After that, the row is repainted by UpdateUI
 * and by the player data's events. Row colour and scroll focus follow the clip that is playing,
 * and OnDestroy removes the handlers that Start added.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using VideoRack;
using VideoRack.Events;
using VideoUtilities;
public class MediaPlayerPlayListItemUI : MonoBehaviour
{
    [SerializeField] private TMP_Text _textIndex;
    [SerializeField] private TMP_Text _textName;
    [SerializeField] private TMP_Text _textDuration;
    [SerializeField] private TMP_Dropdown _dropdownEndMode;
    [SerializeField] private TMP_Dropdown _dropdownNextClipIndex;
    [SerializeField] private Button _buttonClipSettings;
    [SerializeField] private Color _colorItemPlaying;
    [SerializeField] private Color _colorItemError;
    [SerializeField] private Image _colorItemImage;

    /// <summary>
    /// Captured in Start before any tint is applied, so the row can return to its base colour when
    /// it stops playing.
    /// </summary>
    private Color _originalColor;
    private ClickCountDetector _clickCountDetector;
    private ScrollViewItemFocus _scrollViewItemFocus;

    public MediaPlayerUI MediaPlayerUI {get;set;}
    public ClipData Clip { get; set; }

    private void Awake()
    {
        _scrollViewItemFocus = gameObject.AddComponent<ScrollViewItemFocus>();
        _clickCountDetector = gameObject.AddComponent<ClickCountDetector>();
    }

    void Start()
    {
        _clickCountDetector.ClickCountDetectorEvent += OnClickEvent;
        _dropdownEndMode.ClearOptions();
        // The dropdown index is cast straight to EndModes, so option positions map to enum values
        // by declaration order.
        List<string> options = new List<string>(Enum.GetNames(typeof(ClipData.EndModes)));
        _dropdownEndMode.AddOptions(options);
        _dropdownEndMode.onValueChanged.AddListener(delegate (int value) {
            ChangeEndClipMode(value);
        }
        );
        _dropdownNextClipIndex.ClearOptions();
        // One option per playlist entry, labelled from 1 but stored from 0: in a 3-clip playlist,
        // picking "2" sets NextClipIndex to 1.
        for (int i = 0; i < MediaPlayerUI.MediaPlayer.MediaPlayerData.PlayList.Count; i++)
        {
            TMP_Dropdown.OptionData data = new TMP_Dropdown.OptionData();
            data.text = ( i + 1 ).ToString();
            _dropdownNextClipIndex.options.Add(data);
        }
        _dropdownNextClipIndex.onValueChanged.AddListener(delegate (int value) {
            Clip.NextClipIndex = value;
        }
        );
        GetComponent<Toggle>().onValueChanged.AddListener(SelectedChanged);
        _buttonClipSettings.onClick.AddListener(OpenClipEditor);
        MediaPlayerUI.MediaPlayer.MediaPlayerData.MediaPlayerDataEvent += OnMediaPlayerDataEvent;

        _originalColor = _colorItemImage.color;

        // The playing tint is applied after the error tint, so a playing clip with a media error
        // shows as playing.
        if (Clip.MediaError)
            _colorItemImage.color = _colorItemError;
        if (Clip.Id == MediaPlayerUI.MediaPlayer.MediaPlayerData.ClipPlaying?.Id)
            _colorItemImage.color = _colorItemPlaying;

        UpdateUI();
    }

    private void ChangeEndClipMode(int value)
    {
        Clip.EndMode = (ClipData.EndModes)value;
        UpdateUI();
    }

    private void UpdateUI()
    {
        if (Clip == null)
        {
            return;
        }
        // IndexOf gives -1 for a clip not in the playlist, which displays as "0".
        _textIndex.text = ( MediaPlayerUI.MediaPlayer.MediaPlayerData.PlayList.IndexOf(Clip) + 1 ).ToString();
        _textName.text = Clip.Name;
        // Without media there is no framerate, so the duration text keeps its previous value.
        if (Clip.Media != null)
        {
            _textDuration.text = Timecode.SecondsToTimecode(Clip.Out - Clip.In, Clip.Media.VideoStandard.Framerate);
        }
        // Setting the value without notify keeps ChangeEndClipMode from firing and calling
        // UpdateUI again.
        _dropdownEndMode.SetValueWithoutNotify((int)Clip.EndMode);
        _dropdownNextClipIndex.SetValueWithoutNotify(Clip.NextClipIndex);
        // The next-clip choice only matters for Goto, so the dropdown is shown only in that mode.
        if (Clip.EndMode == ClipData.EndModes.Goto)
        {
            _dropdownNextClipIndex.gameObject.SetActive(true);
        }
        else
        {
            _dropdownNextClipIndex.gameObject.SetActive(false);
        }
    }
    private void SelectedChanged(bool value)
    {
        // Only a toggle switching on updates ClipSelected; switching off leaves the selection
        // unchanged.
        if (value)
        {
            MediaPlayerUI.MediaPlayer.MediaPlayerData.ClipSelected = Clip;
        }
    }

    private void OpenClipEditor()
    {
        MediaPlayerUI.ClipEditor.Open(Clip);
    }
    private void OnMediaPlayerDataEvent(object o, MediaPlayerData.MediaPlayerDataEventArgs eventArgs)
    {
        ClipData clipPlaying = ( ( MediaPlayerData )o ).ClipPlaying;
        switch (eventArgs.MediaPlayerDataEventType)
        {
            case MediaPlayerData.MediaPlayerDataEventType.ClipPlayingChanged:
                // Every row receives this event, so each row stops its focus and only the playing
                // row starts it again.
                _scrollViewItemFocus.StopFocus();
                if (Clip == clipPlaying)
                {
                    _scrollViewItemFocus.StartFocus();
                    _colorItemImage.color = _colorItemPlaying;
                }
                else if (Clip.MediaError)
                {
                    _colorItemImage.color = _colorItemError;
                }
                else
                {
                    _colorItemImage.color = _originalColor;
                }
                break;
            case MediaPlayerData.MediaPlayerDataEventType.ClipSelectedChanged:
                if (Clip == ( ( MediaPlayerData )o ).ClipSelected)
                {
                    // This sets the toggle without notify, so SelectedChanged does not write the
                    // same selection back.
                    GetComponent<Toggle>().SetIsOnWithoutNotify(true);
                }
                break;
            case MediaPlayerData.MediaPlayerDataEventType.ClipCuedChanged:
                break;
            default:
                break;
        }
    }

    public void OnClickEvent(System.Object sender, ClickCountDetector.ClickCountDetectorEventArgs args)
    {
        if (args.ClickCountDetectorEventType == ClickCountDetector.ClickCountDetectorEventArgs.ClickCountDetectorEventTypes.DoubleClick)
        {
            Debug.Log("double Clic");
            // The clip is started by its Id and not by its playlist position.
            MediaPlayerUI.MediaPlayer.PlayClip(Clip.Id);
        }
    }
    private void OnDestroy()
    {
        // Unsubscribing stops the shared player data from calling this handler after the row is
        // destroyed.
        MediaPlayerUI.MediaPlayer.MediaPlayerData.MediaPlayerDataEvent -= OnMediaPlayerDataEvent;
        _clickCountDetector.ClickCountDetectorEvent -= OnClickEvent;
    }
}

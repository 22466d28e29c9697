/*
 * Edits the in mark, out mark and volume of one clip while previewing its media in a private AVPro
 * player. Open copies the clip's values into fields, builds a new player, opens the file paused
 * and starts a timecode readout. At the first frame the duration is stored on the media, the
 * display is sized and the player seeks to the in mark. Marks are held in media time, the media's
 * StartTime plus player time, and each seek converts back. Apply writes the fields to the clip and
 * refreshes the playlist, Cancel only closes, and both destroy the player.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using VideoUtilities;
using System.IO;
using VideoRack;
using System.Collections;
using static RenderHeads.Media.AVProVideo.MediaPlayer;
using RenderHeads.Media.AVProVideo;
using RenderHeads.Media;
using UnityEngine.Events;
using RenderHeads.Media.AVProVideo.Windows;

public class MediaPlayerClipEditorUI : MonoBehaviour
{
    [SerializeField] private TMP_InputField _inputFieldTimecodeIn;
    [SerializeField] private Button _buttonSetIn;
    [SerializeField] private Button _buttonGotoIn;
    [SerializeField] private Button _buttonClearIn;
    [SerializeField] private TMP_InputField _inputFieldTimecodeOut;
    [SerializeField] private Button _buttonSetTimecodeOut;
    [SerializeField] private Button _buttonGotoOut;
    [SerializeField] private Button _buttonClearOut;
    [SerializeField] private TMP_Text _textClipDuration;
    [SerializeField] private Toggle _togglePlay;
    [SerializeField] private Toggle _togglePause;
    [SerializeField] private Button _buttonPreviousFrame;
    [SerializeField] private Button _buttonNextFrame;
    [SerializeField] private TMP_Text _textPosition;
    [SerializeField] private TMP_Text _textMediaDuration;
    [SerializeField] private Scrollbar _scrollbarPosition;
    [SerializeField] private Slider _sliderClipVolume;

    [SerializeField] private Button _buttonCancel;
    [SerializeField] private Button _buttonApply;

    [SerializeField] private RawImage _editorDisplay;

    [SerializeField] private MediaPlayerUI _mediaPlayerUI;

    private ClipData _clip;
    private RenderHeads.Media.AVProVideo.MediaPlayer _editorMediaPlayer;
    /// <summary>
    /// Marks in seconds of media time; they reach the clip only in Apply.
    /// </summary>
    private float _markIn;
    private float _markOut;
    private float _framerate;
    private float _volume;
    private float _editorDisplayWidth;
    private float _editorDisplayHeight;
    /// <summary>
    /// Created at the video's size in UpdateEditorDisplay and refilled from the player's texture
    /// every frame in Update.
    /// </summary>
    private RenderTexture _playerTexture;

    private void Start()
    {
        _inputFieldTimecodeIn.onEndEdit.AddListener(SetTimecodeIn);
        _buttonSetIn.onClick.AddListener(SetIn);
        _buttonSetTimecodeOut.onClick.AddListener(SetOut);
        _buttonClearIn.onClick.AddListener(ClearIn);

        _inputFieldTimecodeOut.onEndEdit.AddListener(SetTimecodeOut);
        _buttonGotoIn.onClick.AddListener(GotoIn);
        _buttonGotoOut.onClick.AddListener(GotoOut);
        _buttonClearOut.onClick.AddListener(ClearOut);

        _togglePlay.onValueChanged.AddListener(delegate (bool value) { if (value) { Play(); } });
        _togglePause.onValueChanged.AddListener(delegate(bool value) { if (value) { Pause(); } });
        _buttonPreviousFrame.onClick.AddListener(PreviousFrame);
        _buttonNextFrame.onClick.AddListener(NextFrame);

        _scrollbarPosition.onValueChanged.AddListener(ScrollbarSeek);

        _sliderClipVolume.onValueChanged.AddListener(delegate (float value) { _volume = value; });

        _buttonCancel.onClick.AddListener(Close);
        _buttonApply.onClick.AddListener(Apply);

        // The display's layout size is cached as the box that UpdateEditorDisplay fits each video
        // into.
        _editorDisplayWidth = _editorDisplay.rectTransform.rect.width;
        _editorDisplayHeight = _editorDisplay.rectTransform.rect.height;
    }

    public void Open(ClipData clip)
    {
        _clip = clip;

        _framerate = _clip.Media.VideoStandard.Framerate;

        _markIn = _clip.In;
        _markOut = _clip.Out;

        _volume = _clip.Volume;
        _sliderClipVolume.SetValueWithoutNotify(_volume);

        this.gameObject.SetActive(true);


        AVProMediaPlayerInit();

        var filePath = Path.Combine(_clip.Media.Path, _clip.Media.Filename);
        MediaPath mediaPath = new MediaPath(filePath, MediaPathType.AbsolutePathOrURL);
        _editorMediaPlayer.OpenMedia(mediaPath, autoPlay: false);

        Debug.Log("mediapath>>>>>>>>>>>>>>>>>  " + mediaPath.ToString());

        // Runs until Close deactivates this object, which stops its coroutines; SetActive above
        // has to come first, because Unity will not start a coroutine on an inactive object.
        StartCoroutine(UpdateTC());
    }

    private IEnumerator UpdateTC()
    {
        while (true)
        {
            if (_editorMediaPlayer.Control != null)
            {
                var playheadPosition = _editorMediaPlayer.Control.GetCurrentTime();
                // With StartTime 3600 and the playhead at 5 s, the readout shows the timecode for
                // 3605 s; the placeholder covers the time before the player has a control.
                var position = _clip.Media.StartTime + (float)playheadPosition;
                var ratio = (float) playheadPosition / _clip.Media.Duration;
                _textPosition.text = Timecode.SecondsToTimecode(position, _framerate);
            }
            else
            {
                _textPosition.text = "--.--.--.--";
            }

            yield return new WaitForSeconds(0.1f);
        }
    }

    private void Play()
    {
        _editorMediaPlayer.Control.Play();
    }

    private void Pause()
    {
        _editorMediaPlayer.Control.Pause();
    }

    private void PreviousFrame()
    {
        // Steps back one frame of 1/framerate seconds, so at 25 fps 2.00 s becomes 1.96 s, and
        // Seek pauses the player.
        var position = (float)_editorMediaPlayer.Control.GetCurrentTime() - 1.0f / _framerate;
        Seek(position);
    }

    private void NextFrame()
    {
        var position = (float)_editorMediaPlayer.Control.GetCurrentTime() + 1.0f / _framerate;
        Seek(position);
    }

    private void ScrollbarSeek(float ratio)
    {
        // The scrollbar value from 0 to 1 scales the media duration, so 0.5 of 120 s seeks to 60 s
        // of player time.
        _editorMediaPlayer.Control.SeekFast(_clip.Media.Duration * ratio);
    }

    private void GotoIn()
    {
        // An in mark of 3605 s on media that starts at 3600 s seeks to 5 s.
        Seek(_markIn - _clip.Media.StartTime);
    }

    private void GotoOut()
    {
        Seek(_markOut - _clip.Media.StartTime);
    }

    private void Seek(float position)
    {
        // Pausing first and setting the pause toggle without notifying shows the paused state
        // without calling Pause a second time.
        _editorMediaPlayer.Control.Pause();
        _togglePause.SetIsOnWithoutNotify(true);

        _editorMediaPlayer.Control.Seek(position);
    }

    private void SetTimecodeIn(string timecode)
    {
        // When FormatTimecode returns an empty string the marks stay as they are, and UpdateMarks
        // below puts the current in mark back into the field.
        var formattedTimecode = Timecode.FormatTimecode(timecode, _framerate);
        if (formattedTimecode != string.Empty)
        {
            var position = Timecode.TimecodeToSeconds(formattedTimecode, _framerate);
            // A time at or past the media's end is dropped by keeping the old in mark. An in mark
            // at or after the out mark drags the out mark with it, so with out at 10 s, typing 12
            // s sets both marks to 12 s and the clip duration to zero.
            if (position >= _clip.Media.StartTime + _clip.Media.Duration)
            {
                position = _markIn;
            }

            if (position >= _markOut)
            {
                _markOut = position;
            }

            _markIn = position;
        }

        UpdateMarks();
    }

    private void SetTimecodeOut(string timecode)
    {
        var formattedTimecode = Timecode.FormatTimecode(timecode, _framerate);
        if (formattedTimecode != string.Empty)
        {
            var position = Timecode.TimecodeToSeconds(formattedTimecode, _framerate);
            // Mirrors SetTimecodeIn: an out time at or past the media's end keeps the old out
            // mark, and one at or before the in mark pulls the in mark down to it.
            if (position >= _clip.Media.StartTime + _clip.Media.Duration)
            {
                position = _markOut;
            }

            if (position <= _markIn)
            {
                _markIn = position;
            }

            _markOut = position;
        }

        UpdateMarks();
    }

    private void SetIn()
    {
        // Takes the mark from the playhead in media time; unlike typed entry, it does not move the
        // other mark.
        _markIn = (float)(_clip.Media.StartTime + _editorMediaPlayer.Control.GetCurrentTime());
        UpdateMarks();
    }

    private void SetOut()
    {
        _markOut = (float)(_clip.Media.StartTime + _editorMediaPlayer.Control.GetCurrentTime());
        UpdateMarks();
    }

    private void ClearIn()
    {
        // Resets to the media's start; ClearOut resets to StartTime plus Duration, an end that a
        // typed out time cannot reach.
        _markIn = _clip.Media.StartTime;
        UpdateMarks();
    }

    private void ClearOut()
    {
        _markOut = _clip.Media.StartTime + _clip.Media.Duration;
        UpdateMarks();
    }

    private void Apply()
    {
        _clip.In = _markIn;
        _clip.Out = _markOut;
        // The slider only changes _volume, so Cancel leaves the clip's volume as it was.
        _clip.Volume = _volume;

        _mediaPlayerUI.MediaPlayer.UpdatePlaylist();

        Close();
    }

    private void Close()
    {
        _editorMediaPlayer.Control.Stop();
        // The next Open makes a new player, so this one goes with its decoder.
        Destroy(_editorMediaPlayer.gameObject);
        this.gameObject.SetActive(false);
    }

    public void UpdateEditorDisplay()
    {
        if (_editorDisplay.texture != null)
        {
            // A new render texture is created at the video's own size each time this runs, and the
            // previous one is released. It only runs once the display already holds a texture.
            if (_playerTexture != null)
            {
                _playerTexture.Release();
            }
            _playerTexture = new RenderTexture(_editorMediaPlayer.Info.GetVideoWidth(), _editorMediaPlayer.Info.GetVideoHeight(), 0);
            _editorDisplay.texture = _playerTexture;

            // Going back to the cached box first keeps each fit from starting at the previous
            // video's reduced size.
            _editorDisplay.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, _editorDisplayWidth);
            _editorDisplay.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, _editorDisplayHeight);

            var textureAspectRatio = (float)_editorDisplay.texture.width / (float)_editorDisplay.texture.height;
            // One side is shrunk: a 4:3 video in a 1600x900 box gets a width of 900 × 1.333 =
            // 1200, while a 2.39:1 video keeps its 1600 width and gets a height of about 669.
            if (textureAspectRatio < (16.0f / 9.0f))
            {
                _editorDisplay.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, _editorDisplay.rectTransform.sizeDelta.y * textureAspectRatio);
            }
            else
            {
                _editorDisplay.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, _editorDisplay.rectTransform.sizeDelta.x / textureAspectRatio);
            }
        }

        // The end timecode is in media time, StartTime plus the duration read from the player.
        var mediaDuration = _clip.Media.StartTime + _clip.Media.Duration;
        _textMediaDuration.text = Timecode.SecondsToTimecode(mediaDuration, _framerate);

        UpdateMarks();
    }

    private void UpdateMarks()
    {
        _inputFieldTimecodeIn.SetTextWithoutNotify(Timecode.SecondsToTimecode(_markIn, _framerate));
        _inputFieldTimecodeOut.SetTextWithoutNotify(Timecode.SecondsToTimecode(_markOut, _framerate));
        // Clip duration is out minus in, so marks at 4 s and 12 s show 8 s.
        _textClipDuration.text = Timecode.SecondsToTimecode(_markOut - _markIn, _framerate);
    }

    private void Update()
    {
        if (_playerTexture != null)
        {
            // When the producer reports a vertical flip, the copy goes through the FlipVertical
            // material so the image comes out upright.
            if (_editorMediaPlayer.TextureProducer.RequiresVerticalFlip())
            {
                Graphics.Blit(_editorMediaPlayer.TextureProducer.GetTexture(), _playerTexture, (Material)Resources.Load("Materials/FlipVertical"));
            }
            else
            {
                Graphics.Blit(_editorMediaPlayer.TextureProducer.GetTexture(), _playerTexture);
            }
        }
    }

    private void AVProMediaPlayerInit()
    {
        GameObject avPro = new GameObject();
        avPro.transform.parent = this.transform;
        avPro.name = "AVPROMediaplayer - Clip Editor";
        _editorMediaPlayer = avPro.AddComponent<RenderHeads.Media.AVProVideo.MediaPlayer>();

        // Both are off so the player loads nothing until Open calls OpenMedia with autoPlay false.
        _editorMediaPlayer.AutoOpen = false;
        _editorMediaPlayer.AutoStart = false;
        _editorMediaPlayer.PlatformOptionsWindows.videoApi = VideoApi.DirectShow;
        _editorMediaPlayer.PlatformOptionsWindows.useHardwareDecoding = true;

        _editorMediaPlayer.Events.AddListener(OnMediaPlayerEvent);
    }

    public void OnMediaPlayerEvent(RenderHeads.Media.AVProVideo.MediaPlayer mediaPlayer, RenderHeads.Media.AVProVideo.MediaPlayerEvent.EventType avProMediaPlayerEvent, ErrorCode errorCode)
    {
        switch (avProMediaPlayerEvent)
        {
            case RenderHeads.Media.AVProVideo.MediaPlayerEvent.EventType.FirstFrameReady:
                // The duration is read once the first frame is ready and stored on the clip's
                // media before the display, the end readout and the in-mark seek use it.
                _clip.Media.Duration = (float)_editorMediaPlayer.Info.GetDuration();
                UpdateEditorDisplay();
                // Seek takes player time, and the in mark is media time.
                Seek(_markIn - _clip.Media.StartTime);

                break;
        }

    }
}

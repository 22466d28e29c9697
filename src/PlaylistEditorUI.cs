/*
 * Drives the playlist editor panel: the user picks which media-player module to edit, sees that
 * module's texture fitted to a 16:9 box, and edits the name, In, Out and duration of the clip
 * selected on the timeline. Start wires every widget to a handler, and Initialize must then run to
 * bind the project data, fill the player dropdown and set up the media library and timeline. Each
 * edit handler writes to the selected ClipData, refreshes the fields and timeline, and raises a
 * NewPlaylist event on the player data. Update mirrors the playback position, playlist duration
 * and play state back into the UI each frame.
 */
using UnityEngine;
using TMPro;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine.UI;

public class PlaylistEditorUI : MonoBehaviour
{
    [SerializeField] private TMP_Dropdown _dropdownPlaylistEditorPlayer;
    [SerializeField] private RawImage _playlistEditorDisplay;

    [SerializeField] private TMP_InputField _inputFieldPlaylistPosition;
    [SerializeField] private Button _buttonPlaylistEditorPlaylistPositionMinus;
    [SerializeField] private Button _buttonPlaylistEditorPlaylistPositionPlus;

    [SerializeField] private TMP_Text _textPlaylistDuration;

    [SerializeField] private TMP_InputField _inputFieldPlaylistEditorClipName;
    [SerializeField] private TMP_InputField _inputFieldPlaylistEditorClipIn;
    [SerializeField] private Button _buttonPlaylistEditorClipInMinus;
    [SerializeField] private Button _buttonPlaylistEditorClipInPlus;
    [SerializeField] private TMP_InputField _inputFieldPlaylistEditorClipOut;
    [SerializeField] private Button _buttonPlaylistEditorClipOutMinus;
    [SerializeField] private Button _buttonPlaylistEditorClipOutPlus;
    [SerializeField] private TMP_InputField _inputFieldPlaylistEditorClipDuration;
    [SerializeField] private Button _buttonPlaylistEditorClipDurationMinus;
    [SerializeField] private Button _buttonPlaylistEditorClipDurationPlus;

    [SerializeField] private Toggle _togglePlaylistEditorPlay;
    [SerializeField] private Toggle _togglePlaylistEditorPause;

    [SerializeField] private MediaLibraryUI _mediaLibraryUI;
    [SerializeField] private TimelineUI _timelineUI;

    /// <summary>
    /// Set by Initialize and reused by SetPlayer, which re-runs Initialize with it after switching
    /// player.
    /// </summary>
    private VideoRackUI _videoRackUI;

    private VideoRack.ProjectData _projectData;
    /// <summary>
    /// Only the modules that have a media player, in project order; the dropdown index is an index
    /// into this list.
    /// </summary>
    private List<VideoRack.ModuleData> _modulePlayerDataList;

    private VideoRack.MediaPlayerData _playerData;
    private VideoRack.ModuleData _modulePlayerData;

    /// <summary>
    /// Size of the display rect captured once in Start; UpdateDisplay resets to this box before
    /// shrinking one axis to fit the texture's aspect.
    /// </summary>
    private float _playlistEditorDisplayWidth;
    private float _playlistEditorDisplayHeight;

    /// <summary>
    /// Gates the per-frame position and duration refresh in Update; cleared by SetPlayer while the
    /// editor rebinds.
    /// </summary>
    private bool initialized;

    /// <summary>
    /// True while the user has the position field selected, so Update stops overwriting what they
    /// are typing.
    /// </summary>
    private bool _timelinePositionEdited;
    /// <summary>
    /// The clip every edit handler works on; its media's framerate is also used for all timecode
    /// conversion, so most handlers return early when it is null.
    /// </summary>
    private VideoRack.ClipData _timelineClipSelected;
    /// <summary>
    /// Last position pushed to the timeline; UpdateTimelinePosition only redraws when the player
    /// position differs from it.
    /// </summary>
    private float _lastTimelinePosition;
    // Start is called before the first frame update
    void Start()
    {
        // Changing the dropdown value calls SetPlayer with the selected index, which rebinds the
        // whole editor.
        _dropdownPlaylistEditorPlayer.onValueChanged.AddListener(SetPlayer);

        // Read here so the later aspect fitting always starts from the layout size, not from a
        // size a previous texture already shrank.
        _playlistEditorDisplayHeight = _playlistEditorDisplay.rectTransform.rect.height;
        _playlistEditorDisplayWidth = _playlistEditorDisplay.rectTransform.rect.width;

        _inputFieldPlaylistPosition.onEndEdit.AddListener(SetPlaylistPosition);
        // Selecting the field pauses automatic updates; SetPlaylistPosition clears the flag again
        // on end of edit.
        _inputFieldPlaylistPosition.onSelect.AddListener(delegate { _timelinePositionEdited = true; });
        _buttonPlaylistEditorPlaylistPositionMinus.onClick.AddListener(delegate { MoveTimelinePosition(-1); });
        _buttonPlaylistEditorPlaylistPositionPlus.onClick.AddListener(delegate { MoveTimelinePosition(1); });

        _inputFieldPlaylistEditorClipName.onEndEdit.AddListener(SetClipName);
        _inputFieldPlaylistEditorClipIn.onEndEdit.AddListener(SetClipIn);
        _buttonPlaylistEditorClipInMinus.onClick.AddListener(delegate { AddFrameIn(-1); });
        _buttonPlaylistEditorClipInPlus.onClick.AddListener(delegate { AddFrameIn(1); });
        _inputFieldPlaylistEditorClipOut.onEndEdit.AddListener(SetClipOut);
        _buttonPlaylistEditorClipOutMinus.onClick.AddListener(delegate { AddFrameOut(-1); });
        _buttonPlaylistEditorClipOutPlus.onClick.AddListener(delegate { AddFrameOut(1); });
        _inputFieldPlaylistEditorClipDuration.onEndEdit.AddListener(SetClipDuration);

        _buttonPlaylistEditorClipDurationMinus.onClick.AddListener(delegate { AddFrameDuration(-1); });
        _buttonPlaylistEditorClipDurationPlus.onClick.AddListener(delegate { AddFrameDuration(1); });

        // Only a toggle turning on acts; turning off does nothing, and Update resyncs both toggles
        // to the real player status.
        _togglePlaylistEditorPlay.onValueChanged.AddListener(delegate(bool value) { if (value) Play(); });
        _togglePlaylistEditorPause.onValueChanged.AddListener(delegate(bool value) { if (value) Pause(); });

        _timelineUI.TimelineEvent += OnTimelineEvent;
    }

    public void Initialize(VideoRackUI videoRackUI)
    {
        this._videoRackUI = videoRackUI;
        this._projectData = _videoRackUI.ProjectUI.ProjectData;

        FillPlayerList();

        // With a saved player, the module is looked up by Id in ModulesData; otherwise
        // SetPlayer(0) picks the first player module and re-enters Initialize, which fills
        // _modulePlayerData before this call continues.
        if (_projectData.PlaylistEditorPlayer != null)
        {
            _modulePlayerData = _projectData.ModulesData.Find(module => module.Id == _projectData.PlaylistEditorPlayer.Id);
        }
        else
        {
            SetPlayer(0);
        }

        _projectData.PlaylistEditorPlayer = _modulePlayerData;

        // Without a player module there is nothing to bind, so the panel stays uninitialized and
        // Update skips position updates.
        if (_projectData?.PlaylistEditorPlayer?.MediaPlayer == null)
        {
            return;
        }

        _playerData = _projectData.PlaylistEditorPlayer.MediaPlayer;

        int playerIndex = _modulePlayerDataList.IndexOf(_modulePlayerData);
        if (playerIndex < 0)
        {
            SetPlayer(0);
        }

        // Without notify, so setting the dropdown does not call SetPlayer and re-enter Initialize.
        _dropdownPlaylistEditorPlayer.SetValueWithoutNotify(playerIndex);

        _mediaLibraryUI.Initialize(_projectData.PlaylistEditorPlayer.MediaLibrary, null, this);

        _timelineUI.Init(_projectData.PlaylistEditorPlayer);

        // Restores the clip selection the timeline reports after Init, so the clip fields show it
        // straight away.
        _timelineClipSelected = _playerData.PlayList.Find(clip => clip.Id == _timelineUI.ClipSelectedId);


        UpdateDisplay();
        UpdateClipInfo();

        initialized = true;
    }

    private void FillPlayerList()
    {
        _modulePlayerDataList = new List<VideoRack.ModuleData>(_projectData.ModulesData.Where(module => module.MediaPlayer != null));

        List<string> playerNames = new List<string>();

        // Fill the list with every module data that has a media player
        foreach (VideoRack.ModuleData moduleData in _modulePlayerDataList)
        {
            playerNames.Add(moduleData.Name);
        }

        _dropdownPlaylistEditorPlayer.ClearOptions();
        _dropdownPlaylistEditorPlayer.AddOptions(playerNames);
    }

    /// <summary>
    /// Indices outside the player list, including -1 from an empty dropdown, are ignored.
    /// </summary>
    private void SetPlayer(int playerIndex)
    {
        if (playerIndex > -1 && playerIndex < _modulePlayerDataList.Count)
        {
            initialized = false;
            _projectData.PlaylistEditorPlayer = _modulePlayerDataList[playerIndex];
            Initialize(_videoRackUI);
        }
    }

    /// <summary>
    /// Paused or Stopped start playback, Playing pauses; any other status does nothing.
    /// </summary>
    public void PlayPause()
    {
        if (_modulePlayerData.ModuleUI.ModuleData.Status == VideoRack.ModuleData.StatusStates.Paused)
        {
            Play();
        }
        else if (_modulePlayerData.ModuleUI.ModuleData.Status == VideoRack.ModuleData.StatusStates.Stopped)
        {
            Play();
        }
        else if (_modulePlayerData.ModuleUI.ModuleData.Status == VideoRack.ModuleData.StatusStates.Playing)
        {
            Pause();
        }
    }

    private void Play()
    {
        _modulePlayerData.ModuleUI.MediaPlayerUI.MediaPlayer.Play();
    }

    private void Pause()
    {
        _modulePlayerData.ModuleUI.MediaPlayerUI.MediaPlayer.Pause();
    }

    /// <summary>
    /// Steps the player position by whole frames of the selected clip's media framerate, sending
    /// the new time straight to the media player.
    /// </summary>
    private void MoveTimelinePosition(int frames)
    {
        if (_timelineClipSelected == null)
        {
            return;
        }

        float positionToAdd = frames / _timelineClipSelected.Media.VideoStandard.Framerate;
        _modulePlayerData.ModuleUI.MediaPlayerUI.MediaPlayer.SetPlaylistPosition(_playerData.currentPosition + positionToAdd);
    }

    private void SetPlaylistPosition(string timecodePosition)
    {
        if (_timelineClipSelected == null)
        {
            _timelinePositionEdited = false;
            return;
        }

        // An empty result means the typed text gave no timecode, so the position stays unchanged
        // but the edit flag is still cleared.
        timecodePosition = VideoUtilities.Timecode.FormatTimecode(timecodePosition, _timelineClipSelected.Media.VideoStandard.Framerate);
        if (timecodePosition != string.Empty)
        {
            float timeToSet = VideoUtilities.Timecode.TimecodeToSeconds(timecodePosition, _timelineClipSelected.Media.VideoStandard.Framerate);
            _timelineUI.SetPlaylistPosition(timeToSet);
        }

        _timelinePositionEdited = false;
    }

    private void SetClipName(string name)
    {
        if (_timelineClipSelected == null)
        {
            return;
        }

        // Only the name changes, so the clip fields are not refreshed here.
        _timelineClipSelected.Name = name;
        UpdatePlayerPlaylist();
        
        _timelineUI.UpdateTimeline();
    }

    private void SetClipIn(string timecode)
    {
        if (_timelineClipSelected == null)
        {
            return;
        }

        // If the text gives no timecode, the clip is left unchanged and UpdateClipInfo below
        // rewrites the field with the stored value.
        timecode = VideoUtilities.Timecode.FormatTimecode(timecode, _timelineClipSelected.Media.VideoStandard.Framerate);
        if (timecode != string.Empty)
        {
            float timeToSet = VideoUtilities.Timecode.TimecodeToSeconds(timecode, _timelineClipSelected.Media.VideoStandard.Framerate);

            // Cant set a time before the start of the media
            if (timeToSet < _timelineClipSelected.Media.StartTime)
            {
                timeToSet = _timelineClipSelected.Media.StartTime;
            }

            // In past the out point is moved to one frame before it
            if (timeToSet > _timelineClipSelected.Out)
            {
                timeToSet = _timelineClipSelected.Out - (1f / _timelineClipSelected.Media.VideoStandard.Framerate);
            }

            _timelineClipSelected.In   = timeToSet;
        }
        UpdateClipInfo();
        _timelineUI.UpdateTimeline();

        UpdatePlayerPlaylist();
    }

    private void SetClipOut(string timecode)
    {
        if (_timelineClipSelected == null)
        {
            return;
        }

        timecode = VideoUtilities.Timecode.FormatTimecode(timecode, _timelineClipSelected.Media.VideoStandard.Framerate);
        if (timecode != string.Empty)
        {
            float timeToSet = VideoUtilities.Timecode.TimecodeToSeconds(timecode, _timelineClipSelected.Media.VideoStandard.Framerate);

            // Out before the in point is moved to one frame after it
            if (timeToSet < _timelineClipSelected.In)
            {
                timeToSet = _timelineClipSelected.In + (1f / _timelineClipSelected.Media.VideoStandard.Framerate);
            }

            // Out can't go past the end of the media
            if (timeToSet > _timelineClipSelected.In)
            {
                // The media's last time in source seconds, since In and Out are measured from the
                // media's own start time, not from zero.
                float mediaMaxDuration = _timelineClipSelected.Media.StartTime + _timelineClipSelected.Media.Duration;

                if (timeToSet > mediaMaxDuration)
                {
                    timeToSet = mediaMaxDuration;
                }
                
                _timelineClipSelected.Out   = timeToSet;
            }

        }
        UpdateClipInfo();
        _timelineUI.UpdateTimeline();

        UpdatePlayerPlaylist();
    }

    private void SetClipDuration(string timecode)
    {
        if (_timelineClipSelected == null)
        {
            return;
        }

        timecode = VideoUtilities.Timecode.FormatTimecode(timecode, _timelineClipSelected.Media.VideoStandard.Framerate);
        if (timecode != string.Empty)
        {
            float timeToSet = VideoUtilities.Timecode.TimecodeToSeconds(timecode, _timelineClipSelected.Media.VideoStandard.Framerate);
            // Offset of In into the media, so the longest allowed duration is what remains of the
            // media after In. Example: StartTime 10, Duration 60, In 25 gives an offset of 15;
            // typing 50 s clamps to 45 s and Out becomes 70, the media end.
            float frameMediaInTime = _timelineClipSelected.In - _timelineClipSelected.Media.StartTime;

            // Cant set a time greater than the maximum
            if (timeToSet >= _timelineClipSelected.Media.Duration - frameMediaInTime)
            {
                timeToSet = _timelineClipSelected.Media.Duration - frameMediaInTime;
            }

            // Duration is applied by moving Out; In never changes here.
            _timelineClipSelected.Out = _timelineClipSelected.In + timeToSet;
        }
        UpdateClipInfo();
        _timelineUI.UpdateTimeline();

        UpdatePlayerPlaylist();
    }

    private void AddFrameIn(int framesToAdd)
    {
        if (_timelineClipSelected == null)
        {
            return;
        }

        // Frame steps that would move In before the media start, or to Out or beyond, are dropped
        // silently.
        float newIn = _timelineClipSelected.In + (framesToAdd * (1f / _timelineClipSelected.Media.VideoStandard.Framerate));

        // In can be set to a time less than one frame left
        if (newIn >= _timelineClipSelected.Media.StartTime && newIn < _timelineClipSelected.Out)
        {
            _timelineClipSelected.In = newIn;
        }

        _timelineUI.UpdateTimeline();
        UpdateClipInfo();

        UpdatePlayerPlaylist();
    }

    private void AddFrameOut(int framesToAdd)
    {
        if (_timelineClipSelected == null)
        {
            return;
        }

        // One frame is 1/framerate seconds, so at 25 fps each step moves Out by 0.04 s; steps that
        // reach In or pass the media end are ignored.
        float newOut = _timelineClipSelected.Out + (framesToAdd * (1f / _timelineClipSelected.Media.VideoStandard.Framerate));
        float mediaMaxDuration = _timelineClipSelected.Media.StartTime + _timelineClipSelected.Media.Duration;

        // out can be set to a time higher than one frame
        if (newOut > _timelineClipSelected.In && newOut <= mediaMaxDuration)
        {
            _timelineClipSelected.Out = newOut;
        }

        _timelineUI.UpdateTimeline();
        UpdateClipInfo();

        UpdatePlayerPlaylist();
    }

    /// <summary>
    /// Changes the duration by moving Out, with the same limits as AddFrameOut, because In stays
    /// fixed.
    /// </summary>
    private void AddFrameDuration(int framesToAdd)
    {
        if (_timelineClipSelected == null)
        {
            return;
        }

        float newOut = _timelineClipSelected.Out + (framesToAdd * (1f / _timelineClipSelected.Media.VideoStandard.Framerate));
        float mediaMaxDuration = _timelineClipSelected.Media.StartTime + _timelineClipSelected.Media.Duration;

        // out can be set to a time higher than one frame
        if (newOut > _timelineClipSelected.In && newOut <= mediaMaxDuration)
        {
            _timelineClipSelected.Out = newOut;
        }

        _timelineUI.UpdateTimeline();
        UpdateClipInfo();

        UpdatePlayerPlaylist();
    }

    public void AddClip(VideoRack.MediaData media)
    {
        VideoRack.ClipData clipData = new VideoRack.ClipData();
        int id = 0;

        // New Ids are one above the highest in the playlist, or 0 for an empty one; with Ids 0, 3
        // and 5 the new clip gets 6.
        if (_projectData.PlaylistEditorPlayer.MediaPlayer.PlayList.Count > 0)
        {
            id = _projectData.PlaylistEditorPlayer.MediaPlayer.PlayList.Max(clipToFind => clipToFind.Id) + 1;
        }

        clipData.Id = id;

        // Probed first so In and Out below use the media's real start time and duration; if
        // probing fails, the values already on the media are used.
        UpdateMediaInfo(media);
        
        clipData.Media = media;
        clipData.In = media.StartTime;
        clipData.Out = media.StartTime + media.Duration;
        // The clip name defaults to the media file name without its extension.
        clipData.Name = Path.GetFileNameWithoutExtension(media.Filename);

        _projectData.PlaylistEditorPlayer.MediaPlayer.PlayList.Add(clipData);

        _timelineUI.UpdateTimeline();
        UpdatePlayerPlaylist();
    }

    private void UpdateMediaInfo(VideoRack.MediaData media)
    {
        try
        {
            // The file is located by joining the media's folder and file name; any exception is
            // logged and the media keeps its previous values.
            VideoUtilities.MediaInfo mediaInfo = VideoUtilities.ffmpegUtilities.GetMediaInfo(Path.Combine(media.Path, media.Filename));
            if (mediaInfo != null)
            {
                media.Duration = mediaInfo.Duration;
                media.StartTime = mediaInfo.StartTime;
                media.VideoStandard = mediaInfo.VideoStandard;
            }
            else
            {
                Debug.LogError("Failed to retrieve media info.");
            }
        }
        catch (Exception ex)
        {
            Debug.LogError("Error updating media info: " + ex.Message);
        }
    }

    public void UpdateClipInfo()
    {
        // Looked up again from the timeline's selected Id rather than from _timelineClipSelected,
        // so the fields reflect the timeline's current selection.
        VideoRack.ClipData clipData = _playerData.PlayList.Find(clip => clip.Id == _timelineUI.ClipSelectedId);

        if (clipData != null)
        {
            _inputFieldPlaylistEditorClipName.SetTextWithoutNotify(clipData.Name);
            // Written without notify so filling the fields does not fire their listeners and feed
            // the values back into the edit handlers.
            _inputFieldPlaylistEditorClipIn.SetTextWithoutNotify(VideoUtilities.Timecode.SecondsToTimecode(clipData.In, clipData.Media.VideoStandard.Framerate));
            _inputFieldPlaylistEditorClipOut.SetTextWithoutNotify(VideoUtilities.Timecode.SecondsToTimecode(clipData.Out, clipData.Media.VideoStandard.Framerate));

            float clipDuration = clipData.Out - clipData.In;
            _inputFieldPlaylistEditorClipDuration.SetTextWithoutNotify(VideoUtilities.Timecode.SecondsToTimecode(clipDuration, clipData.Media.VideoStandard.Framerate));
        }
        else
        {
            _inputFieldPlaylistEditorClipName.SetTextWithoutNotify("");
            _inputFieldPlaylistEditorClipIn.SetTextWithoutNotify("--:--:--:--");
            _inputFieldPlaylistEditorClipOut.SetTextWithoutNotify("--:--:--:--");
            _inputFieldPlaylistEditorClipDuration.SetTextWithoutNotify("--:--:--:--");
        }
    }

    /// <summary>
    /// Fits the module's texture inside the stored display box while keeping the texture's aspect
    /// ratio.
    /// </summary>
    public void UpdateDisplay()
    {
        if (_modulePlayerData?.ModuleUI?.Texture != null)
        {
            _playlistEditorDisplay.texture = _modulePlayerData.ModuleUI.Texture;
            _playlistEditorDisplay.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, _playlistEditorDisplayWidth);
            _playlistEditorDisplay.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, _playlistEditorDisplayHeight);
            float aspect = (float)_playlistEditorDisplay.texture.width / (float)_playlistEditorDisplay.texture.height;

            // Narrower than 16:9 keeps the height and shrinks the width: a 4:3 texture in an
            // 800x450 box becomes 600x450. A 16:9 or wider texture keeps the width and shrinks the
            // height instead.
            if (aspect < 16f / 9f)
            {
                _playlistEditorDisplay.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, _playlistEditorDisplay.rectTransform.sizeDelta.y * aspect);
            }
            else
            {
                _playlistEditorDisplay.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, _playlistEditorDisplay.rectTransform.sizeDelta.x / aspect);
            }
        }
    }

    private void UpdatePlayerPlaylist()
    {
        // Every clip edit ends here, raising NewPlaylist on the editor player's data so the
        // subscribers of that event learn that the playlist changed.
        _projectData.PlaylistEditorPlayer.MediaPlayer.OnMediaPlayerDataEvent(new VideoRack.MediaPlayerData.MediaPlayerDataEventArgs(VideoRack.MediaPlayerData.MediaPlayerDataEventType.NewPlaylist));
    }

    // Update is called once per frame
    void Update()
    {
        // Position and duration only update once bound and while a clip is playing, because the
        // timecode uses the playing clip's framerate.
        if (initialized)
        {
            if (_playerData?.currentPosition != null)
            {
                if (_playerData?.ClipPlaying != null)
                {
                    UpdateTimelinePosition();
                    UpdatePlaylistDuration();
                }
            }
        }

        // Runs every frame even before Initialize; with no module the status is null and both
        // toggles show off.
        UpdatePlayPauseToggle();
    }

    private void UpdateTimelinePosition()
    {
        // Skips the timeline and text work on frames where the player position has not moved.
        if (_lastTimelinePosition != _playerData.currentPosition)
        {
            _timelineUI.SetTimelinePosition(_playerData.currentPosition);
            _lastTimelinePosition = _playerData.currentPosition;

            string positionTimecode = VideoUtilities.Timecode.SecondsToTimecode(_playerData.currentPosition, _playerData.ClipPlaying.Media.VideoStandard.Framerate);
            if (!_timelinePositionEdited)
            {
                _inputFieldPlaylistPosition.SetTextWithoutNotify(positionTimecode);
            }
        }
    }

    private void UpdatePlaylistDuration()
    {
        // Formatted with the selected clip's framerate; with no selection a placeholder is shown.
        string timecode = _timelineClipSelected != null ? VideoUtilities.Timecode.SecondsToTimecode(_playerData.PlaylistDuration, _timelineClipSelected.Media.VideoStandard.Framerate) : "--:--:--:--";
        _textPlaylistDuration.SetText("Duration " + timecode);
    }

    private void UpdatePlayPauseToggle()
    {
        VideoRack.ModuleData.StatusStates? status = _modulePlayerData?.ModuleUI?.ModuleData?.Status;

        _togglePlaylistEditorPlay.SetIsOnWithoutNotify(status == VideoRack.ModuleData.StatusStates.Playing);
        _togglePlaylistEditorPause.SetIsOnWithoutNotify(status == VideoRack.ModuleData.StatusStates.Paused);
    }

    public void OnTimelineEvent(object o, TimelineUI.TimelineEventArgs arg)
    {
        switch (arg.TimelineEventType)
        {
            case TimelineUI.TimelineEventArgs.TimelineEventTypes.NewClipSelected:
                // Only NewClipSelected is handled; the selection is read back from the timeline by
                // Id and the clip fields refresh to match.
                _timelineClipSelected = _playerData.PlayList.Find(clip => clip.Id == _timelineUI.ClipSelectedId);
                UpdateClipInfo();
                break;
        }
    }
}

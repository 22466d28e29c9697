/*
 * Drives a remote-control panel for a networked video deck through a BmdUtilities.HyperdeckRemote
 * instance. Buttons, toggles, dropdowns and input fields become deck commands, and the panel shows
 * the deck's transport, clip, timeline, slot and configuration state. Initialize must run first:
 * it takes the ModuleUI, creates the remote, connects to the stored address and starts the Polling
 * coroutine. Deck notifications reach OnHyperdeckRemoteEvent, which only raises _new* flags.
 * Polling, about every 0.1 s, applies each raised flag through its UpdateUi* method and clears it.
 * GetPlaylist copies the deck timeline out to MediaPlayerData in seconds, and SetPlaylist rebuilds
 * the timeline from it.
 */
using System;
using System.Collections;
using System.Linq;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using VideoRack;
using VideoUtilities;
using static VideoUtilities.VideoStandards;
using BmdUtilities;

/// <summary>
/// Every serialized control below is assigned in the Inspector and is dereferenced without null
/// checks, so a missing reference throws as soon as Start or the Polling loop reaches it.
/// </summary>
public class HyperdeckRemoteUI : MonoBehaviour
{
    // Remote controls
    [SerializeField] Button _buttonRewind = null;
    /// <summary>
    /// The UI sets these transport toggles with SetIsOnWithoutNotify so they mirror the deck, which
    /// fires no listener; only a user click reaches the commands wired in Start.
    /// </summary>
    [SerializeField] Toggle _togglePlay = null;
    [SerializeField] Toggle _togglePause = null;
    [SerializeField] Toggle _toggleRecord = null;
    [SerializeField] Toggle _toggleStop = null;
    [SerializeField] Button _buttonPrevious = null;
    [SerializeField] Toggle _toggleFastBackward = null;
    [SerializeField] Button _buttonPreviousFrame = null;
    [SerializeField] Button _buttonNextFrame = null;
    [SerializeField] Button _buttonNext = null;
    [SerializeField] Toggle _toggleFastForward = null;
    /// <summary>
    /// No listener is attached here; UpdateUiPlayMode keeps it the opposite of
    /// _togglePlaySingleClip.
    /// </summary>
    [SerializeField] Toggle _togglePlayAll = null;
    [SerializeField] Toggle _togglePlaySingleClip = null;
    [SerializeField] Toggle _togglePlayRangeTimecode = null;
    [SerializeField] Toggle _toggleLoop = null;

    /// <summary>
    /// The clip in and out fields show the current timeline clip's in and out timecodes, and
    /// UpdateUiClipInfo rewrites them whenever the playing clip changes.
    /// </summary>
    [SerializeField] TMP_InputField _inputfieldClipIn = null;
    [SerializeField] Button _buttonSetclipIn = null;
    [SerializeField] Button _buttonGotoclipIn = null;
    [SerializeField] Button _buttonClearclipIn = null;
    [SerializeField] TMP_InputField _inputfieldClipOut = null;
    [SerializeField] Button _buttonSetClipOut = null;
    [SerializeField] Button _buttonGotoClipOut = null;
    [SerializeField] Button _buttonClearClipOut = null;
    /// <summary>
    /// The range fields hold the span used by the range-timecode play mode; SetRangeStart and
    /// SetRangeEnd rewrite their text with the last accepted value.
    /// </summary>
    [SerializeField] TMP_InputField _inputfieldRangeStart = null;
    [SerializeField] Button _buttonSetRangeStart = null;
    [SerializeField] Button _buttonGotoRangeStart = null;
    [SerializeField] TMP_InputField _inputfieldRangeEnd = null;
    [SerializeField] Button _buttonSetRangeEnd = null;
    [SerializeField] Button _buttonGotoRangeEnd = null;

    /// <summary>
    /// Runs from 0 to 1 across the current clip between its in and out points. Dragging it seeks
    /// the deck through SetClipPosition.
    /// </summary>
    [SerializeField] Scrollbar _scrollbarClipPosition = null;
    [SerializeField] TMP_Text _textTimelinePosition = null;
    [SerializeField] TMP_Text _textTimelineRemain = null;
    [SerializeField] TMP_Text _textClipPosition = null;
    [SerializeField] TMP_Text _textClipRemain = null;
    [SerializeField] TMP_Text _textTransportStatus = null;
    [SerializeField] TMP_Text _textDroppedFrames = null;
    [SerializeField] TMP_Text _textRemoteInfo = null;
    [SerializeField] TMP_Text _textDeviceInfo = null;

    // Settings controls
    [SerializeField] Button _buttonRemoteSettings = null;
    [SerializeField] GameObject _remoteSettingsPopUp = null;
    [SerializeField] TMP_InputField _inputFieldAddress = null;
    [SerializeField] TMP_InputField _inputFieldFilename = null;
    [SerializeField] Toggle _toggleAppendTimestamp = null;
    [SerializeField] TMP_Dropdown _dropdownFileFormat = null;
    [SerializeField] TMP_Dropdown _dropdownAudioCodec = null;
    [SerializeField] TMP_Dropdown _dropdownVideoInput = null;
    [SerializeField] TMP_Dropdown _dropdownAudioInput = null;
    [SerializeField] TMP_Dropdown _dropdownAudioChannels = null;
    [SerializeField] TMP_Dropdown _dropdownTimecodeInput = null;
    [SerializeField] TMP_InputField _inputFielTimecodePreset = null;
    /// <summary>
    /// Index 0 is slot 1 and index 1 is slot 2; the same index selects the entry of _diskMounted
    /// that the format wait watches.
    /// </summary>
    [SerializeField] TMP_Dropdown _dropdownFormatDiskSlot = null;
    [SerializeField] TMP_Dropdown _dropdownFilesystem = null;
    [SerializeField] Button _buttonFormatDisk = null;
    /// <summary>
    /// Hidden until the deck answers FormatDiskPrepare with a format token. It is hidden again when
    /// the slot or filesystem choice changes.
    /// </summary>
    [SerializeField] Button _buttonFormatDiskConfirm = null;
    /// <summary>
    /// A status badge that shows FORMATTING while a format runs and DISK READY once the slot
    /// reports mounted again.
    /// </summary>
    [SerializeField] GameObject _formatDiskState = null;
    [SerializeField] TMP_InputField _inputFieldCommand = null;
    /// <summary>
    /// While this is on and the deck is connected, Polling requests transport info on every tick.
    /// </summary>
    [SerializeField] Toggle _toggleTransportPolling = null;

    // Playlist controls
    [SerializeField] Toggle _toggleSlot1 = null;
    [SerializeField] Toggle _toggleSlot2 = null;
    [SerializeField] Button _buttonPlaylistLoad = null;
    [SerializeField] Button _buttonPlaylistSave = null;
    [SerializeField] Button _buttonAddAllClipsToTimeline = null;
    [SerializeField] Button _buttonClearTimeline = null;
    /// <summary>
    /// Options are built from HyperdeckRemote.ClipList in list order, so the dropdown value is
    /// passed as a list index to AddClipToTimeline.
    /// </summary>
    [SerializeField] TMP_Dropdown _dropdownClipList = null;
    [SerializeField] Button _buttonRefreshDiskList = null;
    [SerializeField] Button _buttonAddClipToTimeline = null;    
    [SerializeField] Button _buttonMoveUpTimelineClip = null;
    [SerializeField] Button _buttonMoveDownTimelineClip = null;
    [SerializeField] Button _buttonRemoveTimelineClip = null;
    [SerializeField] TMP_Text _textTimelineDuration = null;
    /// <summary>
    /// Parent of the timeline rows; UpdateUiTimeline destroys and recreates all of its children on
    /// every timeline change.
    /// </summary>
    [SerializeField] Transform _transformTimelineList = null;
    [SerializeField] ToggleGroup _toggleGroupTimelineList = null;

    private int _playingClipId;
    /// <summary>
    /// Each assignment raises HyperdeckRemoteUIEvent with null args, even when the value is
    /// unchanged; UpdateUiTransportInfo assigns only when the deck's ClipId differs.
    /// </summary>
    public int PlayingClipId
    {
        get { return _playingClipId; }
        set { _playingClipId = value; this.OnHyperdeckRemoteUIEvent(null); }
    }
    /// <summary>
    /// Replaced by a fresh instance in Initialize, so anything that captured the earlier instance
    /// keeps using it.
    /// </summary>
    public BmdUtilities.HyperdeckRemote HyperdeckRemote { get; set; }
    // to display playlist selection
    public int ClipSelectedIndex { get; set; }
    // notifies mediaplayer when a clip is selected
    public event EventHandler HyperdeckRemoteUIEvent;
    // Module
    private ModuleUI _moduleUI;

    // Flags, state checks and timing
    private bool _newConnectionState;
    /// <summary>
    /// OnHyperdeckRemoteEvent sets each _new* flag and the matching update clears it. Several
    /// notifications of one kind between two Polling ticks therefore cause a single UI update.
    /// </summary>
    private bool _newTransportInfo;
    private bool _newClipList;
    private bool _newTimeline;
    private bool _newConfiguration;
    private bool _newError;
    private bool _newMessage;
    private bool _newDiskFormatToken;
    private bool _newSlotInfo;
    private bool _newDroppedFrames;

    /// <summary>
    /// One entry per slot at index slot minus one. UpdateUiSlotInfo writes it, FormatDisk clears
    /// it, and WaitFormatDiskCompleted waits on it.
    /// </summary>
    private bool[] _diskMounted;
    private float _timelineClipDuration;
    /// <summary>
    /// Seconds of timeline that come before the current clip. UpdateUiDisplay adds the in-clip
    /// position to it to get the timeline position.
    /// </summary>
    private float _timelineClipIn;
    /// <summary>
    /// Sum of the durations of timeline clips found in the disk clip list, rebuilt from zero by
    /// UpdateUiTimeline.
    /// </summary>
    private float _timelineDuration;
    /// <summary>
    /// Formatted in and out timecodes of the current clip, kept equal to what the clip in and out
    /// fields show.
    /// </summary>
    private string _clipIn;
    private string _clipEnd;
    /// <summary>
    /// Set to 00:00:00:00 in Initialize and changed only through SetRangeStart and SetRangeEnd.
    /// </summary>
    private string _rangeStart;
    private string _rangeEnd;
    /// <summary>
    /// The ClipId that UpdateUiClipInfo last handled; Polling sets it to -1 so that the next ClipId
    /// seen differs and the clip info refreshes.
    /// </summary>
    private int _lastClipId;

    // Media player
    public MediaPlayerDataHyperdeck MediaPlayerData { get; set; }

    #region UI Listeners

    /// <summary>
    /// Unity calls Start once, before the first frame update. Lambda listeners read HyperdeckRemote
    /// when they fire. Method-group listeners such as SetAppendTimestamp and AddAllClipsToTimeline
    /// are bound here from the value HyperdeckRemote has when Start runs, so the order of
    /// Initialize and Start decides which instance they call.
    /// </summary>
    private void Start()
    {
        _buttonRewind.onClick.AddListener(() => HyperdeckRemote.Rewind());
        // Only the switch to on sends a command; switching a transport toggle off sends nothing.
        _togglePlay.onValueChanged.AddListener((value) => { if (value) HyperdeckRemote.Play(); });
        _togglePause.onValueChanged.AddListener((value) => { if (value) HyperdeckRemote.Pause(); });
        _toggleRecord.onValueChanged.AddListener((value) => { if (value) Record(); });
        _toggleStop.onValueChanged.AddListener((value) => { if (value) HyperdeckRemote.Stop(); });
        _buttonPrevious.onClick.AddListener(() => HyperdeckRemote.Previous());
        _toggleFastBackward.onValueChanged.AddListener((value) => { if (value) HyperdeckRemote.FastBackward(); });
        _buttonPreviousFrame.onClick.AddListener(() => HyperdeckRemote.PreviousFrame());
        _buttonNextFrame.onClick.AddListener(() => HyperdeckRemote.NextFrame());
        _toggleFastForward.onValueChanged.AddListener((value) => { if (value) HyperdeckRemote.FastForward(); });
        _buttonNext.onClick.AddListener(() => HyperdeckRemote.Next());
        // Display updates move this scrollbar with SetValueWithoutNotify, so only user input
        // reaches SetClipPosition and no seek loop arises.
        _scrollbarClipPosition.onValueChanged.AddListener(SetClipPosition);
        // Single-clip and loop are sent together, each reading the other toggle's current state,
        // so changing one never resets the other on the deck.
        _togglePlaySingleClip.onValueChanged.AddListener((value) => { HyperdeckRemote.SetPlayMode(value, _toggleLoop.isOn); });
        _toggleLoop.onValueChanged.AddListener((value) => { HyperdeckRemote.SetPlayMode(_togglePlaySingleClip.isOn, value); });
        // Sends the range as held right now; a later range edit reaches the deck only when this
        // toggle changes again.
        _togglePlayRangeTimecode.onValueChanged.AddListener((value) => { HyperdeckRemote.SetPlayRangeTimecode(value, _rangeStart, _rangeEnd); });

        _buttonRemoteSettings.onClick.AddListener(() => _remoteSettingsPopUp.gameObject.SetActive(true));
        _inputFieldAddress.onEndEdit.AddListener(SetAddress);
        // The prefix is stored in MediaPlayerData and read by Record when it builds the next file
        // name.
        _inputFieldFilename.onEndEdit.AddListener((value) => { MediaPlayerData.RecordFilenamePrefix = value; });
        _toggleAppendTimestamp.onValueChanged.AddListener(HyperdeckRemote.SetAppendTimestamp);
        _dropdownFileFormat.onValueChanged.AddListener(HyperdeckRemote.SetFileformat);
        _dropdownAudioCodec.onValueChanged.AddListener(HyperdeckRemote.SetAudioCodec);
        _dropdownAudioChannels.onValueChanged.AddListener(HyperdeckRemote.SetAudioInputChannels);
        _dropdownAudioInput.onValueChanged.AddListener(HyperdeckRemote.SetAudioInput);
        _dropdownVideoInput.onValueChanged.AddListener(HyperdeckRemote.SetVideoInput);
        _dropdownTimecodeInput.onValueChanged.AddListener(HyperdeckRemote.SetTimecodeInput);
        _inputFielTimecodePreset.onEndEdit.AddListener((value) => { SetTimecodePreset(value); });
        // Changing slot or filesystem hides a pending confirm button, so a token prepared for one
        // choice is not confirmed for another.
        _dropdownFormatDiskSlot.onValueChanged.AddListener((value) => { _buttonFormatDiskConfirm.gameObject.SetActive(false); });
        _dropdownFilesystem.onValueChanged.AddListener((value) => { _buttonFormatDiskConfirm.gameObject.SetActive(false); });
        // Only prepares the format; the confirm button appears after Polling sees the
        // DiskFormatToken flag.
        _buttonFormatDisk.onClick.AddListener(() => { HyperdeckRemote.FormatDiskPrepare(_dropdownFormatDiskSlot.value, _dropdownFilesystem.value); });
        _buttonFormatDiskConfirm.onClick.AddListener(FormatDisk);
        // Two fixed options whose index matches _diskMounted and the slot number minus one.
        _dropdownFormatDiskSlot.ClearOptions();
        List<string> formatOptions = new List<string>() { "SLOT 1", "SLOT 2" };
        _dropdownFormatDiskSlot.AddOptions(formatOptions);
        _inputFieldCommand.onEndEdit.AddListener((value) => { HyperdeckRemote.SendCommand(value); });

        // Slot toggles send 1-based slot numbers, and only when switched on.
        _toggleSlot1.onValueChanged.AddListener((bool enable) => { if (enable) { HyperdeckRemote.SetSlot(1); } });
        _toggleSlot2.onValueChanged.AddListener((bool enable) => { if (enable) { HyperdeckRemote.SetSlot(2); } });
        _buttonPlaylistLoad.onClick.AddListener(SetPlaylist);
        _buttonPlaylistSave.onClick.AddListener(GetPlaylist);
        _buttonRefreshDiskList.onClick.AddListener(() => { HyperdeckRemote.GetClipList(); });
        _buttonAddClipToTimeline.onClick.AddListener(() => { HyperdeckRemote.AddClipToTimeline(_dropdownClipList.value); });
        _buttonMoveUpTimelineClip.onClick.AddListener(MoveUpTimelineClip);
        _buttonMoveDownTimelineClip.onClick.AddListener(MoveDownTimelineClip);
        _buttonRemoveTimelineClip.onClick.AddListener(RemoveTimelineClip);
        _buttonAddAllClipsToTimeline.onClick.AddListener(HyperdeckRemote.AddAllClipsToTimeline);
        _buttonClearTimeline.onClick.AddListener(ClearPlaylist);

        _inputfieldClipIn.onEndEdit.AddListener(SetClipIn);
        // Set buttons take the deck's current transport timecode and pass it through the same
        // formatting as typed text.
        _buttonSetclipIn.onClick.AddListener(() => { SetClipIn(HyperdeckRemote.TransportInfo.Timecode); });
        _buttonGotoclipIn.onClick.AddListener(() => { HyperdeckRemote.GotoClipStart(); });
        _buttonClearclipIn.onClick.AddListener(() => { HyperdeckRemote.ClearClipIn();  });

        _inputfieldClipOut.onEndEdit.AddListener(SetClipOut);
        _buttonSetClipOut.onClick.AddListener(() => { SetClipOut(HyperdeckRemote.TransportInfo.Timecode); });
        _buttonGotoClipOut.onClick.AddListener(() => { HyperdeckRemote.GotoClipEnd(); });
        _buttonClearClipOut.onClick.AddListener(() => { HyperdeckRemote.ClearClipOut(); });

        _inputfieldRangeStart.onEndEdit.AddListener(SetRangeStart);
        _buttonSetRangeStart.onClick.AddListener(() => { SetRangeStart(HyperdeckRemote.TransportInfo.Timecode); });
        // Seeks to the stored range start as last accepted, not to the field's unsaved text.
        _buttonGotoRangeStart.onClick.AddListener(() => { HyperdeckRemote.GotoClipTimecode(_rangeStart); });
        _inputfieldRangeEnd.onEndEdit.AddListener(SetRangeEnd);
        _buttonSetRangeEnd.onClick.AddListener(() => { SetRangeEnd(HyperdeckRemote.TransportInfo.Timecode); });
        _buttonGotoRangeEnd.onClick.AddListener(() => { HyperdeckRemote.GotoClipTimecode(_rangeEnd); });
    }

    #endregion UI listeners

    #region Initialization

    /// <summary>
    /// Must run before Polling or any handler touches HyperdeckRemote. Each option list is filled
    /// from the remote's array in array order. A dropdown index is therefore the array index passed
    /// to the matching setter, and UpdateUiConfiguration finds it again with Array.IndexOf.
    /// </summary>
    public void Initialize(ModuleUI module)
    {
        _moduleUI = module;
        _moduleUI.ModuleData.ModuleDataEvent += OnModuleDataEvent;

        // A direct cast, so a media player of any other type throws InvalidCastException here.
        MediaPlayerData = (MediaPlayerDataHyperdeck)_moduleUI.ModuleData.MediaPlayer;
        _dropdownFileFormat.ClearOptions();
        _dropdownFileFormat.AddOptions(HyperdeckRemote.FileFormat.ToList());
        _dropdownAudioCodec.ClearOptions();
        _dropdownAudioCodec.AddOptions(HyperdeckRemote.AudioCodec.ToList());
        _dropdownVideoInput.ClearOptions();
        _dropdownVideoInput.AddOptions(HyperdeckRemote.VideoInput.ToList());
        _dropdownAudioInput.ClearOptions();
        _dropdownAudioInput.AddOptions(HyperdeckRemote.AudioInput.ToList());
        _dropdownAudioChannels.ClearOptions();
        _dropdownAudioChannels.AddOptions(HyperdeckRemote.AudioInputChannels.ToList());
        _dropdownTimecodeInput.ClearOptions();
        _dropdownTimecodeInput.AddOptions(HyperdeckRemote.TimecodeInput.ToList());
        // Writes the stored address and prefix into their fields without notify, so no reconnect
        // or prefix write is triggered.
        LoadSettings();    

        // From here on HyperdeckRemote is the new instance; the handler is attached before Connect
        // so a connection notification raised after Connect sets its flag.
        HyperdeckRemote = new BmdUtilities.HyperdeckRemote();
        _dropdownFilesystem.ClearOptions();
        _dropdownFilesystem.AddOptions(HyperdeckRemote.FilesystemFormat.ToList());
        _dropdownFilesystem.value = 0;
        _buttonFormatDiskConfirm.gameObject.SetActive(false);
        _formatDiskState.SetActive(false);
        // Both slots start unmounted until slot info arrives from the deck.
        _diskMounted = new bool[2];

        HyperdeckRemote.HyperdeckRemoteEvent += OnHyperdeckRemoteEvent;
        HyperdeckRemote.Connect(MediaPlayerData.Address);

        _rangeStart = "00:00:00:00";
        _rangeEnd = "00:00:00:00";

        // Started by name, which StopAllCoroutines in OnDestroy also stops.
        StartCoroutine("Polling");
        MediaPlayerData.MediaPlayerDataEvent += OnMediaPlayerDataEvent;
    }

    private void LoadSettings()
    {
        _inputFieldAddress.SetTextWithoutNotify(MediaPlayerData.Address);
        _inputFieldFilename.SetTextWithoutNotify(MediaPlayerData.RecordFilenamePrefix);
    }
    #endregion Initialization

    #region Remote controls

    /// <summary>
    /// Builds the file name from the prefix, the date and the rack timecode, joined by dashes; for
    /// example prefix Cam with rack timecode 10:15:30:00 ends in -10-15-30-00.
    /// </summary>
    public void Record()
    {
        // Create record filename on HyperDeck storage
        System.DateTime date = System.DateTime.Today;
        // Year, month and day are not zero-padded, so month 3 appears as 3, not 03.
        string dateString = date.Year.ToString() + "-" + date.Month.ToString() + "-" + date.Day.ToString();
        string timecodeString = _moduleUI.VideoRackUI.Timecode;
        timecodeString = timecodeString.Replace(":", "-");
        HyperdeckRemote.Record(MediaPlayerData.RecordFilenamePrefix + "-" + dateString + "-" + timecodeString);
    }

    /// <summary>
    /// The preset is sent before the record command, so recording starts at that timecode if the
    /// deck applies it first.
    /// </summary>
    public void Record(string timecodePreset)
    {
        SetTimecodePreset(timecodePreset);
        Record();
    }

    /// <summary>
    /// Falls back to 00:00:00:00 when the slot's video format is null, its parsed framerate is zero
    /// or less, or the text cannot be formatted at that rate.
    /// </summary>
    private void SetTimecodePreset(string timecodePreset)
    {
        string startTimecode = "00:00:00:00";
        //Check for valid timecode format
        if (HyperdeckRemote.SlotInfo.VideoFormat != null)
        {
            float framerate = VideoStandard.Parse(HyperdeckRemote.SlotInfo.VideoFormat).Framerate;
            if (framerate > 0)
            {
                string formatTimecodePreset = Timecode.FormatTimecode(timecodePreset, framerate);
                // An empty result from FormatTimecode is treated as rejected input, and the
                // default stays.
                if (formatTimecodePreset != string.Empty)
                {
                    startTimecode = formatTimecodePreset;
                }
            }
        }
        HyperdeckRemote.SetTimecodePreset(startTimecode);
    }

    /// <summary>
    /// Index 0 cannot move up; the selection moves with the clip so the same clip stays selected.
    /// </summary>
    private void MoveUpTimelineClip()
    {
        if (ClipSelectedIndex > 0)
        {
            HyperdeckRemote.MoveUpTimelineClip(ClipSelectedIndex);
            ClipSelectedIndex--;
        }
    }

    /// <summary>
    /// The last index cannot move down; the count is read from the deck timeline held by the
    /// remote.
    /// </summary>
    private void MoveDownTimelineClip()
    {
        if (ClipSelectedIndex < HyperdeckRemote.Timeline.ClipList.Count - 1)
        {
            HyperdeckRemote.MoveDownTimelineClip(ClipSelectedIndex);
            ClipSelectedIndex++;
        }
    }

    /// <summary>
    /// Does nothing on an empty timeline. If the selection is at or past the end afterwards, it
    /// steps back one to the new last clip.
    /// </summary>
    private void RemoveTimelineClip()
    {
        if (HyperdeckRemote.Timeline.ClipList.Count > 0)
        {
            HyperdeckRemote.RemoveTimelineClip(ClipSelectedIndex);
            if (ClipSelectedIndex >= HyperdeckRemote.Timeline.ClipList.Count)
            {
                ClipSelectedIndex--;
            }
        }
    }

    private void SetAddress(string address)
    {
        // Check valid ip address
        string pattern = @"\b(25[0-5]|2[0-4][0-9]|[01]?[0-9][0-9]?)\.(25[0-5]|2[0-4][0-9]|[01]?[0-9][0-9]?)\.(25[0-5]|2[0-4][0-9]|[01]?[0-9][0-9]?)\.(25[0-5]|2[0-4][0-9]|[01]?[0-9][0-9]?)\b";
        if (Regex.IsMatch(address, pattern))
        {
            MediaPlayerData.Address = address;
        }
        _inputFieldAddress.SetTextWithoutNotify(MediaPlayerData.Address);
        HyperdeckRemote.Disconnect();
        HyperdeckRemote.Connect(MediaPlayerData.Address);
    }

    /// <summary>
    /// Maps the scrollbar ratio onto the current clip. For example, in at 10 s, out at 30 s and
    /// ratio 0.25 give 20 × 0.25 + 10 = 15 s, converted back to timecode for the seek.
    /// </summary>
    private void SetClipPosition(float ratio)
    {
        // ClipId is 1-based and 0 means no clip; the timeline list is 0-based, hence the minus
        // one.
        if (HyperdeckRemote.TransportInfo.ClipId > 0)
        {
            int clipIndex = HyperdeckRemote.TransportInfo.ClipId - 1;
            float inSeconds = Timecode.TimecodeToSeconds(HyperdeckRemote.Timeline.ClipList[clipIndex].InTimecode, HyperdeckRemote.CurrentVideoStandard.Framerate);
            float outSeconds = Timecode.TimecodeToSeconds(HyperdeckRemote.Timeline.ClipList[clipIndex].OutTimecode, HyperdeckRemote.CurrentVideoStandard.Framerate);
            float clipDuration = outSeconds - inSeconds;
            float positionSeconds = (clipDuration * ratio) + inSeconds;
            string positionTimecode = Timecode.SecondsToTimecode(positionSeconds, HyperdeckRemote.CurrentVideoStandard.Framerate);
            HyperdeckRemote.GotoClipTimecode(positionTimecode);
        }
    }

    /// <summary>
    /// Rejected text is not sent and the field is not rewritten here; UpdateUiClipInfo later
    /// refreshes it from the timeline.
    /// </summary>
    private void SetClipIn(string timecode)
    {
        string formatTimecode = Timecode.FormatTimecode(timecode, HyperdeckRemote.CurrentVideoStandard.Framerate);
        if (formatTimecode != string.Empty)
        {
            _clipIn = formatTimecode;
            HyperdeckRemote.SetClipIn(_clipIn);
        }
    }

    private void SetClipOut(string timecode)
    {
        string formatTimecode = Timecode.FormatTimecode(timecode, HyperdeckRemote.CurrentVideoStandard.Framerate);
        if (formatTimecode != string.Empty)
        {
            _clipEnd = formatTimecode;
            HyperdeckRemote.SetClipOut(_clipEnd);
        }

    }
    /// <summary>
    /// Changes only the local range and sends nothing to the deck. The field always ends up showing
    /// the last accepted start.
    /// </summary>
    private void SetRangeStart(string timecode)
    {
        string formatTimecode = Timecode.FormatTimecode(timecode, HyperdeckRemote.CurrentVideoStandard.Framerate);
        if (formatTimecode != string.Empty)
        {
            _rangeStart = formatTimecode;
        }
        _inputfieldRangeStart.SetTextWithoutNotify(_rangeStart);
    }

    private void SetRangeEnd(string timecode)
    {
        string formatTimecode = Timecode.FormatTimecode(timecode, HyperdeckRemote.CurrentVideoStandard.Framerate);
        if (formatTimecode != string.Empty)
        {
            _rangeEnd = formatTimecode;
        }
        _inputfieldRangeEnd.SetTextWithoutNotify(_rangeEnd);
    }

    /// <summary>
    /// Adds an AutoDisableUI component to the confirm button, and FormatDisk destroys it when
    /// confirming. Clearing the flag keeps Polling from calling this again for the same token.
    /// </summary>
    private void ShowDiskFormatConfirm()
    {
        _buttonFormatDiskConfirm.gameObject.SetActive(true);
        _buttonFormatDiskConfirm.gameObject.AddComponent<AutoDisableUI>();
        _newDiskFormatToken = false;
    }

    /// <summary>
    /// Marks the chosen slot unmounted before confirming, so the wait below starts from false and
    /// ends only when a fresh slot report says mounted. The slot dropdown and format button are
    /// locked so the slot index being watched cannot change.
    /// </summary>
    private void FormatDisk()
    {
        _diskMounted[_dropdownFormatDiskSlot.value] = false;
        _dropdownFormatDiskSlot.interactable = false;
        _buttonFormatDisk.interactable = false;
        _buttonFormatDiskConfirm.gameObject.SetActive(false);
        Destroy(_buttonFormatDiskConfirm.GetComponent<AutoDisableUI>());
        _formatDiskState.SetActive(true);
        _formatDiskState.GetComponentInChildren<TMP_Text>().SetText("FORMATTING");
        _formatDiskState.GetComponent<Image>().color = Color.red;
        _formatDiskState.GetComponent<ImageBlinking>().Enable = true;
        HyperdeckRemote.FormatDiskConfirm();
        StartCoroutine(WaitFormatDiskCompleted());
    }

    /// <summary>
    /// WaitUntil re-checks every frame with no time limit, so the badge keeps blinking until
    /// UpdateUiSlotInfo reports that slot mounted.
    /// </summary>
    private IEnumerator WaitFormatDiskCompleted()
    {
        yield return new WaitUntil(() => _diskMounted[_dropdownFormatDiskSlot.value] == true);
        _formatDiskState.GetComponentInChildren<TMP_Text>().SetText("DISK READY");
        _formatDiskState.GetComponent<Image>().color = Color.green;
        _formatDiskState.GetComponent<ImageBlinking>().Enable = false;
        _formatDiskState.AddComponent<AutoDisableUI>();
        _dropdownFormatDiskSlot.interactable = true;
        _buttonFormatDisk.interactable = true;
    }

    public void ClearPlaylist()
    {
        HyperdeckRemote.ClearTimeline();
    }
    #endregion
    #region UI Display

    /// <summary>
    /// Called on every Polling tick while the deck is not connected, so the counters stay blank
    /// until a connection returns.
    /// </summary>
    private void ResetUiDisplay()
    {
        _textClipPosition.SetText("  :  :  :  ");
        _textClipRemain.SetText("  :  :  :  ");
        _textTimelineRemain.SetText("  :  :  :  ");
        _scrollbarClipPosition.SetValueWithoutNotify(0);
    }
    /// <summary>
    /// Array.IndexOf maps each configuration string to its dropdown row, using the same arrays that
    /// filled the options in Initialize; nothing is sent back because all writes skip notification.
    /// </summary>
    private void UpdateUiConfiguration()
    {
        _newConfiguration = false;
        _toggleAppendTimestamp.SetIsOnWithoutNotify(HyperdeckRemote.Configuration.AppendTimestamp);
        _dropdownFileFormat.SetValueWithoutNotify(Array.IndexOf(HyperdeckRemote.FileFormat, HyperdeckRemote.Configuration.FileFormat));
        _dropdownAudioCodec.SetValueWithoutNotify(Array.IndexOf(HyperdeckRemote.AudioCodec, HyperdeckRemote.Configuration.AudioCodec));
        _dropdownAudioInput.SetValueWithoutNotify(Array.IndexOf(HyperdeckRemote.AudioInput, HyperdeckRemote.Configuration.AudioInput));
        _dropdownVideoInput.SetValueWithoutNotify(Array.IndexOf(HyperdeckRemote.VideoInput, HyperdeckRemote.Configuration.VideoInput));
        _dropdownAudioChannels.SetValueWithoutNotify(Array.IndexOf(HyperdeckRemote.AudioInputChannels, HyperdeckRemote.Configuration.AudioInputChannels));
        _dropdownTimecodeInput.SetValueWithoutNotify(Array.IndexOf(HyperdeckRemote.TimecodeInput, HyperdeckRemote.Configuration.TimecodeInput));
        _inputFielTimecodePreset.SetTextWithoutNotify(HyperdeckRemote.Configuration.TimecodePreset);
    }

    /// <summary>
    /// Order matters: UpdateUiDisplay writes the clip-remain text first, and
    /// UpdateUiTransportStatus then replaces it with an h:m:s value while recording.
    /// </summary>
    private void UpdateUiTransportInfo()
    {
        if (PlayingClipId != HyperdeckRemote.TransportInfo.ClipId)
        {
            PlayingClipId = HyperdeckRemote.TransportInfo.ClipId;
        }
        UpdateUiDisplay();
        UpdateUiSlotSelection();
        UpdateUiPlayMode();
        UpdateUiTransportStatus();
        _newTransportInfo = false;
    }

    /// <summary>
    /// Works in seconds at the deck's current framerate. Example: in 00:00:10:00, out 00:00:20:00
    /// and display timecode 00:00:14:00 give a position of 4 s, a remain of 6 s and a scrollbar
    /// value of 4 / 10 = 0.4. Every text stays --:--:--:-- when there is no current clip.
    /// </summary>
    private void UpdateUiDisplay()
    {
        string clipPositionTimecode = "--:--:--:--";
        string clipRemainTimecode = "--:--:--:--";
        string timelinePositionTimecode = "--:--:--:--";
        string timelineRemainTimecode = "--:--:--:--";
        string transportStatus;

        // Clip info
        if (HyperdeckRemote.Timeline?.ClipList?.Count > 0 && HyperdeckRemote.TransportInfo.ClipId > 0)
        {
            int selectedClipIndex = HyperdeckRemote.TransportInfo.ClipId - 1;
            // Guards the list index, so a ClipId beyond the timeline length leaves the
            // placeholders.
            if (selectedClipIndex > -1 && selectedClipIndex < HyperdeckRemote.Timeline?.ClipList?.Count)
            {
                float timelineClipInSeconds = Timecode.TimecodeToSeconds(HyperdeckRemote.Timeline.ClipList[selectedClipIndex].InTimecode, HyperdeckRemote.CurrentVideoStandard.Framerate);
                float timelineClipOutSeconds = Timecode.TimecodeToSeconds(HyperdeckRemote.Timeline.ClipList[selectedClipIndex].OutTimecode, HyperdeckRemote.CurrentVideoStandard.Framerate);
                float timelineClipDuration = timelineClipOutSeconds - timelineClipInSeconds;
                float currentPositionSeconds = Timecode.TimecodeToSeconds(HyperdeckRemote.TransportInfo.DisplayTimecode, HyperdeckRemote.CurrentVideoStandard.Framerate);
                float clipRemainSeconds = timelineClipOutSeconds - currentPositionSeconds;
                float clipPositionSeconds = currentPositionSeconds - timelineClipInSeconds;
                // Also requires a non-empty disk clip list, not only timeline clips.
                if (HyperdeckRemote.ClipList?.Count > 0 && HyperdeckRemote.TransportInfo.ClipId > 0)
                {
                    // Outside recording the clip position is measured from the in point, and the
                    // timeline position is _timelineClipIn plus that position, counted down from
                    // _timelineDuration.
                    if (HyperdeckRemote.TransportInfo.Status.IndexOf("record") < 0)
                    {
                        clipPositionTimecode = Timecode.SecondsToTimecode(clipPositionSeconds, HyperdeckRemote.CurrentVideoStandard.Framerate);
                        clipRemainTimecode = Timecode.SecondsToTimecode(clipRemainSeconds, HyperdeckRemote.CurrentVideoStandard.Framerate);
                        // Timeline info
                        float timelinePositionSeconds = _timelineClipIn + clipPositionSeconds;
                        float timelineRemainSeconds = _timelineDuration - timelinePositionSeconds;
                        timelinePositionTimecode = Timecode.SecondsToTimecode(timelinePositionSeconds, HyperdeckRemote.CurrentVideoStandard.Framerate);
                        timelineRemainTimecode = Timecode.SecondsToTimecode(timelineRemainSeconds, HyperdeckRemote.CurrentVideoStandard.Framerate);
                    }
                    else
                    {
                        // While recording, the raw display timecode is shown and the remain text
                        // takes the slot's recording time.
                        clipPositionTimecode = Timecode.SecondsToTimecode(currentPositionSeconds, HyperdeckRemote.CurrentVideoStandard.Framerate);
                        clipRemainTimecode = HyperdeckRemote.SlotInfo.RecordingTime;
                    }
                    float clipPositionNormalized = clipPositionSeconds / timelineClipDuration;
                    // Leaves the scrollbar alone while the pointer holds it, so a user drag is not
                    // pulled back by the deck's position.
                    if (!_scrollbarClipPosition.GetComponent<PointerInterractDetection>().PointerInteraction)
                    {
                        _scrollbarClipPosition.SetValueWithoutNotify(clipPositionNormalized);
                    }
                }
            }
        }
        _textClipPosition.SetText(clipPositionTimecode);
        _textClipRemain.SetText(clipRemainTimecode);
        _textTimelinePosition.SetText(timelinePositionTimecode);
        _textTimelineRemain.SetText(timelineRemainTimecode);

        // Produces two lines such as PLAY 100% and SLOT 1 - CLIP 2 / 5 - plus the video format.
        // The clip part is left out when the timeline has no clips.
        transportStatus = HyperdeckRemote.TransportInfo.Status + " " + HyperdeckRemote.TransportInfo.Speed + "%\n" +
                          "Slot " + HyperdeckRemote.TransportInfo.SlotId + " - ";
        if (HyperdeckRemote.Timeline?.ClipCount > 0)
        {
            transportStatus += "Clip " + HyperdeckRemote.TransportInfo.ClipId + " / " + HyperdeckRemote.Timeline?.ClipCount + " - ";
        }
        transportStatus += HyperdeckRemote.TransportInfo.VideoFormat + "\n";
        _textTransportStatus.SetText(transportStatus.ToUpper());
    }
    private void UpdateUiPlayMode()
    {
        _toggleLoop.SetIsOnWithoutNotify(HyperdeckRemote.TransportInfo.Loop);
        if (HyperdeckRemote.TransportInfo.SingleClip)
        {
            _togglePlayAll.SetIsOnWithoutNotify(false);
            _togglePlaySingleClip.SetIsOnWithoutNotify(true);
        }
        else
        {
            _togglePlayAll.SetIsOnWithoutNotify(true);
            _togglePlaySingleClip.SetIsOnWithoutNotify(false);
        }
    }
    /// <summary>
    /// Any SlotId other than 1 selects the slot 2 toggle.
    /// </summary>
    private void UpdateUiSlotSelection()
    {
        if (HyperdeckRemote.TransportInfo.SlotId == 1)
        {
            _toggleSlot1.SetIsOnWithoutNotify(true);
            _toggleSlot2.SetIsOnWithoutNotify(false);
        }
        else
        {
            _toggleSlot1.SetIsOnWithoutNotify(false);
            _toggleSlot2.SetIsOnWithoutNotify(true);
        }
    }
    /// <summary>
    /// The substring checks are separate ifs in this order, so if a status contains several
    /// keywords, the later check sets ModuleData.Status last. Shuttle picks the toggle by the sign
    /// of Speed, and speed 0 counts as paused.
    /// </summary>
    private void UpdateUiTransportStatus()
    {
        if (HyperdeckRemote.TransportInfo.Status.IndexOf("play") > -1)
        {
            _moduleUI.ModuleData.Status = ModuleData.StatusStates.Playing;
            _togglePlay.SetIsOnWithoutNotify(true);
        }
        if (HyperdeckRemote.TransportInfo.Status.IndexOf("jog") > -1)
        {
            _moduleUI.ModuleData.Status = ModuleData.StatusStates.Paused;
            _togglePause.SetIsOnWithoutNotify(true);
        }
        if (HyperdeckRemote.TransportInfo.Status.IndexOf("shuttle") > -1)
        {
            if (HyperdeckRemote.TransportInfo.Speed > 0)
            {
                _toggleFastForward.SetIsOnWithoutNotify(true);
            }
            if (HyperdeckRemote.TransportInfo.Speed < 0)
            {
                _toggleFastBackward.SetIsOnWithoutNotify(true);
            }
            if (HyperdeckRemote.TransportInfo.Speed == 0)
            {
                _togglePause.SetIsOnWithoutNotify(true);
                _moduleUI.ModuleData.Status = ModuleData.StatusStates.Paused;
            }
            else
            {
                _moduleUI.ModuleData.Status = ModuleData.StatusStates.Seeking;
            }
        }
        if (HyperdeckRemote.TransportInfo.Status.IndexOf("stop") > -1)
        {
            _moduleUI.ModuleData.Status = ModuleData.StatusStates.Stopped;
            _toggleStop.SetIsOnWithoutNotify(true);
        }
        if (HyperdeckRemote.TransportInfo.Status.IndexOf("preview") > -1)
        {
            _moduleUI.ModuleData.Status = ModuleData.StatusStates.Stopped;
            _toggleStop.SetIsOnWithoutNotify(true);
        }
        if (HyperdeckRemote.TransportInfo.Status.IndexOf("record") > -1)
        {
            _moduleUI.ModuleData.Status = ModuleData.StatusStates.Recording;
            _toggleRecord.SetIsOnWithoutNotify(true);
            // RecordingTime is parsed as seconds; if parsing fails, TryParse leaves 0, so the
            // display shows zero time.
            float recordingTimeSeconds;
            float.TryParse(HyperdeckRemote.SlotInfo.RecordingTime, out recordingTimeSeconds);
            string recordingTimecode = Timecode.SecondsToHms(recordingTimeSeconds);
            _textClipRemain.SetText(recordingTimecode);
        }
    }

    private void UpdateUiClipList()
    {
        // Each option reads as clip id, dash, name, in ClipList order, which keeps dropdown
        // indices equal to list indices.
        List<string> clipNameList = new List<string>();
        HyperdeckRemote.ClipList.ForEach(clip => { clipNameList.Add(clip.ClipId + " - " + clip.Name); });
        _dropdownClipList.ClearOptions();
        _dropdownClipList.AddOptions(clipNameList);
        _newClipList = false;
    }

    /// <summary>
    /// Rebuilds the rows and the total duration from scratch, then refreshes the current clip info.
    /// </summary>
    private void UpdateUiTimeline()
    {
        _timelineDuration = 0;
        string timelineDurationTimecode = string.Empty;
        // delete all playlist items
        for (int i = 0; i < _transformTimelineList.childCount; i++)
        {
            Destroy(_transformTimelineList.GetChild(i).gameObject);
        }
        for (int i = 0; i < HyperdeckRemote.Timeline.ClipList?.Count; i++)
        {
            // Loads the row prefab from Resources on each row; the as cast yields null if the
            // asset is not a GameObject.
            GameObject go = Instantiate(Resources.Load("Modules/HyperdeckModuleTimelineItem"), _transformTimelineList) as GameObject;
            Toggle toggle = go.GetComponent<Toggle>();
            toggle.group = _toggleGroupTimelineList;
            if (ClipSelectedIndex == i)
            {
                toggle.SetIsOnWithoutNotify(true);
            }

            HyperdeckRemoteTimelineItemUI timelineItemUI = go.GetComponent<HyperdeckRemoteTimelineItemUI>();
            timelineItemUI.TextId.SetText(HyperdeckRemote.Timeline.ClipList[i].Id.ToString());
            timelineItemUI.TextName.SetText(HyperdeckRemote.Timeline.ClipList[i].Name);
            timelineItemUI.TextStart.SetText(HyperdeckRemote.Timeline.ClipList[i].InTimecode);
            // Rows are matched to disk clips by name. A row with no disk match shows only id, name
            // and start, is not initialized, and adds nothing to the total duration.
            int clipListIndex = HyperdeckRemote.ClipList.FindIndex(clip => clip.Name == HyperdeckRemote.Timeline.ClipList[i].Name);
            if (clipListIndex > -1)
            {
                VideoStandard clipFormat = VideoStandard.Parse(HyperdeckRemote.ClipList[clipListIndex].FileFormat);
                string inTimecode = HyperdeckRemote.Timeline.ClipList[i].InTimecode;
                string outTimecode = HyperdeckRemote.Timeline.ClipList[i].OutTimecode;
                timelineItemUI.TextEnd.SetText(outTimecode);
                string clipDurationTimecode = Timecode.TimecodeDuration(inTimecode, outTimecode, clipFormat.Framerate);
                timelineItemUI.TextDuration.SetText(clipDurationTimecode);
                timelineItemUI.Initialize(this, HyperdeckRemote.Timeline.ClipList[i].Id);

                // Update timeline duration
                if(i == HyperdeckRemote.TransportInfo.ClipId - 1)
                {
                    go.GetComponent<Toggle>().SetIsOnWithoutNotify(true);
                }
                go.GetComponent<Toggle>().group = _toggleGroupTimelineList;
                // Each clip's duration is converted at its own framerate. The total text is
                // formatted at the framerate of the last matched clip, and it stays empty if no
                // clip matched.
                _timelineDuration += Timecode.TimecodeToSeconds(clipDurationTimecode, clipFormat.Framerate);
                timelineDurationTimecode = Timecode.SecondsToTimecode(_timelineDuration, clipFormat.Framerate);
            }
        }
        _textTimelineDuration.SetText(timelineDurationTimecode);
        UpdateUiClipInfo();
        _newTimeline = false;
    }

    private void UpdateUiSlotInfo()
    {
        // Each slot report updates only the slot it names; mounted shows white and any other
        // status shows black.
        if (HyperdeckRemote.SlotInfo.SlotId == 1)
        {
            if (HyperdeckRemote.SlotInfo.Status == "mounted")
            {
                _toggleSlot1.GetComponent<Image>().color = Color.white;
                _diskMounted[0] = true;
            }
            else
            {
                _toggleSlot1.GetComponent<Image>().color = Color.black;
                _diskMounted[0] = false;
            }
        }
        if (HyperdeckRemote.SlotInfo.SlotId == 2)
        {
            if (HyperdeckRemote.SlotInfo.Status == "mounted")
            {
                _toggleSlot2.GetComponent<Image>().color = Color.white;
                _diskMounted[1] = true;
            }
            else
            {
                _toggleSlot2.GetComponent<Image>().color = Color.black;
                _diskMounted[1] = false;
            }
        }
        _newSlotInfo = false;
    }

    private void UpdateUiDroppedFrames()
    {
        // Zero dropped frames shows an empty text, not 0.
        if (HyperdeckRemote.DroppedFrames > 0)
            _textDroppedFrames.SetText(HyperdeckRemote.DroppedFrames.ToString());
        else
            _textDroppedFrames.SetText(String.Empty);

        _newDroppedFrames = false;
    }

    /// <summary>
    /// ClipId from the device is 1-based; 0 means no clip, giving index -1, which is skipped.
    /// _timelineClipIn is the sum of the durations of all earlier timeline clips. For example, with
    /// clips of 10 s and 5 s before the current third clip, it is 15 s, and UpdateUiDisplay adds
    /// the position inside the clip to it.
    /// </summary>
    private void UpdateUiClipInfo()
    {
        int timelineClipIndex;
        string timelineClipInTimecode = "  :  :  :  ";
        string timelineClipOutTimecode = "  :  :  :  ";
        string remoteInfo = string.Empty;

        if (HyperdeckRemote.Timeline?.ClipList?.Count > 0)
        {
            timelineClipIndex = HyperdeckRemote.TransportInfo.ClipId - 1;
            if (timelineClipIndex > -1 && timelineClipIndex < HyperdeckRemote.Timeline?.ClipList?.Count)
            {
                // A timeline clip missing from the disk clip list shows no format and is timed at
                // the deck's current video standard.
                int clipFormatIndex = HyperdeckRemote.ClipList.FindIndex(clip => clip.Name == HyperdeckRemote.Timeline.ClipList[timelineClipIndex].Name);
                VideoStandard clipFormat = HyperdeckRemote.CurrentVideoStandard;
                if (clipFormatIndex > -1)
                {
                    clipFormat = VideoStandard.Parse(HyperdeckRemote.ClipList[clipFormatIndex].VideoFormat);
                    remoteInfo = remoteInfo + HyperdeckRemote.ClipList[clipFormatIndex].FileFormat + " - ";
                    remoteInfo = remoteInfo + HyperdeckRemote.ClipList[clipFormatIndex].VideoFormat;
                }
                timelineClipInTimecode = HyperdeckRemote.Timeline.ClipList[timelineClipIndex].InTimecode;
                timelineClipOutTimecode = HyperdeckRemote.Timeline.ClipList[timelineClipIndex].OutTimecode;
                string timelineClipDurationTimecode = Timecode.TimecodeDuration(timelineClipInTimecode, timelineClipOutTimecode, clipFormat.Framerate);
                _timelineClipDuration = Timecode.TimecodeToSeconds(timelineClipDurationTimecode, clipFormat.Framerate);
                _timelineClipIn = 0;
                // clipFormat carries over between iterations, so an earlier clip missing from the
                // disk list is timed with the format last set, starting from the current clip's.
                for(int i = 0;i < timelineClipIndex; i++)
                {
                    clipFormatIndex = HyperdeckRemote.ClipList.FindIndex(clip => clip.Name == HyperdeckRemote.Timeline.ClipList[i].Name);
                    if (clipFormatIndex > -1)
                    {
                        clipFormat = VideoStandard.Parse(HyperdeckRemote.ClipList[clipFormatIndex].VideoFormat);
                    }
                    float clipInSeconds = Timecode.TimecodeToSeconds(HyperdeckRemote.Timeline.ClipList[i].InTimecode, clipFormat.Framerate);
                    float clipOutSeconds = Timecode.TimecodeToSeconds(HyperdeckRemote.Timeline.ClipList[i].OutTimecode, clipFormat.Framerate);
                    float clipDuration = clipOutSeconds - clipInSeconds;
                    _timelineClipIn += clipDuration;
                }
                // Only set when the index was valid; otherwise Polling sees a different ClipId
                // again and repeats this refresh on the next tick.
                _lastClipId = HyperdeckRemote.TransportInfo.ClipId;
            }
        }
        else
        {
            // With no timeline clips, -1 makes the next clip change refresh the display.
            _lastClipId = -1;
        }
        _inputfieldClipIn.SetTextWithoutNotify(timelineClipInTimecode);
        _inputfieldClipOut.SetTextWithoutNotify(timelineClipOutTimecode);
        _textRemoteInfo.SetText(remoteInfo);
        // The placeholder text is stored here too when there is no current clip.
        _clipIn = timelineClipInTimecode;
        _clipEnd = timelineClipOutTimecode;
    }

    #endregion UI display

    #region Callbacks

    public void OnMediaPlayerDataEvent(object o, MediaPlayerData.MediaPlayerDataEventArgs eventArgs)
    {
        switch (eventArgs.MediaPlayerDataEventType)
        {
            // A new host playlist is pushed straight to the deck timeline.
            case VideoRack.MediaPlayerData.MediaPlayerDataEventType.NewPlaylist:
                UpdatePlaylist();
                break;
        }
    }

    private void OnHyperdeckRemoteEvent(object o, BmdUtilities.HyperdeckRemote.HyperdeckRemoteEventArgs args)
    {
        // Only raises a flag for Polling to act on; event types not listed are ignored.
        switch (args.HyperdeckRemoteEventType)
        {
            case BmdUtilities.HyperdeckRemote.HyperdeckRemoteEventArgs.HyperdeckRemoteEventTypes.Error:
                _newError = true;
                break;
            case BmdUtilities.HyperdeckRemote.HyperdeckRemoteEventArgs.HyperdeckRemoteEventTypes.Message:
                _newMessage = true;
                break;
            case BmdUtilities.HyperdeckRemote.HyperdeckRemoteEventArgs.HyperdeckRemoteEventTypes.ConnectionStateChanged:
                _newConnectionState = true;
                break;
            case BmdUtilities.HyperdeckRemote.HyperdeckRemoteEventArgs.HyperdeckRemoteEventTypes.Configuration:
                _newConfiguration = true;
                break;
            case BmdUtilities.HyperdeckRemote.HyperdeckRemoteEventArgs.HyperdeckRemoteEventTypes.ClipList:
                _newClipList = true;
                break;
            case BmdUtilities.HyperdeckRemote.HyperdeckRemoteEventArgs.HyperdeckRemoteEventTypes.Timeline:
                _newTimeline = true;
                break;
            case BmdUtilities.HyperdeckRemote.HyperdeckRemoteEventArgs.HyperdeckRemoteEventTypes.TransportInfo:
                _newTransportInfo = true;
                break;
            case BmdUtilities.HyperdeckRemote.HyperdeckRemoteEventArgs.HyperdeckRemoteEventTypes.DiskFormatToken:
                _newDiskFormatToken = true;
                break;
            case BmdUtilities.HyperdeckRemote.HyperdeckRemoteEventArgs.HyperdeckRemoteEventTypes.SlotInfo:
                _newSlotInfo = true;
                break;
            case BmdUtilities.HyperdeckRemote.HyperdeckRemoteEventArgs.HyperdeckRemoteEventTypes.DroppedFrame:
                _newDroppedFrames = true;
                break;
        }
    }

    #endregion Callbacks

    #region Polling

    /// <summary>
    /// Applies the raised flags in a fixed order: errors, messages, connection, configuration, clip
    /// list, timeline, format token, slot info, then transport and dropped frames. The timeline is
    /// therefore rebuilt before transport info updates the display in the same tick.
    /// </summary>
    private IEnumerator Polling()
    {
        while (true)
        {
            if (_newError)
            {
                _moduleUI.ModuleData.Status = ModuleData.StatusStates.Error;
                // The error is cleared after display, so the same error text is not shown again on
                // a later flag.
                _moduleUI.VideoRackUI.Status.DisplayMessage(HyperdeckRemote.LastError, true);
                HyperdeckRemote.LastError = string.Empty;
                _newError = false;
            }

            if (_newMessage)
            {
                _moduleUI.VideoRackUI.Status.DisplayMessage(HyperdeckRemote.Message, false);
                HyperdeckRemote.Message = string.Empty;
                _newMessage = false;
            }


            if (_newConnectionState)
            {
                if (HyperdeckRemote.ConnectionState == BmdUtilities.HyperdeckRemote.ConnectionStates.Connected)
                {
                    _moduleUI.ModuleData.Status = ModuleData.StatusStates.Connected;
                    _moduleUI.VideoRackUI.Status.DisplayMessage("Hyperdeck " + MediaPlayerData.Address + " connected", false);
                    // Identify is requested and DeviceInfo is shown on the same tick.
                    HyperdeckRemote.Identify();
                    _textDeviceInfo.SetText( HyperdeckRemote.DeviceInfo.Model + " - Protocol version " + HyperdeckRemote.DeviceInfo.ProtocolVersion);
                }
                else
                {
                    _moduleUI.ModuleData.Status = ModuleData.StatusStates.Disconnected;
                    _moduleUI.VideoRackUI.Status.DisplayMessage("Hyperdeck " + MediaPlayerData.Address + " disconnected", true);
                }
                _newConnectionState = false;
            }

            if (_newConfiguration)
            {
                UpdateUiConfiguration();
            }

            if (_newClipList)
            {
                UpdateUiClipList();
            }

            if (_newTimeline)
            {
                UpdateUiTimeline();
            }

            if (_newDiskFormatToken)
            {
                ShowDiskFormatConfirm();
            }

            if (_newSlotInfo)
            {
                UpdateUiSlotInfo();
            }

            // When connected with the toggle on, this sends one request per tick; the answer
            // reaches the UI through the TransportInfo flag.
            if (HyperdeckRemote.ConnectionState == BmdUtilities.HyperdeckRemote.ConnectionStates.Connected)
            {
                if (_toggleTransportPolling.isOn)
                {
                    HyperdeckRemote.GetTransportInfo();
                }
            }
            else
            {
                ResetUiDisplay();
            }

            if (_newTransportInfo)
            {
                UpdateUiTransportInfo();
            }

            if (_newDroppedFrames)
            {
                UpdateUiDroppedFrames();
            }

            //Polling
            if (HyperdeckRemote.Timeline?.ClipList?.Count == 0)
            {
                // Disconnect notification resets display
                _lastClipId = -1;
            }
            else
            {
                // Refreshes the clip info only when the deck moves to another clip, not on every
                // tick.
                if (HyperdeckRemote.TransportInfo.ClipId != _lastClipId)
                {
                    UpdateUiClipInfo();
                }
            }
            // WaitForSeconds uses scaled game time, so the 0.1 s interval stretches or stops with
            // Time.timeScale.
            yield return new WaitForSeconds(0.1f);
        }
    }

    #endregion Polling

    #region Playlist

    /// <summary>
    /// Converts seconds to a timeline frame at the deck's current framerate; Convert.ToInt32 rounds
    /// halves to even, so 2.5 s at 25 fps gives 62.5 and then frame 62.
    /// </summary>
    public void SetPlaylistPosition(float position)
    {
        int positionFrame = Convert.ToInt32(position * HyperdeckRemote.CurrentVideoStandard.Framerate);
        HyperdeckRemote.GotoTimelineFrame(positionFrame);
    }

    private void UpdatePlaylist()
    {
        SetPlaylist();
    }

    /// <summary>
    /// Copies the deck timeline into ClipData entries in timeline order. In and out points are
    /// converted to seconds at each clip's own framerate.
    /// </summary>
    private void GetPlaylist()
    {
        List<ClipData> playList = new List<ClipData>();
        foreach (BmdUtilities.HyperdeckRemote.TimelineData.ClipData timelineClip in HyperdeckRemote.Timeline.ClipList)
        {
            ClipData clipData = new ClipData();
            clipData.Id = timelineClip.Id;
            clipData.Name = timelineClip.Name;

            // Matched by name; a timeline clip not in the disk clip list keeps Media null, and
            // SetPlaylist later skips such entries.
            int mediaIndex = HyperdeckRemote.ClipList.FindIndex(media => media.Name == timelineClip.Name);
            if (mediaIndex > -1)
            {
                BmdUtilities.HyperdeckRemote.ClipInfoData clipInfo = HyperdeckRemote.ClipList[mediaIndex];
                float videoFramerate = VideoStandard.Parse(clipInfo.VideoFormat).Framerate;
                clipData.Media = new MediaData();
                clipData.Media.Path = "";
                clipData.Media.Filename = clipInfo.Name;
                clipData.Media.VideoStandard = VideoStandard.Parse(clipInfo.VideoFormat);
                clipData.Media.Duration = Timecode.TimecodeToSeconds(clipInfo.Duration, videoFramerate);
                clipData.In = Timecode.TimecodeToSeconds(timelineClip.InTimecode, videoFramerate);
                clipData.Out = Timecode.TimecodeToSeconds(timelineClip.OutTimecode, videoFramerate);
            }
            playList.Add(clipData);
        }
        // Replaces the whole host playlist at once.
        MediaPlayerData.PlayList = playList;
    }

    /// <summary>
    /// Rebuilds the deck timeline from the host playlist. IDs are renumbered from 1 in playlist
    /// order and ClipCount is set to match before the update is sent. A clip without media (not on
    /// disk when the playlist was saved) is left out.
    /// </summary>
    private void SetPlaylist()
    {
        // The local timeline copy is emptied before rebuilding, so clips from the previous
        // timeline do not survive.
        HyperdeckRemote.Timeline.ClipList.Clear();
        int clipId = 1;
        foreach (ClipData clip in MediaPlayerData.PlayList)
        {
            if (clip.Media == null)
            {
                continue;
            }
            BmdUtilities.HyperdeckRemote.TimelineData.ClipData timelineClip = default(BmdUtilities.HyperdeckRemote.TimelineData.ClipData);
            timelineClip.Id = clipId;
            timelineClip.Name = clip.Media.Filename;
            // In and out seconds become timecode at the media's own framerate, the inverse of the
            // conversion in GetPlaylist.
            timelineClip.InTimecode = Timecode.SecondsToTimecode(clip.In, clip.Media.VideoStandard.Framerate);
            timelineClip.OutTimecode = Timecode.SecondsToTimecode(clip.Out, clip.Media.VideoStandard.Framerate);

            HyperdeckRemote.Timeline.ClipList.Add(timelineClip);
            clipId++;
        }
        HyperdeckRemote.Timeline.ClipCount = HyperdeckRemote.Timeline.ClipList.Count;
        HyperdeckRemote.UpdateTimeline();
    }

    /// <summary>
    /// Rebuilds the host playlist from an edit list, then pushes it to the deck. MediaLibraryIndex
    /// is read as an index into the deck's disk clip list; entries outside that range are dropped.
    /// </summary>
    public void ImportEditList(List<ClipData> clips)
    {
        MediaPlayerData.PlayList.Clear();
        foreach (ClipData clip in clips)
        {
            // Works on a deep copy so the caller's clips are not changed, then replaces its media
            // with the deck's clip data.
            ClipData playListClip = clip.DeepCopy();
            if (clip.Media.MediaLibraryIndex > -1 && clip.Media.MediaLibraryIndex < HyperdeckRemote.ClipList.Count)
            {
                playListClip.Media = new MediaData();
                // The stored index is replaced by the deck's ClipId, and the path holds the
                // current slot number as text.
                playListClip.Media.MediaLibraryIndex = HyperdeckRemote.ClipList[clip.Media.MediaLibraryIndex].ClipId;
                playListClip.Media.Path = HyperdeckRemote.SlotInfo.SlotId.ToString();
                playListClip.Media.Filename = HyperdeckRemote.ClipList[clip.Media.MediaLibraryIndex].Name;
                playListClip.Media.StartTime = 0;
                // Duration is timed at the deck's current video standard, not at the clip's own
                // format.
                playListClip.Media.Duration = Timecode.TimecodeToSeconds(HyperdeckRemote.ClipList[clip.Media.MediaLibraryIndex].Duration, HyperdeckRemote.CurrentVideoStandard.Framerate);
                playListClip.Media.VideoStandard = HyperdeckRemote.CurrentVideoStandard;
                MediaPlayerData.PlayList.Add(playListClip);
            }
        }
        UpdatePlaylist();
    }

    #endregion Playlist

    /// <summary>
    /// Renaming the module makes the record file prefix follow the new name; the filename field
    /// keeps its old text until LoadSettings runs again.
    /// </summary>
    private void OnModuleDataEvent(object o, ModuleData.ModuleDataEventArgs args)
    {
        switch (args.ModuleDataEventType)
        {
            case ModuleData.ModuleDataEventArgs.ModuleDataEventTypes.Name:
                MediaPlayerData.RecordFilenamePrefix = _moduleUI.ModuleData.Name;
                break;
        }
    }
    /// <summary>
    /// Disconnecting on disable makes Polling, while it runs, see the deck as disconnected and
    /// blank the display. Any pending format confirm is hidden.
    /// </summary>
    private void OnDisable()
    {
        HyperdeckRemote.Disconnect();
        _buttonFormatDiskConfirm.gameObject.SetActive(false);
    }

    /// <summary>
    /// Stops Polling and any format wait, and detaches from the remote and media-player events.
    /// </summary>
    private void OnDestroy()
    {
        this.StopAllCoroutines();
        HyperdeckRemote.HyperdeckRemoteEvent -= OnHyperdeckRemoteEvent;
        MediaPlayerData.MediaPlayerDataEvent -= OnMediaPlayerDataEvent;
    }

    /// <summary>
    /// Raises HyperdeckRemoteUIEvent with this instance as sender; PlayingClipId passes null args.
    /// </summary>
    protected virtual void OnHyperdeckRemoteUIEvent(EventArgs args)
    {
        HyperdeckRemoteUIEvent?.Invoke(this, args);
    }
}

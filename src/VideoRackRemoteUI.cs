/*
 * Builds the panel that drives a remote video rack through a VideoRackRemoteClient and keeps the
 * module's VideoRackRemoteData in step with its controls. Start wires the buttons and fields, but
 * Initialize must run before any click, because it loads settings into the widgets, creates and
 * connects the client, fills the player-source dropdown and starts the Polling coroutine. Changes
 * to address, port or the local toggle tear the client down and build a new one through reconnect.
 * Client events only raise flags, and Polling turns those flags into module status, status-bar
 * messages and the connection label.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;
using TMPro;
using VideoRack;

public class VideoRackRemoteUI : MonoBehaviour
{
    [SerializeField] Button _buttonPlay;
    [SerializeField] Button _buttonPause;
    [SerializeField] Button _buttonRewind;
    [SerializeField] Button _buttonStop;
    [SerializeField] Button _buttonRecord;
    [SerializeField] Button _buttonStopRecord;
    [SerializeField] Button _buttonPrevious;
    [SerializeField] Button _buttonNext;

    [SerializeField] Button _buttonRecallPresetSettings;
    [SerializeField] GameObject _gameObjectPresetSettings;
    [SerializeField] TMP_InputField _inputFieldNamePreset1;
    [SerializeField] TMP_InputField _inputFieldNamePreset2;
    [SerializeField] TMP_InputField _inputFieldNamePreset3;
    [SerializeField] Button _buttonRecallPreset1;
    [SerializeField] Button _buttonRecallPreset2;
    [SerializeField] Button _buttonRecallPreset3;

    [SerializeField] Button _buttonRemoteSettings;
    [SerializeField] GameObject _remoteSettingsPopUp;
    [SerializeField] Toggle _toggleLocal;
    [SerializeField] TMP_InputField _inputFieldAddress;
    [SerializeField] TMP_InputField _inputFieldPort;
    [SerializeField] TMP_Text _textRemoteInfo;

    public VideoRackRemoteClient VideoRackRemoteClient { get; set; }

    [SerializeField] TMP_Dropdown _dropdownPlayerSource;
    [SerializeField] Button _buttonSendEditList;

    ModuleUI _moduleUI;
    VideoRackRemoteData _videoRackRemoteData;

    List<ModuleData> _modulePlayerDataList;
    ProjectData _projectData;

    bool _connectionStateChange;
    bool _newError;
    bool _newMessage;

    void Start()
    {
        // Remote Control Buttons
        _buttonPlay.onClick.AddListener(() => { VideoRackRemoteClient.Play(); });
        _buttonPause.onClick.AddListener(() => { VideoRackRemoteClient.Pause(); });
        _buttonRewind.onClick.AddListener(() => { VideoRackRemoteClient.Rewind(); });
        _buttonStop.onClick.AddListener(() => { VideoRackRemoteClient.Stop(); });
        _buttonPrevious.onClick.AddListener(() => { VideoRackRemoteClient.Previous(); });
        _buttonNext.onClick.AddListener(() => { VideoRackRemoteClient.Next(); });
        _buttonRecord.onClick.AddListener(SendStartRecord);
        _buttonStopRecord.onClick.AddListener(() => { VideoRackRemoteClient.StopRecord(); });

        // preset panel
        _buttonRecallPresetSettings.onClick.AddListener(() =>
        {
            _gameObjectPresetSettings.SetActive(true);
        });
        // Preset indices 0 to 2 match the three name fields, the three recall buttons and the
        // first three entries of PresetName.
        _inputFieldNamePreset1.onEndEdit.AddListener((value) => { SetPresetName(0, value); });
        _inputFieldNamePreset2.onEndEdit.AddListener((value) => { SetPresetName(1, value); });
        _inputFieldNamePreset3.onEndEdit.AddListener((value) => { SetPresetName(2, value); });

        _buttonRecallPreset1.onClick.AddListener(() => { VideoRackRemoteClient.RecallPreset(0); });
        _buttonRecallPreset2.onClick.AddListener(() => { VideoRackRemoteClient.RecallPreset(1); });
        _buttonRecallPreset3.onClick.AddListener(() => { VideoRackRemoteClient.RecallPreset(2); });

        // remote settings panel
        _buttonRemoteSettings.onClick.AddListener(() =>
        {
            _remoteSettingsPopUp.gameObject.SetActive(true);
        });
        // SetLocalEnable runs first so that, when local is switched on, reconnect builds the
        // client from the card address and remote port it has just stored.
        _toggleLocal.onValueChanged.AddListener((value) => { SetLocalEnable(value); VideoRackRemoteClient.Disconnect(); reconnect(); });
        _inputFieldAddress.onEndEdit.AddListener(SetAddress);
        _inputFieldPort.onEndEdit.AddListener(SetPort);

        // player source panel
        _buttonSendEditList.onClick.AddListener(SendEditListFromPlayerSelected);
    }

    /// <summary>
    /// Call once after the object exists; Start only registers listeners, and every one of them
    /// that touches the client needs the client created here. The order matters: LoadSettings may
    /// rewrite the address and port through SetLocalEnable, and the client below is built from
    /// those values.
    /// </summary>
    public void Initialize(ModuleUI moduleUI)
    {
        _moduleUI = moduleUI;
        _videoRackRemoteData = (VideoRackRemoteData)_moduleUI.ModuleData.Remote;

        _projectData = _moduleUI.VideoRackUI.ProjectUI.ProjectData;

        // load settings
        LoadSettings();

        // The client is built from the stored address and port, so later changes reach it only
        // through reconnect, which builds a new one.
        VideoRackRemoteClient = new VideoRackRemoteClient(_videoRackRemoteData.Address, _videoRackRemoteData.Port);
        VideoRackRemoteClient.VideoRackRemoteClientEvent += OnVideoRackRemoteEvent;
        VideoRackRemoteClient.Connect();

        // player source list
        _moduleUI.VideoRackUI.ProjectUI.ModuleListUI.NewModuleList += OnNewModuleList;

        UpdatePlayerList();

        // start polling 
        StartCoroutine("Polling");
    }

    /// <summary>
    /// Rebuilds the client from the stored address and port and subscribes the handler to it;
    /// callers disconnect the old client first. Example: after SetPort stores 9000, the new client
    /// is created with port 9000 and Reconnect is called on it.
    /// </summary>
    public void reconnect()
    {
        _videoRackRemoteData = (VideoRackRemoteData)_moduleUI.ModuleData.Remote;
       
        _projectData = _moduleUI.VideoRackUI.ProjectUI.ProjectData;
      
        VideoRackRemoteClient = new VideoRackRemoteClient(_videoRackRemoteData.Address, _videoRackRemoteData.Port);
        VideoRackRemoteClient.VideoRackRemoteClientEvent += OnVideoRackRemoteEvent;
        Debug.Log("  address  " + _videoRackRemoteData.Port + " " + _videoRackRemoteData.Address);
        VideoRackRemoteClient.Reconnect();
    }

    /// <summary>
    /// Uses the WithoutNotify setters so that filling the widgets does not fire their listeners,
    /// which would disconnect and reconnect before any client exists.
    /// </summary>
    void LoadSettings()
    {
        _toggleLocal.SetIsOnWithoutNotify(_videoRackRemoteData.Local);
        _inputFieldAddress.SetTextWithoutNotify(_videoRackRemoteData.Address);
        _inputFieldPort.SetTextWithoutNotify(_videoRackRemoteData.Port.ToString());

        // preset settings
        _inputFieldNamePreset1.SetTextWithoutNotify(_videoRackRemoteData.PresetName[0]);
        _inputFieldNamePreset2.SetTextWithoutNotify(_videoRackRemoteData.PresetName[1]);
        _inputFieldNamePreset3.SetTextWithoutNotify(_videoRackRemoteData.PresetName[2]);
        int i = 0;
        // Runs SetPresetName over every stored name, which writes each name back unchanged and
        // refreshes the three recall-button labels from entries 0 to 2.
        foreach (var presetName in _videoRackRemoteData.PresetName)
        {
            SetPresetName(i, presetName);
            i++;
        }

        SetLocalEnable(_videoRackRemoteData.Local);
    }

    public void UpdatePlayerList()
    {
        // Only modules with a media player are listed, and this list and the dropdown options are
        // built in the same order, so a dropdown index picks the matching module in
        // SendEditListFromPlayerSelected.
        _modulePlayerDataList = new List<ModuleData>(_projectData.ModulesData.Where((module) => module.MediaPlayer != null));
        List<string> playerList = new List<string>();
        foreach (var module in _modulePlayerDataList)
        {
            playerList.Add(module.Name);
        }

        _dropdownPlayerSource.ClearOptions();
        _dropdownPlayerSource.AddOptions(playerList);
    }

    /// <summary>
    /// When enabled, the address comes from the configured network card and the port from the
    /// rack's remote port, and both fields are locked; when disabled, the fields unlock but keep
    /// whatever values were last stored.
    /// </summary>
    void SetLocalEnable(bool isEnable)
    {
        _videoRackRemoteData.Local = isEnable;

        if (isEnable)
        {
            _videoRackRemoteData.Address =
                SocketUtilities.HostInfos.GetIpV4CardAddresse(_moduleUI.VideoRackUI.VideoRackData.NetworCardIndex);
            _videoRackRemoteData.Port = _moduleUI.VideoRackUI.VideoRackData.RemotePort;
            _inputFieldAddress.interactable = false;
            _inputFieldAddress.SetTextWithoutNotify(_videoRackRemoteData.Address);
            _inputFieldPort.interactable = false;
            _inputFieldPort.SetTextWithoutNotify(_videoRackRemoteData.Port.ToString());
        }
        else
        {
            _inputFieldAddress.interactable = true;
            _inputFieldPort.interactable = true;
        }
    }

    void SetAddress(string address)
    {
        string addressPattern =
            @"\b(25[0-5]|2[0-4][0-9]|[01]?[0-9][0-9]?)\.(25[0-5]|2[0-4][0-9]|[01]?[0-9][0-9]?)\.(25[0-5]|2[0-4][0-9]|[01]?[0-9][0-9]?)\.(25[0-5]|2[0-4][0-9]|[01]?[0-9][0-9]?)\b";
        if (Regex.IsMatch(address, addressPattern))
        {
            _videoRackRemoteData.Address = address;
        }
        _inputFieldAddress.SetTextWithoutNotify(_videoRackRemoteData.Address);
        // The client is rebuilt even when the input was rejected.
        VideoRackRemoteClient.Disconnect();
        reconnect();
    }

    void SetPort(string port)
    {
        // One to five digits keeps int.Parse from overflowing (at most 99999); only values below
        // 65535 are kept, so "70000" leaves the old port in place and in the field.
        string portPattern = "^[0-9]{1,5}$";
        if (Regex.IsMatch(port, portPattern))
        {
            if (int.Parse(port) < 65535)
            {
                _videoRackRemoteData.Port = int.Parse(port);
            }
        }
        _inputFieldPort.SetTextWithoutNotify(_videoRackRemoteData.Port.ToString());
        VideoRackRemoteClient.Disconnect();
        reconnect();
    }

    void SendStartRecord()
    {
        // The record command carries the rack's current timecode, which the status message
        // repeats.
        VideoRackRemoteClient.Record(_moduleUI.VideoRackUI.Timecode);
        _moduleUI.VideoRackUI.Status.DisplayMessage("Send Start Record " + _moduleUI.VideoRackUI.Timecode, true);
    }

    void SendEditListFromPlayerSelected()
    {
        // Indexes the list built by UpdatePlayerList with the dropdown value; the chosen player's
        // playlist is sent as the edit list and the player is remembered as PlayerSource.
        MediaPlayerData mediaPlayerData = _modulePlayerDataList[_dropdownPlayerSource.value].MediaPlayer;

        _videoRackRemoteData.PlayerSource = _modulePlayerDataList[_dropdownPlayerSource.value].MediaPlayer;

        List<ClipData> editList = mediaPlayerData.PlayList;
        VideoRackRemoteClient.SendEditList(editList);
    }

    void SetPresetName(int presetIndex, string presetName)
    {
        _videoRackRemoteData.PresetName[presetIndex] = presetName;
        UpdatePresetButtonLabels();
    }

    void UpdatePresetButtonLabels()
    {
        _buttonRecallPreset1.GetComponentInChildren<TMP_Text>().SetText(_videoRackRemoteData.PresetName[0]);
        _buttonRecallPreset2.GetComponentInChildren<TMP_Text>().SetText(_videoRackRemoteData.PresetName[1]);
        _buttonRecallPreset3.GetComponentInChildren<TMP_Text>().SetText(_videoRackRemoteData.PresetName[2]);
    }

    /// <summary>
    /// The preset buttons wired in Start call the client directly, so only this method also posts a
    /// status message.
    /// </summary>
    public void RecallPreset(int presetIndex)
    {
        VideoRackRemoteClient.RecallPreset(presetIndex);
        _moduleUI.VideoRackUI.Status.DisplayMessage("Recall Preset " + presetIndex, false);
    }

    /// <summary>
    /// Checks the flags set by OnVideoRackRemoteEvent every 0.1 seconds and does the UI work they
    /// ask for. The connection branch reads ConnectionState when it runs, not when the event fired,
    /// so several changes inside one interval show only the latest state.
    /// </summary>
    IEnumerator Polling()
    {
        while (true)
        {
            if (_newError)
            {
                _moduleUI.ModuleData.Status = ModuleData.StatusStates.Error;
                _moduleUI.VideoRackUI.Status.DisplayMessage(VideoRackRemoteClient.LastError, true);
                // Clearing the client's error and message after display, along with the flag,
                // keeps the same text from being shown twice.
                VideoRackRemoteClient.LastError = string.Empty;
                _newError = false;
            }
            if (_newMessage)
            {
                _moduleUI.VideoRackUI.Status.DisplayMessage(VideoRackRemoteClient.Message, false);
                VideoRackRemoteClient.Message = string.Empty;
                _newMessage = false;
            }
            if (_connectionStateChange)
            {
                if (VideoRackRemoteClient.ConnectionState == VideoRackRemoteClient.ConnectionStates.Connected)
                {
                    _moduleUI.ModuleData.Status = ModuleData.StatusStates.Connected;
                    _moduleUI.VideoRackUI.Status.DisplayMessage("Vestal Remote " + _videoRackRemoteData.Address + " connected", false);
                    _textRemoteInfo.SetText("<color=green>Connected to " + _videoRackRemoteData.Address + " " + _videoRackRemoteData.Port +
                                            "</color>");
                }
                else
                {
                    _moduleUI.ModuleData.Status = ModuleData.StatusStates.Disconnected;
                    _moduleUI.VideoRackUI.Status.DisplayMessage("Vestal remote " + _videoRackRemoteData.Address + " disconnected", true);
                    _textRemoteInfo.SetText("<color=red>Not connected</color>");
                }
                _connectionStateChange = false;
            }

            yield return new WaitForSeconds(0.1f);
        }
    }

    /// <summary>
    /// Only records which kind of event arrived; the client's text and state are read later by
    /// Polling, and event types outside these three are ignored.
    /// </summary>
    void OnVideoRackRemoteEvent(object o, VideoRackRemoteClient.VideoRackRemoteClientEventArgs args)
    {
        switch (args.VideoRackRemoteClientEventType)
        {
            case VideoRackRemoteClient.VideoRackRemoteClientEventArgs.VideoRackRemoteClientEventTypes.ConnectionStateChanged:
                _connectionStateChange = true;
                break;
            case VideoRackRemoteClient.VideoRackRemoteClientEventArgs.VideoRackRemoteClientEventTypes.Error:
                _newError = true;
                break;
            case VideoRackRemoteClient.VideoRackRemoteClientEventArgs.VideoRackRemoteClientEventTypes.Message:
                _newMessage = true;
                break;
        }
    }

    /// <summary>
    /// Keeps the player-source dropdown in step whenever the module list changes.
    /// </summary>
    void OnNewModuleList(object o, EventArgs args)
    {
        UpdatePlayerList();
    }

    /// <summary>
    /// Disconnects the current client, stops Polling and detaches both handlers subscribed in
    /// Initialize.
    /// </summary>
    void OnDestroy()
    {
        VideoRackRemoteClient.Disconnect();
        StopAllCoroutines();
        VideoRackRemoteClient.VideoRackRemoteClientEvent -= OnVideoRackRemoteEvent;
        _moduleUI.VideoRackUI.ProjectUI.ModuleListUI.NewModuleList -= OnNewModuleList;
    }
}

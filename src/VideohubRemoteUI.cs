/*
 * Drives one router module: it connects to the device at the saved address, shows the device model
 * and one routing row per output, and keeps three named routing presets. The device's event
 * handler only sets flags. The Polling coroutine checks them every 0.1 seconds, updates module
 * status and messages, and rebuilds the rows when new device infos arrive; later cross-point and
 * label updates are passed to those rows. Storing a preset saves the current cross points of
 * outputs whose row toggle is on, and recalling sends them back to the device.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class VideohubRemoteUI : MonoBehaviour
{
    #region Private variables

    [SerializeField]
    private TMP_Text _textVideohubInfos;
    [SerializeField]
    private Button _buttonRemoteSettings;
    [SerializeField]
    private GameObject _remoteSettingsPopUp;
    [SerializeField]
    private TMP_InputField _inputFieldAddress;

    [SerializeField]
    private Button _buttonPresetSettings;
    [SerializeField]
    private GameObject _presetSettingsPopUp;
    [SerializeField]
    private Button _buttonSetPreset1;
    [SerializeField]
    private TMP_InputField _inputFieldNamePreset1;
    [SerializeField]
    private Button _buttonSetPreset2;
    [SerializeField]
    private TMP_InputField _inputFieldNamePreset2;
    [SerializeField]
    private Button _buttonSetPreset3;
    [SerializeField]
    private TMP_InputField _inputFieldNamePreset3;

    [SerializeField]
    private Transform _transformRoutingListView;

    [SerializeField]
    private Button _buttonRecallPreset1;
    [SerializeField]
    private Button _buttonRecallPreset2;
    [SerializeField]
    private Button _buttonRecallPreset3;

    private ModuleUI _module;

    /// <summary>
    /// These flags are set by OnVideohubRemoteEvent and cleared by Polling after it handles them.
    /// </summary>
    private bool _videohubRemoteConnectionStateChange;
    private bool _videohubRemoteError;
    private bool _videohubRemoteResponse;
    private bool _newVideohubRemoteInfos;
    private bool _newVideohubRemoteCrossPoints;
    private bool _newVideohubRemoteInputLabels;
    private bool _newVideohubRemoteOutputLabels;

    /// <summary>
    /// Matches the three fixed sets of preset buttons and name fields, which index presets 0 to 2
    /// directly.
    /// </summary>
    private static int _presetsSize = 3;

    /// <summary>
    /// Entry i shows output i; the list is rebuilt whenever new device infos arrive.
    /// </summary>
    List<VideohubModuleRoutingListItemUI> _routingListItems;

    #endregion

    #region Public variables

    public VideoRack.VideohubRemoteData VideohubRemoteData { get; set; }
    public BmdUtilities.VideohubRemote VideohubRemote { get; set; }

    #endregion

    #region MonoBehaviour functions

    private void Start()
    {
        // Buttons and fields numbered 1 to 3 map to preset indices 0 to 2, so Initialize must run
        // before any of them are used.
        _buttonRemoteSettings.onClick.AddListener(() =>
        {
            _remoteSettingsPopUp.gameObject.SetActive(true);
        });

        _inputFieldAddress.onEndEdit.AddListener(SetAddress);

        _buttonPresetSettings.onClick.AddListener(() =>
        {
            _presetSettingsPopUp.gameObject.SetActive(true);
        });

        _buttonSetPreset1.onClick.AddListener(() =>
        {
            StorePreset(0);
        });

        _buttonSetPreset2.onClick.AddListener(() =>
        {
            StorePreset(1);
        });

        _buttonSetPreset3.onClick.AddListener(() =>
        {
            StorePreset(2);
        });

        _buttonRecallPreset1.onClick.AddListener(() =>
        {
            RecallPreset(0);
        });

        _buttonRecallPreset2.onClick.AddListener(() =>
        {
            RecallPreset(1);
        });

        _buttonRecallPreset3.onClick.AddListener(() =>
        {
            RecallPreset(2);
        });

        _inputFieldNamePreset1.onEndEdit.AddListener((value) =>
        {
            SetPresetName(0, value);
        });

        _inputFieldNamePreset2.onEndEdit.AddListener((value) =>
        {
            SetPresetName(1, value);
        });

        _inputFieldNamePreset3.onEndEdit.AddListener((value) =>
        {
            SetPresetName(2, value);
        });
    }

    // Called by ModuleUI
    public void Initialize(ModuleUI module)
    {
        // Flags start cleared so that Polling acts only on events raised after this call.
        _videohubRemoteConnectionStateChange = false;
        _videohubRemoteError = false;
        _videohubRemoteResponse = false;
        _newVideohubRemoteInfos = false;
        _newVideohubRemoteCrossPoints = false;
        _newVideohubRemoteInputLabels = false;
        _newVideohubRemoteOutputLabels = false;
        _routingListItems = new List<VideohubModuleRoutingListItemUI>();

        _module = module;
        // A module holding another remote type throws InvalidCastException at this cast.
        VideohubRemoteData = (VideoRack.VideohubRemoteData)_module.ModuleData.Remote;

        // Add preset entries if none are saved
        if (VideohubRemoteData.Presets.Count == 0)
        {
            // Only an empty list is filled, with three presets that have no name and no cross
            // points. A saved list is kept as is, and LoadSettings needs it to hold at least three
            // entries.
            VideohubRemoteData.Presets = new List<VideoRack.VideohubRemoteData.Preset>();
            for (int i = 0; i < _presetsSize; i++)
            {
                var preset = new VideoRack.VideohubRemoteData.Preset();
                preset.CrossPoints = new List<VideoRack.VideohubRemoteData.CrossPoint>();
                VideohubRemoteData.Presets.Add(preset);
            }
        }

        LoadSettings();

        VideohubRemote = new BmdUtilities.VideohubRemote();
        // The handler is attached before Connect so that events raised while connecting are not
        // missed.
        VideohubRemote.VideohubRemoteEvent += OnVideohubRemoteEvent;
        VideohubRemote.Connect(VideohubRemoteData.Address);

        // The coroutine is started by name, so renaming Polling breaks this without a compile
        // error.
        StartCoroutine("Polling");
    }

    private void LoadSettings()
    {
        _inputFieldAddress.SetTextWithoutNotify(VideohubRemoteData.Address);

        _inputFieldNamePreset1.SetTextWithoutNotify(VideohubRemoteData.Presets[0].Name);
        _inputFieldNamePreset2.SetTextWithoutNotify(VideohubRemoteData.Presets[1].Name);
        _inputFieldNamePreset3.SetTextWithoutNotify(VideohubRemoteData.Presets[2].Name);

        UpdatePresetButtonLabels();
    }

    private void OnDestroy()
    {
        // Polling stops and the handler is removed before Disconnect, so events raised by
        // disconnecting are not handled here.
        StopAllCoroutines();

        VideohubRemote.VideohubRemoteEvent -= OnVideohubRemoteEvent;
        VideohubRemote.Disconnect();
    }

    #endregion

    #region Public functions

    public void RecallPreset(int presetIndex)
    {
        // Sends only the cross points the preset stored, which are those of the outputs enabled at
        // store time.
        VideohubRemote.SetCrossPoints(VideohubRemoteData.Presets[presetIndex].CrossPoints);
    }

    #endregion

    #region Private functions

    private void SetAddress(string address)
    {
        string pattern = @"\b(25[0-5]|2[0-4][0-9]|[01]?[0-9][0-9]?)\.(25[0-5]|2[0-4][0-9]|[01]?[0-9][0-9]?)\.(25[0-5]|2[0-4][0-9]|[01]?[0-9][0-9]?)\.(25[0-5]|2[0-4][0-9]|[01]?[0-9][0-9]?)\b";
        if (System.Text.RegularExpressions.Regex.IsMatch(address, pattern))
        {
            VideohubRemoteData.Address = address;
        }

        _inputFieldAddress.SetTextWithoutNotify(VideohubRemoteData.Address);

        // The device is reconnected whether or not the address changed.
        VideohubRemote.Disconnect();
        VideohubRemote.Connect(VideohubRemoteData.Address);
    }

    /// <summary>
    /// Replaces the preset's cross points with the current ones for each output whose row toggle is
    /// on. For example, with 4 outputs and PresetStoreEnable true, false, true, false, the preset
    /// keeps outputs 0 and 2 (shown as 1 and 3). PresetStoreEnable and CrossPoints must both hold
    /// Outputs entries.
    /// </summary>
    private void StorePreset(int presetIndex)
    {
        VideohubRemoteData.Presets[presetIndex].CrossPoints = new List<VideoRack.VideohubRemoteData.CrossPoint>();
        for (int i = 0; i < VideohubRemote.VideohubInfos.Outputs; i++)
        {
            if (VideohubRemoteData.PresetStoreEnable[i] == true)
                VideohubRemoteData.Presets[presetIndex].CrossPoints.Add(VideohubRemote.CrossPoints[i]);
        }

        _module.VideoRackUI.Status.DisplayMessage("Videohub preset " +((presetIndex + 1).ToString()) + " stored");
    }

    // Called by preset name input field
    private void SetPresetName(int presetIndex, string presetName)
    {
        // The name is stored before the recall button label is refreshed from it.
        VideohubRemoteData.Presets[presetIndex].Name = presetName;
        UpdatePresetButtonLabels();
    }

    private void UpdatePresetButtonLabels()
    {
        _buttonRecallPreset1.GetComponentInChildren<TMP_Text>().SetText(VideohubRemoteData.Presets[0].Name);
        _buttonRecallPreset2.GetComponentInChildren<TMP_Text>().SetText(VideohubRemoteData.Presets[1].Name);
        _buttonRecallPreset3.GetComponentInChildren<TMP_Text>().SetText(VideohubRemoteData.Presets[2].Name);
    }

    // Called when a VideohubRemote event is raised
    private void OnVideohubRemoteEvent(object o, BmdUtilities.VideohubRemote.VideohubRemoteEventArgs args)
    {
        // This handler only sets flags, and Polling does the UI work. Unlisted event types are
        // ignored.
        switch (args.VideohubRemoteEventType)
        {
            case BmdUtilities.VideohubRemote.VideohubRemoteEventArgs.VideohubRemoteEventTypes.Error:
                _videohubRemoteError = true;
                break;
            case BmdUtilities.VideohubRemote.VideohubRemoteEventArgs.VideohubRemoteEventTypes.Response:
                _videohubRemoteResponse = true;
                break;
            case BmdUtilities.VideohubRemote.VideohubRemoteEventArgs.VideohubRemoteEventTypes.ConnectionStateChanged:
                _videohubRemoteConnectionStateChange = true;
                break;
            case BmdUtilities.VideohubRemote.VideohubRemoteEventArgs.VideohubRemoteEventTypes.NewVideohubInfos:
                _newVideohubRemoteInfos = true;
                break;
            case BmdUtilities.VideohubRemote.VideohubRemoteEventArgs.VideohubRemoteEventTypes.NewInputLabels:
                _newVideohubRemoteInputLabels = true;
                break;
            case BmdUtilities.VideohubRemote.VideohubRemoteEventArgs.VideohubRemoteEventTypes.NewOutputLabels:
                _newVideohubRemoteOutputLabels = true;
                break;
            case BmdUtilities.VideohubRemote.VideohubRemoteEventArgs.VideohubRemoteEventTypes.NewCrossPoints:
                _newVideohubRemoteCrossPoints = true;
                break;
        }
    }

    // Checks whether any VideohubRemote events have been raised
    private IEnumerator Polling()
    {
        while (true)
        {
            if (_videohubRemoteError == true)
            {
                _module.ModuleData.Status = VideoRack.ModuleData.StatusStates.Error;
                _module.VideoRackUI.Status.DisplayMessage(VideohubRemote.LastError, true);
                // Clearing the text after display means each error or response is shown once.
                VideohubRemote.LastError = string.Empty;
                _videohubRemoteError = false;
            }

            if (_videohubRemoteResponse == true)
            {
                _module.VideoRackUI.Status.DisplayMessage(VideohubRemote.Response);
                VideohubRemote.Response = string.Empty;
                _videohubRemoteResponse = false;
            }

            if (_videohubRemoteConnectionStateChange == true)
            {
                // Any state other than Connected counts as disconnected and is shown as an error
                // message.
                if (VideohubRemote.ConnectionState == BmdUtilities.VideohubRemote.ConnectionStates.Connected)
                {
                    _module.ModuleData.Status = VideoRack.ModuleData.StatusStates.Connected;
                    _module.VideoRackUI.Status.DisplayMessage("Videohub " + VideohubRemoteData.Address + " connected");
                }
                else
                {
                    _module.ModuleData.Status = VideoRack.ModuleData.StatusStates.Disconnected;
                    _module.VideoRackUI.Status.DisplayMessage("Videohub " + VideohubRemoteData.Address + " disconnected", true);
                }

                _videohubRemoteConnectionStateChange = false;
            }

            // Infos are handled before cross points and labels, so when several flags are set in
            // one tick the rows are rebuilt first and the updates reach the new rows.
            if (_newVideohubRemoteInfos == true)
            {
                UpdateVideohubInfos();
            }

            if (_newVideohubRemoteCrossPoints == true)
            {
                UpdateCrossPoints();
            }

            if (_newVideohubRemoteInputLabels == true)
            {
                UpdateInputLabels();
            }

            if (_newVideohubRemoteOutputLabels == true)
            {
                UpdateOutputLabels();
            }

            yield return new WaitForSeconds(0.1f);
        }
    }

    private void UpdateVideohubInfos()
    {
        // For example, a device with 12 inputs and 12 outputs shows its model name on the first
        // line and 12 IN - 12 OUT on the second.
        _textVideohubInfos.SetText(VideohubRemote.VideohubInfos.ModelName
            + "\n" + VideohubRemote.VideohubInfos.Inputs.ToString() + " IN - "
            + VideohubRemote.VideohubInfos.Outputs.ToString() + " OUT"
            );

        _routingListItems.Clear();

        // Destroy is deferred to the end of the frame, so childCount stays fixed while this loop
        // runs and every old row is removed.
        for (int i = 0; i < _transformRoutingListView.childCount; i++)
        {
            Destroy(_transformRoutingListView.GetChild(i).gameObject);
        }

        for (int i = 0; i < VideohubRemote.VideohubInfos.Outputs; i++)
        {
            // A false entry is appended only for an output the list does not hold yet, so indices
            // 0..Outputs-1 keep their earlier values.
            if (i >= VideohubRemoteData.PresetStoreEnable.Count)
            {
                VideohubRemoteData.PresetStoreEnable.Add(false);
            }
            // Each row is built from the Resources prefab and initialised with its output index,
            // which becomes its destination.
            GameObject routingListItem = Instantiate(Resources.Load("Modules/VideohubModuleRoutingListItem"), _transformRoutingListView) as GameObject;
            VideohubModuleRoutingListItemUI videohubModuleRoutingListItemUI = routingListItem.GetComponent<VideohubModuleRoutingListItemUI>();
            videohubModuleRoutingListItemUI.Initialize(this, i);

            _routingListItems.Add(videohubModuleRoutingListItemUI);
        }

        _newVideohubRemoteInfos = false;
    }

    private void UpdateCrossPoints()
    {
        // Each row reads its own entry from the device's cross points.
        for (int i = 0; i < _routingListItems.Count; i++)
        {
            _routingListItems[i].UpdateCrosspoint();
        }

        _newVideohubRemoteCrossPoints = false;
    }

    private void UpdateInputLabels()
    {
        for (int i = 0; i < _routingListItems.Count; i++)
        {
            _routingListItems[i].UpdateInputLabels();
        }

        _newVideohubRemoteInputLabels = false;
    }

    private void UpdateOutputLabels()
    {
        for (int i = 0; i < _routingListItems.Count; i++)
        {
            _routingListItems[i].UpdateOutputLabels();
        }

        _newVideohubRemoteOutputLabels = false;
    }

    #endregion
}

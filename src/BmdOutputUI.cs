/*
 * Drives a DeckLink video output from a module's texture and keeps the device, mode and on/off
 * choices in the module's BmdOutputData. The dropdowns are filled from the DeckLinkManager, and
 * the saved indices are put back on them without firing their listeners. When output is enabled,
 * UpdateSource allocates a RenderTexture that Update fills each frame, and StartOutput builds a
 * new DeckLinkOutput on its own GameObject. About a second later that output is switched to the
 * copied texture. Initialize must be called with the ModuleUI before the saved state can be read
 * or the output started.
 */
using RenderHeads.Media.AVProDeckLink;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using VideoRack;

public class BmdOutputUI : MonoBehaviour
{
    [SerializeField]
    private TMP_Text _textOutputInfo;

    [SerializeField]
    private Toggle _toggleOutputEnable;

    [SerializeField]
    private Button _buttonSettings;

    [SerializeField]
    private GameObject _bmdOutputSettingsPopUp;

    [SerializeField]
    private TMP_Dropdown _dropdownDevice;

    [SerializeField]
    private TMP_Dropdown _dropdownMode;

    /// <summary>
    /// Stays null if no DeckLinkManager is in the scene, and every list builder checks for that.
    /// </summary>
    private DeckLinkManager _deckLinkManager;
    /// <summary>
    /// Recreated on every StartOutput, so it always belongs to the current _deckLinkHolder.
    /// </summary>
    private DeckLinkOutput _deckLinkOutput;
    /// <summary>
    /// Created at the scene root rather than under this object, so it is destroyed explicitly: on
    /// restart, on disable and in OnDestroy.
    /// </summary>
    private GameObject _deckLinkHolder;

    private ModuleUI _moduleUI;

    private BmdOutputData _bmdOutputData;

    /// <summary>
    /// The copy target for Update; UpdateSource releases it and allocates it again at the module
    /// texture's size.
    /// </summary>
    private RenderTexture _outputTexture;
    private Material blitMaterial;

    List<string> deviceList;

    private void Awake()
    {
        try
        {
            _deckLinkManager = FindFirstObjectByType<DeckLinkManager>();
        }
        catch (System.Exception)
        {
            _moduleUI.VideoRackUI.Status.DisplayMessage("Decklink Manager not found", true);
        }
 
        blitMaterial = Resources.Load("Materials/FlipVertical", typeof(Material)) as Material;
    }

    void Start()
    {
        _buttonSettings.onClick.AddListener(() => _bmdOutputSettingsPopUp.gameObject.SetActive(true));
        _toggleOutputEnable.onValueChanged.AddListener(SetOutputEnable);
        _dropdownDevice.onValueChanged.AddListener(SelectDevice);
        _dropdownMode.onValueChanged.AddListener(SelectMode);
    }

    public void Initialize(ModuleUI moduleUI)
    {
        _moduleUI = moduleUI;
        _bmdOutputData = (BmdOutputData)_moduleUI.ModuleData.BmdOutput;
        LoadSettings();
        if (_bmdOutputData.Enable)
        {
            // As when the toggle turns on: the copy is made before the output starts.
            UpdateSource();
            StartOutput();
        }
    }

    void LoadSettings()
    {
        // The device list is built first because UpdateModeList reads the modes of whichever
        // device the dropdown currently shows.
        UpdateDeviceList();
       
        
        // A saved index past the end of the rebuilt list is ignored, and the dropdown keeps
        // whatever value the rebuild left.
        if (_bmdOutputData.DeviceIndex < _dropdownDevice.options.Count)
        {
            _dropdownDevice.SetValueWithoutNotify(_bmdOutputData.DeviceIndex);
        }
       

        UpdateModeList();
        if (_bmdOutputData.ModeIndex < _dropdownMode.options.Count)
        {
            _dropdownMode.SetValueWithoutNotify(_bmdOutputData.ModeIndex);
        }
        

        // All three values are set without notifying, so restoring them never fires SelectDevice,
        // SelectMode or SetOutputEnable.
        _toggleOutputEnable.SetIsOnWithoutNotify(_bmdOutputData.Enable);
    }

    void UpdateDeviceList()
    {
        deviceList = new List<string>();
        _dropdownDevice.ClearOptions();


        // A null manager makes the lifted comparison false, so a missing manager is treated the
        // same as zero devices.
        if (_deckLinkManager?.NumDevices > 0)
        {
            for (int i = 0; i < _deckLinkManager.NumDevices; i++)
            {
                // Labels count from 1, so device index 0 is shown as "1 - " followed by its model
                // name.
                deviceList.Add((i + 1).ToString() + " - " + _deckLinkManager.GetDeviceByDeviceIndex(i).ModelName);
            }
        }
        else
        {
            // The single placeholder entry sits at index 0 and also marks the module as
            // Disconnected.
            deviceList.Add("No device");
            _moduleUI.ModuleData.Status = ModuleData.StatusStates.Disconnected;
            _textOutputInfo.text = "No device";
        }

        _dropdownDevice.AddOptions(deviceList);
    }

    void UpdateModeList()
    {
        List<string> modeList = new List<string>();
        _dropdownMode.ClearOptions();

        // Without a device at the selected index, the mode dropdown is left empty.
        if (_deckLinkManager?.GetDeviceByDeviceIndex(_dropdownDevice.value) != null)
        {
            for (int i = 0; i < _deckLinkManager.GetDeviceByDeviceIndex(_dropdownDevice.value).NumOutputModes; i++)
            {
                modeList.Add(_deckLinkManager.GetDeviceByDeviceIndex(_dropdownDevice.value).OutputModes[i].ModeDescription + " " + _deckLinkManager.GetDeviceByDeviceIndex(_dropdownDevice.value).OutputModes[i].PixelFormat);
            }
            _dropdownMode.AddOptions(modeList);
        }
    }

    void SelectDevice(int index)
    {
        UnityEngine.Debug.Log($"Dvice called with index: {index}");
        UnityEngine.Debug.Log($"Device Before update: _bmdOutputData.DeviceIndex = {_bmdOutputData.DeviceIndex}");

        // The mode list is rebuilt from the dropdown's new value, and the saved ModeIndex follows
        // the first mode that it shows.
        UpdateModeList();

        // The device index is saved after the mode list is rebuilt, because UpdateModeList reads
        // the dropdown rather than the saved data.
        _bmdOutputData.DeviceIndex = index;
        _bmdOutputData.ModeIndex = _dropdownMode.value;

        // A running output is restarted with the new device; StartOutput destroys the old output
        // first.
        if (_bmdOutputData.Enable)
        {
            StartOutput();
        }

        UnityEngine.Debug.Log($"Device After update: _bmdOutputData.DeviceIndex = {_bmdOutputData.DeviceIndex}");
    }

    void SelectMode(int index)
    {
        UnityEngine.Debug.Log($"SelectMode called with index: {index}");
        UnityEngine.Debug.Log($"Before update: _bmdOutputData.ModeIndex = {_bmdOutputData.ModeIndex}");
        _bmdOutputData.ModeIndex = index;

        UnityEngine.Debug.Log($"After update: _bmdOutputData.ModeIndex = {_bmdOutputData.ModeIndex}");

        // The mode change only takes effect by rebuilding the whole output.
        if (_bmdOutputData.Enable)
        {
            StartOutput();
        }
    }

    void StartOutput()
    {
        try
        {

            // Any earlier output object is destroyed first, so at most one DeckLinkOutput exists
            // at a time.
            if (_deckLinkHolder != null)
            {
                Destroy(_deckLinkHolder);
            }

            _deckLinkHolder = new GameObject();
            _deckLinkHolder.name = "Decklink Device";
            _deckLinkOutput = _deckLinkHolder.AddComponent<DeckLinkOutput>();
            _deckLinkOutput.DeviceIndex = _bmdOutputData.DeviceIndex;
            _deckLinkOutput.ModeIndex = _bmdOutputData.ModeIndex;
            _deckLinkOutput._muteOutputAudio = false;
            // With no camera, the output sends _defaultTexture; it starts on the module's own
            // texture until _SetOutputTextureTempo switches it to the copy.
            _deckLinkOutput.SetCamera(null);
            _deckLinkOutput._noCameraMode = DeckLinkOutput.NoCameraMode.UseDefaultTexture;
            _deckLinkOutput._defaultTexture = _moduleUI.ModuleData.ModuleUI.Texture;
            _deckLinkOutput.Begin();

            // Started by name so that SetOutputEnable can stop it with
            // StopCoroutine("UpdateInfo").
            StartCoroutine("UpdateInfo");
        }
        catch (System.Exception)
        {
            // Any exception while building or starting the output ends here and is shown as a
            // status message.
            _moduleUI.VideoRackUI.Status.DisplayMessage("Error while loading BMD Decklink Output", true);

        }
    }

    private IEnumerator _UpdateOutputSettings()
    {
        yield return new WaitForSeconds(1);
        _deckLinkOutput.DeviceIndex = _bmdOutputData.DeviceIndex;
        _deckLinkOutput._muteOutputAudio = false;
        _deckLinkOutput._enableTimeCodeCapture = true;
        _deckLinkOutput.SetCamera(null);
        _deckLinkOutput._noCameraMode = DeckLinkOutput.NoCameraMode.UseDefaultTexture;
        _deckLinkOutput._defaultTexture = _outputTexture;
        _deckLinkOutput.ModeIndex = _bmdOutputData.ModeIndex;
        _deckLinkOutput.Begin();

        StartCoroutine("UpdateInfo");
    }

    IEnumerator UpdateInfo()
    {
        while (true)
        {
            // If the output or its device is null, the null-conditional makes the test false. As a
            // result, a missing device and 52 or more dropped frames both show "Output error".
            if (_deckLinkOutput?.Device?.GetDroppedOutputFrames() < 52)
            {
                // The scan type is shown as "i" for interlaced and "p" otherwise, after the width,
                // height and frame rate.
                _textOutputInfo.text = _deckLinkOutput.Device.Name + "\n" + _deckLinkOutput.Device.CurrentOutputMode.Width + " x " + _deckLinkOutput.Device.CurrentOutputMode.Height + " " + _deckLinkOutput.Device.CurrentOutputMode.FrameRate + (_deckLinkOutput.Device.CurrentOutputMode.InterlacedFieldMode ? "i" : "p") + "\nFps "+_deckLinkOutput.Device.OutputFPS+ " - Dropped " + _deckLinkOutput.Device.GetDroppedOutputFrames();
            }
            else
            {
                _textOutputInfo.text = "Output error";
            }

            yield return new WaitForSeconds(1);
        }
    }

    public void UpdateSource()
    {
        // Nothing is allocated until the module has a texture and output is enabled.
        if (_moduleUI.ModuleData.ModuleUI.Texture != null && _bmdOutputData.Enable)
        {   
            _outputTexture?.Release();
            // The copy uses the module texture's width and height with no depth buffer.
            _outputTexture = new RenderTexture(_moduleUI.ModuleData.ModuleUI.Texture.width, _moduleUI.ModuleData.ModuleUI.Texture.height, 0);
            // In both shown callers StartOutput runs right after this, so by the time the delayed
            // assignment runs, _deckLinkOutput refers to the new output.
            StartCoroutine(_SetOutputTextureTempo());
        }
    }

    void SetOutputEnable(bool enable)
    {
        _bmdOutputData.Enable = enable;

        if (enable)
        {
            // The copy target is made before the output starts, so the delayed texture swap finds
            // both of them.
            UpdateSource();
        }


        if (enable)
        {
            StartOutput();
        }
        else
        {
            // Turning output off when it was never started only saves the flag.
            if (_deckLinkOutput != null)
            {
                StopCoroutine("UpdateInfo");
                if (_deckLinkHolder != null)
                {
                    Destroy(_deckLinkHolder);
                }
                _textOutputInfo.text = "Output stopped";
            }
        }
    }

    IEnumerator UpdateAudioListener()
    {
        yield return new WaitForSeconds(4);
    }


    private IEnumerator _SetOutputTextureTempo()
    {
        // Waits one second before handing the copy to the output object that exists at that
        // moment.
        yield return new WaitForSeconds(1);
       _deckLinkOutput._defaultTexture = _outputTexture;
    }

    void Update()
    {
        // The copy happens only while both the toggle and the saved flag are on.
        if (_toggleOutputEnable.isOn && _bmdOutputData.Enable)
        {
            Graphics.Blit(_moduleUI.ModuleData.ModuleUI.Texture, _outputTexture);
        }

    }

    private void OnDestroy()
    {

        if (_deckLinkHolder != null)
        {
            Destroy(_deckLinkHolder);
        }

    }
}

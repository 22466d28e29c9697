/*
 * Runs a DirectShow-style capture device through AVPro Live Camera and publishes its texture to
 * the module's outputs. The device, mode and input dropdowns each end with a placeholder entry,
 * and the chosen indices are saved in DirectShowInputData, with -1 standing for that placeholder
 * in the mode and input lists. StartInput stops the previous device and starts the chosen one; the
 * SetTexture coroutine then waits for the device's texture and calls UpdateOutputs. Two coroutines
 * refresh the connection status and the info text once a second. OnRenderObject pumps the plugin
 * once per frame.
 */
using RenderHeads.Media.AVProLiveCamera;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using VideoRack;

public class DirectShowInputUI : MonoBehaviour
{
    /// <summary>
    /// The event id that UpdateCameras passes with the plugin's render callback.
    /// </summary>
    private const int UpdateDevicePluginEvent = 262279168;

    [SerializeField]
    private TMP_Text _textInputInfo;

    [SerializeField]
    private Button _buttonInputSettings;

    [SerializeField]
    private GameObject _inputSettingsPopUp;

    [SerializeField]
    public TMP_Dropdown _dropdownDevice;

    [SerializeField]
    private TMP_Dropdown _dropdownMode;


    [SerializeField]
    private TMP_Dropdown _dropdownInput;

    [SerializeField]
    private Button _buttonEditMode;

    private ModuleUI _module;

    private DirectShowInputData _directShowInputData;
    private AVProLiveCameraDevice _liveCameraDevice;
    private AVProLiveCameraManager _liveCameraManager;


    /// <summary>
    /// Records the frame that was last pumped, so OnRenderObject runs its work once per frame
    /// however often it is called.
    /// </summary>
    private int _lastFrameCount;

    private void Awake()
    {
        _liveCameraManager = AVProLiveCameraManager.Instance;
    }

    // Start is called before the first frame update
    void Start()
    {
        _buttonInputSettings.onClick.AddListener(() => _inputSettingsPopUp.gameObject.SetActive(true));

        _dropdownDevice.onValueChanged.AddListener(SelectDevice);
        _dropdownMode.onValueChanged.AddListener(SelectMode);
        _dropdownInput.onValueChanged.AddListener(SelectInput);
        _buttonEditMode.onClick.AddListener(ShowConfigWindow);

    }

    public void Initialize(ModuleUI module)
    {
        Debug.Log(" >>>>>>>>>>>>>>>>>>>>>>>>>>>>>> DirectShowInputUI Init");
        _module = module;
        _directShowInputData =(DirectShowInputData)_module.ModuleData.Input;
        // The settings must be loaded first, because StartInput reads the restored dropdown value.
        LoadSettings();

        StartInput();


        StartCoroutine("UpdateStatus");
        StartCoroutine("UpdateInputInfo");
    }

    void LoadSettings()
    {
        UpdateDeviceList();

       
            // A saved -1 selects the last option, which is the placeholder; with two devices the
            // options are "0 - A", "1 - B" and "None", so it picks index 2.
            if (_directShowInputData.DeviceIndex > -1)
            {
                _dropdownDevice.SetValueWithoutNotify(_directShowInputData.DeviceIndex);

            }
            else
            {
                _dropdownDevice.SetValueWithoutNotify(_dropdownDevice.options.Count - 1);
            }
        

            UpdateModeList();
        
            if (_directShowInputData.ModeIndex > -1)
            {
                _dropdownMode.SetValueWithoutNotify(_directShowInputData.ModeIndex);

            }
            else
            {
                _dropdownMode.SetValueWithoutNotify(_dropdownMode.options.Count - 1);
            }
        

            UpdateInputList();
        
            if (_directShowInputData.InputIndex > -1)
            {
                _dropdownInput.SetValueWithoutNotify(_directShowInputData.InputIndex);

            }
            else
            {
                _dropdownInput.SetValueWithoutNotify(_dropdownInput.options.Count - 1);
            }

    }

    void UpdateDeviceList()
    {
        List<string> deviceList = new List<string>();
        _dropdownDevice.ClearOptions();

        if (_liveCameraManager.NumDevices > 0)
        {
            for(int i =0; i< _liveCameraManager.NumDevices; i++)
            {
                // Unlike the DeckLink list, labels here count from 0, so device 0 is shown as "0 -
                // " followed by its name.
                deviceList.Add(i.ToString() + " - " + _liveCameraManager.GetDevice(i).Name);
            }
        }
        else
        {
            _module.ModuleData.Status = ModuleData.StatusStates.Disconnected;
            _textInputInfo.text = "No device";
        }
        // "None" is always appended, even when devices exist, so its index equals NumDevices.
        deviceList.Add("None");

        _dropdownDevice.AddOptions(deviceList);
        _dropdownDevice.SetValueWithoutNotify(_directShowInputData.DeviceIndex);
    }
    void UpdateInputList()
    {
        List<string> inputList = new List<string>();
        _dropdownInput.ClearOptions();

        // Inputs are listed only for a real device; otherwise the list holds only "---".
        if (_directShowInputData.DeviceIndex > -1 && _dropdownDevice.options[_dropdownDevice.value].text != "None" && _liveCameraManager.GetDevice(_dropdownDevice.value)!= null)
        {

            for(int i =0; i < _liveCameraManager.GetDevice(_dropdownDevice.value).NumVideoInputs; i++)
            {
                inputList.Add(_liveCameraManager.GetDevice(_dropdownDevice.value).GetVideoInputName(i));
            }
        }

        inputList.Add("---");
        _dropdownInput.AddOptions(inputList);
        _dropdownInput.SetValueWithoutNotify(_directShowInputData.InputIndex);


    }
    void UpdateModeList()
    {
        List<string> modeList = new List<string>();
        _dropdownMode.ClearOptions();

        // The placeholder device is recognised by its label, not by -1, because SelectDevice saves
        // the "None" entry's real index.
        if (_directShowInputData.DeviceIndex > -1 && _dropdownDevice.options[_dropdownDevice.value].text != "None")
        {

            if (_liveCameraManager.GetDevice(_dropdownDevice.value) != null)
            {
                for (int i = 0; i < _liveCameraManager.GetDevice(_dropdownDevice.value).NumModes; i++)
                {
                    // Each label is width x height, frame rate and format, for example "1920x1080
                    // - 30 - " followed by the device's format name.
                    modeList.Add(_liveCameraManager.GetDevice(_dropdownDevice.value).GetMode(i).Width + "x" + _liveCameraManager.GetDevice(_dropdownDevice.value).GetMode(i).Height + " - " + _liveCameraManager.GetDevice(_dropdownDevice.value).GetMode(i).FPS + " - " + _liveCameraManager.GetDevice(_dropdownDevice.value).GetMode(i).Format);
                }
                _buttonEditMode.interactable = _liveCameraManager.GetDevice(_directShowInputData.DeviceIndex).CanShowConfigWindow();
            }
            else
            {
                _buttonEditMode.interactable = false;
            }
        }

        // The trailing "---" is the entry that SelectMode saves as -1.
        modeList.Add("---");
        _dropdownMode.AddOptions(modeList);
        _dropdownMode.SetValueWithoutNotify(_directShowInputData.ModeIndex);

    }

    void ShowConfigWindow()
    {
        _liveCameraManager.GetDevice(_dropdownDevice.value).ShowConfigWindow();
    }

    void SelectDevice(int index)
    {

        _directShowInputData.DeviceIndex = index;
        UpdateModeList();
        UpdateInputList();
        // Mode 0 is forced after the rebuild, overriding the old ModeIndex that UpdateModeList
        // restored, because a mode index from another device may not fit.
        _directShowInputData.ModeIndex = 0;
        _dropdownMode.SetValueWithoutNotify(0);
        StartInput();
    }
    void SelectInput(int index)
    {

        // The placeholder "---" is stored as -1, no choice, as LoadSettings reads it.
        _directShowInputData.InputIndex = index < _dropdownInput.options.Count - 1 ? index : -1;
        StartInput();
    }

    void SelectMode(int index)
    {
        // With three modes and "---", Count is 4, so choosing index 3 saves -1.
        _directShowInputData.ModeIndex = index < _dropdownMode.options.Count - 1 ? index : -1;
        StartInput();
    }

    void StartInput()
    {
        // The dropdown value is read here: a saved DeviceIndex beyond the list leaves it on "None".
        if(_directShowInputData.DeviceIndex > -1 && _dropdownDevice.options[_dropdownDevice.value].text != "None") {
            // The previous device is stopped before another one, or the same one, is started with
            // the new settings.
            if (_liveCameraDevice != null)
            {
                _liveCameraDevice.Stop();
                Debug.Log("Stop");
            }
            _liveCameraDevice = _liveCameraManager.GetDevice(_directShowInputData.DeviceIndex);
            _liveCameraDevice.UpdateHotSwap = _liveCameraManager._supportHotSwapping;
            _liveCameraDevice.UpdateFrameRates = true;
            // The saved mode and input indices are passed directly, including -1 for the
            // placeholder.
            _liveCameraDevice.Start(_directShowInputData.ModeIndex, _directShowInputData.InputIndex);

            // Started by name so that choosing "None" can cancel it with
            // StopCoroutine("SetTexture").
            StartCoroutine("SetTexture");

      
        }
        else
        {
            // Choosing "None" cancels any pending texture hand-off and stops the device.
            StopCoroutine("SetTexture");
            if (_liveCameraDevice != null)
            {
                _liveCameraDevice.Stop();
            }
        }
    }

    IEnumerator SetTexture()
    {
        bool wait = true;
        // Checks once per frame until the started device reports an output texture.
        while (wait)
        {
            if (_liveCameraDevice != null && _liveCameraDevice.OutputTexture != null)
            wait = false;
            
            yield return null;
        }

        Debug.Log("set texture");
        // The module's texture is replaced and every output is told to pick it up.
        _module.ModuleData.ModuleUI.Texture = (RenderTexture)_liveCameraDevice.OutputTexture;
        _module.UpdateOutputs();
    }

    IEnumerator UpdateStatus()
    {
        while (true)
        {
            if (_liveCameraDevice != null)
            {
                if (_liveCameraDevice.IsConnected)
                {
                    // The status is written only when it changes.
                    if (_module.ModuleData.Status != ModuleData.StatusStates.Connected)
                    {
                        _module.ModuleData.Status = ModuleData.StatusStates.Connected;
                        
                    }
                    
                    // A reconnected device hands over a new texture, which is published to the
                    // outputs.
                    if (_liveCameraDevice.OutputTexture != null && _module.ModuleData.ModuleUI.Texture != _liveCameraDevice.OutputTexture)
                    {
                        StartCoroutine("SetTexture");
                    }
                }
                else if (_module.ModuleData.Status != ModuleData.StatusStates.Disconnected)
                {
                    _module.ModuleData.Status = ModuleData.StatusStates.Disconnected;
                }
            }

            yield return new WaitForSeconds(1);

        }
    }

    IEnumerator UpdateInputInfo()
    {

        while (true)
        {
            // With no device yet, the info text is blank rather than stale.
            if (_liveCameraDevice != null)
            {
                // Frame rates are shown with two decimals, capture rate then display rate, for
                // example "29.97 / 30.00".
                _textInputInfo.text = _liveCameraDevice.Name + "\n" + _liveCameraDevice.CurrentWidth + " x " + _liveCameraDevice.CurrentHeight + " " + _liveCameraDevice.CaptureFPS.ToString("F2") + " / " + _liveCameraDevice.DisplayFPS.ToString("F2") + " \n" + _liveCameraDevice.CurrentDeviceFormat;
            }
            else
            {
                _textInputInfo.text = "";
            }


            yield return new WaitForSeconds(1);
        }
    }


    private void OnRenderObject()
    {
        // This is created to support both camera.stereoMode rendering in addition to non-stereo standard rendering
        if (_lastFrameCount != Time.frameCount)
        {
            _lastFrameCount = Time.frameCount;
            if (_liveCameraDevice != null)
            {
                UpdateCameras();
            }
        }
    }


    private void UpdateCameras()
    {
        // Issues the update event on the render thread before the device's own Update and Render
        // calls for this frame.
        GL.IssuePluginEvent(AVProLiveCameraPlugin.GetRenderEventFunc(), UpdateDevicePluginEvent);
        _liveCameraDevice.Update();
        _liveCameraDevice.Render();
    }
}

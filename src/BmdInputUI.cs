/*
 * Drives a capture input module from a DeckLink device. Initialize binds it to a ModuleUI and its
 * stored BmdInputData, fills the device and mode dropdowns, and starts capture. The first start, a
 * device change and a mode change all go through StartInput. StartInput tears down the old holder
 * and builds a new DeckLinkInput one second later; three seconds after that, the module texture
 * switches to _playerTexture and a status poll begins. Each frame, Update shows the timecode and
 * copies the capture output into _playerTexture, delayed through a chain of RenderTextures whose
 * length is set by the delay slider.
 */
using System.Collections;
using System.Collections.Generic;
using RenderHeads.Media.AVProDeckLink;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class BmdInputUI : MonoBehaviour
{

    [SerializeField]
    TMP_Text _textInputInfo;

    [SerializeField]
    TMP_Text _textInputTimecode;

    [SerializeField]
    Slider _sliderVolume;

    [SerializeField]
    Button _buttonSettings;

    [SerializeField]
    GameObject _bmdInputSettingsPopUp;

    [SerializeField]
    TMP_Dropdown _dropdownDevice;

    [SerializeField]
    TMP_Dropdown _dropdownMode;

    /// <summary>
    /// Device and mode indices that the next StartInputAfterDelay opens; they are set from the
    /// dropdowns before each StartInput call.
    /// </summary>
    int _selecteddevice;
    int _selectedmode;

    private DeckLinkManager _deckLinkManager;

    DeckLinkInput _deckLinkInput;
    /// <summary>
    /// Holder created on every start; it carries the DeckLinkInput and, outside MixerSoftMode, the
    /// audio source, and is destroyed on restart and in OnDestroy.
    /// </summary>
    public GameObject _deckLinkHolder;

    ModuleUI _moduleUI;

    VideoRack.BmdInputData _bmdInputData;

    public AudioSource _audioSource;

    public bool bmdIson;

    private List<string> deviceList;

    /// <summary>
    /// Slot 0 holds the newest frame and slot _delay - 1 the oldest, so the array length must equal
    /// _delay.
    /// </summary>
    private RenderTexture[] _delayTextureBuffer; // Stocke les frames précédentes
    private int _delay = 0; // Nombre de frames de délai actuellement utilisées

    public TMP_Text _delayValue;
    public Slider _delaySlider;

    /// <summary>
    /// Delayed copy of the capture output; the module texture points here once SetTexture has run.
    /// </summary>
    public RenderTexture _playerTexture;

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

    }

    // Start is called before the first frame update
    void Start()
    {
        _buttonSettings.onClick.AddListener(delegate
        {
            _bmdInputSettingsPopUp.gameObject.SetActive(true);
        });
        _sliderVolume.onValueChanged.AddListener(SetVolume);
        _dropdownDevice.onValueChanged.AddListener(SelectDevice);
        _dropdownMode.onValueChanged.AddListener(SelectMode);
        bmdIson = false;

    }

    public void Initialize(ModuleUI module)
    {
        _moduleUI = module;
        // The cast requires the module's input data to be a BmdInputData; any other type throws
        // InvalidCastException here.
        _bmdInputData = (VideoRack.BmdInputData)module.ModuleData.Input;

        // Delay slots copy this width and height, so every delayed frame is scaled to 1920x1080 by
        // Graphics.Blit.
        _playerTexture = new RenderTexture(1920, 1080, 0);

        // Settings must load first because StartInput opens the indices that LoadSettings reads
        // back from the dropdowns.
        LoadSettings();
        StartInput();

        // Adding the listener does not fire it, so _delay stays 0 until the slider is moved.
        _delaySlider.onValueChanged.AddListener(OnSettingDelayChanged);
    }

    private void LoadSettings()
    {
        // Devices are listed first because UpdateModeList reads the modes of whatever device the
        // device dropdown now shows.
        UpdateDeviceList();
        // SetValueWithoutNotify keeps SelectDevice from firing and restarting capture mid-load; a
        // stored index of 2 with only entries 0 and 1 is skipped.
        if (_bmdInputData.DeviceIndex < _dropdownDevice.options.Count)
        {
            _dropdownDevice.SetValueWithoutNotify(_bmdInputData.DeviceIndex);
        }

        UpdateModeList();
        if (_bmdInputData.ModeIndex < _dropdownMode.options.Count)
        {
            _dropdownMode.SetValueWithoutNotify(_bmdInputData.ModeIndex);
        }

        _sliderVolume.SetValueWithoutNotify(_bmdInputData.Volume);

        // The input starts on what the dropdowns show, also when a stored index is beyond the list.
        _selecteddevice = _dropdownDevice.value;
        _selectedmode = _dropdownMode.value;
    }

    private void UpdateDeviceList()
    {
        deviceList = new List<string>();
        _dropdownDevice.ClearOptions();
        // With no devices, a single "No device" entry keeps the dropdown from being empty and the
        // module is marked Disconnected.
        if (_deckLinkManager.NumDevices > 0)
        {
            for (int i = 0; i < _deckLinkManager.NumDevices; i++)
            {
                // Entries are numbered from 1 for display, while dropdown value i still maps to
                // device index i.
                deviceList.Add((i + 1) + " - " + _deckLinkManager.GetDeviceByDeviceIndex(i).ModelName);
            }
        }
        else
        {
            deviceList.Add("No device");
            _moduleUI.ModuleData.Status = VideoRack.ModuleData.StatusStates.Disconnected;
            _textInputInfo.text = "No device";
        }
        _dropdownDevice.AddOptions(deviceList);
    }

    private void UpdateModeList()
    {
        List<string> modeList = new List<string>();
        _dropdownMode.ClearOptions();
        // When the lookup returns null, as for the "No device" entry, the mode dropdown gets no
        // options.
        if (_deckLinkManager.GetDeviceByDeviceIndex(_dropdownDevice.value) != null)
        {
            for (int i = 0; i < _deckLinkManager.GetDeviceByDeviceIndex(_dropdownDevice.value).NumInputModes; i++)
            {
                // Each entry joins mode and pixel format descriptions, so list position i is the
                // mode index later given to DeckLinkInput.ModeIndex.
                modeList.Add(_deckLinkManager.GetDeviceByDeviceIndex(_dropdownDevice.value).InputModes[i].ModeDescription + " - " + _deckLinkManager.GetDeviceByDeviceIndex(_dropdownDevice.value).InputModes[i].PixelFormatDescription);
            }
            _dropdownMode.AddOptions(modeList);
        }
    }

    private void SelectDevice(int index)
    {
        // Modes belong to the newly chosen device, so the list is rebuilt before restarting, and
        // the input starts on the first mode that the rebuilt list shows.
        UpdateModeList();
        _selecteddevice = index;
        _selectedmode = _dropdownMode.value;
        StartInput();
    }

    private void SelectMode(int index)
    {
        // Unlike SelectDevice, the mode list is not rebuilt; capture simply restarts on the chosen
        // mode.
        _selectedmode = index;
        StartInput();
    }

    private void StartInput()
    {
        try
        {
            if (_deckLinkHolder != null)
            {
                // The old capture is stopped and its holder destroyed here. The replacement is
                // only created one second later in StartInputAfterDelay.
                _deckLinkInput.Device.StopInput();
                UnityEngine.Object.Destroy(_deckLinkHolder);
            }
            // A start still waiting is dropped, so only one holder is created.
            StopCoroutine("StartInputAfterDelay");
            // The string form is used on both calls because StopCoroutine by name only finds
            // routines started by name.
            StartCoroutine("StartInputAfterDelay");
        }
        catch (System.Exception e)
        {
            // If stopping the old device throws, the error goes to the module status bar and no
            // new start is scheduled.
            _moduleUI.VideoRackUI.Status.DisplayMessage("Error while loading BMD Decklink Input: " + e.Message, true);
        }


    }

    //Start Coroutine
    private IEnumerator StartInputAfterDelay()
    {
        // Destroy takes effect at the end of the frame, so after this wait the old holder is gone
        // before the new one is made.
        yield return new WaitForSeconds(1);

        //init decklink
        _deckLinkHolder = new GameObject();
        _deckLinkHolder.name = "Decklink Device";
        // In MixerSoftMode no source is created, so _audioSource keeps its earlier or inspector
        // value when handed to the module.
        if (!_moduleUI._projectData.MixerSoftMode)
        {
            addBMDAudioSource();
        }
        _deckLinkInput = _deckLinkHolder.AddComponent<DeckLinkInput>();
        // The component exists even without a device, so Update can still test
        // _deckLinkInput.Device.
        if (_deckLinkManager.GetDeviceByDeviceIndex(_selecteddevice) == null)
        {
            // No device connected: the input stays idle.
            yield break;
        }
        // With auto-detection, ModeIndex is left unset and the device picks the mode from the
        // signal; otherwise the selected mode is forced.
        bool autoDetectMode = _deckLinkManager.GetDeviceByDeviceIndex(_selecteddevice).SupportsInputModeAutoDetection;

        _moduleUI.AudioSource = _audioSource;
        _moduleUI.SetBMDAudioBus(_moduleUI.ModuleData.AudioBus);

        _deckLinkInput._exactDeviceName = true;
        _deckLinkInput._muteAudio = false;
        _deckLinkInput.DeviceIndex = _selecteddevice;

        string nameOfDevice = _deckLinkManager.GetDeviceByIndex(_selecteddevice).Name;

        _deckLinkInput.IgnoreAlphaChannel = false;

        _deckLinkInput._autoDetectMode = true;
        _deckLinkInput._playOnStart = true;
        _deckLinkInput._enableTimeCodeCapture = true;
        if (!autoDetectMode)
        {
            _deckLinkInput.ModeIndex = _selectedmode;
        }

        // OutputTexture is handed to the module straight after Begin, until SetTexture swaps in
        // the delayed copy.
        _deckLinkInput.Begin(false);

        _moduleUI.ModuleData.ModuleUI.Texture = _deckLinkInput.OutputTexture; 
        
        

        // Indices are saved only once a device exists, so choosing "No device" keeps the last
        // saved device and mode.
        _bmdInputData.DeviceIndex = _selecteddevice;
        _bmdInputData.ModeIndex = _selectedmode;
        
        Debug.Log("initndiout");
        _moduleUI.initndiout();
        _moduleUI.UpdateOutputs();

        StartCoroutine(SetTexture());
    }

    //Set Texture
    private IEnumerator SetTexture()
    {
        // After three seconds the module texture changes from the raw capture output to
        // _playerTexture, which Update keeps filling.
        yield return new WaitForSeconds(3);
        _moduleUI.ModuleData.ModuleUI.Texture = _playerTexture; 

        _bmdInputData.DeviceIndex = _selecteddevice;
        _bmdInputData.ModeIndex = _selectedmode;

        _moduleUI.UpdateOutputs();

        StartCoroutine(UpdateStatus());
    }

    private IEnumerator UpdateStatus()
    {
        // The loop has no exit of its own; it polls once per second until the coroutine is stopped
        // or this GameObject is deactivated or destroyed.
        while (true)
        {
            if (_deckLinkInput.isActiveAndEnabled)
            {
                if ((_deckLinkInput.Device.ReceivedSignal) && (_deckLinkInput.Device.IsStreamingInput))
                {
                    // Recording is left as is, so a live signal only promotes other states to
                    // Connected.
                    if ((_moduleUI.ModuleData.Status != VideoRack.ModuleData.StatusStates.Connected) && (_moduleUI.ModuleData.Status != VideoRack.ModuleData.StatusStates.Recording) )
                    {
                        _moduleUI.ModuleData.Status = VideoRack.ModuleData.StatusStates.Connected;
                    }

                    // Example: width 1920, height 1080, frame rate 25, progressive gives "1920 x
                    // 1080 25p" under the model name.
                    _textInputInfo.text = _deckLinkInput.Device.ModelName + "\n" + _deckLinkInput.Device.CurrentMode.Width + " x " + _deckLinkInput.Device.CurrentMode.Height + " " + _deckLinkInput.Device.CurrentMode.FrameRate + (_deckLinkInput.Device.CurrentMode.InterlacedFieldMode ? "i" : "p");
                    
                    // An auto-detected mode can differ from the selected one, so the indices
                    // actually in use are copied back to the saved data.
                    if (_bmdInputData.DeviceIndex != _deckLinkInput.DeviceIndex)
                    {
                        _bmdInputData.DeviceIndex = _deckLinkInput.DeviceIndex;
                    }
                    if (_bmdInputData.ModeIndex != _deckLinkInput.ModeIndex)
                    {
                        _bmdInputData.ModeIndex = _deckLinkInput.ModeIndex;
                    }
                }
                else
                {
                    if (_moduleUI.ModuleData.Status != VideoRack.ModuleData.StatusStates.Disconnected)
                    {
                        _moduleUI.ModuleData.Status = VideoRack.ModuleData.StatusStates.Disconnected;
                    }

                    _textInputInfo.text = "No input";
                }
            }
            yield return new WaitForSeconds(1);
        }
    }

    private void SetVolume(float volume)
    {
        // The saved volume is also reapplied to the input every frame while the module is
        // selected.
        _deckLinkInput._audioVolume = volume;
        _bmdInputData.Volume = volume;
    }

    private void OnDestroy()
    {
        if (_deckLinkHolder != null)
        {
            Destroy(_deckLinkHolder);
        }
    }

    private void Update()
    {

        // SLIDER SMPTE --------------------------
        string tc = "--:--:--:--";
        if (_deckLinkInput?.Device != null)
        {
            // Raw fields are joined with colons, then passed to FormatTimecode along with the
            // input's frame rate.
            tc = _deckLinkInput.Device.GetFrameTimeCode().hours + ":" + _deckLinkInput.Device.GetFrameTimeCode().minutes + ":" + _deckLinkInput.Device.GetFrameTimeCode().seconds + ":" + _deckLinkInput.Device.GetFrameTimeCode().frames;
            tc = VideoUtilities.Timecode.FormatTimecode(tc, _deckLinkInput._modeFPS);
        }


        _textInputTimecode.SetText(tc);
        // The module data gets the same string, so it reads "--:--:--:--" while no device is
        // present.
        _moduleUI.ModuleData.Timecode = tc;


        // VOLUME METER-------------------
        if (_moduleUI._modulIsSelected)
        {
            _deckLinkInput._audioVolume = _bmdInputData.Volume;
        }
        // END ------------------------------

        // update playerTexture with delay
        if (_deckLinkInput?.Device != null)
        {
            UpdatePlayerTextureWithDelay();
        }
    }

    private void OnSettingDelayChanged(float value)
    {
        // The float slider value is truncated, so 2.7 gives a delay of 2 frames.
        _delay = (int)value;
        _delayValue.text = _delay.ToString();
        _moduleUI.ModuleData.VideoDelay = _delay;
        // The chain is rebuilt at once so its length matches the new delay; frames already held
        // are dropped and freshly created textures take their place.
        UpdateDelayBuffer();
    }

    private void UpdatePlayerTextureWithDelay()
    {
        if (_playerTexture == null)
        {
            return;
        }
        if (_deckLinkInput.OutputTexture == null)
        {
            return;
        }

        Texture inputTexture = _deckLinkInput.OutputTexture;

        // With no delay the frame is copied straight through and no slots are used.
        if (_delay == 0)
        {
            Graphics.Blit(inputTexture, _playerTexture);
            return;
        }

        // Rebuilding on a length mismatch keeps _delay - 1 a valid index even if _delay changed
        // without the slider callback.
        if (_delayTextureBuffer == null || _delayTextureBuffer.Length != _delay)
        {
            UpdateDelayBuffer();
        }

        // Order matters: output the oldest slot, shift every slot one toward the end, then store
        // the input in slot 0. With _delay 3, a frame stored at one Update reaches the output
        // three Update calls later.
        Graphics.Blit(_delayTextureBuffer[_delay - 1], _playerTexture);

        for (int i = _delay - 1; i > 0; i--)
        {
            Graphics.Blit(_delayTextureBuffer[i - 1], _delayTextureBuffer[i]);
        }

        Graphics.Blit(inputTexture, _delayTextureBuffer[0]);

    }

    private void UpdateDelayBuffer()
    {
        if (_delayTextureBuffer != null)
        {
            foreach (var buffer in _delayTextureBuffer)
            {
                // Release frees each old texture's GPU memory before the array is replaced.
                buffer.Release();
            }
        }

        // Créer un nouveau tableau avec la taille correcte
        _delayTextureBuffer = new RenderTexture[_delay];

        // Initialiser chaque texture
        if (_playerTexture != null)
        {
            for (int i = 0; i < _delay; i++)
            {
                // Each slot has the player texture's size and a 32-bit depth buffer; with no
                // _playerTexture the slots stay null.
                _delayTextureBuffer[i] = new RenderTexture(_playerTexture.width, _playerTexture.height, 32);
            }
        }
    }


    /// BMD AUDIO SOURCE
    public void addBMDAudioSource()
    {

        _audioSource = new AudioSource();
        if (_audioSource == null)
        {
            _audioSource = _deckLinkHolder.AddComponent<AudioSource>();
            _audioSource.enabled = true;
        }
        _audioSource.bypassReverbZones = true;
        _audioSource.bypassListenerEffects = true;
        // The two chained coroutines below switch the source off and on twice, one second apart
        // each time.
        StartCoroutine(activateAudioSource());
    }

    public IEnumerator activateAudioSource()
    {
        Debug.Log("ON OFF AudioSource");
        _audioSource.enabled = false;
        yield return new WaitForSeconds(1);
        _audioSource.enabled = true;
        StartCoroutine(activateAudioSource2());
    }

    public IEnumerator activateAudioSource2()
    {
        Debug.Log("ON OFF AudioSource");
        _audioSource.enabled = false;
        yield return new WaitForSeconds(1);
        _audioSource.enabled = true;
    }
}

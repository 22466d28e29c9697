/*
 * Binds one module's ModuleData to its row of controls in the rack's module list, and routes that
 * module's audio and remote commands. Init connects the data, the project and the remote server to
 * this row, initializes whichever input, output and remote child components are assigned, then
 * routes audio. Start, which reads _projectData, attaches the control listeners, and OnDestroy
 * detaches the three event handlers Init subscribed. Audio goes to the main mixer's "Audio N"
 * groups in soft mode or to the device mixer's "DeviceAudioN" groups in hardware mode, and each
 * source takes a slot on that bus's AudioMetre tagged with this row. valueTmp and devValueTmp
 * remember the occupied bus, so a change first frees this row's slots on the old meter.
 */
using Klak.Ndi;
using RenderHeads.Media.AVProVideo;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.Networking;
using UnityEngine.Rendering;
using UnityEngine.UI;
using VideoRack;

public class ModuleUI : MonoBehaviour
{
    /// <summary>
    /// Filled by InitTexture with a RenderTexture of the rack's video-standard size; Init creates
    /// it before any child component receives this row.
    /// </summary>
    public Texture Texture { get; set; }
    [HideInInspector]
    public bool Initialized { get; set; }
    /// <summary>
    /// Init assigns it and points its ModuleUI back at this row, which is how InitTexture reaches
    /// this component.
    /// </summary>
    public ModuleData ModuleData { get; set; }
    [SerializeField]
    private Toggle _toggleModule;
    [SerializeField]
    private Toggle _autoMute;
    [SerializeField]
    private TMP_InputField _inputFieldModuleName;
    [SerializeField]
    private TMP_Text _textModuleNumber;
    [SerializeField]
    private GameObject _ModuleSettingsPopUp;
    [SerializeField]
    private Button _buttonModuleSettings;
    [SerializeField]
    private TMP_Dropdown _dropdownMonitorSource;
    [SerializeField]
    private TMP_InputField _inputFieldRouterInput;
    [SerializeField]
    private TMP_Dropdown _dropdownNdiSource;
    [SerializeField]
    private TMP_Dropdown _dropdownTCSource;

    [SerializeField]
    private Button _buttonClose;
    [SerializeField]
    private Button _buttonMoveUp;
    [SerializeField]
    private Button _buttonMoveDown;

    [SerializeField]
    private NdiInputUI _ndiInputUI;
    [SerializeField]
    private BmdInputUI _bmdInputUI;
    [SerializeField]
    private DirectShowInputUI _directShowInputUI;
    [SerializeField]
    public HyperdeckRemoteUI HyperdeckRemoteUI;
    [SerializeField]
    private VideohubRemoteUI _videohubRemoteUI;
    [SerializeField]
    private VideoRackRemoteUI _videoRackRemoteUI;
    [SerializeField]
    public RecorderUI _recorderUI;
    [SerializeField]
    public MediaLibraryUI MediaLibraryUI;
    [SerializeField]
    public MediaPlayerUI MediaPlayerUI;
    [SerializeField]
    private NdiOutputUI _ndiOutputUI;
    [SerializeField]
    private BmdOutputUI _bmdOutputUI;
    [SerializeField]
    private DisplayOutputUI _displayOutputUI;
    [SerializeField]
    private TMP_Dropdown _dropdownAudioBus;
    [SerializeField]
    private TMP_Dropdown _dropdownDevicesAudioBus;

    private VideoRackUI _videoRackUI;
    [SerializeField]
    private VideoRackSettingsUI _videoRackSettingsUI;
    private VideoRackRemoteServerUI _videoRackRemoteServerUI;
    private MonitorUI _monitorUI;
    private ModuleListUI _moduleListUI;
    private PlaylistEditorUI _playlistEditorUI;

    public ProjectData _projectData;
    private ScrollViewItemFocus _scrollViewItemFocus;
    /// <summary>
    /// One-based module number as text, for example "3" for Index 2, copied from the number label
    /// by UpdateModuleIdentification.
    /// </summary>
    public string _modulIndex;
    public bool _modulIsSelected;

    public AudioSource _deviceAudioSource;

    public VideoRack.AudioMixerUI _audioMixerUI;
    public VideoRack.DevicesMixerUI _DeviceMixerUI;
    public AudioMixer _audioMixer;
    public AudioMixer _devicesAudioMixer;
    public List<MediaPlayer> _mediaPlayers;
    /// <summary>
    /// Main bus this module's sources are registered on, one-based like the dropdown; the main-bus
    /// routing methods compare it with the new bus and free the old meter's slots before
    /// overwriting it.
    /// </summary>
    public int valueTmp;
    /// <summary>
    /// Device bus currently occupied, used directly as the index into the device mixer's meters and
    /// saved levels, so it is zero-based; the device routing methods free its slots before moving
    /// to a new bus.
    /// </summary>
    public int devValueTmp;
    public float _VolumeTmp;
    public float _devicesVolumeTmp;
    public InitAudioDevice _initAudioDevice;
    public GameObject _ndiSource;
    /// <summary>
    /// Per media player, the group its source fed (in the device path, the group of the device
    /// source) before the first reroute; the ContainsKey guards keep that first recorded group
    /// across later reroutes.
    /// </summary>
    private Dictionary<MediaPlayer, AudioMixerGroup> previousMixerGroups = new Dictionary<MediaPlayer, AudioMixerGroup>();
    public MediaPlayerRenderHeads _mediaPlayerRenderHeads;

    public VideoRackUI VideoRackUI
    {
        get { return _videoRackUI; }
        set { _videoRackUI = value; }
    }

    public AudioSource AudioSource { get; set; }

    /// <summary>
    /// The focus helper is added here so OnModuleSelectedChanged can start and stop scrolling to
    /// this row.
    /// </summary>
    private void Awake()
    {
        _scrollViewItemFocus = gameObject.AddComponent<ScrollViewItemFocus>();
        Initialized = false;
    }

    /// <summary>
    /// Listeners are attached in this order, so when the toggle turns on the module becomes
    /// ModuleSelected before updateMixer runs. Init puts the toggle in the list's ToggleGroup, so
    /// selecting one row turns the previous one off, and that row's updateMixer can then fade its
    /// bus down when its auto-mute is on.
    /// </summary>
    private void Start()
    {
        // Only the turn-on edge changes the selection; turning off never clears ModuleSelected.
        _toggleModule.onValueChanged.AddListener((value) =>
        {
            if (value)
            {
                _projectData.ModuleSelected = ModuleData;
            }
        });
        _toggleModule.onValueChanged.AddListener(updateMixer);
        _toggleModule.onValueChanged.AddListener(updateDevicesMixer);
        _inputFieldModuleName.onEndEdit.AddListener(SetModuleName);
        _buttonClose.onClick.AddListener(Close);
        _buttonMoveUp.onClick.AddListener(MoveUp);
        _buttonMoveDown.onClick.AddListener(MoveDown);
        _buttonModuleSettings.onClick.AddListener(() => { _ModuleSettingsPopUp.SetActive(true); });
        // Opening the settings pop-up re-applies the interactable states, because the mixer mode
        // is read from the project data again each time.
        _buttonModuleSettings.onClick.AddListener(UupdateDropdownMixerOption);
        _dropdownMonitorSource.onValueChanged.AddListener(SetMonitorSource);
        _inputFieldRouterInput.onEndEdit.AddListener(SetMonitorRouterInput);
        _dropdownNdiSource.onValueChanged.AddListener(SetMonitorNdiSource);
        _dropdownAudioBus.onValueChanged.AddListener(SetAudioBus);
        // The device bus dropdown is optional; without it, neither dropdown's interactable state
        // is set here.
        if (_dropdownDevicesAudioBus)
        {
            _dropdownDevicesAudioBus.onValueChanged.AddListener(SetDevicesAudioBus);
            // Exactly one bus dropdown is editable: the main bus in soft mode, the device bus in
            // hardware mode.
            _dropdownAudioBus.interactable = _projectData.MixerSoftMode;
            _dropdownDevicesAudioBus.interactable = !_projectData.MixerSoftMode;
        }
    }

    /// <summary>
    /// Order matters here: LoadModuleSettings starts the delayed hardware routing, the texture
    /// exists before the child components receive this row, and valueTmp and devValueTmp are seeded
    /// before initAudioBus moves anything.
    /// </summary>
    public void Init(VideoRackUI videoRackUI, ProjectData projectData, ModuleData moduleData, ModuleListUI moduleListUI)
    {
        _videoRackUI = videoRackUI;
        _projectData = projectData;
        _monitorUI = videoRackUI.MonitorUI;
        _videoRackRemoteServerUI = videoRackUI.VideoRackRemoteServerUI;
        _moduleListUI = moduleListUI;
        _playlistEditorUI = videoRackUI.PlaylistEditorUI;
        ModuleData = moduleData;
        ModuleData.ModuleUI = this;
        // Joining the list's ToggleGroup makes module toggles mutually exclusive, which is what
        // drives the auto-mute fades in updateMixer.
        _toggleModule.group = _moduleListUI.ToggleGroupModuleViewList;
        // These three subscriptions are removed in OnDestroy; without that, project and server
        // events would keep reaching a destroyed row.
        ModuleData.ModuleDataEvent += OnModuleDataEvent;
        _projectData.ModuleSelectedChanged += OnModuleSelectedChanged;
        _videoRackRemoteServerUI.RemoteCommandRecieved += OnRemoteCommandRecieved;
        UpdateModuleIdentification();
        UdpateModuleMonitorSettingsUI();
        LoadModuleSettings();
        InitTexture();
        Initialized = true;
        // Each child component is optional and is initialized only when it is assigned to this
        // row.
        if (HyperdeckRemoteUI != null)
        {
            HyperdeckRemoteUI.Initialize(this);
        }
        if (_videohubRemoteUI != null)
        {
            _videohubRemoteUI.Initialize(this);
        }
        if (_videoRackRemoteUI != null)
        {
            _videoRackRemoteUI.Initialize(this);
        }
        if (MediaPlayerUI != null)
            MediaPlayerUI.MediaPlayer.MediaPlayer.Initialize(this);
        if (MediaLibraryUI != null)
            MediaLibraryUI.Initialize(ModuleData.MediaLibrary, MediaPlayerUI, null);
        if (_directShowInputUI != null)
        {
            _directShowInputUI.Initialize(this);
        }
        if (_displayOutputUI != null)
        {
            _displayOutputUI.Initialize(this);
        }
        if (_bmdInputUI != null)
        {
            _bmdInputUI.Initialize(this);
        }
        if (_bmdOutputUI != null)
        {
            _bmdOutputUI.Initialize(this);
        }
        if (_ndiInputUI != null)
        {
            _ndiInputUI.Initialize(this);
        }
        if (_recorderUI != null)
        {
            _recorderUI.Initialize(this);
        }
        // Both bus trackers start at the saved buses, so the first routing does not remove an
        // entry for a bus the module was never placed on. Bus 0, "-", names no bus: a module saved
        // on it starts on bus 1, the data's default.
        if (ModuleData.AudioBus == 0)
            ModuleData.AudioBus = 1;
        valueTmp = ModuleData.AudioBus;
        devValueTmp = ModuleData.DevAudioBus;
        _autoMute.isOn = ModuleData.AutoMute;
        // In hardware mode this only syncs the auto-mute toggle; device routing then waits for
        // StartRemoteServer.
        initAudioBus();
        SetVideoDelay(ModuleData.VideoDelay);
        // The NDI output is initialized here only for media player and DirectShow modules.
        if (ModuleData.Type.Name == VideoRack.ModuleData.ModuleTypeList.ModuleTypeNames.MediaPlayerRenderHeads){
            _ndiOutputUI?.Initialize(this);
        }
        if (ModuleData.Type.Name == VideoRack.ModuleData.ModuleTypeList.ModuleTypeNames.DirectShow){
            _ndiOutputUI?.Initialize(this);
        }
    }

    private void LoadModuleSettings()
    {
        // Options come straight from the enum names, so an option's index equals the enum value;
        // SetMonitorSource casts it back the same way.
        _dropdownMonitorSource.ClearOptions();
        _dropdownMonitorSource.AddOptions(new List<string>(System.Enum.GetNames(typeof(VideoRack.ModuleData.MonitorSettingsData.MonitorTypes))));
        _dropdownMonitorSource.SetValueWithoutNotify((int)ModuleData.MonitorSettings.MonitorType);
        // The router input is shown one-based: a stored index 0 displays "1".
        _inputFieldRouterInput.SetTextWithoutNotify((ModuleData.MonitorSettings.RouterInputIndex + 1).ToString());

        int ndiSourceNamesIndex = _dropdownNdiSource.options.FindIndex((sourceName) => { return sourceName.text == ModuleData.MonitorSettings.NdiSourceName; });
        // FindIndex gives -1 when the saved NDI name is not among the options.
        if (ndiSourceNamesIndex > -1 && ndiSourceNamesIndex < _dropdownNdiSource.options.Count)
        {
            _dropdownNdiSource.SetValueWithoutNotify(ndiSourceNamesIndex);
        }
        else
        {
            // A saved source missing from the list is appended as "* name", for example "* CAM 2",
            // so the name stays visible; the dropdown's value is left unchanged.
            TMP_Dropdown.OptionData optionData = new TMP_Dropdown.OptionData();
            optionData.text = "* " + ModuleData.MonitorSettings.NdiSourceName;
            _dropdownNdiSource.options.Add(optionData);
        }
        // Starts the mixer-mode sync, which does its work two seconds later.
        StartCoroutine(StartRemoteServer());
    }

    /// <summary>
    /// After the wait, it sends the project's port to the settings UI and mirrors the mixer mode on
    /// the settings toggle and on both MIXERS toggles. In hardware mode it then routes the saved
    /// device bus, which SetDevicesAudioBus accepts only once toggle1 is off.
    /// </summary>
    private System.Collections.IEnumerator StartRemoteServer()
    {
        GameObject ButtonSettings = GameObject.Find("Button VideoRack Settings");
        _videoRackSettingsUI = ButtonSettings.GetComponent<VideoRackSettingsUI>();
        GameObject Mixers = GameObject.Find("MIXERS");

        // Everything after this line runs two seconds after the coroutine started; the two scene
        // lookups above have already happened by then.
        yield return new WaitForSeconds(2f);

        if (ButtonSettings != null)
        {
            _videoRackSettingsUI.SetRemotePort(_projectData.ProjectPort);
        }
        _videoRackSettingsUI._mixerModeToggle.isOn = _projectData.MixerSoftMode;
        ToggleHierarchyOrder toggleSwitch = Mixers.GetComponent<ToggleHierarchyOrder>();
        toggleSwitch.toggle1.isOn = _projectData.MixerSoftMode;
        toggleSwitch.toggle2.isOn = !_projectData.MixerSoftMode;
        // toggle1 was just set from MixerSoftMode, so this branch means hardware mode.
        if (toggleSwitch.toggle1.isOn != true)
        {
            SetDevicesAudioBus(ModuleData.DevAudioBus);
        }
    }

    /// <summary>
    /// Index is zero-based and shown plus one, so Index 0 shows "1". The GameObject takes the
    /// module name so the hierarchy lists rows by name.
    /// </summary>
    private void UpdateModuleIdentification()
    {
        _inputFieldModuleName.text = ModuleData.Name;
        _textModuleNumber.text = (ModuleData.Index + 1).ToString();
        _modulIndex = _textModuleNumber.text;
        gameObject.name = _inputFieldModuleName.text;
    }

    private void UdpateModuleMonitorSettingsUI()
    {
        // Only Direct and BMD are handled: Direct locks both the router input and the NDI source,
        // and BMD unlocks the router input. Any other type leaves both controls as they were.
        switch (ModuleData.MonitorSettings.MonitorType)
        {
            case ModuleData.MonitorSettingsData.MonitorTypes.Direct:
                _inputFieldRouterInput.interactable = false;
                _dropdownNdiSource.interactable = false;
                break;
            case ModuleData.MonitorSettingsData.MonitorTypes.BMD:
                _inputFieldRouterInput.interactable = true;
                _dropdownNdiSource.interactable = false;
                break;
        }
    }

    // Fonction pour initier la bonne fonction audio en fonction de la source.
    private void initAudioBus()
    {
        // Soft mode only: selects the saved bus in the dropdown and routes by type. Hardware mode
        // returns here, and DirectShow has no case, so neither is placed on the main mixer at this
        // point.
        _autoMute.isOn = ModuleData.AutoMute;
        if (!_projectData.MixerSoftMode)
        {
            return;
        }
        _dropdownAudioBus.value = ModuleData.AudioBus;
        switch (ModuleData.Type.Name)
        {
            case ModuleData.ModuleTypeList.ModuleTypeNames.Ndi:
                SetNDIAudioBus(_dropdownAudioBus.value);
                break;
            case ModuleData.ModuleTypeList.ModuleTypeNames.MediaPlayerRenderHeads:
                SetMediaPlayerAudioBus(_dropdownAudioBus.value);
                break;
            case ModuleData.ModuleTypeList.ModuleTypeNames.BmdInput:
                SetBMDAudioBus(_dropdownAudioBus.value);
                break;
        }
    }

    // Fonction permettant d'assigner l'audio aux différents AudioBus du mixer.
    private void SetAudioBus(int value)
    {
        // Option 0, "-", names no bus: the module stays on its own.
        if (value == 0)
        {
            // Example: with the module on bus 3, choosing "-" snaps the dropdown back to 3, and
            // this method is not re-entered.
            _dropdownAudioBus.SetValueWithoutNotify(ModuleData.AudioBus);
            return;
        }
        // The bus and auto-mute flag are stored even in hardware mode, but the sources move only
        // when MIXERS toggle1 is on, which mirrors soft mode. DirectShow shares the media player
        // routing.
        ModuleData.AudioBus = value;
        ModuleData.AutoMute = _autoMute.isOn;
        ToggleHierarchyOrder toggleSwitch = GameObject.Find("MIXERS").GetComponent<ToggleHierarchyOrder>();
        if (toggleSwitch.toggle1.isOn == true)
        {
            if (ModuleData.Type.Name == ModuleData.ModuleTypeList.ModuleTypeNames.BmdInput)
            {
                SetBMDAudioBus(ModuleData.AudioBus);
            }
            if (ModuleData.Type.Name == ModuleData.ModuleTypeList.ModuleTypeNames.Ndi)
            {
                SetNDIAudioBus(ModuleData.AudioBus);
            }
            if (ModuleData.Type.Name == ModuleData.ModuleTypeList.ModuleTypeNames.MediaPlayerRenderHeads)
            {
                SetMediaPlayerAudioBus(ModuleData.AudioBus);
            }
            if (ModuleData.Type.Name == ModuleData.ModuleTypeList.ModuleTypeNames.DirectShow)
            {
                SetMediaPlayerAudioBus(ModuleData.AudioBus);
            }
        }
    }

    /// <summary>
    /// Hardware-mode routing onto the device mixer; values above 19, and calls made while toggle1
    /// is on, are ignored. The stored auto-mute flag is cleared. The BMD and media player branches
    /// pick the device source before routing; the NDI and DirectShow branches use the source
    /// already held.
    /// </summary>
    private void SetDevicesAudioBus(int value)
    {
        if (value <= 19)
        {
            // The MIXERS object is looked up by name on each call.
            ToggleHierarchyOrder toggleSwitch = GameObject.Find("MIXERS").GetComponent<ToggleHierarchyOrder>();
            if (toggleSwitch.toggle1.isOn != true)
            {
                ModuleData.DevAudioBus = value;
                ModuleData.AutoMute = false;
                // Syncs the dropdown when the call comes from StartRemoteServer, without
                // re-entering this method.
                _dropdownDevicesAudioBus.SetValueWithoutNotify(ModuleData.DevAudioBus);
                if (ModuleData.Type.Name == ModuleData.ModuleTypeList.ModuleTypeNames.BmdInput)
                {
                    // An input started in soft mode made no source of its own: it plays through its holder's.
                    if (_bmdInputUI._audioSource == null)
                    {
                        _bmdInputUI._audioSource = _bmdInputUI._deckLinkHolder.GetComponent<AudioSource>();
                    }
                    _deviceAudioSource = _bmdInputUI._audioSource;
                    SetDevicesBMDAudioBus(ModuleData.DevAudioBus);
                }
                if (ModuleData.Type.Name == ModuleData.ModuleTypeList.ModuleTypeNames.Ndi)
                {
                    SetDevicesNDIAudioBus(ModuleData.DevAudioBus);
                }
                if (ModuleData.Type.Name == ModuleData.ModuleTypeList.ModuleTypeNames.MediaPlayerRenderHeads)
                {
                    // A media player module's device source is its current on-air AudioSource.
                    _deviceAudioSource = _mediaPlayerRenderHeads._curentAdioSource;
                    SetDevicesMediaPlayerAudioBus(ModuleData.DevAudioBus);
                }
                if (ModuleData.Type.Name == ModuleData.ModuleTypeList.ModuleTypeNames.DirectShow)
                {
                    SetDevicesMediaPlayerAudioBus(ModuleData.DevAudioBus);
                }
            }
        }
    }
    /// <summary>
    /// Main-bus routing for a BMD input. Example with value 3: the holder's AudioSource feeds group
    /// "Audio 3", takes the first free slot of meter index 2 tagged with this row, and bus 3's
    /// saved level and delay (index 2) are applied.
    /// </summary>
    public void SetBMDAudioBus(int value)
    {
        BmdInputUI bmdInput = GetComponentInChildren<BmdInputUI>();

        if (bmdInput == null)
        {
            Debug.LogError("BmdInputUI non trouvé.");
            return;
        }
        GameObject deckLinkHolder = bmdInput._deckLinkHolder;
        // The input starts a second after Initialize and routes its audio then.
        if (deckLinkHolder == null)
        {
            return;
        }

        // Freeing the old meter first keeps the source from being counted on two buses.
        if (valueTmp != value)
        {
            RemoveAudioSource(valueTmp);
            valueTmp = value;
        }

        // Récupérer l'Audio Mixer Group depuis l'Inspector de Unity
        var mixerGroup = _audioMixer.FindMatchingGroups("Audio " + value.ToString());
        AudioSource audioSource = deckLinkHolder.GetComponent<AudioSource>();
        if (mixerGroup.Length > 0)
        {
            audioSource.outputAudioMixerGroup = mixerGroup[0];
        }
        else
        {
            // A missing group is only logged; the source is still registered on the meter.
            Debug.LogError($"Audio Bus {value} introuvable dans l'AudioMixer.");
        }
        _audioMixerUI = FindFirstObjectByType<AudioMixerUI>();
        // Subtracting one turns the one-based bus into the meter and level index.
        AudioMetre audioMetre = _audioMixerUI._vu_meters[value - 1].GetComponent<AudioMetre>();
        if (audioMetre != null && audioMetre.audioSources.Length > 0)
        {
            int freeIndex = FindFreeIndex(audioMetre.audioSources);
            if (freeIndex != -1)
            {
                audioMetre.audioSources[freeIndex] = audioSource; // Remplace l'audioSource
                audioMetre.sourceToModule[audioSource] = this; //add moduleUI
            }
            else
            {
                Debug.LogWarning("Aucun emplacement libre trouvé pour cette AudioSource.");
            }
        }
        _audioMixerUI.SetAudioVolume(value - 1, _projectData.SliderAudiolevel[value-1], _projectData.DelayAudioLevel[value-1]);
    }

    /// <summary>
    /// Device-mixer routing for a BMD input, zero-based: value 4 uses group "DeviceAudio4", meter 4
    /// and saved level 4. It starts the input's activateAudioSource coroutine by name. It returns
    /// before touching any meter when the value is above 20, the group is missing, or no
    /// DevicesMixerUI exists.
    /// </summary>
    public void SetDevicesBMDAudioBus(int value)
    {
        BmdInputUI bmdInput = GetComponentInChildren<BmdInputUI>();
        if (bmdInput == null)
        {
            Debug.LogError("BmdInputUI non trouvé.");
            return;
        }
        bmdInput.StartCoroutine("activateAudioSource");
        if (value > 20)
        {
            return;
        }
        if (devValueTmp != value)
        {
            RemoveDevicesAudioSource(devValueTmp);
            devValueTmp = value;
        }

        Debug.Log("SetDevicesBMDAudioBus");

        // Récupérer l'Audio Mixer Group depuis l'Inspector de Unity
        var mixerGroup = _devicesAudioMixer.FindMatchingGroups("DeviceAudio" + value.ToString());
        if (mixerGroup.Length > 0)
        {
            // The group is swapped only when the device source already outputs to some group.
            if (_deviceAudioSource.outputAudioMixerGroup != null)
            {
                _deviceAudioSource.outputAudioMixerGroup = mixerGroup[0];
            }
        }
        else
        {
            Debug.LogError($"Audio Bus {value} introuvable dans l'AudioMixer.");
            return;
        }
        _DeviceMixerUI = FindFirstObjectByType<DevicesMixerUI>();
        if (_DeviceMixerUI == null)
        {
            Debug.LogError("DevicesMixerUI non trouvé.");
            return;
        }
        // Uses _deviceAudioSource, which SetDevicesAudioBus sets just before calling this.
        AudioMetre audioMetre = _DeviceMixerUI._vu_meters[value]?.GetComponent<AudioMetre>();
        bmdInput.StartCoroutine("activateAudioSource");
        if (audioMetre != null && audioMetre.audioSources.Length > 0)
        {
            int freeIndex = FindFreeIndex(audioMetre.audioSources);
            if (freeIndex != -1)
            {
                audioMetre.audioSources[freeIndex] = _deviceAudioSource;
                audioMetre.sourceToModule[_deviceAudioSource] = this;
                Debug.Log("_DeviceMixerUI._vu_meters[value] " + _deviceAudioSource);

            }
            else
            {
                Debug.LogWarning("Aucun emplacement libre trouvé pour cette AudioSource.");
            }
        }
        _DeviceMixerUI.SetAudioVolume(value, _projectData.DevicesSliderAudiolevel[value], _projectData.DelayDevices[value]);
        // Every device slider is reset to its saved level, not only the one for this bus, so
        // DevicesSliderAudiolevel needs at least as many entries as there are sliders.
        for (int i = 0; i < _DeviceMixerUI._sliders.Count; i++)
        {
            Debug.Log("_projectData.DevicesSliderAudiolevel " + i + " >> " + _projectData.DevicesSliderAudiolevel[i]);
            _DeviceMixerUI._sliders[i].value = (_projectData.DevicesSliderAudiolevel[i]);
        }
    }

    /// <summary>
    /// Lets other code set up the NDI output, which Init does only for media player and DirectShow
    /// modules.
    /// </summary>
    public void initndiout()
    {
        _ndiOutputUI?.Initialize(this);
    }

    /// <summary>
    /// Same steps as SetBMDAudioBus, with the AudioSource on _ndiSource: free the old bus, route to
    /// "Audio N", take a free slot on meter N−1, and apply bus N's saved level and delay.
    /// </summary>
    private void SetNDIAudioBus(int value)
    {
        _audioMixerUI = FindFirstObjectByType<AudioMixerUI>();
        if (valueTmp != value)
        {
            RemoveAudioSource(valueTmp);
            valueTmp = value;
        }

        // Récupérer l'Audio Mixer Group depuis l'Inspector de Unity
        var mixerGroup = _audioMixer.FindMatchingGroups("Audio " + value.ToString());
        AudioSource audioSource = _ndiSource.GetComponent<AudioSource>();
        if (mixerGroup.Length > 0)
        {
            audioSource.outputAudioMixerGroup = mixerGroup[0];
        }
        else
        {
            Debug.LogError($"Audio Bus {_dropdownAudioBus.value} introuvable dans l'AudioMixer.");
        }

        AudioMetre audioMetre = _audioMixerUI._vu_meters[value - 1].GetComponent<AudioMetre>();
        if (audioMetre != null && audioMetre.audioSources.Length > 0)
        {
            int freeIndex = FindFreeIndex(audioMetre.audioSources);
            if (freeIndex != -1)
            {
                audioMetre.audioSources[freeIndex] = audioSource; // Remplace l'audioSource
                audioMetre.sourceToModule[audioSource] = this; //add moduleUI
            }
            else
            {
                Debug.LogWarning("Aucun emplacement libre trouvé pour cette AudioSource.");
            }
        }
        _audioMixerUI.SetAudioVolume(value - 1, _projectData.SliderAudiolevel[value - 1], _projectData.DelayAudioLevel[value - 1]);
    }

    /// <summary>
    /// Device routing for an NDI source; values above 20 do nothing. A missing "DeviceAudioN" group
    /// is only logged. The volume and slider refresh happen only when the meter exists and has
    /// slots.
    /// </summary>
    private void SetDevicesNDIAudioBus(int value)
    {
        if (value <= 20)
        {

            _DeviceMixerUI = FindFirstObjectByType<DevicesMixerUI>();

            if (devValueTmp != value)
            {
                RemoveDevicesAudioSource(devValueTmp);
                devValueTmp = value;
            }

            // Récupérer l'Audio Mixer Group depuis l'Inspector de Unity
            var mixerGroup = _devicesAudioMixer.FindMatchingGroups("DeviceAudio" + value.ToString());
            AudioSource audioSource = _ndiSource.GetComponent<AudioSource>();

            if (mixerGroup.Length > 0)
            {
                audioSource.outputAudioMixerGroup = mixerGroup[0];
            }
            else
            {
                Debug.Log("mixerGroup.Length " + mixerGroup.Length + " " + value);
            }
            if (value > 20)
            {
                return;
            }
            // Device meters are indexed by the bus value itself.
            AudioMetre audioMetre = _DeviceMixerUI._vu_meters[value].GetComponent<AudioMetre>();
            if (audioMetre != null && audioMetre.audioSources.Length > 0)
            {
                int freeIndex = FindFreeIndex(audioMetre.audioSources);
                if (freeIndex != -1)
                {
                    audioMetre.audioSources[freeIndex] = audioSource; // Remplace l'audioSource
                    audioMetre.sourceToModule[audioSource] = this; //add moduleUI
                }
                else
                {
                    Debug.LogWarning("Aucun emplacement libre trouvé pour cette AudioSource.");
                }
                _DeviceMixerUI.SetAudioVolume(value, _projectData.DevicesSliderAudiolevel[value], _projectData.DelayDevices[value]);
                for (int i = 0; i < _DeviceMixerUI._sliders.Count; i++)
                {
                    Debug.Log("_projectData.DevicesSliderAudiolevel " + i + " >> " + _projectData.DevicesSliderAudiolevel[i]);
                    _DeviceMixerUI._sliders[i].value = (_projectData.DevicesSliderAudiolevel[i]);
                }
            }
        }
    }

    /// <summary>
    /// Main-bus routing for every MediaPlayer under this row. For example, two players on bus 2
    /// both feed "Audio 2" and take two free slots on meter 1. The group name is read from the
    /// dropdown, which holds value on both paths that call this.
    /// </summary>
    private void SetMediaPlayerAudioBus(int value)
    {
        _audioMixerUI = FindFirstObjectByType<AudioMixerUI>();
        if (valueTmp != value)
        {
            RemoveAudioSource(valueTmp);
            valueTmp = value;
        }

        MediaPlayer[] mediaPlayers = gameObject.GetComponentsInChildren<MediaPlayer>();

        foreach (MediaPlayer mp in mediaPlayers)
        {
            if (mp.AudioSource != null)
            {
                if (!previousMixerGroups.ContainsKey(mp))
                {
                    //Stocker l'AudioMixerGroup actuel avant la modification
                    previousMixerGroups[mp] = mp.AudioSource.outputAudioMixerGroup;
                }
                // Each player's source joins the bus group; its previous group is recorded only
                // the first time it is rerouted.
                mp.AudioSource.outputAudioMixerGroup = _audioMixer.FindMatchingGroups("Audio " + _dropdownAudioBus.value.ToString())[0];
            }
                // The device source is turned off for every player, so in soft mode audio only
                // reaches the main mixer. After hardware mode it is the on-air player's own source,
                // which stays on.
                if (_deviceAudioSource != _mediaPlayerRenderHeads?._curentAdioSource)
                    _deviceAudioSource.enabled = false;
            
        }

        // The bus's level and delay are applied once, before the players are registered.
        AudioMetre audioMetre = _audioMixerUI._vu_meters[value - 1].GetComponent<AudioMetre>();
        _audioMixerUI.SetAudioVolume(value - 1, _projectData.SliderAudiolevel[value - 1], _projectData.DelayAudioLevel[value - 1]);

        foreach (MediaPlayer mp in mediaPlayers)
        {
            if (mp.AudioSource != null && audioMetre != null && audioMetre.audioSources.Length > 0)
            {
                int freeIndex = FindFreeIndex(audioMetre.audioSources);
                if (freeIndex != -1)
                {
                    audioMetre.audioSources[freeIndex] = mp.AudioSource; // Remplace l'audioSource
                    audioMetre.sourceToModule[mp.AudioSource] = this; //add moduleUI
                }
                else
                {
                    Debug.LogWarning("Aucun emplacement libre trouvé pour cette AudioSource.");
                }
            }
        }
    }

    /// <summary>
    /// Device routing for media player modules. The bounds checks run first, so no slot is freed
    /// for an invalid bus. When the group exists, the device source and each player's source are
    /// sent to "DeviceAudioN", but only the device source takes a slot on meter N.
    /// </summary>
    private void SetDevicesMediaPlayerAudioBus(int value)
    {
        _DeviceMixerUI = FindFirstObjectByType<DevicesMixerUI>();
        if (_DeviceMixerUI == null)
        {
            Debug.LogError("DeviceMixerUI introuvable !");
            return;
        }
        // Vérifier si l'index est valide
        if (value < 0 || value >= _DeviceMixerUI._vu_meters.Count)
        {
            Debug.LogError($"Index 'value' ({value}) hors limites.");
            return;
        }
        if (value < 0 || value >= _projectData.DevicesSliderAudiolevel.Length)
        {
            Debug.LogError($"Index 'value' ({value}) hors limites dans _projectData.DevicesSliderAudiolevel.");
            return;
        }
        AudioMetre audioMetre = _DeviceMixerUI._vu_meters[value]?.GetComponent<AudioMetre>();

        if (devValueTmp != value)
        {
            RemoveDevicesAudioSource(devValueTmp);
            devValueTmp = value;
        }

        MediaPlayer[] mediaPlayers = gameObject.GetComponentsInChildren<MediaPlayer>();

        foreach (MediaPlayer mp in mediaPlayers)
        {
            if (_deviceAudioSource != null)
            {
                if (!previousMixerGroups.ContainsKey(mp))
                {
                    // Stocker l'AudioMixerGroup actuel avant la modification
                    previousMixerGroups[mp] = _deviceAudioSource.outputAudioMixerGroup;
                }
                // The group is looked up for each player, so a bus with no "DeviceAudioN" group
                // leaves the sources on their current groups.
                var mixerGroup = _devicesAudioMixer.FindMatchingGroups("DeviceAudio" + value.ToString()); 
                if (mixerGroup.Length > 0)
                {
                    _deviceAudioSource.outputAudioMixerGroup = mixerGroup[0];
                    if (mp.AudioSource != null)
                    {
                        mp.AudioSource.enabled = true;
                        mp.AudioSource.outputAudioMixerGroup = mixerGroup[0];
                    }
                }
            }
            // Each player's AudioSource is turned on even when no device group was found; a player
            // whose source was rebound to another after a clip change has none and is skipped.
            if (mp.AudioSource != null)
            {
                mp.AudioSource.enabled = true;
            }
        }

        // The null-conditional also covers a meter object without an AudioMetre.
        if (audioMetre?.audioSources != null)
        {
            int freeIndex = FindFreeIndex(audioMetre.audioSources);
            if (freeIndex != -1)
            {
                audioMetre.audioSources[freeIndex] = _deviceAudioSource;
                audioMetre.sourceToModule[_deviceAudioSource] = this;
            }
            else
            {
                Debug.LogWarning("Aucun emplacement libre trouvé pour cette AudioSource.");
            }
        }

        _DeviceMixerUI.SetAudioVolume(value, _projectData.DevicesSliderAudiolevel[value], _projectData.DelayDevices[value]);
        for (int i = 0; i < _DeviceMixerUI._sliders.Count; i++)
        {
            Debug.Log("_projectData.DevicesSliderAudiolevel " + i + " >> " + _projectData.DevicesSliderAudiolevel[i]);
            _DeviceMixerUI._sliders[i].value = _projectData.DevicesSliderAudiolevel[i];
        }
    }

    /// <summary>
    /// Frees, on device meter value, only the slots tagged with this row; for example, leaving
    /// device bus 2 clears this module's sources from meter 2 while other modules' sources stay.
    /// Indices above 19 or below 0 are skipped.
    /// </summary>
    private void RemoveDevicesAudioSource(int value)
    {
        _DeviceMixerUI = FindFirstObjectByType<DevicesMixerUI>();
        if (value > 19)
        {
            return;
        }

        // Vérifier si l'index est valide
        if (value >= 0)
        {
            AudioMetre audioMetre = _DeviceMixerUI._vu_meters[value].GetComponent<AudioMetre>();

            for (int i = 0; i < audioMetre.audioSources.Length; i++)
            {
                var audioSource = audioMetre.audioSources[i];

                // Vérifier si l'élément à enlever est le dernier à lui être attribué
                if (audioSource != null && audioMetre.sourceToModule.ContainsKey(audioSource) && audioMetre.sourceToModule[audioSource] == this)
                {
                    audioMetre.audioSources[i] = null; // Libère la case
                    audioMetre.sourceToModule.Remove(audioSource);
                    audioMetre.RemoveAudioSource(audioSource);
                }
            }
        }
    }

    /// <summary>
    /// Main-bus counterpart, where value is the one-based bus, so valueTmp 2 clears meter index 1.
    /// Only slots tagged with this row are freed, and the meter's own RemoveAudioSource is called
    /// as well.
    /// </summary>
    private void RemoveAudioSource(int value)
    {
        _audioMixerUI = FindFirstObjectByType<AudioMixerUI>();
        AudioMetre audioMetre = _audioMixerUI._vu_meters[value - 1].GetComponent<AudioMetre>();

        for (int i = 0; i < audioMetre.audioSources.Length; i++)
        {
            var audioSource = audioMetre.audioSources[i];

            // Vérifier si l'élément à enlever est le dernier à lui être attribué
            if (audioSource != null && audioMetre.sourceToModule.ContainsKey(audioSource) && audioMetre.sourceToModule[audioSource] == this)
            {
                audioMetre.audioSources[i] = null; // Libère la case
                audioMetre.sourceToModule.Remove(audioSource);
                audioMetre.RemoveAudioSource(audioSource);
            }
        }
    }

    /// <summary>
    /// Returns the first empty slot, so [src, null, null] gives 1. A full array gives -1, and the
    /// callers then log a warning and leave the source off the meter.
    /// </summary>
    private int FindFreeIndex(AudioSource[] audioSources)
    {
        for (int i = 0; i < audioSources.Length; i++)
        {
            if (audioSources[i] == null)
            {
                return i;
            }
        }
        return -1; // Aucune case libre
    }

    /// <summary>
    /// The third argument 0 requests no depth buffer; the size follows the rack's video standard.
    /// </summary>
    public void InitTexture()
    {
        ModuleData.ModuleUI.Texture = new RenderTexture(
            _videoRackUI.VideoRackData.VideoStandard.Width,
            _videoRackUI.VideoRackData.VideoStandard.Height,
            0);
    }

    /// <summary>
    /// Pushes the current source to each output that exists, then refreshes the monitor and
    /// playlist editor; those two are not null-checked and are set only by Init.
    /// </summary>
    public void UpdateOutputs()
    {
        _recorderUI?.UpdateSource();
        _ndiOutputUI?.UpdateSource();
        _bmdOutputUI?.UpdateSource();
        _displayOutputUI?.UpdateSource();
        _monitorUI.UpdateMonitor(ModuleData);
        _playlistEditorUI.UpdateDisplay();
    }

    private void SetModuleName(string name)
    {
        ModuleData.Name = name;
    }

    /// <summary>
    /// Removing the data and then renumbering keeps indexes contiguous: closing Index 1 of [A, B,
    /// C] leaves C at Index 1. The list is rebuilt before this row is destroyed, and OnDestroy then
    /// unsubscribes.
    /// </summary>
    private void Close()
    {
        _projectData.ModulesData.Remove(ModuleData);
        for (int i = 0; i < _projectData.ModulesData.Count; i++)
        {
            _projectData.ModulesData[i].Index = i;
        }
        _moduleListUI.UpdateModuleList();
        Destroy(gameObject);
    }

    /// <summary>
    /// Both list calls use the position from before the move. Index 2 in [A, B, C] inserts at 1,
    /// giving [A, C, B, C], then removes at 3, giving [A, C, B]. Re-selecting keeps the moved
    /// module selected.
    /// </summary>
    private void MoveUp()
    {
        if (ModuleData.Index > 0)
        {
            _projectData.ModulesData.Insert(ModuleData.Index - 1, ModuleData);
            _projectData.ModulesData.RemoveAt(ModuleData.Index + 1);
            _moduleListUI.UpdateModuleList();
            _projectData.ModuleSelected = ModuleData;
        }
    }

    /// <summary>
    /// Index 0 in [A, B, C] inserts at 2, giving [A, B, A, C], then removes at 0, giving [B, A, C].
    /// </summary>
    private void MoveDown()
    {
        if (ModuleData.Index < _projectData.ModulesData.Count - 1)
        {
            _projectData.ModulesData.Insert(ModuleData.Index + 2, ModuleData);
            _projectData.ModulesData.RemoveAt(ModuleData.Index);
            _moduleListUI.UpdateModuleList();
            _projectData.ModuleSelected = ModuleData;
        }
    }

    /// <summary>
    /// The option index maps to the enum value because LoadModuleSettings fills the options from
    /// the enum names in order.
    /// </summary>
    private void SetMonitorSource(int monitorSourceIndex)
    {
        ModuleData.MonitorSettings.MonitorType = (ModuleData.MonitorSettingsData.MonitorTypes)monitorSourceIndex;
        UdpateModuleMonitorSettingsUI();
    }

    /// <summary>
    /// The field is one-based, so "5" stores 4. Text that does not parse, or a number below 1,
    /// leaves the stored index, and the field is rewritten to it; "abc" after "5" shows "5" again.
    /// </summary>
    private void SetMonitorRouterInput(string routerInput)
    {
        int.TryParse(routerInput, out int routerInputIndex);
        if (routerInputIndex > 0)
        {
            ModuleData.MonitorSettings.RouterInputIndex = (routerInputIndex - 1);
        }
        _inputFieldRouterInput.SetTextWithoutNotify((ModuleData.MonitorSettings.RouterInputIndex + 1).ToString());
    }

    private void SetMonitorNdiSource(int ndiSourceIndex)
    {
        // Picking an appended "* name" placeholder stores the text with its "* " prefix.
        ModuleData.MonitorSettings.NdiSourceName = _dropdownNdiSource.options[ndiSourceIndex].text;
    }

    /// <summary>
    /// Same rule as Start: the main bus dropdown is editable in soft mode, the device bus dropdown
    /// otherwise.
    /// </summary>
    public void UupdateDropdownMixerOption()
    {
        _dropdownAudioBus.interactable = _projectData.MixerSoftMode;
        _dropdownDevicesAudioBus.interactable = !_projectData.MixerSoftMode;
    }

    /// <summary>
    /// An Index change moves this row to its new sibling position before refreshing the number;
    /// Name and Status changes only refresh the labels.
    /// </summary>
    private void OnModuleDataEvent(object o, ModuleData.ModuleDataEventArgs ModuleDataEventArgs)
    {
        switch (ModuleDataEventArgs.ModuleDataEventType)
        {
            case ModuleData.ModuleDataEventArgs.ModuleDataEventTypes.Index:
                gameObject.transform.SetSiblingIndex(ModuleData.Index);
                UpdateModuleIdentification();
                break;
            case ModuleData.ModuleDataEventArgs.ModuleDataEventTypes.Name:
            case ModuleData.ModuleDataEventArgs.ModuleDataEventTypes.Status:
                UpdateModuleIdentification();
                break;
        }
    }

    private void OnRemoteCommandRecieved(object o, VideoRackRemoteServerUI.RemoteEventArgs args)
    {
        // A rack remote in Local mode is a client of this same rack: passing a command on sends it back here.
        if ((ModuleData.Remote as VideoRackRemoteData)?.Local == true)
        {
            return;
        }
        // Playback commands need MasterPlaybackEnable and record commands need MasterRecordEnable;
        // each command is passed to every controller this module has. Preset recall needs
        // MasterMacroEnable, while edit-list import and playlist clearing are not gated.
        switch (args.RemoteCommandType)
        {
            case VideoRackRemoteServerUI.RemoteEventArgs.RemoteCommandTypes.Transport:
                if (ModuleData.MasterPlaybackEnable == true)
                {
                    switch (args.TransportCommand)
                    {
                        case VideoRack.TransportCommand.Play:
                            MediaPlayerUI?.MediaPlayer.Play();
                            HyperdeckRemoteUI?.HyperdeckRemote?.Play();
                            _videoRackRemoteUI?.VideoRackRemoteClient?.Play();
                            break;
                        case VideoRack.TransportCommand.Pause:
                            MediaPlayerUI?.MediaPlayer.Pause();
                            HyperdeckRemoteUI?.HyperdeckRemote?.Pause();
                            _videoRackRemoteUI?.VideoRackRemoteClient?.Pause();
                            break;
                        case VideoRack.TransportCommand.Stop:
                            MediaPlayerUI?.MediaPlayer.Stop();
                            HyperdeckRemoteUI?.HyperdeckRemote?.Stop();
                            _videoRackRemoteUI?.VideoRackRemoteClient?.Stop();
                            break;
                        case VideoRack.TransportCommand.Rewind:
                            // Rewind moves the local player to playlist position 0 and the deck to
                            // its timeline start.
                            MediaPlayerUI?.MediaPlayer.SetPlaylistPosition(0);
                            HyperdeckRemoteUI?.HyperdeckRemote?.GotoTimelineStart();
                            _videoRackRemoteUI?.VideoRackRemoteClient?.Rewind();
                            break;
                        case VideoRack.TransportCommand.Previous:
                            MediaPlayerUI?.MediaPlayer.Previous();
                            HyperdeckRemoteUI?.HyperdeckRemote?.Previous();
                            _videoRackRemoteUI?.VideoRackRemoteClient?.Previous();
                            break;
                        case VideoRack.TransportCommand.Next:
                            MediaPlayerUI?.MediaPlayer.Next();
                            HyperdeckRemoteUI?.HyperdeckRemote?.Next();
                            _videoRackRemoteUI?.VideoRackRemoteClient?.Next();
                            break;
                    }
                }
                if (ModuleData.MasterRecordEnable == true)
                {
                    switch (args.TransportCommand)
                    {
                        case VideoRack.TransportCommand.Record:
                            _recorderUI?.Record(args.TimecodePreset);
                            HyperdeckRemoteUI?.Record(args.TimecodePreset);
                            _videoRackRemoteUI?.VideoRackRemoteClient?.Record(args.TimecodePreset);
                            break;
                        case VideoRack.TransportCommand.StopRecord:
                            _recorderUI?.Stop();
                            // StopRecord stops the deck with its plain Stop.
                            HyperdeckRemoteUI?.HyperdeckRemote?.Stop();
                            _videoRackRemoteUI?.VideoRackRemoteClient?.StopRecord();
                            break;
                    }
                }
                break;
            case VideoRackRemoteServerUI.RemoteEventArgs.RemoteCommandTypes.RecallPreset:
                if (ModuleData.MasterMacroEnable == true)
                {
                    _videohubRemoteUI?.RecallPreset(args.Index);
                    _videoRackRemoteUI?.RecallPreset(args.Index);
                }
                break;
            case VideoRackRemoteServerUI.RemoteEventArgs.RemoteCommandTypes.ImportEditList:
                MediaPlayerUI?.MediaPlayer?.ImportEditList(args.EditList);
                HyperdeckRemoteUI?.ImportEditList(args.EditList);
                break;
            case VideoRackRemoteServerUI.RemoteEventArgs.RemoteCommandTypes.ClearPlaylist:
                MediaPlayerUI?.MediaPlayer?.NewPlaylist();
                HyperdeckRemoteUI?.ClearPlaylist();
                break;
        }

    }

    // fonction pour mettre à jour le mix
    public void updateMixer(bool value)
    {
        // Bus 0, "-", is left by a module built in hardware mode: it is on no main bus to fade.
        if (_projectData.MixerSoftMode == true && _dropdownAudioBus.value > 0)
        {
            // The toggle's value argument is not read; the current toggle state decides. Only NDI,
            // media player and BMD modules fade. Deselecting with auto-mute on fades the bus down;
            // anything else fades it back to its saved slider level.
            if (ModuleData.Type.Name == ModuleData.ModuleTypeList.ModuleTypeNames.Ndi ||
            ModuleData.Type.Name == ModuleData.ModuleTypeList.ModuleTypeNames.MediaPlayerRenderHeads ||
            ModuleData.Type.Name == ModuleData.ModuleTypeList.ModuleTypeNames.BmdInput)
            {

                    _audioMixerUI = FindFirstObjectByType<AudioMixerUI>();
                    if (_toggleModule.isOn == false && _autoMute.isOn == true)
                    {
                        // Auto-mute fades the bus to -80, the usual silent floor of the Unity
                        // mixer, over 200 ms. The bus index is the dropdown value minus one.
                        StartCoroutine(SmoothTransition(-80f, 0.200f, (_dropdownAudioBus.value - 1)));
                        ModuleData.AutoMute = _autoMute.isOn;
                    }
                    else
                    {
                        // The saved level for dropdown value N sits at index N−1: dropdown 3 fades
                        // parameter "Audio3" to SliderAudiolevel[2].
                        float storedLevel = _projectData.SliderAudiolevel[_dropdownAudioBus.value - 1];
                        StartCoroutine(SmoothTransition(storedLevel, 0.200f, (_dropdownAudioBus.value - 1)));
                        ModuleData.AutoMute = _autoMute.isOn;
                    }
                }

            }
        }

    public void updateDevicesMixer(bool value)
    {
        
    }

    /// <summary>
    /// Only media player modules have a delay slider; for other types the value is ignored.
    /// </summary>
    public void SetVideoDelay(int value)
    {
        if (ModuleData.Type.Name == ModuleData.ModuleTypeList.ModuleTypeNames.MediaPlayerRenderHeads)
        {
            _mediaPlayerRenderHeads._delaySlider.value = value;
        }
    }

    /// <summary>
    /// Reads the exposed "masterVol" parameter and returns 0 when it cannot be read. _audioMixerUI
    /// is set by the routing, removal and fade methods, so unless it is assigned on the component,
    /// one of them must have run first.
    /// </summary>
    public float GetMasterLevel()
    {
        if (_audioMixerUI.audioMixer.GetFloat("masterVol", out float masterLevel))
        {
            return masterLevel;
        }
        return 0f;
    }

    /// <summary>
    /// Every row gets this event, and all of them stop focusing. Only the selected row updates the
    /// monitor, turns its toggle on without notifying, so the selection and mixer listeners do not
    /// fire again, and starts focusing.
    /// </summary>
    private void OnModuleSelectedChanged(object o, System.EventArgs e)
    {
        _scrollViewItemFocus.StopFocus();
        if (ModuleData == ((ProjectData)o).ModuleSelected)
        {
            _monitorUI.UpdateMonitor(ModuleData);
            _toggleModule.SetIsOnWithoutNotify(true);
            _scrollViewItemFocus.StartFocus();
        }
    }

    /// <summary>
    /// Fades exposed parameter "AudioN" (no space, unlike the group names) from its current value
    /// to targetValue, moving the matching slider with it. Example: 0 to -80 over 0.2 s at 60
    /// frames per second takes about 12 frames, the first near -6.7. Lerp clamps t at 1, and the
    /// final SetFloat lands exactly on the target.
    /// </summary>
    private IEnumerator SmoothTransition(float targetValue, float duration, int audioBusIndex)
    {
        //audioBusIndex = 0 à 7
        if (_projectData.MixerSoftMode == true)
        {
            _audioMixerUI.audioMixer.GetFloat("Audio" + (audioBusIndex + 1).ToString(), out float currentValue);//ne pas enlever, cela permet de calculer la mixtion
            float timeElapsed = 0f;
            while (timeElapsed < duration)
            {
                timeElapsed += Time.deltaTime;
                float newValue = Mathf.Lerp(currentValue, targetValue, timeElapsed / duration);
                _audioMixerUI.audioMixer.SetFloat("Audio" + (audioBusIndex + 1).ToString(), newValue);
                // Sliders are indexed by the zero-based bus, one lower than the number in the
                // parameter name.
                _audioMixerUI._sliders[audioBusIndex].value = (newValue);
                yield return null; // Attendre une frame
            }

            // Assurez-vous que la valeur finale est bien atteinte
            _audioMixerUI.audioMixer.SetFloat("Audio" + (audioBusIndex + 1).ToString(), targetValue);
            _audioMixerUI._sliders[audioBusIndex].value = (targetValue);

        }
    }

    /// <summary>
    /// Undoes the three subscriptions made in Init, so the shared project data and the remote
    /// server stop calling into this row once it is destroyed.
    /// </summary>
    private void OnDestroy()
    {
        ModuleData.ModuleDataEvent -= OnModuleDataEvent;
        _projectData.ModuleSelectedChanged -= OnModuleSelectedChanged;
        _videoRackRemoteServerUI.RemoteCommandRecieved -= OnRemoteCommandRecieved;
    }
}

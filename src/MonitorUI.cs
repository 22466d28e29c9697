using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Klak.Ndi;
#if UNITY_IOS

#elif UNITY_ANDROID

#else
using RenderHeads.Media.AVProDeckLink;
#endif
using System.Text.RegularExpressions;
using System;

public class MonitorUI : MonoBehaviour
{
    #region VARIABLES
    [SerializeField]
    Button _buttonMonitorSettings;

    [SerializeField]
    GameObject _monitorSettingsPopUp;

    [SerializeField]
    Toggle _toggleDisplayEnable;

    [SerializeField]
    TMP_Dropdown _dropdownDisplayIndex;

    [SerializeField]
    Toggle _toggleDisplayTimecode;

    [SerializeField]
    Toggle _toggleNdiOutputEnable;

    [SerializeField]
    TMP_InputField _inputFieldNdiOutputName;

    [SerializeField]
    TMP_Dropdown _dropdownNdiOutputVideoStandardIndex;

    [SerializeField]
    Toggle _toggleBmdInputEnable;

    [SerializeField]
    TMP_Dropdown _dropdownBmdDevice;

    [SerializeField]
    TMP_Dropdown _dropdownBmdDeviceMode;

    [SerializeField]
    Toggle _toggleVideohubEnable;

    [SerializeField]
    TMP_InputField _inputFieldVideohubAddress;

    [SerializeField]
    TMP_InputField _inputFieldVideohubOutput;

    [SerializeField]
    TMP_Text _textVideohubStatus;

    [SerializeField]
    Toggle _toggleNdiInputEnable;

    [SerializeField]
    RawImage _monitorDisplay;

    [SerializeField]
    TMP_Text _textMonitorTimecode;

    [SerializeField]
    RawImage _fullscreenMonitorDisplay;

    [SerializeField]
    TMP_Text _textFullscreenMonitorTimecode;

    VideoRackUI _videoRackUI;

    VideoRack.MonitorData _monitorData;

    Texture _monitorTexture;

    VideoRack.ModuleData _moduleToMonitor;

#if UNITY_IOS

#elif UNITY_ANDROID

#else 
    DeckLinkManager _deckLinkManager;
    DeckLinkInput _deckLinkInput;
    GameObject _deckLinkHolder;
#endif

    Texture _bmdInputTexture;

    BmdUtilities.VideohubRemote _videohubRemote;

    bool _videohubRemoteConnectionStateChange;

    bool _videohubRemoteError;

    Texture _ndiInputTexture;


#if UNITY_IOS

#elif UNITY_ANDROID

#else 
    public NdiSender _ndiSender;
#endif

    private float _monitorDisplayWidth;
    private float _monitorDisplayHeight;

    AudioListener _audiolistener;

    private readonly float[] aspectRatios = new float[] { 1.3333f, 1.6667f, 1.7778f, 1.85f, 2.39f, 2.75f };
    public Texture2D _outputTexture_Mire;
    private RenderTexture _outputTexture;
    public ToggleGroup toggleGroup;
    private Toggle[] toggles;

    int _curentRatioIndex = 0;

    #endregion

    #region METHODS

    void Awake()
    {
        try
        {

#if UNITY_IOS

#elif UNITY_ANDROID

#else 
            _deckLinkManager = FindFirstObjectByType<DeckLinkManager>();
#endif
        }
        catch (Exception)
        {
            _videoRackUI.Status.DisplayMessage("Decklink Manager not found", true);
        }
    }

    void Start()
    {
        _buttonMonitorSettings.onClick.AddListener(() =>
        {
            _monitorSettingsPopUp.SetActive(true);
        });

        _toggleDisplayEnable.onValueChanged.AddListener(SetDisplayEnable);
        _dropdownDisplayIndex.onValueChanged.AddListener(SetDisplayIndex);
        _toggleDisplayTimecode.onValueChanged.AddListener(SetDisplayTimecodeEnable);
        _toggleNdiOutputEnable.onValueChanged.AddListener(SetNdiOutputEnable);
        _inputFieldNdiOutputName.onEndEdit.AddListener(SetNdiOutputName);
        _dropdownNdiOutputVideoStandardIndex.onValueChanged.AddListener(SetNdiOutputVideoStandardIndex);
        _toggleBmdInputEnable.onValueChanged.AddListener(SetBmdInputEnable);
        _dropdownBmdDevice.onValueChanged.AddListener(SetBmdDevice);
        _dropdownBmdDeviceMode.onValueChanged.AddListener(SetBmdDeviceMode);
        _toggleVideohubEnable.onValueChanged.AddListener(SetVideohubEnable);
        _inputFieldVideohubAddress.onEndEdit.AddListener(SetVideohubAddress);
        _inputFieldVideohubOutput.onEndEdit.AddListener(SetVideohubOutput);
        _toggleNdiInputEnable.onValueChanged.AddListener(SetNdiInputEnable);

        // Initialisation des toggles
        InitializeToggleGroup();

        _monitorDisplayWidth = _monitorDisplay.rectTransform.rect.width;
        _monitorDisplayHeight = _monitorDisplay.rectTransform.rect.height;

        AddAudioListener();


    }
    void InitializeToggleGroup()
    {
        // Récupérer les toggles enfants du ToggleGroup
        toggles = toggleGroup.GetComponentsInChildren<Toggle>();

        if (toggles.Length != aspectRatios.Length + 1) // +1 pour l'option auto-détection
        {
            Debug.LogError("Mismatch between the number of toggles and the expected options (ratios + auto-detect).");
            return;
        }

        // Ajouter les listeners pour chaque toggle dans le ToggleGroup
        for (int i = 0; i < toggles.Length; i++)
        {
            int index = i; // Capture l'index pour éviter les erreurs de closure
            toggles[i].onValueChanged.AddListener(isOn =>
            {
                if (isOn)
                {
                    if (index == aspectRatios.Length) // Si c'est le dernier toggle (auto-détection)
                    {
                        AutoDetectAspectRatio();
                        _curentRatioIndex = index;
                    }
                    else
                    {
                        SetAspectRatio(index); // Définir le ratio manuellement pour les autres toggles
                        _curentRatioIndex = index;

                    }
                }
            });
        }

        // Activer le premier toggle par défaut
        if (toggles.Length > 0)
            toggles[0].isOn = true;
    }

    public void Initialize(VideoRackUI videoRackUI)
    {
        _videoRackUI = videoRackUI;

        _monitorData = _videoRackUI.VideoRackData.Monitor;

        UpdateUI();

        UpdateMonitor(null);

        SetDisplayEnable(_monitorData.DisplayEnable);

        _textFullscreenMonitorTimecode.GetComponent<TMP_Text>().enabled = _monitorData.DisplayTimecode;

        StartNdiOutput(_monitorData.NdiOutputEnable);

        StartBmdInput(_monitorData.BmdInputEnable);

        VideohubConnect(_monitorData.VideohubEnable);

        SetNDIOutputMode();

        StartNdiInput(_monitorData.NdiInputEnable);
    }

    public void UpdateUI()
    {
        _toggleDisplayEnable.SetIsOnWithoutNotify(_monitorData.DisplayEnable);
        _dropdownDisplayIndex.ClearOptions();
        int numDisplays = Display.displays.Length;
        List<string> displayOptions = new List<string>();
        for (int i = 0; i < numDisplays; i++)
        {
            displayOptions.Add("Display " + (i + 1));
        }
        _dropdownDisplayIndex.AddOptions(displayOptions);
        if (_monitorData.DisplayIndex >= displayOptions.Count)
        {
            _monitorData.DisplayIndex = 0;
        }
        _dropdownDisplayIndex.SetValueWithoutNotify(_monitorData.DisplayIndex);

        _toggleNdiOutputEnable.SetIsOnWithoutNotify(_monitorData.NdiOutputEnable);
        _inputFieldNdiOutputName.SetTextWithoutNotify(_monitorData.NdiOutputName);
        _dropdownNdiOutputVideoStandardIndex.ClearOptions();
        _dropdownNdiOutputVideoStandardIndex.AddOptions(VideoUtilities.VideoStandards.VideoStandardNameList);
        _dropdownNdiOutputVideoStandardIndex.SetValueWithoutNotify(VideoUtilities.VideoStandards.GetVideoStandardIndex(_monitorData.NdiOutputVideoStandard));

        _toggleBmdInputEnable.SetIsOnWithoutNotify(_monitorData.BmdInputEnable);
        _dropdownBmdDevice.ClearOptions();
        _dropdownBmdDeviceMode.ClearOptions();

        List<string> deviceOptions = new List<string>();

        try
        {
#if UNITY_IOS

#elif UNITY_ANDROID

#else 
            if (_deckLinkManager?.NumDevices > 0)
            {
                for (int i = 0; i < _deckLinkManager.NumDevices; i++)
                {
                    deviceOptions.Add((i + 1) + " - " + _deckLinkManager.GetDeviceByDeviceIndex(i).ModelName);
                }
            }
            else
            {
                deviceOptions.Add("No device");
            }

            List<string> deviceModeOptions = new List<string>();

            // The device dropdown was just cleared, so the modes are those of the saved device.
            if (_deckLinkManager?.GetDeviceByDeviceIndex(_monitorData.BmdInputDeviceIndex) != null)
            {
                for (int i = 0; i < _deckLinkManager.GetDeviceByDeviceIndex(_monitorData.BmdInputDeviceIndex).NumInputModes; i++)
                {
                    deviceModeOptions.Add(_deckLinkManager.GetDeviceByDeviceIndex(_monitorData.BmdInputDeviceIndex).InputModes[i].ModeDescription + " - " + _deckLinkManager.GetDeviceByDeviceIndex(_monitorData.BmdInputDeviceIndex).InputModes[i].PixelFormatDescription);
                }

                _dropdownBmdDeviceMode.AddOptions(deviceModeOptions);
            }

            if (_monitorData.BmdInputDeviceModeIndex < _dropdownBmdDeviceMode.options.Count)
            {
                _dropdownBmdDeviceMode.SetValueWithoutNotify(_monitorData.BmdInputDeviceModeIndex);
            }

#endif
        }
        catch (Exception)
        {
            _videoRackUI.Status.DisplayMessage("Error while detecting BMD Decklink Input/Mode", true);
            deviceOptions.Add("No device");
        }

        _dropdownBmdDevice.AddOptions(deviceOptions);

        if (_monitorData.BmdInputDeviceIndex < _dropdownBmdDevice.options.Count)
        {
            _dropdownBmdDevice.SetValueWithoutNotify(_monitorData.BmdInputDeviceIndex);
        }

        _toggleVideohubEnable.SetIsOnWithoutNotify(_monitorData.VideohubEnable);
        _inputFieldVideohubAddress.SetTextWithoutNotify(_monitorData.VideohubAddress);
        _inputFieldVideohubOutput.SetTextWithoutNotify((_monitorData.VideohubOutputIndex + 1).ToString());

        _toggleNdiInputEnable.SetIsOnWithoutNotify(_monitorData.NdiInputEnable);
    }

    public void SetDisplayEnable(bool isEnable)
    {
        _monitorData.DisplayEnable = isEnable;
        _fullscreenMonitorDisplay.GetComponentInParent<Canvas>().enabled = _monitorData.DisplayEnable;
        _videoRackUI.SaveVideoRackData();
        _toggleDisplayEnable.SetIsOnWithoutNotify(_monitorData.DisplayEnable);

        if (isEnable)
        {
            Screen.fullScreenMode = FullScreenMode.FullScreenWindow;
            Screen.SetResolution(Display.main.systemWidth, Display.main.systemHeight, true);
        }
        else
        {
            Screen.fullScreenMode = FullScreenMode.Windowed;
        }

        UpdateMonitor(_moduleToMonitor);

    }

    void SetDisplayIndex(int index)
    {
        _videoRackUI.ActivateAllDisplays();

        _monitorData.DisplayIndex = index;
        _videoRackUI.SaveVideoRackData();

        UpdateMonitor(_moduleToMonitor);
    }

    void SetDisplayTimecodeEnable(bool isEnable)
    {
        _monitorData.DisplayTimecode = isEnable;
        _videoRackUI.SaveVideoRackData();

        _textFullscreenMonitorTimecode.GetComponent<TMP_Text>().enabled = _monitorData.DisplayTimecode;
    }

    void SetNdiOutputEnable(bool isEnable)
    {
        _monitorData.NdiOutputEnable = isEnable;
        _videoRackUI.SaveVideoRackData();

        StartNdiOutput(_monitorData.NdiOutputEnable);
    }

    void SetNdiOutputName(string name)
    {
        _monitorData.NdiOutputName = name;
        _videoRackUI.SaveVideoRackData();

        StartNdiOutput(_monitorData.NdiOutputEnable);
    }

    void SetNdiOutputVideoStandardIndex(int index)
    {
        _monitorData.NdiOutputVideoStandard = VideoUtilities.VideoStandards.VideoStandardList[index];
        _videoRackUI.SaveVideoRackData();

        SetNDIOutputMode();

        StartNdiOutput(_monitorData.NdiOutputEnable);
    }

    void SetBmdInputEnable(bool isEnable)
    {
        _monitorData.BmdInputEnable = isEnable;
        _videoRackUI.SaveVideoRackData();

        StartBmdInput(_monitorData.BmdInputEnable);
    }

    void SetBmdDevice(int index)
    {
        _monitorData.BmdInputDeviceIndex = index;
        _videoRackUI.SaveVideoRackData();

        UpdateUI();

        StartBmdInput(_monitorData.BmdInputEnable);
    }

    void SetBmdDeviceMode(int index)
    {
        _monitorData.BmdInputDeviceModeIndex = index;
        _videoRackUI.SaveVideoRackData();

        StartBmdInput(_monitorData.BmdInputEnable);
    }

    void SetVideohubEnable(bool isEnable)
    {
        _monitorData.VideohubEnable = isEnable;
        _videoRackUI.SaveVideoRackData();

        VideohubConnect(_monitorData.VideohubEnable);
    }

    void SetVideohubAddress(string address)
    {
        string ipAddressPattern = @"\b(25[0-5]|2[0-4][0-9]|[01]?[0-9][0-9]?)\.(25[0-5]|2[0-4][0-9]|[01]?[0-9][0-9]?)\.(25[0-5]|2[0-4][0-9]|[01]?[0-9][0-9]?)\.(25[0-5]|2[0-4][0-9]|[01]?[0-9][0-9]?)\b";

        if (Regex.IsMatch(address, ipAddressPattern))
        {
            _monitorData.VideohubAddress = address;
            _videoRackUI.SaveVideoRackData();

            VideohubConnect(_monitorData.VideohubEnable);
        }

        _inputFieldVideohubAddress.SetTextWithoutNotify(_monitorData.VideohubAddress);
    }

    void SetVideohubOutput(string output)
    {
        int.TryParse(output, out int result);

        if (result > 0)
        {
            _monitorData.VideohubOutputIndex = result - 1;
        }

        _videoRackUI.SaveVideoRackData();

        _inputFieldVideohubOutput.SetTextWithoutNotify((_monitorData.VideohubOutputIndex + 1).ToString());
    }

    void SetNdiInputEnable(bool isEnable)
    {
        _monitorData.NdiInputEnable = isEnable;
        _videoRackUI.SaveVideoRackData();

        StartNdiInput(_monitorData.NdiInputEnable);
    }



    public void UpdateMonitor(VideoRack.ModuleData moduleToMonitor)
    {

        if (_videoRackUI?.ProjectUI?.ProjectData?.ModuleSelected != null)
        {
            _moduleToMonitor = _videoRackUI?.ProjectUI?.ProjectData?.ModuleSelected;

            switch (_moduleToMonitor?.MonitorSettings.MonitorType)
            {
                case VideoRack.ModuleData.MonitorSettingsData.MonitorTypes.Direct:
                    _monitorTexture = _moduleToMonitor?.ModuleUI?.Texture;
                    break;

                case VideoRack.ModuleData.MonitorSettingsData.MonitorTypes.BMD:
                    _monitorTexture = _bmdInputTexture;
                    VideohubSetModuleSource();
                    break;
            }

            if (_monitorTexture == null)
            {
                return;
            }

            _monitorDisplay.texture = _monitorTexture;
            _fullscreenMonitorDisplay.texture = _monitorTexture;

            // Calculer les nouvelles dimensions avec un multiple de 16
            int widthFormated = RoundToNearestMultiple((int)_monitorDisplayWidth, 16);
            int heightFormated = RoundToNearestMultiple((int)_monitorDisplayHeight, 16);

            // Appliquer les nouvelles dimensions
            _monitorDisplay.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, widthFormated);
            _monitorDisplay.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, heightFormated);

            // Calculer le ratio d'aspect de la texture
            float targetAspectRatio = (float)_monitorDisplay.texture.width / (float)_monitorDisplay.texture.height;

            // Ajuster la taille en fonction du ratio d'aspect
            if (targetAspectRatio < (16f / 9f))
            {
                _monitorDisplay.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, _monitorDisplay.rectTransform.sizeDelta.y * targetAspectRatio);
            }
            else
            {
                _monitorDisplay.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, _monitorDisplay.rectTransform.sizeDelta.x / targetAspectRatio);
            }

            // Appliquer les dimensions à la deuxième texture
            _fullscreenMonitorDisplay.gameObject.GetComponentInParent<Canvas>().rootCanvas.targetDisplay = _monitorData.DisplayIndex;
            int widthFormated2 = RoundToNearestMultiple(Display.displays[_monitorData.DisplayIndex].systemWidth, 16);
            int heightFormated2 = RoundToNearestMultiple(Display.displays[_monitorData.DisplayIndex].systemHeight, 16);
            float targetAspectRatio2 = (float)widthFormated2 / (float)heightFormated2;

            _fullscreenMonitorDisplay.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, widthFormated2);
            _fullscreenMonitorDisplay.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, heightFormated2);

            // Ajuster la taille en fonction du ratio d'aspect pour la deuxième texture
            float targetRatio2 = (float)_fullscreenMonitorDisplay.texture.width / (float)_fullscreenMonitorDisplay.texture.height;

            if (targetRatio2 < targetAspectRatio2)
            {
                _fullscreenMonitorDisplay.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, _fullscreenMonitorDisplay.rectTransform.sizeDelta.y * targetRatio2);
            }
            else
            {
                _fullscreenMonitorDisplay.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, _fullscreenMonitorDisplay.rectTransform.sizeDelta.x / targetRatio2);
            }

            StartNdiOutput(_monitorData.NdiOutputEnable);
        }
    }

    int RoundToNearestMultiple(int value, int multiple)
    {
        return Mathf.RoundToInt(value / (float)multiple) * multiple;
    }

    private void AutoDetectAspectRatio()
    {
        // Vérifier que la texture est valide
        if (_monitorDisplay?.texture == null)
        {
            Debug.LogWarning("Monitor texture not available for auto-detection.");
            return;
        }

        // Calculer le ratio d'aspect actuel de la texture
        float currentWidth = _monitorDisplay.texture.width;
        float currentHeight = _monitorDisplay.texture.height;

        if (currentWidth == 0 || currentHeight == 0)
        {
            Debug.LogWarning("Invalid texture dimensions for auto-detection.");
            return;
        }

        float currentRatio = currentWidth / currentHeight;

        // Trouver le ratio le plus proche dans aspectRatios
        int closestIndex = 0;
        float minDifference = float.MaxValue;

        for (int i = 0; i < aspectRatios.Length; i++)
        {
            float difference = Mathf.Abs(aspectRatios[i] - currentRatio);
            if (difference < minDifference)
            {
                minDifference = difference;
                closestIndex = i;
            }
        }

        // Appeler la méthode pour appliquer le ratio détecté
         SetAspectRatio(closestIndex);
    }

    void InitTexture()
    {
        _monitorTexture = new RenderTexture(_videoRackUI.VideoRackData.VideoStandard.Width, _videoRackUI.VideoRackData.VideoStandard.Height, 0);
    }

    void StartNdiInput(bool isEnable)
    {
        UpdateMonitor(_moduleToMonitor);
    }

    void StartBmdInput(bool isEnable)
    {
        if (isEnable)
        {
#if UNITY_IOS

#elif UNITY_ANDROID

#else 
            try
            {
                if (_deckLinkHolder != null)
                {
                    Destroy(_deckLinkHolder);
                }

                _deckLinkHolder = new GameObject();
                _deckLinkHolder.name = "Decklink Device";

                _deckLinkInput = _deckLinkHolder.AddComponent<DeckLinkInput>();
                _deckLinkInput._deviceIndex = _monitorData.BmdInputDeviceIndex;
                _deckLinkInput.ModeIndex = _monitorData.BmdInputDeviceModeIndex;
                _deckLinkInput._autoDetectMode = true;
                _deckLinkInput._playOnStart = true;
                _deckLinkInput._enableTimeCodeCapture = true;
                _deckLinkInput.Begin(false);

                _deckLinkInput._audioVolume = _monitorData.BmdInputVolume;

                _dropdownBmdDeviceMode.SetValueWithoutNotify(_deckLinkInput.Device.CurrentMode.Index);

                StartCoroutine(SetBmdInputTexture());
            }
            catch (Exception)
            {
                _videoRackUI.Status.DisplayMessage("Error while loading BMD Decklink Input", true);
            }
#endif
        }
        else
        {
            StopBmdInput();
        }
    }

    IEnumerator SetBmdInputTexture()
    {
        yield return new WaitForSeconds(3);

#if UNITY_IOS

#elif UNITY_ANDROID

#else 
        _bmdInputTexture = _deckLinkInput?.OutputTexture;

#endif

        UpdateMonitor(_moduleToMonitor);
    }

    void StopBmdInput()
    {
        try
        {
            if (_deckLinkHolder != null)
            {
                Destroy(_deckLinkHolder);
            }
        }
        catch(Exception)
        {
            _videoRackUI.Status.DisplayMessage("Error while destroy BMD Decklink Input holder", true);
        }

        InitTexture();

        UpdateMonitor(_moduleToMonitor);
    }

    void VideohubConnect(bool isEnable)
    {
        if (isEnable)
        {
            if (_videohubRemote != null && _videohubRemote.ConnectionState == BmdUtilities.VideohubRemote.ConnectionStates.Connected)
            {
                _videohubRemote.Disconnect();
            }

            _textVideohubStatus.SetText("Trying to connect");

            _videohubRemote = new BmdUtilities.VideohubRemote();
            _videohubRemote.VideohubRemoteEvent += OnVideohubRemoteEvent;

            _videohubRemote?.Connect(_monitorData.VideohubAddress);
        }
        else
        {
            _textVideohubStatus.SetText("");

            _videohubRemote?.Disconnect();

            if (_videohubRemote != null)
            {
                _videohubRemote.VideohubRemoteEvent -= OnVideohubRemoteEvent;
            }
            _videohubRemote = null;
        }
    }

    void VideohubSetModuleSource()
    {
        if (_monitorData.VideohubEnable && _videohubRemote != null && _videohubRemote.ConnectionState == BmdUtilities.VideohubRemote.ConnectionStates.Connected)
        {
            _videohubRemote.SetCrossPoint(_monitorData.VideohubOutputIndex, _moduleToMonitor.MonitorSettings.RouterInputIndex);

            _textVideohubStatus.SetText("Connected: " + (_moduleToMonitor.MonitorSettings.RouterInputIndex + 1).ToString() + " -> " + (_monitorData.VideohubOutputIndex + 1).ToString());

            _videoRackUI.Status.DisplayMessage("Monitor Videohub connected", false);
        }
    }

    void OnVideohubRemoteEvent(object o, BmdUtilities.VideohubRemote.VideohubRemoteEventArgs args)
    {
        switch (args.VideohubRemoteEventType)
        {
            case BmdUtilities.VideohubRemote.VideohubRemoteEventArgs.VideohubRemoteEventTypes.ConnectionStateChanged:
                _videohubRemoteConnectionStateChange = true;
                break;

            case BmdUtilities.VideohubRemote.VideohubRemoteEventArgs.VideohubRemoteEventTypes.Error:
                _videohubRemoteError = true;
                break;
        }
    }

    void SetAspectRatio(int index)
    {
        if (index < 0 || index >= aspectRatios.Length)
            return;

        // Obtenir le ratio depuis l'index
        float ratio = aspectRatios[index];

        // Calculer une nouvelle largeur et hauteur avec multiples de 16
        int height = RoundToNearestMultiple(_monitorData.NdiOutputVideoStandard.Height, 16);
        int width = RoundToNearestMultiple(Mathf.RoundToInt(height * ratio), 16);

        _outputTexture?.Release();
        _outputTexture = new RenderTexture(width, height, 0);

        UpdateSource();
    }
    void SetNDIOutputMode()
    {
#if UNITY_IOS

#elif UNITY_ANDROID

#else 
        _ndiSender.captureMethod = CaptureMethod.Texture;  // Mode Texture
        float targetFPS = _monitorData.NdiOutputVideoStandard.Framerate;  // FPS cible

        var frameRateFields = typeof(NdiSender.FrameRates)
           .GetFields(System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.Public)
           .Where(f => f.FieldType == typeof(NdiSender.FrameRates.FrameRateData))
           .ToDictionary(f => f.Name, f => (NdiSender.FrameRates.FrameRateData)f.GetValue(null));

        // Boucle à travers chaque enregistrement
        foreach (var frameRate in frameRateFields)
        {
            if (frameRate.Value.FrameRate == targetFPS)
            {
                _ndiSender.FrameRate = (NdiSender.FrameRates.FrameRateData)typeof(NdiSender.FrameRates).GetField(frameRate.Key).GetValue(null);
            }
        }
#endif
        UpdateSource();
    }

    void StartNdiOutput(bool isEnable)
    {
        _monitorData.NdiOutputEnable = isEnable;
#if UNITY_IOS

#elif UNITY_ANDROID

#else
        _ndiSender.ndiName = _monitorData.NdiOutputName;

        if (!isEnable)
        {
            _ndiSender.sourceTexture = _outputTexture_Mire;
        }

        if (isEnable)
        {
            UpdateSource();
        }
#endif
        // The chosen ratio is kept; only the Auto choice (last toggle) detects it again.
        if (_curentRatioIndex == aspectRatios.Length)
            AutoDetectAspectRatio();
        else
            SetAspectRatio(_curentRatioIndex);


    }
    public void UpdateSource()
    {
#if UNITY_IOS

#elif UNITY_ANDROID

#else
        if (_monitorData.NdiOutputEnable)
        {
            _ndiSender.sourceTexture = _outputTexture;
            if (_outputTexture != null)
            {
                Debug.Log("Ratio Monitor " + (_outputTexture.width / _outputTexture.height).ToString());
            }
        }
#endif

    }

    void Update()
    {

        string textTimecode = "--:--:--:--";

        if (_monitorData.NdiOutputEnable && _monitorTexture != null)
        {
            Graphics.Blit(_monitorTexture, _outputTexture);
        }

        if (_moduleToMonitor != null)
        {
            switch (_moduleToMonitor.MonitorSettings.MonitorType)
            {
                case VideoRack.ModuleData.MonitorSettingsData.MonitorTypes.Direct:
                    textTimecode = _moduleToMonitor.Timecode;
                    break;

                case VideoRack.ModuleData.MonitorSettingsData.MonitorTypes.BMD:
#if UNITY_IOS

#elif UNITY_ANDROID

#else
                    if (_deckLinkInput?.Device != null)
                    {
                        FrameTimeCode currentTimeCode = _deckLinkInput.Device.GetFrameTimeCode();
                        textTimecode = string.Format("{0:D2}:{1:D2}:{2:D2}:{3:D2}", currentTimeCode.hours, currentTimeCode.minutes, currentTimeCode.seconds, currentTimeCode.frames);
                        textTimecode = VideoUtilities.Timecode.FormatTimecode(textTimecode, _deckLinkInput._modeFPS);
                    }
#endif
                    break;
            }


        }

        _textMonitorTimecode.SetText(textTimecode);
        _textFullscreenMonitorTimecode.SetText(textTimecode);

        if (_videohubRemoteConnectionStateChange)
        {
            HandleVideohubConnectionState();
            _videohubRemoteConnectionStateChange = false;
        }

        if (_videohubRemoteError)
        {
            HandleVideohubError();
            _videohubRemoteError = false;
        }
    }

    void HandleVideohubConnectionState()
    {
        if (_videohubRemote == null)
        {
            return;
        }

        switch (_videohubRemote.ConnectionState)
        {
            case BmdUtilities.VideohubRemote.ConnectionStates.Connected:
                _textVideohubStatus.SetText("Connected");
                _videoRackUI.Status.DisplayMessage("Monitor Videohub connected", false);
                break;

            case BmdUtilities.VideohubRemote.ConnectionStates.Disconnected:
                _textVideohubStatus.SetText("Disconnected");

                _videoRackUI.Status.DisplayMessage("Monitor Videohub disconnected", true);
                break;
        }
    }

    void HandleVideohubError()
    {
        if (_videohubRemote == null)
        {
            return;
        }

        _textVideohubStatus.SetText("Error");
        _videoRackUI.Status.DisplayMessage(_videohubRemote.LastError, true);
    }

    void AddAudioListener()
    {
        _audiolistener = gameObject.AddComponent<AudioListener>();
        StartCoroutine(DestroyAudioListenerAfterDelay());
    }

    IEnumerator DestroyAudioListenerAfterDelay()
    {
        yield return new WaitForSeconds(2);

        if (_audiolistener != null)
        {
            Destroy(_audiolistener);
        }
    }

    void OnDestroy()
    {
#if UNITY_IOS

#elif UNITY_ANDROID

#else 
        if (_deckLinkHolder != null)
        {
            Destroy(_deckLinkHolder);
        }
#endif
        if (_videohubRemote != null)
        {
            _videohubRemote.VideohubRemoteEvent -= OnVideohubRemoteEvent;
        }
    }
    #endregion
}

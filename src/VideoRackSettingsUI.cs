/*
 * Settings panel that shows the rack's VideoRackData in dropdowns, toggles and fields, and writes
 * user changes back to it. Start wires every control and finds the audio master slider and UI mask
 * by name; Initialize, called by VideoRackUI, repairs an unset port or out-of-range network card
 * and then fills the controls through UpdateUI without firing their listeners. Most setters store
 * the value and save through VideoRackUI; network changes also restart the remote server. The four
 * sync toggles act only when switched on, each setting QualitySettings.vSyncCount and, where
 * needed, Application.targetFrameRate.
 */
using System.Collections.Generic;
using System.Xml.Schema;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using VideoRack;

public class VideoRackSettingsUI : MonoBehaviour
{
    [SerializeField] TMP_Dropdown _dropdownInterfaceDisplayIndex;
    [SerializeField] TMP_Dropdown _dropdownVideoStandard;
    [SerializeField] public Toggle _toggleVSync;
    [SerializeField] public Toggle _toggleHalf;
    [SerializeField] public Toggle _toggleCustomSync;
    [SerializeField] TMP_Dropdown _dropdownTimecodeFramerate;
    [SerializeField] TMP_Dropdown _dropdownNetworkCardIndex;
    [SerializeField] public TMP_InputField _inputFieldRemotePort;
    [SerializeField] TMP_Text _textIPAddress;
    [SerializeField] public Toggle _toggleCodecMediaFundation;
    [SerializeField] public Toggle _toggleCodecDirectShow;
    public ProjectUI _projectUi;
    private GameObject _sliderMaster;
    private GameObject _UiMask;
    VideoRackUI _videoRackUI;
    public VideoRackData _videoRackData;

    public Toggle HidedButton1MixerMode;
    public Toggle HidedButton2MixerMode;
    public Toggle _mixerModeToggle;
    public Toggle _toggleMaxSpeed;

    public int port;
    public ProjectUI _projectUI;

    // Start is called before the first frame update
    void Start()
    {
        _dropdownInterfaceDisplayIndex.onValueChanged.AddListener(SetInterfaceDisplay);
        _dropdownVideoStandard.onValueChanged.AddListener(SetVideoStandard);
        _toggleVSync.onValueChanged.AddListener(SetVsync);
        _toggleHalf.onValueChanged.AddListener(SetHalf);
        _toggleMaxSpeed.onValueChanged.AddListener(SetMaxSpeed);
        _toggleCustomSync.onValueChanged.AddListener(SetCustomSync);
        _dropdownTimecodeFramerate.onValueChanged.AddListener(SetTimecodeFramerate);
        _inputFieldRemotePort.onEndEdit.AddListener(SetRemotePort);
        _dropdownNetworkCardIndex.onValueChanged.AddListener(SetNetworkCardIndex);
        _toggleCodecMediaFundation.onValueChanged.AddListener(SetFoundatioAPI);
        _toggleCodecDirectShow.onValueChanged.AddListener(SetDirectshowAPI);
        _mixerModeToggle.onValueChanged.AddListener(SetMixerSoftMode);
        _sliderMaster = GameObject.Find("AudioMasterSlider");
        _UiMask = GameObject.Find("Imagemask");
    }

    /// <summary>
    /// A remote port of zero or less becomes 8080, and a card index outside the adapter list
    /// becomes 0; with two adapters, a stored index of 5 is reset to 0.
    /// </summary>
    public void Initialize(VideoRackUI videoRackUI)
    {
        _videoRackUI = videoRackUI;
        _videoRackData = videoRackUI.VideoRackData;

        if (_videoRackData.RemotePort <= 0)
        {
            _videoRackData.RemotePort = 8080;
        }

        if (_videoRackData.NetworCardIndex < 0 || _videoRackData.NetworCardIndex >= SocketUtilities.HostInfos.AdaptaterList.Count)
        {
            _videoRackData.NetworCardIndex = 0;
        }
        UpdateUI();
    }

    public void UpdateUI()
    {
        // Interface Display
        _dropdownInterfaceDisplayIndex.ClearOptions();
        int numberOfDisplays = Display.displays.Length;
        List<string> displayList = new List<string>();
        // Options are numbered from 1 for display, so index 0 appears as "Display 1".
        for (int i = 0; i < numberOfDisplays; i++)
        {
            displayList.Add("Display " + (i + 1));
        }
        _dropdownInterfaceDisplayIndex.AddOptions(displayList);
        // A stored display index beyond the available displays is not applied, and the dropdown
        // keeps its current selection.
        if (_videoRackData.InterfaceDisplayIndex < _dropdownInterfaceDisplayIndex.options.Count)
        {
            _dropdownInterfaceDisplayIndex.SetValueWithoutNotify(_videoRackData.InterfaceDisplayIndex);
        }

        // video standard
        _dropdownVideoStandard.ClearOptions();
        _dropdownVideoStandard.AddOptions(VideoUtilities.VideoStandards.VideoStandardNameList);
        _dropdownVideoStandard.SetValueWithoutNotify(VideoUtilities.VideoStandards.GetVideoStandardIndex(_videoRackData.VideoStandard));

        // timecode framerate
        int timecodeFramerateIndex = _dropdownTimecodeFramerate.options.FindIndex((option) => option.text == _videoRackData.TimecodeFramerate.ToString(System.Globalization.CultureInfo.InvariantCulture));
        _dropdownTimecodeFramerate.SetValueWithoutNotify(timecodeFramerateIndex);

        // Ethernet
        _dropdownNetworkCardIndex.ClearOptions();
        _dropdownNetworkCardIndex.AddOptions(SocketUtilities.HostInfos.AdaptaterList);
        if (_videoRackData.NetworCardIndex < _dropdownNetworkCardIndex.options.Count)
        {
            _dropdownNetworkCardIndex.SetValueWithoutNotify(_videoRackData.NetworCardIndex);
        }
        _inputFieldRemotePort.SetTextWithoutNotify(_videoRackData.RemotePort.ToString());
        // The shown IP is the IPv4 address of the selected card, the same source VideoRackRemoteUI
        // uses when set to local.
        _textIPAddress.SetText(SocketUtilities.HostInfos.GetIpV4CardAddresse(_videoRackData.NetworCardIndex));

        // These use isOn rather than a WithoutNotify setter, so when the value changes the codec
        // listeners fire and save the data again.
        _toggleCodecDirectShow.isOn = _videoRackData.DirectShow;
        _toggleCodecMediaFundation.isOn = _videoRackData.MediaFundation;
    }

    public void SetInterfaceDisplay(int displayIndex)
    {
        _videoRackData.InterfaceDisplayIndex = displayIndex;
        _videoRackUI.SaveVideoRackData();
        _videoRackUI.UpdateGraphicSettings();
    }

    /// <summary>
    /// The frame rate is cast to int, so 29.97 gives a target of 29; vSyncCount is set to 0 because
    /// Unity ignores targetFrameRate while vSync is on.
    /// </summary>
    public void SetVideoStandard(int videoStandardIndex)
    {
        _videoRackData.VideoStandard = VideoUtilities.VideoStandards.VideoStandardList[videoStandardIndex];
        Application.targetFrameRate = (int)_videoRackData.VideoStandard.Framerate;
        QualitySettings.vSyncCount = 0;
    }

    /// <summary>
    /// Turning vSync on also switches the max-speed toggle off; SetMaxSpeed does nothing when
    /// passed false.
    /// </summary>
    public void SetVsync(bool enable)
    {
        if (enable)
        {
            Debug.Log(">>>>>>>   Vsync  " + enable);
            _toggleMaxSpeed.isOn = false;
            QualitySettings.vSyncCount = 1;
            _videoRackData.VSync = enable;
            _videoRackUI.UpdateGraphicSettings();
        }
    }
    
    /// <summary>
    /// A vSyncCount of 2 presents every second vertical blank, so a 60 Hz display is held to 30
    /// frames per second.
    /// </summary>
    public void SetHalf(bool Half)
    {
        if (Half)
        {
            if (Half)
            {
                QualitySettings.vSyncCount = 2;
                _videoRackData.HalfVSync = Half;
            }
            else
            {
                QualitySettings.vSyncCount = 1;
                _videoRackData.HalfVSync = Half;
            }
            _videoRackData.HalfVSync = Half;
            _videoRackUI.UpdateGraphicSettings();
        }
    }
    
    /// <summary>
    /// With vSync off, a target of -1 lets standalone platforms render as fast as they can.
    /// </summary>
    public void SetMaxSpeed(bool _maxSpeed)
    {
        if (_maxSpeed)
        {
            QualitySettings.vSyncCount = 0;
            Application.targetFrameRate = -1;
           _videoRackData.MaxSpeed = _maxSpeed;
            _videoRackUI.UpdateGraphicSettings();
        }
    }

    /// <summary>
    /// Same frame limiting as SetVideoStandard, and the video standard dropdown is made
    /// interactable so the rate can be chosen.
    /// </summary>
    public void SetCustomSync(bool customsync)
    {
        if (customsync)
        {
            QualitySettings.vSyncCount = 0;
            Application.targetFrameRate = (int)_videoRackData.VideoStandard.Framerate;
            _dropdownVideoStandard.interactable = true;
            _videoRackData.CustomSync = customsync;
            _videoRackUI.UpdateGraphicSettings();
        }
    }

    /// <summary>
    /// The rate is read back from the option text with the invariant culture, the inverse of the
    /// matching done in UpdateUI.
    /// </summary>
    void SetTimecodeFramerate(int framerateIndex)
    {
        _videoRackData.TimecodeFramerate = float.Parse(_dropdownTimecodeFramerate.options[framerateIndex].text, System.Globalization.CultureInfo.InvariantCulture);
        _videoRackUI.SaveVideoRackData();
    }

    /// <summary>
    /// UpdateUI runs afterwards to refresh the IP text for the newly selected card.
    /// </summary>
    public void SetNetworkCardIndex(int index)
    {
        _videoRackData.NetworCardIndex = index;
        _videoRackUI.SaveVideoRackData();
        _videoRackUI.VideoRackRemoteServerUI.StartRemoteServer();
        UpdateUI();
    }

    /// <summary>
    /// The parsed port goes to the server UI's current port and to VideoRackData.RemotePort, and
    /// the server restarts.
    /// </summary>
    public void SetRemotePort(string value)
    {
        // On failure TryParse sets port to 0 but nothing else changes, including the field text
        // and the running server.
        if (int.TryParse(value, out port))
        {
            Debug.Log(">>>>>>>   PORT  " + port);
            FindFirstObjectByType<VideoRackRemoteServerUI>()._currentPort = port;
            _videoRackData.RemotePort = port;
            _inputFieldRemotePort.SetTextWithoutNotify(port.ToString());
            _videoRackUI.SaveVideoRackData();
            _videoRackUI.VideoRackRemoteServerUI.StartRemoteServer();
        }
    }

    void SetFoundatioAPI(bool value)
    {
        _videoRackData.MediaFundation = value;
        _videoRackUI.SaveVideoRackData();
    }
    void SetDirectshowAPI(bool value)
    {
        _videoRackData.DirectShow = value;
        _videoRackUI.SaveVideoRackData();
    }

    /// <summary>
    /// The two hidden toggles mirror and invert the mixer mode toggle, and the slider and mask
    /// found by name in Start are shown only while soft mode is on.
    /// </summary>
    public void SetMixerSoftMode(bool value)
    {
        HidedButton1MixerMode.isOn = _mixerModeToggle.isOn;
        HidedButton2MixerMode.isOn = !_mixerModeToggle.isOn;
        _sliderMaster.SetActive(value);
        _UiMask.SetActive(value);
        _projectUI.ProjectData.MixerSoftMode = value;
        Debug.Log("save Mixer mode" + _projectUI.ProjectData.MixerSoftMode);
    }
}

/*
 * Runs the main interface: at startup it hooks up the view-mode toggles and the settings and quit
 * buttons, then loads the persisted settings from a fixed XML file. If that file is missing or
 * unreadable, it builds defaults and writes them back to disk. Next it switches to list view and
 * initializes the settings, remote server, monitor and project panels, passing itself to each. The
 * loaded VideoRackData is shared state that SetViewMode, UpdateGraphicSettings, SetVersion and
 * Update all read or write, so loading has to happen before any of them run. Quitting saves the
 * project and then the settings before the application exits.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using VideoRack;
using XmlUtilities;

public class VideoRackUI : MonoBehaviour
{
    private const string DefaultDataFolderPath = "C:\\ProgramData\\TALTETIX\\Vestal";
    private const string DefaultFileName = "VestalSettings.xml";

    //Toggle view mode
    #region UI Toggle items
    [SerializeField] private Toggle _toggleListView;
    [SerializeField] private Toggle _toggleGridView;
    [SerializeField] private Toggle _toggleTimelineEditor;
    [SerializeField] private Button _buttonAddModule;
    [SerializeField] private Canvas _canvasModuleViewList;
    [SerializeField] private Canvas _canvasModuleViewGrid;
    [SerializeField] private Canvas _canvasTimelineEditor;
    //Toggle Display settings
    [SerializeField] private Button _buttonVideoRackSettings;
    [SerializeField] private VideoRackSettingsUI _videoRackSettingsUI;
    public GameObject _videoRackSettingsUIObject;
    //Toggle scene
    [SerializeField] private Button _buttonQuit;
    #endregion

    //UI elements
    #region UI items
    [SerializeField] public MonitorUI MonitorUI;
    [SerializeField] public StatusBarUI Status;
    [SerializeField] public ProjectUI ProjectUI;
    [SerializeField] public ForceRenderRateUI ForceRenderRateUI;
    [SerializeField] public PlaylistEditorUI PlaylistEditorUI;
    public VideoRackRemoteServerUI VideoRackRemoteServerUI { get; internal set; }
    public TMP_Text _appVersion;
    public TMP_Text _appDemoMode;
    #endregion

    //Database full data stucture readed from xml file
    #region VideoRack data
    public VideoRackData VideoRackData { get; internal set; }
    public string InitFilename = "VestalSettings.xml";
    #endregion

    private string _videoRackDataPath;
    public string Timecode { get; internal set; }

    private void Awake()
    {
        // The component is added in Awake so the property is already set when Start calls
        // Initialize on it.
        VideoRackRemoteServerUI = gameObject.AddComponent<VideoRackRemoteServerUI>();
    }

    void Start()
    {
        //View mode events
        _toggleGridView.onValueChanged.AddListener(delegate (bool value) { if (value) { SetViewMode(VideoRackData.ViewModes.Grid); } });
        _toggleListView.onValueChanged.AddListener(delegate (bool value) { if (value) { SetViewMode(VideoRackData.ViewModes.List); } });
        _toggleTimelineEditor.onValueChanged.AddListener(delegate (bool value) { if (value) { SetViewMode(VideoRackData.ViewModes.Timeline); } });
        // Timeline stays unavailable until OnNewModuleList finds at least one module with a media
        // player.
        _toggleTimelineEditor.interactable = false;
        _buttonVideoRackSettings.onClick.AddListener(() => _videoRackSettingsUIObject.SetActive(true));
        _buttonVideoRackSettings.onClick.AddListener(setMixerMode);
        void setMixerMode()
        {
            // Copies the current project's mixer mode into the toggle each time the settings panel
            // opens, so the panel shows the active project rather than a stale value.
            _videoRackSettingsUI._mixerModeToggle.isOn = ProjectUI.ProjectData.MixerSoftMode;
        }

        //Scene triggers
        _buttonQuit.onClick.AddListener(OpenQuitApplication);

        //Load file and apply view settings
        LoadVideoRackData();
        // This must follow LoadVideoRackData because SetViewMode writes into VideoRackData. List
        // view is forced at every start, whatever ViewMode was saved.
        SetViewMode(VideoRack.VideoRackData.ViewModes.List);

        //Note: Initialize here to load settings from file first
        _videoRackSettingsUI.Initialize(this);

        //App Version
        SetVersion(" v 1.0");

        // This reads the custom sync toggle from the settings panel, so it runs after that panel's
        // Initialize.
        UpdateGraphicSettings();

        VideoRackRemoteServerUI.Initialize(this);
        MonitorUI.Initialize(this);
        // The handler is subscribed before ProjectUI.Initialize, so the timeline toggle also
        // reacts to any module list produced during that call.
        ProjectUI.ModuleListUI.NewModuleList += OnNewModuleList;
        ProjectUI.Initialize(this);
    }

    private string GetDefaultDataFilePath()
    {
        return Path.Combine(DefaultDataFolderPath, DefaultFileName);
    }

    /// <summary>
    /// Display 0 keeps the original camera; each extra display gets a clone of the main camera with
    /// its AudioListener disabled, so only one listener stays active. The name is one-based, so
    /// index 1 becomes "Camera Display 2".
    /// </summary>
    public void ActivateAllDisplays()
    {
        var message = "";
        //Start from 1, because display 0 is always activated
        for (var i = 1; i < Display.displays.Length; i++)
        {
            Display.displays[i].Activate();
            var cameraComponent = Instantiate(Camera.main);
            cameraComponent.name = "Camera Display " + (i + 1);
            cameraComponent.targetDisplay = i;
            cameraComponent.gameObject.GetComponent<AudioListener>().enabled = false;
        }
        message = "Displays connected: " + Display.displays.Length;
        Status.DisplayMessage(message);
    }
    /// <summary>
    /// Every failure path ends in CreateDefaultSettings, which also saves, so an unreadable file
    /// gets overwritten with defaults and VideoRackData is never left unset.
    /// </summary>
    public void LoadVideoRackData()
    {
        _videoRackDataPath = GetDefaultDataFilePath();

        try
        {
            if (!Directory.Exists(DefaultDataFolderPath))
            {
                Directory.CreateDirectory(DefaultDataFolderPath);
                Status.DisplayMessage($"Directory created: {DefaultDataFolderPath}");
            }

            if (File.Exists(_videoRackDataPath))
            {
                // A corrupt file, or well-formed XML that doesn't read as settings, falls back to
                // defaults.
                if (IsValidXml(_videoRackDataPath) && (VideoRackData = XmlFileOperation.Deserialize<VideoRackData>(_videoRackDataPath)) != null)
                {
                    Status.DisplayMessage($"Settings loaded from {_videoRackDataPath}");
                }
                else
                {
                    Status.DisplayMessage($"Invalid XML format. Loading default settings.", true);
                    CreateDefaultSettings();
                }
            }
            else
            {
                CreateDefaultSettings();
                Status.DisplayMessage($"Default settings file created", true);
            }
        }
        catch (Exception ex)
        {
            Status.DisplayMessage($"Error loading settings: {ex.Message}", true);
            CreateDefaultSettings();
        }
    }
    /// <summary>
    /// This only checks that the file is well-formed, not that it matches the settings schema.
    /// Setting XmlResolver to null stops external resources from being resolved while parsing. Any
    /// other error, such as a read failure, is logged and treated as invalid.
    /// </summary>
    private bool IsValidXml(string filePath)
    {
        try
        {
            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.XmlResolver = null;
            xmlDoc.LoadXml(File.ReadAllText(filePath));
            return true; // XML is well-formed
        }
        catch (XmlException)
        {
            return false; // XML is not well-formed
        }
        catch (Exception ex)
        {
            Debug.LogError("Unexpected error during XML validation: " + ex.Message);
            return false;
        }
    }

    private void CreateDefaultSettings()
    {
        VideoRackData = new VideoRackData();
        // The default project folder sits under the user's Documents folder and is created if
        // absent, so LastProjectPath always points to an existing directory.
        var defaultProjectPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), ProjectUI.DefaultFolderName);
        if (!Directory.Exists(defaultProjectPath))
        {
            Directory.CreateDirectory(defaultProjectPath);
        }
        VideoRackData.LastProjectPath = defaultProjectPath;

        SaveVideoRackData();
    }

    public void SaveVideoRackData()
    {
        // The path is recomputed on each save. Errors are only reported on the status bar, so
        // quitting still goes ahead if the save fails.
        _videoRackDataPath = GetDefaultDataFilePath();
        try
        {
            XmlFileOperation.Serialize(VideoRackData, _videoRackDataPath, true);
            Status.DisplayMessage($"Settings saved to {_videoRackDataPath}");
        }
        catch (Exception ex)
        {
            Status.DisplayMessage($"Error saving settings: {ex.Message}", true);
        }
    }

    public void UpdateGraphicSettings()
    {
        //Select display where to out preview monitor
        if (VideoRackData.InterfaceDisplayIndex >= Display.displays.Length)
        {
            // An index beyond the connected displays falls back to the primary one; for example, a
            // saved 2 with two displays (indices 0 and 1) becomes 0.
            VideoRackData.InterfaceDisplayIndex = 0;
        }
        GetComponentInParent<Canvas>().rootCanvas.targetDisplay = VideoRackData.InterfaceDisplayIndex;
        // This forces the canvas to re-layout right away instead of waiting for the next frame.
        Canvas.ForceUpdateCanvases();
        var message = "Interface moved on screen: " + VideoRackData.InterfaceDisplayIndex;
        Status.DisplayMessage(message);

        //Setup default framerate (refreshrate is used to setup monitor)
        ForceRenderRateUI.SetFramerate(VideoRackData.VideoStandard.Framerate, _videoRackSettingsUI._toggleCustomSync.isOn);
    }
    
    public void SetViewMode(VideoRack.VideoRackData.ViewModes viewMode)
    {
        // The mode is stored before the switch, so an unlisted value is still saved but leaves
        // every canvas unchanged.
        VideoRackData.ViewMode = viewMode;

        switch (viewMode)
        {
            default:
                break;
            case VideoRackData.ViewModes.List:
                _canvasModuleViewList.enabled = true;
                _canvasModuleViewList.GetComponent<Canvas>().sortingOrder = 0;
                _canvasModuleViewGrid.enabled = false;
                _canvasTimelineEditor.enabled = false;
                // Adding modules is allowed only in list view.
                _buttonAddModule.interactable = true;
                break;
            case VideoRackData.ViewModes.Grid:
                _canvasModuleViewList.enabled = false;
                _canvasModuleViewGrid.enabled = true;
                _canvasTimelineEditor.enabled = false;
                _buttonAddModule.interactable = false;
                break;
            case VideoRackData.ViewModes.Timeline:
                _canvasModuleViewList.enabled = false;
                _canvasModuleViewGrid.enabled = false;
                _canvasTimelineEditor.enabled = true;
                _buttonAddModule.interactable = false;
                // The playlist editor is re-initialized each time timeline mode is entered.
                PlaylistEditorUI.Initialize(this);
                break;
        }
    }

    void OpenQuitApplication()
    {
        //Save current project application settings
        ProjectUI.SaveProject();
        SaveVideoRackData();
        Application.Quit();
    }

    private void OnNewModuleList(object o, EventArgs args)
    {
        // True when at least one module has a media player assigned.
        if (ProjectUI.ProjectData.ModulesData.Where(module => module.MediaPlayer != null).Count() > 0)
            _toggleTimelineEditor.interactable = true;
        else _toggleTimelineEditor.interactable = false;
        
    }

    private void SetVersion(string version)
    {
        VideoRackData.AppVersion = version;
        _appVersion.text = version;
    }
        
    void Update()
    {
        // The timecode tracks the wall-clock time of day and is refreshed every frame, with the
        // framerate rounded first; for example, 29.97 becomes 30.
        Timecode = VideoUtilities.Timecode.SecondsToTimecode((float)DateTime.Now.TimeOfDay.TotalSeconds, MathF.Round(VideoRackData.TimecodeFramerate));
    }

}

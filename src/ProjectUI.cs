/*
 * Ties the project buttons and name field to an in-memory ProjectData that is written to and read
 * from an XML file ending in .vvb. Initialize must run before any button is used, because it
 * supplies the rack UI, the rack data and the fresh ProjectData that the listeners wired in Start
 * write into. Saving first copies the current settings and mixer values from the settings and
 * mixer components into ProjectData. If no folder is known yet, saving opens a directory dialog
 * coroutine and saves again once a folder is picked. Loading goes the other way: it pushes the
 * file's values back into those components, clears the modules, then restores them one at a time
 * in a coroutine.
 */
using LibVLCSharp;
using SimpleFileBrowser;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using TMPro;
using TriLibCore.SFB;
using UnityEngine;
using UnityEngine.UI;
using VideoRack;
using XmlUtilities;
using static VideoRack.DevicesMixerUI;

/// <summary>
/// Manages new project creation, loading and saving.
/// </summary>
public class ProjectUI : MonoBehaviour
{
    /// <summary>
    /// Appended to the project name to build the file name, both when saving and when CreateProject
    /// searches for a name that is not taken.
    /// </summary>
    public static string ProjectFileExtension = ".vvb";
    public static string DefaultFolderName = "Vestal";

    [SerializeField] public ModuleListUI ModuleListUI;
    [SerializeField] private TMP_InputField _inputFieldProjectName;
    [SerializeField] private Button _buttonNewProject;
    [SerializeField] private ProjectNewUI _ProjectNewUI;
    [SerializeField] private Button _buttonLoadProject;
    [SerializeField] private Button _buttonSaveProjectAs;
    [SerializeField] private ProjectSaveAsUI _projectSaveAsUI;
    [SerializeField] private Button _buttonSaveProject;

    /// <summary>
    /// Replaced as a whole object by Initialize, CreateProject and a successful LoadProject. The
    /// listeners read this field on every call, so they always act on the current object.
    /// </summary>
    private ProjectData _projectData;

    public ProjectData ProjectData { get => _projectData; set => _projectData = value; }

    public VideoRackSettingsUI _videoRackSettingsUI;
    private VideoRackUI _videoRackUI;
    private VideoRackData _videoRackData;

    private AudioMixerUI _audioMixerUI;
    private DevicesMixerUI _devicesaudioMixerUI;

    private bool _loadProjectDialogOpen;

    //mixer
    public Toggle _mixerModeToggle;

    private void Awake()
    {
        _loadProjectDialogOpen = false;
    }

    // Start is called before the first frame update
    void Start()
    {
        _buttonNewProject.onClick.AddListener(() =>
        {
            _ProjectNewUI.gameObject.SetActive(true);
        });

        _buttonSaveProjectAs.onClick.AddListener(() =>
        {
            _projectSaveAsUI.gameObject.SetActive(true);
        });

        // Only the in-memory name changes here; the file keeps its old name until the next save,
        // which builds the path from ProjectName.
        _inputFieldProjectName.onEndEdit.AddListener((value) =>
        {
            _projectData.ProjectName = value;
           
        });

        _buttonLoadProject.onClick.AddListener(OpenFileBrowser);

        _buttonSaveProject.onClick.AddListener(SaveProject);

        //mixer
        GameObject audiomixer = GameObject.Find("MIXERS");
        // Both mixer components are taken from the one scene object found by name. If no object is
        // named MIXERS, Find returns null and this line throws.
        _audioMixerUI = audiomixer.GetComponent<AudioMixerUI>();
        _devicesaudioMixerUI = audiomixer.GetComponent<DevicesMixerUI>();
    }

    /// <summary>
    /// used to init the project when the app start
    /// </summary>
    /// <param name="videoRack"></param>
    public void Initialize(VideoRackUI videoRack)
    {
        _videoRackUI = videoRack;
        _videoRackData = videoRack.VideoRackData;
        _projectData = new ProjectData();

        _ProjectNewUI.Init(_videoRackUI, this);
        _projectSaveAsUI.Init(_videoRackData,this);
        ModuleListUI.Init(videoRack, this);

        // SetTextWithoutNotify updates the field without raising its change events.
        _projectData.ProjectName = "New Project";
        _inputFieldProjectName.SetTextWithoutNotify(_projectData.ProjectName);
    }


    #region FileBrowsing


    /// <summary>
    /// used to chose project file and load it with your explorer
    /// </summary>
    public void OpenFileBrowser()
    {

        var title = "Select file";
        // Only .vvb files are offered, and the false argument allows a single selection.
        var extensions = new[] { new ExtensionFilter("vvb" )};
        var folder = System.Environment.GetFolderPath(System.Environment.SpecialFolder.MyDocuments);
        // This call returns immediately; OnFilesSelected runs once the dialog closes.
        StandaloneFileBrowser.OpenFilePanelAsync(title, folder, extensions, false, OnFilesSelected);
    }

    /// <summary>
    /// after opendfile browser,this function is used load your project.
    /// </summary>
    /// <param name="files"></param>
    private void OnFilesSelected(IList<ItemWithStream> files)
    {
        // A cancelled dialog gives null or an empty list, and the open project stays as it is.
        if (files == null || files.Count == 0)
        {
            return;
        }
        Debug.Log(" fichier path " + files[0].Name);
        // The item's Name is used as the full path, and only the first selected file is loaded.
        LoadProject(files[0].Name);

    }
    #endregion

    /// <summary>
    /// Has the EventHandler signature but is also called directly by SaveProject. Assigning text,
    /// unlike SetTextWithoutNotify, raises the field's change events.
    /// </summary>
    private void OnProjectChanged(object sender, EventArgs e)
    {
        _inputFieldProjectName.text = _projectData.ProjectName;
    }

    /// <summary>
    /// use to create a project with a specific path and name given
    /// </summary>
    /// <param name="path"></param>
    /// <param name="name"></param>
    public void  CreateProject(string path , string name )
    {
        _projectData = new ProjectData();
        if (!Directory.Exists(path))
        {
            Directory.CreateDirectory(path);
        }

        string ProjectPort = _videoRackSettingsUI._inputFieldRemotePort.text;
        string filepath = System.IO.Path.Combine(path, name + ProjectFileExtension);

        // Example: if "Show.vvb" exists, the loop tries "Show - 1.vvb", then "Show - 2.vvb", and
        // so on until it finds a name that is not taken.
        int id = 1;
        string tempname = name;

        while (System.IO.File.Exists(filepath))
        {
            tempname = name + " - " + id++;
            filepath = System.IO.Path.Combine(path,tempname + ProjectFileExtension);
        }

        // With a non-empty ProjectPath, SaveProject below writes the file directly instead of
        // opening the folder dialog.
        _projectData.ProjectPath = path;
        _projectData.ProjectName = tempname;
        _projectData.ProjectPort = ProjectPort;
        _inputFieldProjectName.SetTextWithoutNotify(tempname);
        // The save runs before the modules are cleared, so the file holds the new ProjectData's
        // own module list, not the modules still shown in the rack.
        SaveProject();
        ModuleListUI.RemoveAllModules();
        ModuleListUI.UpdateModuleList();
    }

    /// <summary>
    /// this function loads the project from your explorer 
    /// </summary>
    /// <param name="filepath"></param> file to load
    /// <returns></returns>
    public bool LoadProject(string filepath)
    {
       
        // On a failed read the open project is kept.
        ProjectData projectData = XmlFileOperation.Deserialize<ProjectData>(filepath);
        if (projectData != null)
        {
            _projectData = projectData;
            _videoRackUI.Status.DisplayMessage("Project loaded " + filepath, false);
            _inputFieldProjectName.text = _projectData.ProjectName;
            // Stored as an absolute folder so the save folder dialog opens there next time.
            _videoRackData.LastProjectPath = Path.GetFullPath(Path.GetDirectoryName(filepath));
            //port
            _videoRackSettingsUI._inputFieldRemotePort.text = _projectData.ProjectPort;

            //mixer
            _audioMixerUI.masterSlider.value = _projectData.MasterAudioLevel;

            // Each of the four sync flags is applied only when true; a false flag leaves the
            // current setting and toggle unchanged. Each applied flag also saves the rack data at
            // once.
            if (_projectData.VSync)
            {
                _videoRackSettingsUI.SetVsync(_projectData.VSync);
                _videoRackSettingsUI._videoRackData.VSync = true;
                _videoRackUI.SaveVideoRackData();
                _videoRackSettingsUI._toggleVSync.isOn = true;
            }

            if (_projectData.MaxSpeed)
            {
                _videoRackSettingsUI.SetMaxSpeed(_projectData.MaxSpeed);
                _videoRackSettingsUI._videoRackData.MaxSpeed= true;
                _videoRackUI.SaveVideoRackData();
                _videoRackSettingsUI._toggleMaxSpeed.isOn = true;
            }



            if (_projectData.HalfVSync)
            {
                _videoRackSettingsUI.SetHalf(_projectData.HalfVSync);
                _videoRackSettingsUI._videoRackData.HalfVSync = true;
                _videoRackUI.SaveVideoRackData();
                _videoRackSettingsUI._toggleHalf.isOn = true;
            }
            if (_projectData.CustomSync)
            {
                _videoRackSettingsUI.SetCustomSync(_projectData.CustomSync);
                _videoRackSettingsUI._videoRackData.CustomSync = true;
                _videoRackUI.SaveVideoRackData();
                _videoRackSettingsUI._toggleCustomSync.isOn = true;
                
            }


            //retrive mixer mode
            _videoRackSettingsUI._mixerModeToggle.SetIsOnWithoutNotify(_projectData.MixerSoftMode);
            // The toggle was set without notify, so its listeners do not run; the mode is applied
            // only by this explicit call.
            _videoRackSettingsUI.SetMixerSoftMode(_projectData.MixerSoftMode);

            _videoRackSettingsUI.UpdateUI();
            _videoRackUI.SaveVideoRackData();
            // Existing modules are removed before the coroutine starts adding the file's modules.
            ModuleListUI.RemoveAllModules();
            // True is returned while the modules are still loading in the coroutine.
            StartCoroutine(LoadModulesSequentially());
            return true;
        }
        // A null result from Deserialize means the read failed; only an error message is shown.
        _videoRackUI.Status.DisplayMessage("Error while loading project " + filepath, true);
        return false;
    }

    /// <summary>
    /// load the modules one after another, waiting for each to be completely loaded before the next
    /// </summary>
    /// <returns></returns>
    private IEnumerator LoadModulesSequentially()
    {
        // Modules load in ModulesData order. Yielding each inner coroutine holds the loop until
        // that module finishes, and the list is refreshed only once, after all of them.
        foreach (var moduleData in _projectData.ModulesData)
        {
            yield return (StartCoroutine(ModuleListUI.LoadModuleAsync(moduleData)));
        }
        ModuleListUI.UpdateModuleList();
    }


    /// <summary>
    /// save your project changement and update datas
    /// first it verify if project was alreaddy saved,if yes it save
    /// else it call opendirectory browser !
    /// </summary>
    public void SaveProject()
    {
        // Settings and mixer values are copied from the live controls on every save, so the file
        // matches what is on screen.
        _projectData.ProjectPort = _videoRackSettingsUI._inputFieldRemotePort.text;
        //mixer dashboard
        _projectData.MasterAudioLevel = _audioMixerUI.masterSlider.value;

        _projectData.MaxSpeed = _videoRackSettingsUI._toggleMaxSpeed.isOn;
        _projectData.VSync = _videoRackSettingsUI._toggleVSync.isOn;
        _projectData.HalfVSync = _videoRackSettingsUI._toggleHalf.isOn;
        _projectData.CustomSync = _videoRackSettingsUI._toggleCustomSync.isOn;
        //mixer
        _projectData.MixerSoftMode = _videoRackSettingsUI._mixerModeToggle.isOn;

        
        for (int s = 0; s < _audioMixerUI._sliders.Count; s++)
        {
            _projectData.SliderAudiolevel[s] = _projectData.SliderAudiolevel[s];
        }

        for(int i = 0; i < _devicesaudioMixerUI._sliders.Count; i++)
        {
            _projectData.DevicesSliderAudiolevel[i] = _projectData.DevicesSliderAudiolevel[i];
        }

        // An empty path means the project has never been saved. The coroutine asks for a folder
        // and calls SaveProject again; this call writes nothing.
        if (_projectData.ProjectPath == "")
        {
            StartCoroutine(OpenDirectoryBrowserCoroutine());
            return;
        }

        // The name field follows the name the project is saved under (Save as changes it).
        OnProjectChanged(this, EventArgs.Empty);
        // Example: path "C:\Shows" and name "Live" give "C:\Shows\Live.vvb".
        string filepath = Path.Combine(_projectData.ProjectPath, _projectData.ProjectName + ProjectFileExtension);
        int result  = XmlFileOperation.Serialize(_projectData, filepath, true);
        // Codes 0 and 2 show an error and return early. Only code 1, or a code not listed, goes on
        // to record the last path and name.
        switch (result)
        {
            case 0:
                _videoRackUI.Status.DisplayMessage("Write error " + filepath, true);
                return;
            case 1:
                _videoRackUI.Status.DisplayMessage("Project saved " + filepath, false);
                break;
            case 2:
                _videoRackUI.Status.DisplayMessage("Project already exist " + filepath, true);
                return;
        }
        //save last path
        _videoRackData.LastProjectPath = _projectData.ProjectPath;
        _videoRackData.LastProjectName = _projectData.ProjectName;

        _videoRackUI.SaveVideoRackData();

    }

    /// <summary>
    /// use only in case project is not already saved ,else use saveProject();
    /// </summary>
    /// <returns></returns>
    private IEnumerator OpenDirectoryBrowserCoroutine()
    {
        // The true argument opens the dialog in folder mode, and the coroutine waits here until
        // the dialog closes.
        yield return FileBrowser.WaitForLoadDialog(true, _videoRackData.LastProjectPath, "Select directory for project: " + _projectData.ProjectName, "Save");

        if (FileBrowser.Success)
        {
            _projectData.ProjectPath = (FileBrowser.Result);
            // Re-entered with a non-empty path, so this time it writes the file.
            SaveProject();
        }
        else
        {
            _videoRackUI.Status.DisplayMessage("Project not saved", true);
            yield break;
        }
    }

   
}

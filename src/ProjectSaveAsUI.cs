/*
 * Save-as dialog for the open project. Init hands it the ProjectUI and the settings data. Each
 * time the dialog is enabled, it copies the project's folder and port into the fields and proposes
 * a name that has no project file in that folder yet. Browse runs a folder dialog as a coroutine.
 * OK writes the name, folder and port into the project data, zeroes the stored master and channel
 * levels, and saves through ProjectUI before hiding the dialog. Start finds the MIXERS object,
 * whose two mixer components give the slider counts that the level reset loops over.
 */
using System.Collections;
using System.IO;
using TMPro;
using UnityEngine.UI;
using UnityEngine;
using SimpleFileBrowser;
using VideoRack;

public class ProjectSaveAsUI : MonoBehaviour
{
    [SerializeField]
    TMP_InputField _inputFieldProjectName;
    [SerializeField]
    TMP_InputField _projectPort;
    [SerializeField]
    TMP_Text _textDirectoryPath;
    [SerializeField]
    Button _buttonBrowse;
    [SerializeField]
    Button _buttonOk;

    ProjectUI _projectUI;
    ProjectData _projectData;
    VideoRackData _videoRackData;


    AudioMixerUI _audioMixerUI;
    DevicesMixerUI _DevicesaudioMixerUI;

    void Start()
    {
        _buttonBrowse.onClick.AddListener(OpenDirectoryBrowser);
        _buttonOk.onClick.AddListener(SaveAs);

        var audio = GameObject.Find("MIXERS");  //initialise save audio values
        _audioMixerUI = audio.GetComponent<AudioMixerUI>();
        _DevicesaudioMixerUI = audio.GetComponent<DevicesMixerUI>();
    }

    public void Init(VideoRackData videoRackData, ProjectUI projectUI)
    {
        _projectUI = projectUI;
        _projectData = projectUI.ProjectData;
        _videoRackData = videoRackData;
    }

    void OnEnable()
    {
        // Read again from ProjectUI on every enable, so the fields follow whatever project data
        // ProjectUI holds at that moment, not only the data seen at Init.
        _projectData = _projectUI.ProjectData;
        _textDirectoryPath.text = _projectData.ProjectPath;
        _projectPort.text = _projectData.ProjectPort;

        // Example: with "Show" and "Show - 1" both saved in the folder, the loop stops at "Show -
        // 2". The suffix is always added to the stored name, never to an earlier attempt.
        var i = 1;
        string projectName = _projectData.ProjectName;
        string projectPort = _projectData.ProjectPort;
        var projectFilePath = Path.Combine(_projectData.ProjectPath, projectName + ProjectUI.ProjectFileExtension);
        while (File.Exists(projectFilePath))
        {
            projectName = _projectData.ProjectName + " - " + i++;
            projectFilePath = Path.Combine(_projectData.ProjectPath, projectName + ProjectUI.ProjectFileExtension);
        }

        _inputFieldProjectName.text = projectName;
        _projectPort.text = projectPort;
    }

    void OpenDirectoryBrowser()
    {
        StartCoroutine(OpenDirectoryBrowserCoroutine());
    }

    IEnumerator OpenDirectoryBrowserCoroutine()
    {
        string initialPath = _videoRackData.LastProjectPath;

        // The coroutine resumes once the dialog closes. The path field changes only when Success
        // is set, so cancelling keeps the current folder.
        yield return FileBrowser.WaitForLoadDialog(true, initialPath, "Select directory", "Select");

        if (FileBrowser.Success)
        {
            _textDirectoryPath.text = FileBrowser.Result;
        }
    }
    void SaveAs() 
    {

        _projectData.ProjectName = _inputFieldProjectName.text;
        _projectData.ProjectPath = _textDirectoryPath.text;
        _projectData.ProjectPort = _projectPort.text;
        // SaveProject takes the port from the settings field; SetRemotePort puts it there and
        // moves the server to it, as opening a project does.
        _projectUI._videoRackSettingsUI.SetRemotePort(_projectPort.text);
        _projectData.MasterAudioLevel = 0;  //reset master volume level

        // The level arrays are indexed by each mixer's slider count, so each array must hold at
        // least that many entries.
        for (int i = 0; i < _audioMixerUI._sliders.Count; i++)  // reset all channel volume levels
            _projectData.SliderAudiolevel[i] = 0;

        for (int i = 0; i < _DevicesaudioMixerUI._sliders.Count; i++)  // reset all devices channel volume levels
            _projectData.DevicesSliderAudiolevel[i] = 0;

        // Saving comes last, so the written file carries the new name, folder, port and zeroed
        // levels.
        _projectUI.SaveProject();
        

        gameObject.SetActive(false);
    }
}

/*
 * Dialog for starting a new project. On Start it shows the last project folder and suggests a
 * project name whose file does not yet exist there. Browse lets the user pick another folder, and
 * OK asks ProjectUI to create the project from the folder and name fields, then hides the dialog.
 * Init must run before Start, because Start reads the last project path through the VideoRackUI
 * that Init stores.
 */
using System.Collections.Generic;
using System.IO;
using TriLibCore.SFB;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ProjectNewUI : MonoBehaviour
{
    [SerializeField]
    TMP_InputField _inputFieldProjectName;
    [SerializeField]
    TMP_Text _textDirectoryPath;
    [SerializeField]
    Button _buttonBrowse;
    [SerializeField]
    Toggle _toggleSaveCurrentProject;
    [SerializeField]
    Button _buttonOk;

    private ProjectUI _projectUI;
    private VideoRackUI _videoRackUI;

    void Start()
    {
        _buttonBrowse.onClick.AddListener(OpenFileBrowser);
        _buttonOk.onClick.AddListener(CreateNewProject);
        _textDirectoryPath.text = _videoRackUI.VideoRackData.LastProjectPath;
        // Suffix counter: if "New Project" is taken, it tries "New Project - 1", then "- 2", and
        // so on, until no file with the project extension exists under that name in the folder.
        var i = 1;
        var projectName = "New Project";
        var projectFilePath = Path.Combine(_videoRackUI.VideoRackData.LastProjectPath, projectName + ProjectUI.ProjectFileExtension);
        while (File.Exists(projectFilePath))
        {
            projectName = "New Project - " + i++;
            projectFilePath = Path.Combine(_videoRackUI.VideoRackData.LastProjectPath, projectName + ProjectUI.ProjectFileExtension);
        }

        _inputFieldProjectName.text = projectName;
    }

    public void Init(VideoRackUI videoRackUI, ProjectUI projectUI)
    {
        _videoRackUI = videoRackUI;
        _projectUI = projectUI;
    }

    void CreateNewProject()
    {
        // When the toggle is on, the open project is written out first, while ProjectUI still
        // holds it, and only then is the new one created.
        if (_toggleSaveCurrentProject.isOn)
        {
            _projectUI.SaveProject();
        }
        
        _projectUI.CreateProject(_textDirectoryPath.text, _inputFieldProjectName.text);

        gameObject.SetActive(false);
    }

    public void OpenFileBrowser()
    {
        var title = "Select folder";

        var directory = "c:/";
        var openFolder = System.Environment.GetFolderPath(System.Environment.SpecialFolder.MyVideos);
        OnFilesSelected(StandaloneFileBrowser.OpenFolderPanel(title, directory, false));
        
    }

    private void OnFilesSelected(IList<ItemWithStream> files)
    {
        var folder = _videoRackUI.VideoRackData.LastProjectPath;
        // With nothing selected (null or an empty list), the shown folder stays as it is.
        // Otherwise only the first item's Name is used as the folder path.
        if (files == null || files.Count == 0) return;
        _textDirectoryPath.text = files[0].Name;
    }
}

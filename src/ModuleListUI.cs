/*
 * Builds and rebuilds the module list UI from ProjectData.ModulesData. AddModule creates a
 * ModuleData with the parts its type needs and appends it. It then spawns the module's view,
 * rebuilds every list row and grid tile, and selects the new module. UpdateModuleList renumbers
 * each module's Index to its list position, replaces all rows and tiles, and raises NewModuleList
 * when done. The three ToggleGroup objects also serve as parents for the list rows, module views
 * and grid tiles, and Init must supply the ProjectUI before a module is added.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using System.Linq;
using VideoRack;

public class ModuleListUI : MonoBehaviour
{
    [SerializeField] private Button _buttonAddModule;
    [SerializeField] private ModuleListAddUI _moduleListAddUI;
    [SerializeField] public ToggleGroup ToggleGroupModuleList;
    [SerializeField] public ToggleGroup ToggleGroupModuleViewList;
    [SerializeField] public ToggleGroup ToggleGroupModuleViewGrid;

    public event EventHandler NewModuleList;
    
    private VideoRackUI _videoRackUI;
    private ProjectUI _projectUI;
    private Transform _transformModuleList;
    private Transform _transformModuleViewList;
    private Transform _transformModuleViewGrid;

    /// <summary>
    /// Caches the parents used by UpdateModuleList and LoadModuleAsync, so neither may run before
    /// Start.
    /// </summary>
    private void Start()
    {
        _buttonAddModule.onClick.AddListener(() => { _moduleListAddUI.gameObject.SetActive(true); });
        _transformModuleList     = ToggleGroupModuleList.gameObject.transform;
        _transformModuleViewList = ToggleGroupModuleViewList.gameObject.transform;
        _transformModuleViewGrid = ToggleGroupModuleViewGrid.gameObject.transform;
    }

    public void Init(VideoRackUI videoRackUI, ProjectUI projectUI)
    {
        _videoRackUI = videoRackUI;
        _projectUI = projectUI;
    }

    public void AddModule(ModuleData.ModuleTypeList.ModuleType type)
    {
        // The first constructor argument is one more than the largest Id, not the count. Ids 0, 2
        // and 5 give 6, and an empty list gives 0, so gaps left by removed modules are not reused.
        int index = _projectUI.ProjectData.ModulesData.Count > 0 ? _projectUI.ProjectData.ModulesData.Max(moduleToFind => moduleToFind.Id) + 1 : 0;

        // Media players get a player and a media library, capture inputs get an input and a
        // recorder, and remotes get only remote data.
        switch (type.Name)
        {
            case ModuleData.ModuleTypeList.ModuleTypeNames.MediaPlayerRenderHeads:
            {
                ModuleData moduleData = new ModuleData(index, type, "New Mediaplayer");
                moduleData.MediaPlayer = new MediaPlayerDataRenderHeads();
                moduleData.MediaLibrary = new MediaLibraryData();
                _projectUI.ProjectData.ModulesData.Add(moduleData);
                break;
            }

            case ModuleData.ModuleTypeList.ModuleTypeNames.MediaPlayerVlc:
            {
                ModuleData moduleData = new ModuleData(index, type, "New Mediaplayer");
                moduleData.MediaPlayer = new MediaPlayerDataVlc();
                moduleData.MediaLibrary = new MediaLibraryData();
                _projectUI.ProjectData.ModulesData.Add(moduleData);
                break;
            }

            case ModuleData.ModuleTypeList.ModuleTypeNames.Ndi:
            {
                ModuleData moduleData = new ModuleData(index, type, "New NDI");
                moduleData.Input = new NdiInputData();
                moduleData.Recorder = new RecorderData();
                _projectUI.ProjectData.ModulesData.Add(moduleData);
                break;
            }

            case ModuleData.ModuleTypeList.ModuleTypeNames.BmdInput:
            {
                ModuleData moduleData = new ModuleData(index, type, "New BMD");
                moduleData.Input = new BmdInputData();
                moduleData.Recorder = new RecorderData();
                _projectUI.ProjectData.ModulesData.Add(moduleData);
                break;
            }

            case ModuleData.ModuleTypeList.ModuleTypeNames.DirectShow:
            {
                ModuleData moduleData = new ModuleData(index, type, "New DirecShow");
                moduleData.Input = new DirectShowInputData();
                moduleData.Recorder = new RecorderData();
                _projectUI.ProjectData.ModulesData.Add(moduleData);
                break;
            }

            case ModuleData.ModuleTypeList.ModuleTypeNames.Hyperdeck:
            {
                ModuleData moduleData = new ModuleData(index, type, "New Hyperdeck");
                moduleData.MediaPlayer = new MediaPlayerDataHyperdeck();
                moduleData.MediaLibrary = new MediaLibraryData();
                _projectUI.ProjectData.ModulesData.Add(moduleData);
                break;
            }

            case ModuleData.ModuleTypeList.ModuleTypeNames.VideoRackUI:
            {
                ModuleData moduleData = new ModuleData(index, type, "New Vestal Remote");
                moduleData.Remote = new VideoRackRemoteData();
                _projectUI.ProjectData.ModulesData.Add(moduleData);
                break;
            }

            case ModuleData.ModuleTypeList.ModuleTypeNames.Videohub:
            {
                ModuleData moduleData = new ModuleData(index, type, "New Videohub");
                moduleData.Remote = new VideohubRemoteData();
                _projectUI.ProjectData.ModulesData.Add(moduleData);
                break;
            }
        }

        // StartCoroutine runs LoadModuleAsync up to its yield at once, so the view exists before
        // the rows are rebuilt. Selection is set last, so the new rows, which subscribe to
        // ModuleSelectedChanged in Init, can mark and focus the new module.
        LoadModule(_projectUI.ProjectData.ModulesData.Last());
        UpdateModuleList();
        _projectUI.ProjectData.ModuleSelected = _projectUI.ProjectData.ModulesData.Last();
    }

    public IEnumerator LoadModuleAsync(ModuleData moduleData)
    {
        moduleData.Index = _projectUI.ProjectData.ModulesData.IndexOf(moduleData);
        // Loads a prefab from Resources by the type's PrefabName (PrefabName P loads Modules/P)
        // and parents it under the module view list.
        GameObject moduleObject = Instantiate(Resources.Load("Modules/" + moduleData.Type.PrefabName), _transformModuleViewList) as GameObject;       
        moduleObject.GetComponent<ModuleUI>().Init(_videoRackUI, _projectUI.ProjectData, moduleData, this);
        // The single yield comes after all the work, so the whole body runs synchronously when
        // started.
        yield return null;
    }
    
    public void LoadModule(ModuleData moduleData)
    {
        StartCoroutine(LoadModuleAsync(moduleData));
    }
    
    public void UpdateModuleList()
    {
        // Destroy is deferred to the end of the frame, so childCount stays fixed during this loop,
        // and the new items sit beside the old ones until then. The grid is indexed by the list's
        // count, so both containers must hold the same number of children.
        for(int i = 0; i < _transformModuleList.childCount; i++)
        {
            Destroy(_transformModuleList.GetChild(i).gameObject);
            Destroy(_transformModuleViewGrid.GetChild(i).gameObject);
        }

        int index = 0;
        foreach(ModuleData moduleData in _projectUI.ProjectData.ModulesData)
        {
            // Index is rewritten from list order, 0 upward, on every rebuild.
            moduleData.Index = index++;
            GameObject listItemObject = Instantiate(Resources.Load("Master/ModuleListItem"), _transformModuleList) as GameObject;
            listItemObject.GetComponent<ModuleListItemUI>().Init(this, moduleData,  _projectUI.ProjectData);

            // Grid tiles add a GridItem suffix to the same prefab name, so P loads
            // Modules/PGridItem.
            GameObject gridItemObject = Instantiate(Resources.Load("Modules/" + moduleData.Type.PrefabName + "GridItem"), _transformModuleViewGrid) as GameObject;
            gridItemObject.GetComponent<ModuleGridItemUI>().Init(this, moduleData, _projectUI.ProjectData);
        }

        NewModuleList?.Invoke(this, null);
    }

    public void RemoveAllModules()
    {
        // Clears only the module views; list rows and grid tiles are left for UpdateModuleList to
        // replace.
        for(int i = 0; i < _transformModuleViewList.childCount; i++)
        {
            Destroy(_transformModuleViewList.GetChild(i).gameObject);
        }
    }
}

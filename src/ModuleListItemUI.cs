/*
 * Drives one row of the module list, bound to a single ModuleData and the project's shared
 * selection. Init copies the module's number, type, name, status and three master flags into the
 * widgets, and subscribes to the module's change event and the project's selection event; Start
 * later routes toggle edits back into the data. Selection flows both ways: turning the row's
 * toggle on sets ProjectData.ModuleSelected, and a selection change marks the matching row and
 * scrolls it into view. OnDestroy drops both subscriptions when the list is rebuilt.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class ModuleListItemUI : MonoBehaviour
{
    [SerializeField] private TMP_Text _textModuleNumber;    
    [SerializeField] private TMP_Text _textModuleType;        
    [SerializeField] private TMP_Text _textModuleName;
    [SerializeField] private TMP_Text _textModuleStatus;
    [SerializeField] private Toggle _toggleMasterPlaybackEnable;
    [SerializeField] private Toggle _toggleMasterRecordEnable;
    [SerializeField] private Toggle _toggleMasterMacroEnable;

    private ModuleListUI _moduleListUI;
    private VideoRack.ProjectData _projectData;
    private VideoRack.ModuleData _moduleData;
    private Toggle _toggleItem;
    private ScrollViewItemFocus _scrollViewItemFocus;

    /// <summary>
    /// Runs inside Instantiate, before ModuleListUI calls Init, so the toggle and the focus helper
    /// already exist when Init uses them.
    /// </summary>
    private void Awake()
    {
        _scrollViewItemFocus = gameObject.AddComponent<ScrollViewItemFocus>();
        _toggleItem = GetComponent<Toggle>();
    }

    /// <summary>
    /// Start runs after Init, so the toggle writes Init makes never reach these listeners.
    /// UpdateItem uses the without-notify setter for the same reason when the data changes later.
    /// </summary>
    private void Start()
    {
        if (_toggleItem == null)
        {
            Debug.LogError("Toggle component not found on ModuleListItemUI.");
            return;
        }

        _toggleItem.onValueChanged.AddListener(SelectModule);
        _toggleMasterPlaybackEnable.onValueChanged.AddListener(value => UpdateMasterPlayback(value));
        _toggleMasterRecordEnable.onValueChanged.AddListener(value => UpdateMasterRecord(value));
        _toggleMasterMacroEnable.onValueChanged.AddListener(value => UpdateMasterMacro(value));
    }

    public void Init(ModuleListUI moduleListUI, VideoRack.ModuleData moduleData, VideoRack.ProjectData projectData)
    {
        if(moduleListUI == null || moduleData == null || projectData == null)
        {
            Debug.LogError("ModuleListUI, ModuleData, or ProjectData is null.");
            return;
        }

        _moduleListUI = moduleListUI;
        _moduleData = moduleData;
        _projectData = projectData;
        // Joined here, before the selection below switches the row on, so only one row stays on.
        _toggleItem.group = _moduleListUI.ToggleGroupModuleList;
        
        UpdateItem();
        UpdateItemStatus();

        _projectData.ModuleSelectedChanged += OnModuleSelectedChanged;
        _moduleData.ModuleDataEvent += OnModuleDataEvent;

        if(_moduleData == _projectData.ModuleSelected)
        {
            // Set without notify so that restoring the selection doesn't call SelectModule and
            // write ModuleSelected back.
            _toggleItem.SetIsOnWithoutNotify(true);
        }
    }

    private void UpdateMasterPlayback(bool value)
    {
        _moduleData.MasterPlaybackEnable = value;
    }

    private void UpdateMasterRecord(bool value)
    {
        _moduleData.MasterRecordEnable = value;
    }

    private void UpdateMasterMacro(bool value)
    {
        _moduleData.MasterMacroEnable = value;
    }

    /// <summary>
    /// Only a switch to on changes the selection. When the group turns this row off because another
    /// row was picked, nothing is cleared.
    /// </summary>
    private void SelectModule(bool isSelected)
    {
        if(isSelected)
            _projectData.ModuleSelected = _moduleData;
    }

    private void UpdateItem()
    {
        if(_moduleData == null) return;
        
        // Index is zero-based, so the module at Index 0 shows as 1.
        _textModuleNumber.text = (_moduleData.Index + 1).ToString();
        _textModuleType.text   = _moduleData.Type?.Label ?? "Unknown";
        _textModuleName.text   = _moduleData.Name;
        _toggleMasterRecordEnable.SetIsOnWithoutNotify(_moduleData.MasterRecordEnable);
        _toggleMasterPlaybackEnable.SetIsOnWithoutNotify(_moduleData.MasterPlaybackEnable);
        _toggleMasterMacroEnable.SetIsOnWithoutNotify(_moduleData.MasterMacroEnable);
        gameObject.name = _textModuleName.text;
    }

    private void UpdateItemStatus()
    {
        if(_moduleData == null) return;
        
        _textModuleStatus.text = _moduleData.Status.ToString();
    }

    private void OnModuleDataEvent(object sender, VideoRack.ModuleData.ModuleDataEventArgs e)
    {
        if(e == null) return;

        switch(e.ModuleDataEventType)
        {
            case VideoRack.ModuleData.ModuleDataEventArgs.ModuleDataEventTypes.Index:
                // Moves the row so its position under its parent equals the module's list
                // position, then refreshes the number text.
                transform.SetSiblingIndex(_moduleData.Index);
                UpdateItem();
                break;

            case VideoRack.ModuleData.ModuleDataEventArgs.ModuleDataEventTypes.Name:
                UpdateItem();
                break;

            case VideoRack.ModuleData.ModuleDataEventArgs.ModuleDataEventTypes.Status:
                UpdateItemStatus();
                break;
        }
    }

    private void OnModuleSelectedChanged(object sender, EventArgs e)
    {
        // Every row receives each selection change; inactive or unbound rows ignore it.
        if(!gameObject.activeSelf || _moduleData == null || _projectData == null) 
            return;

        // Every row stops focusing first, so only the newly selected row ends up scrolling into
        // view.
        _scrollViewItemFocus.StopFocus();

        if(_moduleData == _projectData.ModuleSelected)
        {
            _toggleItem.SetIsOnWithoutNotify(true);
            _scrollViewItemFocus.StartFocus();
        }
    }

    /// <summary>
    /// Rows are destroyed on every list rebuild while the data objects live on. Unsubscribing keeps
    /// destroyed rows from being called.
    /// </summary>
    private void OnDestroy()
    {
        if(_projectData != null) 
            _projectData.ModuleSelectedChanged -= OnModuleSelectedChanged;
        
        if(_moduleData != null) 
            _moduleData.ModuleDataEvent -= OnModuleDataEvent;
    }
}

using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using VideoRack;

/// <summary>
/// Class to control the Grid view item.
/// </summary>
public class ModuleGridItemUI : MonoBehaviour
{
    #region Private Fields

    /// <summary>
    /// Text displaying the module number.
    /// </summary>
    [SerializeField] TMP_Text _textModuleNumber;

    /// <summary>
    /// Transform to put the state icon in.
    /// </summary>
    [SerializeField] Transform _transformStateIcon;

    /// <summary>
    /// Text displaying the module name.
    /// </summary>
    [SerializeField] TMP_Text _textModuleName;

    /// <summary>
    /// Module list UI.
    /// </summary>
    ModuleListUI _moduleListUI;

    /// <summary>
    /// Project data this module belongs to.
    /// </summary>
    ProjectData _projectData;

    /// <summary>
    /// Module data this item represents.
    /// </summary>
    ModuleData _moduleData;

    /// <summary>
    /// This item toggle.
    /// </summary>
    Toggle _toggleItem;

    /// <summary>
    /// Object in charge of performing the animation when the module is selected
    /// </summary>
    private ScrollViewItemFocus _scrollViewItemFocus;

    /// <summary>
    /// Status icon.
    /// </summary>
    GameObject _stateIcon;

    // - btn event management 

    // add play, pause ! 

    [SerializeField] Button _playButton;
    /// <summary>
    /// These are wired only for RenderHeads media player modules in Start.
    /// </summary>
    [SerializeField] Button _pauseButton;
    [SerializeField] Button _previousButton;
    [SerializeField] Button _nextButton;

    // with this image, we will be able to set the mediaplayer texture easily
    public RawImage _thumbnail;

    // - btn event management 

    #endregion

    #region Unity Callbacks

    private void Awake()
    {
        // Added in code rather than in the prefab, so each tile always has its own focus animator.
        _scrollViewItemFocus = gameObject.AddComponent<ScrollViewItemFocus>();
    }
    /// <summary>
    /// Needs Init to have run first, since _toggleItem and _moduleData are set there.
    /// </summary>
    void Start()
    {
        _toggleItem.onValueChanged.AddListener((isOn) =>
        {
            // Runs for both on and off. Only on changes the selection, but the thumbnail refresh
            // happens either way.
            SelectModule(_toggleItem); ;
        });

        // temporaire - juste pour la démo 
        if (_moduleData.ModuleUI?.ModuleData.Type.Name == ModuleData.ModuleTypeList.ModuleTypeNames.MediaPlayerRenderHeads)
        {

            // Listeners are added only once in Start. A module whose type changes later keeps its
            // original wiring.
            _playButton.onClick.AddListener(() =>
            {
                _moduleData.ModuleUI?.MediaPlayerUI?.MediaPlayer.Play();
            });
            _pauseButton.onClick.AddListener(() =>
            {
                _moduleData.ModuleUI?.MediaPlayerUI?.MediaPlayer.Pause();
            });

            _previousButton.onClick.AddListener(() =>
            {
                _moduleData.ModuleUI?.MediaPlayerUI?.MediaPlayer.Previous();
            });
            _nextButton.onClick.AddListener(() =>
            {
                _moduleData.ModuleUI?.MediaPlayerUI?.MediaPlayer.Next();
            });

        }
    }

    #endregion

    #region Public Methods

    /// <summary>
    /// Initialize this class with given module data.
    /// </summary>
    /// <param name="moduleData">Module data this item represents.</param>
    /// <param name="projectData">Project data this module belongs to.</param>
    public void Init(ModuleListUI moduleListUI, ModuleData moduleData, ProjectData projectData)
    {
        // Init must run before Start, which relies on the toggle and module data set here.
        _moduleListUI = moduleListUI;

        _moduleData = moduleData;
        _projectData = projectData;

        _toggleItem = GetComponent<Toggle>();
        // Joining the grid's toggle group keeps only one tile selected at a time.
        _toggleItem.group = _moduleListUI.ToggleGroupModuleViewGrid;

        UpdateItem();
        UpdateItemStatus();

        // Both subscriptions are removed in OnDestroy. Calling Init twice subscribes twice.
        _projectData.ModuleSelectedChanged += OnModuleSelectedChanged;
        _moduleData.ModuleDataEvent += OnModuleDataEvent;

        if (_moduleData == _projectData.ModuleSelected)
        {
            // Sets the state without notifying, so restoring the current selection does not call
            // SelectModule again.
            _toggleItem.SetIsOnWithoutNotify(true);
        }
    }

    #endregion


    #region Private Methods

    private void SelectModule(Toggle toggle)
    {
        // Deselection does not clear ModuleSelected. Only turning on a tile changes the selection.
        if (toggle.isOn)
        {
            _projectData.ModuleSelected = _moduleData;

        }

        // add image management 
        if (_moduleData.ModuleUI.Texture != null)
        {
            _thumbnail.texture = _moduleData.ModuleUI.Texture;
        }

    }


    /// <summary>
    /// Update the item following the change.
    /// </summary>
    void UpdateItem()
    {
        // Index is zero-based, and users see numbers from 1.
        _textModuleNumber.text = (_moduleData.Index + 1).ToString();
        _textModuleName.text = _moduleData.Name; ;
        // The object name follows the module name, which makes the hierarchy readable.
        gameObject.name = _textModuleName.text;
    }

    /// <summary>
    /// Update the status icon.
    /// </summary>
    void UpdateItemStatus()
    {
        // The old icon is destroyed before a new one is made, so only one icon is ever under the
        // transform.
        if (_stateIcon != null)
        {
            Destroy(_stateIcon);
        }

        switch (_moduleData.Status)
        {
            case ModuleData.StatusStates.Playing:
                _stateIcon = Instantiate(Resources.Load("GridView/StateIconPlaying"), _transformStateIcon) as GameObject;
                break;

            case ModuleData.StatusStates.Recording:
                _stateIcon = Instantiate(Resources.Load("GridView/StateIconRecording"), _transformStateIcon) as GameObject;
                break;

            case ModuleData.StatusStates.Paused:
                _stateIcon = Instantiate(Resources.Load("GridView/StateIconPaused"), _transformStateIcon) as GameObject;
                break;

            case ModuleData.StatusStates.Seeking:
                _stateIcon = Instantiate(Resources.Load("GridView/StateIconSeeking"), _transformStateIcon) as GameObject;
                break;

            case ModuleData.StatusStates.Disconnected:
                _stateIcon = Instantiate(Resources.Load("GridView/StateIconDisconnected"), _transformStateIcon) as GameObject;
                break;

            case ModuleData.StatusStates.Connected:
                _stateIcon = Instantiate(Resources.Load("GridView/StateIconConnected"), _transformStateIcon) as GameObject;
                break;


            case ModuleData.StatusStates.Error:
                _stateIcon = Instantiate(Resources.Load("GridView/StateIconError"), _transformStateIcon) as GameObject;
                break;

            default:
                // Any status without a case, such as stopped, falls back to the stopped icon.
                _stateIcon = Instantiate(Resources.Load("GridView/StateIconStopped"), _transformStateIcon) as GameObject;
                break;
        }
    }
    #endregion

    #region Callbacks

    /// <summary>
    /// Triggered when a data event occurred in one of the modules.
    /// </summary>
    /// <param name="o">Event sender.</param>
    /// <param name="ModuleDataEventArgs">Event arguments.</param>
    void OnModuleDataEvent(object o, ModuleData.ModuleDataEventArgs ModuleDataEventArgs)
    {
        switch (ModuleDataEventArgs.ModuleDataEventType)
        {
            case ModuleData.ModuleDataEventArgs.ModuleDataEventTypes.Index:
                // Keeps the tile order in the grid in step with the module index.
                gameObject.transform.SetSiblingIndex(_moduleData.Index);
                UpdateItem();
                break;

            case ModuleData.ModuleDataEventArgs.ModuleDataEventTypes.Name:
                UpdateItem();
                break;

            case ModuleData.ModuleDataEventArgs.ModuleDataEventTypes.Status:
                UpdateItemStatus();
                break;
        }
    }

    /// <summary>
    /// Triggered when selected module has changed.
    /// </summary>
    /// <param name="o">Event sender.</param>
    /// <param name="e">Event arguments.</param>
    void OnModuleSelectedChanged(object o, EventArgs e)
    {
        // démarre ou arrête l'animation sur le bouton en fonction de la sélection
        _scrollViewItemFocus?.StopFocus();
        // Every tile hears every selection change. Each stops its own focus first, and only the
        // selected one restarts it.
        if (_moduleData == ((ProjectData)o).ModuleSelected)
        {
            // Sets the toggle without notifying, so an outside selection change does not loop back
            // through SelectModule.
            _toggleItem.SetIsOnWithoutNotify(true);
            _scrollViewItemFocus?.StartFocus();
        }
        // Called on every tile for every selection change, not just on the selected one.
        _moduleData.ModuleUI.updateMixer(true);

    }

    /// <summary>
    /// OnDestroy.
    /// </summary>
    void OnDestroy()
    {
        // Unsubscribes so a destroyed tile is not called by project or module events that outlive
        // it.
        _projectData.ModuleSelectedChanged -= OnModuleSelectedChanged;
        _moduleData.ModuleDataEvent -= OnModuleDataEvent;
    }

    #endregion
}

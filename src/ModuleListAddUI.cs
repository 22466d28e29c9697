/*
 * Turns a panel of eight buttons into module creation: Start attaches one click listener per
 * button, and each listener asks the shared ModuleListUI to add a module of one fixed type. The
 * list then builds the module, refreshes its rows and selects the new module.
 */
using UnityEngine;
using UnityEngine.UI;
using VideoRack;

public class ModuleListAddUI : MonoBehaviour
{
    [SerializeField] private Button _buttonAddModuleMediaPlayerRenderHeads;
    [SerializeField] private Button _buttonAddModuleMediaPlayerVlc;
    [SerializeField] private Button _buttonAddModuleBmd;
    [SerializeField] private Button _buttonAddModuleDirectShow;
    [SerializeField] private Button _buttonAddModuleNdi;
    [SerializeField] private Button _buttonAddModuleHyperdeck;
    [SerializeField] private Button _buttonAddModuleVideoRack;
    [SerializeField] private Button _buttonAddModuleVideohub;
    /// <summary>
    /// Must be assigned in the Inspector; the listeners only use it when clicked, so a missing
    /// reference shows up on the first click rather than at Start.
    /// </summary>
    [SerializeField] private ModuleListUI _moduleListUI;

    private void Start()
    {
        // Each button maps to exactly one ModuleTypeList entry. A new module type needs a button
        // field here and a matching case in ModuleListUI.AddModule.
        _buttonAddModuleMediaPlayerRenderHeads.onClick.AddListener(() => { _moduleListUI.AddModule(ModuleData.ModuleTypeList.MediaPlayerModuleRenderHeads); });
        _buttonAddModuleMediaPlayerVlc.onClick.AddListener(() => { _moduleListUI.AddModule(ModuleData.ModuleTypeList.MediaPlayerModuleVlc); });
        _buttonAddModuleBmd.onClick.AddListener(() => { _moduleListUI.AddModule(ModuleData.ModuleTypeList.BmdInputModule); });
        _buttonAddModuleDirectShow.onClick.AddListener(() => { _moduleListUI.AddModule(ModuleData.ModuleTypeList.DirectShowModule); });
        _buttonAddModuleNdi.onClick.AddListener(() => { _moduleListUI.AddModule(ModuleData.ModuleTypeList.NdiModule); });
        _buttonAddModuleHyperdeck.onClick.AddListener(() => { _moduleListUI.AddModule(ModuleData.ModuleTypeList.HyperdeckModule); });
        _buttonAddModuleVideoRack.onClick.AddListener(() => { _moduleListUI.AddModule(ModuleData.ModuleTypeList.VideoRackModule); });
        _buttonAddModuleVideohub.onClick.AddListener(() => { _moduleListUI.AddModule(ModuleData.ModuleTypeList.VideohubModule); });
    }
}

/*
 * Backs a module's outputs panel: twelve toggle and dropdown pairs plus a settings button, bound
 * to a ModuleUI through Initialize. Start wires only the settings button, which activates the
 * settings pop-up object; the toggles and dropdowns get no listeners in this class.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class ModuleOutputsUI : MonoBehaviour
{
    [SerializeField] private Toggle _toggleOutput1;
    [SerializeField] private Toggle _toggleOutput2;
    [SerializeField] private Toggle _toggleOutput3;
    [SerializeField] private Toggle _toggleOutput4;
    [SerializeField] private Toggle _toggleOutput5;
    [SerializeField] private Toggle _toggleOutput6;
    [SerializeField] private Toggle _toggleOutput7;
    [SerializeField] private Toggle _toggleOutput8;
    [SerializeField] private Toggle _toggleOutput9;
    [SerializeField] private Toggle _toggleOutput10;
    [SerializeField] private Toggle _toggleOutput11;
    [SerializeField] private Toggle _toggleOutput12;
    [SerializeField] private TMP_Dropdown _dropdownOutput1;
    [SerializeField] private TMP_Dropdown _dropdownOutput2;
    [SerializeField] private TMP_Dropdown _dropdownOutput3;
    [SerializeField] private TMP_Dropdown _dropdownOutput4;
    [SerializeField] private TMP_Dropdown _dropdownOutput5;
    [SerializeField] private TMP_Dropdown _dropdownOutput6;
    [SerializeField] private TMP_Dropdown _dropdownOutput7;
    [SerializeField] private TMP_Dropdown _dropdownOutput8;
    [SerializeField] private TMP_Dropdown _dropdownOutput9;
    [SerializeField] private TMP_Dropdown _dropdownOutput10;
    [SerializeField] private TMP_Dropdown _dropdownOutput11;
    [SerializeField] private TMP_Dropdown _dropdownOutput12;    
    [SerializeField] private Button _buttonSettings;
    [SerializeField] private GameObject _moduleOutputsSettingsPopUp;

    /// <summary>
    /// Null until Initialize is called with the owning ModuleUI.
    /// </summary>
    private ModuleUI _module;

    private void Start()
    {
        // Clicking only activates the pop-up; this class never deactivates it.
        _buttonSettings.onClick.AddListener(() => { _moduleOutputsSettingsPopUp.SetActive(true); } );
    }

    public void Initialize(ModuleUI module)
    {
        _module = module;
    }

    public void UpdateSource()
    {
    }
}

/*
 * Opens one of two delay pop-ups when its settings button is clicked, choosing by the mixer mode
 * toggle, and fills that pop-up's text fields from the matching delay list in the project data.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class BusSettingPopUp : MonoBehaviour
{
    private ProjectUI _projectUI;
    public Button _busSettingPopUpSettings;
    public GameObject _busSettingPopUpWindow;
    public GameObject _busSettingPopUpWindowDevice;
    public VideoRackSettingsUI _videoRackSettingsUI;
    public List<TMP_Text> _delayValueDisplayMixer;
    public List<TMP_Text> _delayValueDisplayDevice;

    void Start()
    {
        // Requires a scene object named exactly "Project" with a ProjectUI component; if that
        // object is missing, the GetComponent call on the null result throws.
        GameObject projectObject = GameObject.Find("Project");
        _projectUI = projectObject.GetComponent<ProjectUI>();
        _busSettingPopUpSettings.onClick.AddListener(OpenDelayPopUp);
    }

    void OpenDelayPopUp()
    {
        if (_videoRackSettingsUI._mixerModeToggle.isOn)
        {
            _busSettingPopUpWindow.SetActive(true);
            // Field i shows DelayAudioLevel[i], so the data list needs at least as many entries as
            // there are text fields, or indexing throws.
            for (int i = 0; i < _delayValueDisplayMixer.Count; i++)
            {
                _delayValueDisplayMixer[i].text = _projectUI.ProjectData.DelayAudioLevel[i].ToString();
            }
        }
        if (!_videoRackSettingsUI._mixerModeToggle.isOn)
        {
            _busSettingPopUpWindowDevice.SetActive(true);
            for (int i = 0; i < _delayValueDisplayDevice.Count; i++)
            {
                // Device mode reads DelayDevices the same way, so that list must also cover every
                // device text field.
                _delayValueDisplayDevice[i].text = _projectUI.ProjectData.DelayDevices[i].ToString();
            }
        }
    }
}

/*
 * Routes one AudioSource to a mixer group picked from a dropdown, but only while the object named
 * MIXERS has no ToggleHierarchyOrder component. The dropdown index maps to a group name.
 */
using UnityEngine;
using UnityEngine.Audio;
using TMPro;

public class InitAudioDevice_ndi : MonoBehaviour
{
    public AudioSource audioSource;
    public AudioMixer _audioMixer;
    public GameObject _playersHolder;
    public TMP_Dropdown outputDeviceDropdown;

    void Start()
    {
        if (!GameObject.Find("MIXERS").GetComponent<ToggleHierarchyOrder>())
        {
            outputDeviceDropdown.onValueChanged.AddListener(audioSourceSelection);
        }
    }

    public void audioSourceSelection(int value)
    {
        if (!GameObject.Find("MIXERS").GetComponent<ToggleHierarchyOrder>())
        {
            // The dropdown index starts at zero and the group names start at 1, so index 0 selects
            // "Audio1" and index 2 selects "Audio3".
            string selectedGroupName = "Audio" + (value + 1).ToString();

            Debug.Log(">>>>>>>>>>>>>>>>>>> Selected Group: " + selectedGroupName);

            AudioMixerGroup[] groups = _audioMixer.FindMatchingGroups(selectedGroupName);

            if (groups.Length > 0)
            {
                // If several groups match the name, only the first one returned is used.
                audioSource.outputAudioMixerGroup = groups[0];
                Debug.Log("Audio source set to group: " + selectedGroupName);
            }
            else
            {
                Debug.LogWarning("No matching AudioMixerGroup found for: " + selectedGroupName);
            }
        }
    }

    void Update()
    {
        
    }
}

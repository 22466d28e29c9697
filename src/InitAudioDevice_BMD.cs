/*
 * Sends one AudioSource to the mixer group whose name is "Audio" plus the dropdown's index plus
 * one. Both the listener registration and the handler do nothing when the object named "MIXERS"
 * carries a ToggleHierarchyOrder component.
 */
using UnityEngine;
using TMPro;
using UnityEngine.Audio;

public class InitAudioDevice_BMD : MonoBehaviour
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
            // Dropdown index 0 picks "Audio1", and index 2 picks "Audio3".
            string groupName = "Audio" + (value + 1).ToString();

            // Buscar el AudioMixerGroup correspondiente
            UnityEngine.Debug.Log(">>>>>>>>>>>>>>>>>>> Selected Group: " + groupName);
            var group = _audioMixer.FindMatchingGroups(groupName);
            // With no match, the source keeps its current group and a warning is logged.
            if (group.Length > 0)
            {
                audioSource.outputAudioMixerGroup = group[0]; // Asignar el grupo al AudioSource
                UnityEngine.Debug.Log("Audio source set to group: " + groupName);
            }
            else
            {
                UnityEngine.Debug.LogWarning("No matching AudioMixerGroup found for: " + groupName);
            }
        }
    }
}

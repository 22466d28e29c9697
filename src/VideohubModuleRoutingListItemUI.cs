/*
 * One row of the router list. It shows one output, lets the user pick that output's source, and
 * marks whether the output is included when a preset is stored. VideohubRemoteUI calls Initialize,
 * then calls the Update methods when the device reports new data.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class VideohubModuleRoutingListItemUI : MonoBehaviour
{
    [SerializeField]
    private TMP_Text _textDestination;
    [SerializeField]
    private TMP_Dropdown _dropdownSource;
    [SerializeField]
    private Toggle _togglePresetStoreEnable;

    private VideohubRemoteUI _videohubRemoteUI;
    private BmdUtilities.VideohubRemote _videohubRemote;
    private int _destinationIndex;

    private void Start()
    {
        // Dropdown positions are zero-based source indices and go straight to the device.
        // Device-driven updates use SetValueWithoutNotify, so they do not echo back through this
        // listener.
        _dropdownSource.onValueChanged.AddListener((value) =>
        {
            _videohubRemote.SetCrossPoint(_destinationIndex, value);
        });

        // Writes into the shared PresetStoreEnable list that StorePreset reads, so the entry at
        // this index must already exist.
        _togglePresetStoreEnable.onValueChanged.AddListener((value) =>
        {
            _videohubRemoteUI.VideohubRemoteData.PresetStoreEnable[_destinationIndex] = value;
        });
    }

    public void Initialize(VideohubRemoteUI videohubRemoteUI, int destinationIndex)
    {
        _videohubRemoteUI = videohubRemoteUI;
        _videohubRemote = videohubRemoteUI.VideohubRemote;
        _destinationIndex = destinationIndex;

        _textDestination.SetText((_destinationIndex + 1).ToString());

        _dropdownSource.ClearOptions();
        List<string> options = new List<string>();
        // Labels are one-based: with 4 inputs the options read 1 to 4 for sources 0 to 3.
        for (int i = 0; i < _videohubRemote.VideohubInfos.Inputs; i++)
        {
            options.Add((i + 1).ToString());
        }
        _dropdownSource.AddOptions(options);

        _togglePresetStoreEnable.SetIsOnWithoutNotify(videohubRemoteUI.VideohubRemoteData.PresetStoreEnable[destinationIndex]);
    }

    // This method gets called by VideohubRemoteUI when VideohubRemote reports new cross points
    public void UpdateCrosspoint()
    {
        try
        {
            _dropdownSource.SetValueWithoutNotify(_videohubRemote.CrossPoints[_destinationIndex].Source);
        }
        catch
        {
            Debug.Log(_videohubRemote.CrossPoints[_destinationIndex].Source);
        }
    }

    // This method gets called by VideohubRemoteUI when VideohubRemote reports new input labels
    public void UpdateInputLabels()
    {
        _dropdownSource.ClearOptions();
        List<string> options = new List<string>();
        // The position in InputLabels becomes the dropdown index, so sources line up only when
        // labels are listed in index order. For example, a label with Index 0 and Name Cam shows
        // as 1 - Cam, and the current source is reselected after the rebuild.
        foreach (var input in _videohubRemote.InputLabels)
        {
            options.Add((input.Index + 1).ToString() + " - " + input.Name);
        }

        _dropdownSource.AddOptions(options);
        _dropdownSource.SetValueWithoutNotify(_videohubRemote.CrossPoints[_destinationIndex].Source);
    }

    // This method gets called by VideohubRemoteUI when VideohubRemote reports new output labels
    public void UpdateOutputLabels()
    {
        _textDestination.SetText((_destinationIndex + 1).ToString()
            + " - " + _videohubRemote.OutputLabels[_destinationIndex].Name);
    }
}

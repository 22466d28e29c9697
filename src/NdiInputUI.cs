/*
 * Drives an NDI input module through a dropdown that lists the sources the NDI finder has found,
 * with "None" at index 0. Choosing a source tears down the current receiver and then reconnects it
 * to the new name. Initialize must be called first, because it sets the module and its stored
 * input data, restores a saved source and fills the list. Connecting enables the receiver and
 * waits two seconds. It then builds a render texture at the reported video size and hands it to
 * the module as its texture. SetInputSource writes the saved SourceName and the receiver's ndiName
 * together.
 */
using System.Collections;
using System.Collections.Generic;
using Klak.Ndi;
using TMPro;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.UI;
using VideoRack;
using VideoUtilities;


public class NdiInputUI : MonoBehaviour
{
    [SerializeField] private Button _buttonInputSettingsNdiInput;
    [SerializeField] private TMP_Dropdown _dropdownSourceSelect;
    [SerializeField] private GameObject _inputSettingsPopUp;
    [SerializeField] private TMP_Text _textInputInfos;


    public NdiReceiver _ndiReceiver;
    public AudioListener _audioListener;
    private RenderTexture _receiverRenderTexture;

    private ModuleUI _module;
    private NdiInputData _ndiInputData;

    // ================ Source List Dropdown ================
    public List<string> _sourceList;

    // ================ Audio Input ================
    public TMP_Dropdown _mixerGroup;
    public TMP_Dropdown _audioBusDropDown;
    public AudioSource _audioSource;
    public AudioMixerUI _audioMixerUI;
    public AudioMixer _audioMixer;


    private void Awake()
    {
    }

    void Start()
    {
        // The finder is rescanned each time the settings are opened, so sources that appeared
        // after loading show up.
        _buttonInputSettingsNdiInput.onClick.AddListener(UpdateSourceList);

        // Listen to Source dropdown value changes
        _dropdownSourceSelect.onValueChanged.AddListener((int a) =>
        {
            // The dropdown itself is passed rather than the index, because the handler reads its
            // value again after a delay.
            OnNewSourceSelected(_dropdownSourceSelect);
        });
    }

    public void Initialize(ModuleUI module)
    {
        _module = module;
        _ndiInputData = (NdiInputData)_module.ModuleData.Input;

        _sourceList = new List<string>();

        // Restore previous settings
        if (_ndiInputData.SourceName != null)
        {
            // A saved name reconnects before the list is filled. The dropdown only shows it once
            // ShowSettings finds it in the list.
            SetInputSource(_ndiInputData.SourceName);
        }

        // Update list of input sources from the Finder
        UpdateSourceList();

        // Update UI
        UpdateStatus();

        _inputSettingsPopUp.SetActive(false);
    }

    // Update UI
    private void UpdateStatus()
    {
        // A receiver with no texture counts as disconnected, and the status is written only when
        // it differs.
        if (_ndiReceiver.texture == null && _module.ModuleData.Status != ModuleData.StatusStates.Disconnected)
        {
            _module.ModuleData.Status = ModuleData.StatusStates.Disconnected;
        }

        ShowSettings();
    }

    private void UpdateSourceList()
    {
        _inputSettingsPopUp.SetActive(true);

        // Update NdiFinder's source list
        List<string> sourceList = new List<string>(NdiFinder.sourceNames);
        _sourceList = sourceList;

        // Store current input name
        string currentSourceName = string.Empty;
        // The name is remembered rather than the index, because the new list may order the sources
        // differently.
        if (_dropdownSourceSelect.value > -1 && _dropdownSourceSelect.value < _dropdownSourceSelect.options.Count)
        {
            currentSourceName = _dropdownSourceSelect.options[_dropdownSourceSelect.value].text;
        }

        // Update ndi_SourceSelect
        _dropdownSourceSelect.ClearOptions();
        // "None" is inserted as option 0, which moves every source down one place: list index i
        // appears as dropdown value i + 1.
        _dropdownSourceSelect.options.Add(new TMP_Dropdown.OptionData() { text = "None" });
        _dropdownSourceSelect.AddOptions(sourceList);
        _dropdownSourceSelect.RefreshShownValue();

        // Restore current input
        int index = sourceList.IndexOf(currentSourceName);
        if (index > -1)
        {
            // The value is set without notifying, so restoring the selection does not start a
            // disconnect and reconnect.
            _dropdownSourceSelect.SetValueWithoutNotify(index + 1);
        }
    }

    // Update Ndi_SourceSelect from NdiFinder
    private void ShowSettings()
    {
        if (_sourceList == null || _sourceList.Count == 0)
        {
            Debug.LogWarning("Source list is empty. Make sure UpdateSourceList is running correctly.");
            _dropdownSourceSelect.SetValueWithoutNotify(0);
            return;
        }

        // The receiver's current name is looked up in the list. A name that is not found,
        // including "None", selects option 0 and frees the receiver's target texture.
        int index = _sourceList.IndexOf(_ndiReceiver.ndiName);

        if (index < 0)
        {
            _dropdownSourceSelect.SetValueWithoutNotify(0);

            if (_ndiReceiver.targetTexture != null)
            {
                _ndiReceiver.targetTexture.Release();
                _ndiReceiver.targetTexture = null;
            }
        }
        else
        {
            _dropdownSourceSelect.SetValueWithoutNotify(index + 1);
        }
    }
    // ================ Update Ndi_SourceSelect from NdiFinder ================



    // ================ On New Source ================

    private void OnNewSourceSelected(TMP_Dropdown dropdown)
    {
        StartCoroutine(SourceSelected(dropdown));
    }

    private IEnumerator SourceSelected(TMP_Dropdown dropdown)
    {
        // Stop Ndi Receiver
        SetInputSource("None");

        // The two-second pause sits between marking the source as None and shutting the receiver
        // down and freeing both textures.
        yield return new WaitForSeconds(2f);

        // Stop Ndi Receiver
        _ndiReceiver.enabled = false;

        // Release targetTexture
        if (_ndiReceiver.targetTexture != null)
        {
            _ndiReceiver.targetTexture.Release();
            _ndiReceiver.targetTexture = null;
        }

        // Release custom render texture
        if (_receiverRenderTexture != null)
        {
            _receiverRenderTexture.Release();
            _receiverRenderTexture = null;
        }

        Debug.Log("NdiReceiver et ses ressources ont été correctement détruits.");


        // The value is read after the wait, so a selection made during the pause wins. Option 0
        // gives "None", which leaves the receiver disabled.
        string newSourceName = dropdown.options[_dropdownSourceSelect.value].text;
        SetInputSource(newSourceName);
    }

    private void SetInputSource(string sourceName)
    {
        _ndiInputData.SourceName = sourceName;
        _ndiReceiver.ndiName = sourceName;


        if (sourceName == "None")
        {
            // For "None" the receiver is not touched here. Callers that need it stopped disable it
            // themselves.
            _module.InitTexture();
            _textInputInfos.text = "Not connected";
        }
        else
        {
            StartCoroutine(Connect());
        }
    }

    private IEnumerator Connect()
    {
        _ndiReceiver.enabled = true;

        // The render texture below is sized from _videoWidth and _videoHeight as they stand two
        // seconds after the receiver is enabled.
        yield return new WaitForSeconds(2f);

        AddAudioListener();

        _receiverRenderTexture = new RenderTexture(_ndiReceiver._videoWidth, _ndiReceiver._videoHeight, 16, RenderTextureFormat.ARGB32);

        _ndiReceiver.targetTexture = _receiverRenderTexture;
        _module.ModuleData.ModuleUI.Texture = _receiverRenderTexture;

        // The listener is enabled in the same frame in which AddAudioListener started its timer.
        // It therefore stays on for about one second, until DisableAudioListenerAfterDelay turns
        // it off.
        _audioListener = GetComponent<AudioListener>();
        _audioListener.enabled = true;

        int newWidth = _ndiReceiver._videoWidth;
        int newHeight = _ndiReceiver._videoHeight;

        _textInputInfos.text = _ndiReceiver.ndiName + "\nSize " + newWidth.ToString() + " x " + newHeight.ToString();

        _ndiInputData.VideoStandard.Width = newWidth;
        _ndiInputData.VideoStandard.Height = newHeight;

        // The new width and height are saved into the input data before UpdateOutputs, so the
        // outputs see the new size.
        _module.UpdateOutputs();
    }

    // ================ AUDIO LISTENER ================
    private void AddAudioListener()
    {
        // The component is added once and reused on each connect; the coroutine disables it after
        // 1 s.
        _audioListener = GetComponent<AudioListener>();
        if (_audioListener == null)
        {
            _audioListener = gameObject.AddComponent<AudioListener>();
        }
        StartCoroutine(DisableAudioListenerAfterDelay());
    }


    private IEnumerator DisableAudioListenerAfterDelay()
    {
        // Wait for 1 second
        yield return new WaitForSeconds(1f);

        // Disable the audio listener
        if (_audioListener != null)
        {
            _audioListener.enabled = false;
        }
    }

    private void OnDestroy()
    {
        // This also sets the stored source name to "None", so a later Initialize with the same
        // data restores no source.
        SetInputSource("None");

        if (_ndiReceiver != null)
        {
            _ndiReceiver.enabled = false;

            if (_ndiReceiver.targetTexture != null)
            {
                _ndiReceiver.targetTexture.Release();
                _ndiReceiver.targetTexture = null;
            }
        }

        if (_receiverRenderTexture != null)
        {
            _receiverRenderTexture.Release();
            _receiverRenderTexture = null;
        }

        Debug.Log("NdiReceiver et ses ressources ont été correctement détruits.");
    }
}

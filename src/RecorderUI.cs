/*
 * Binds one module's recorder settings panel and record/stop toggles to an AVPro
 * CaptureFromTexture component, and keeps the module's RecorderData in step with the widgets.
 * Start wires the widget events once. Initialize must then be called with the owning ModuleUI
 * before any handler runs, because the handlers read _moduleUI and _recorderData. Most setting
 * changes write RecorderData and then either push the value straight into the encoder hints or
 * rerun UpdateRecordSettings, which stops an active capture and reapplies the whole configuration.
 * Record builds a unique file name before starting capture, and Update refreshes the status text
 * every tenth frame.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using RenderHeads.Media.AVProMovieCapture;
using TMPro;
using TriLibCore.SFB;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using VideoRack;
using VideoUtilities;

/// <summary>
/// UI for the video recorder module (using AVPROMovieCapture)
/// </summary>
public class RecorderUI : MonoBehaviour
{
    [SerializeField] private Button _buttonRecordSettings;
    [SerializeField] private GameObject _recordSettingsPopUp;
    [SerializeField] private TMP_InputField _inputFieldDirectory;
    [SerializeField] private Button _buttonBrowse;
    [SerializeField] private TMP_Dropdown _dropdownFormat;
    [SerializeField] private TMP_Dropdown _dropdownCodec;
    [SerializeField] private TMP_Dropdown _dropdownTimecodeSource;
    [SerializeField] private TMP_InputField _inputFieldTimecodePreset;
    [SerializeField] private Toggle _toggleButtonRecord;
    [SerializeField] private Toggle _toggleButtonStopRecord;
    [SerializeField] private TMP_Text _textRecordStatus;
    [SerializeField] private TMP_Text _textTimecode;
    
    [SerializeField] private TMP_InputField _average;
    [SerializeField] private TMP_InputField _maximum;
    [SerializeField] private Slider _quality;
    [SerializeField] private TMP_Text _qualityValue;
    [SerializeField] private Slider _frameInterval;
    [SerializeField] private TMP_Text _framintervalValue;
    [SerializeField] private Toggle _hardDdecoder;
    /// <summary>
    /// Codec names in CodecManager.VideoCodecs order, filled on the first GetCodecList call. A
    /// name's position in this list is used directly as AVPro's native video codec index, and the
    /// codec dropdown is built from the same list, so dropdown index, list index and codec index
    /// all line up.
    /// </summary>
    private List<string> _cachedCodecList;
    
    /// <summary>
    /// represents the component in charge of recording in the AVPro library.
    /// </summary>
    [SerializeField]
    private CaptureFromTexture _captureFromTexture;
    
    /// <summary>
    /// Stays null until Initialize runs; the handlers wired in Start dereference it.
    /// </summary>
    private ModuleUI _moduleUI;
    private RecorderData _recorderData;
    /// <summary>
    /// Counts frames so that Update refreshes the recording status only once every ten frames.
    /// </summary>
    private int _frameCounter;

    private void Start()
    {
        _dropdownFormat.ClearOptions();
        // Option 0 is "Native", so option i+1 maps to VideoStandardNameList[i]. SetRecordFormat
        // reads VideoStandardList[value-1] on the same basis, which means both lists must stay in
        // the same order.
        _dropdownFormat.options.Add(new TMP_Dropdown.OptionData());
        _dropdownFormat.options[0].text = "Native";
        _dropdownFormat.AddOptions(VideoStandards.VideoStandardNameList);
        // The listeners ignore the value they are passed and read the widget itself.
        _dropdownFormat.onValueChanged.AddListener(a => { SetRecordFormat(_dropdownFormat); });
        _dropdownCodec.ClearOptions();
        _dropdownCodec.AddOptions(GetCodecList());
        _dropdownCodec.onValueChanged.AddListener(a => { SetRecordCodec(_dropdownCodec); });
        // The timecode source options are filled in Initialize; Start only wires the handler.
        _dropdownTimecodeSource.onValueChanged.AddListener(SetTimecodeSource);
        // Uses onEndEdit, so a preset is validated once it is committed, not on every keystroke.
        _inputFieldTimecodePreset.onEndEdit.AddListener(SetTimecodePreset);
        _toggleButtonRecord.onValueChanged.AddListener(a => { StartStopRecord(_toggleButtonRecord); });
        _buttonRecordSettings.onClick.AddListener(ShowSettings);
        _buttonBrowse.onClick.AddListener(OpenDirectoryBrowser);

        _average.onEndEdit.AddListener(SetAverage);
        _maximum.onEndEdit.AddListener(SetMaximum);
        _quality.onValueChanged.AddListener(SetQuality);
        _hardDdecoder.onValueChanged.AddListener(a => { SetHardEncoder(_hardDdecoder.isOn); });
        _frameInterval.onValueChanged.AddListener(SetFrameInterval);
    }

    /// <summary>
    /// initializes and configures the recorder user interface
    /// </summary>
    /// <param name="module">represents the module UI.</param>
    public void Initialize(ModuleUI module)
    {
        try
        {
            // Assigned first, because the catch block below reports errors through _moduleUI.
            _moduleUI = module;
            _recorderData = _moduleUI.ModuleData.Recorder;
            _frameCounter = 0;

            // IndexOf gives -1 when the stored standard is not set or has no name in the list, which
            // puts the dropdown on "Native" (index 0).
            var videoStandardIndex =
                VideoStandards.VideoStandardNameList.IndexOf(_recorderData.VideoStandard?.ToString());
            // The +1 skips past "Native". For example, a standard found at name index 2 selects
            // dropdown option 3.
            _dropdownFormat.SetValueWithoutNotify(videoStandardIndex + 1);
            // A standard that is not set gets the unset standard of a new recorder.
            if (_recorderData.VideoStandard == null)
            {
                _recorderData.VideoStandard = new VideoStandards.VideoStandard();
            }

            _dropdownTimecodeSource.ClearOptions();
            // Enum.GetNames returns the names in value order, so casting between dropdown index
            // and TimecodeSources (here and in SetTimecodeSource) requires the enum values to run
            // 0, 1, 2… without gaps.
            _dropdownTimecodeSource.AddOptions(new List<string>(Enum.GetNames(typeof(RecorderData.TimecodeSources))));
            _dropdownTimecodeSource.SetValueWithoutNotify((int)_recorderData.TimecodeSource);
            _inputFieldTimecodePreset.SetTextWithoutNotify(_recorderData.TimecodePreset);

            // Setting the input fields' text does not raise onEndEdit, so SetAverage and
            // SetMaximum do not run here. Assigning the slider and toggle values does raise their
            // onValueChanged handlers when the value changes, and those handlers write the same
            // values back into RecorderData and the encoder hints.
            _average.text = _recorderData.average.ToString();
            _maximum.text = _recorderData.maximum.ToString();
            _quality.value = _recorderData.quality;
            _qualityValue.text = _quality.value.ToString("0.0");
            _hardDdecoder.isOn = _recorderData.hardDdecoder;
            _frameInterval.value = _recorderData.frameInterval;
            _framintervalValue.text = _recorderData.frameInterval.ToString();
        }
        catch (Exception exception)
        {
            _moduleUI.VideoRackUI.Status.DisplayMessage("Error while initializing recorder " + exception.Message, true);
        }
        // Called outside the try block, so AVPro is configured even when part of the widget setup
        // failed.
        UpdateRecordSettings();
        
    }

    private void SetTimecodeSource(int timecodeSourceIndex)
    {
        // Not pushed to AVPro; Record reads the source only when a recording starts.
        _recorderData.TimecodeSource = (RecorderData.TimecodeSources)timecodeSourceIndex;
    }

    private void SetTimecodePreset(string timecode)
    {
        // An empty result means the text was rejected. The previous preset is kept, and the line
        // below writes the stored preset back into the field, which undoes the invalid edit.
        var validatedTimecode = Timecode.FormatTimecode(timecode, _recorderData.VideoStandard.Framerate);
        if (validatedTimecode != string.Empty)
        {
            _recorderData.TimecodePreset = validatedTimecode;
        }
        _inputFieldTimecodePreset.SetTextWithoutNotify(_recorderData.TimecodePreset);
    }
    
    /// <summary>
    /// updates the recoding config in the AVPro library
    /// </summary>
    private void UpdateRecordSettings()
    {
        try
        {
            // AVPro settings are reapplied on a stopped capture, so changing any setting while
            // recording ends the current recording.
            if (_captureFromTexture.IsCapturing())
            {
                _captureFromTexture.StopCapture(false, false, false);
                _captureFromTexture.UnprepareCapture();
            }

            _captureFromTexture.UpdateSourceTexture();
            _captureFromTexture.IsRealTime = true;
            _captureFromTexture.AllowOfflineVSyncDisable = true;

            
            // An empty path defaults to a "Capture" folder under the project path, and that
            // default is stored back into RecorderData.
            if (_recorderData.Path == string.Empty)
            {
                var capturesFolderPath = Path.Combine(_moduleUI.VideoRackUI.ProjectUI.ProjectData.ProjectPath, "Capture");
                _recorderData.Path = capturesFolderPath;
            }
            _captureFromTexture.OutputFolderPath = _recorderData.Path;

            // Applies the standard's size as a custom downscale target, plus the encoder hints.
            // Bitrates are kept in megabits per second and scaled here; for example, an average of
            // 8 becomes 8,000,000.
            if (_dropdownFormat.value >= 0)
            {
                var width = _recorderData.VideoStandard.Width;
                var height = _recorderData.VideoStandard.Height;
                _captureFromTexture.FrameRate = _recorderData.VideoStandard.Framerate; 
                _captureFromTexture.ResolutionDownscaleCustom = new Vector2(width, height);
                _captureFromTexture.GetEncoderHints().videoHints.averageBitrate = ((uint)_recorderData.average) * 1000000;
                _captureFromTexture.GetEncoderHints().videoHints.maximumBitrate = ((uint)_recorderData.maximum) * 1000000;
                _captureFromTexture.GetEncoderHints().videoHints.quality = _recorderData.quality;
                _captureFromTexture.GetEncoderHints().videoHints.useHardwareEncoding = _recorderData.hardDdecoder;
                // The stored float interval is truncated to a whole number of frames.
                _captureFromTexture.GetEncoderHints().videoHints.keyframeInterval = ((uint)_recorderData.frameInterval);


            }
            else
            {
                _captureFromTexture.ResolutionDownScale = CaptureBase.DownScale.Original;
                _captureFromTexture.FrameRate = _recorderData.VideoStandard.Framerate;
            }
            // This assignment overrides any rate set in the branches above. It falls back to 25
            // fps when the standard's rate is not positive.
            var frameRate = (_recorderData.VideoStandard.Framerate > 0 ? _recorderData.VideoStandard.Framerate : 25f);
            _captureFromTexture.FrameRate = frameRate;
            
            // Does nothing when the stored name is not in the list (-1) or is already the forced
            // codec. Otherwise AVPro resolves the video codec, the audio codec and the audio input
            // device again, and keeps whatever indices it returns.
            var index = GetCodecList().IndexOf(_recorderData.CodecName);
            if (index >= 0 && index != _captureFromTexture.NativeForceVideoCodecIndex)
            {
                _captureFromTexture.NativeForceVideoCodecIndex = index;
                var codec = _captureFromTexture.SelectVideoCodec(false);
                if (codec != null)
                {
                    _captureFromTexture.NativeForceVideoCodecIndex = codec.Index;
                }
                codec = _captureFromTexture.SelectAudioCodec();
                if (codec != null)
                {
                    _captureFromTexture.NativeForceAudioCodecIndex = codec.Index;
                }
                var audioInputDevice = _captureFromTexture.SelectAudioInputDevice();
                if (audioInputDevice != null)
                {
                    _captureFromTexture.ForceAudioInputDeviceIndex = audioInputDevice.Index;
                }
            }

            // Unity audio is captured only when the module has an AudioSource. The
            // UnityAudioCapture component has to sit on this same GameObject.
            if (_moduleUI.AudioSource != null)
            {
                _captureFromTexture.AudioCaptureSource = AudioCaptureSource.Unity;
                _captureFromTexture.UnityAudioCapture = gameObject.GetComponent<UnityAudioCapture>();
            }
        } catch (Exception exception)
        {
            _moduleUI.VideoRackUI.Status.DisplayMessage("Error while updating recorder settings  " + exception.Message,
                true);
        }
        
    }
    
    /// <summary>
    /// switch the output for this recorder
    /// </summary>
    public void UpdateSource()
    {
        // Takes the module's current texture and reapplies all settings, which also stops any
        // capture in progress.
        _captureFromTexture.SetSourceTexture(_moduleUI.ModuleData.ModuleUI.Texture);
        UpdateRecordSettings();
        
    }

    private void Update()
    {
        // The counter resets once it reaches 10, so UpdateRecordingData runs on every tenth frame.
        _frameCounter++;
        if (_frameCounter == 10)
        {
            UpdateRecordingData();
            _frameCounter = 0;
        }
        
    }
    

    /// <summary>
    /// show the recording settings
    /// </summary>
    private void ShowSettings()
    {
        // The popup is filled only when it opens; clicking while it is already open does nothing.
        if (!_recordSettingsPopUp.activeSelf)
        {
            // Shows the stored output path, or the project path when none is stored yet.
            var path = _moduleUI.VideoRackUI.ProjectUI.ProjectData.ProjectPath;
            if (_recorderData.Path != null && _recorderData.Path != "")
            {
                path = _recorderData.Path;
            }
            _inputFieldDirectory.text = path;

            // A positive width marks a chosen standard; otherwise the format dropdown is left
            // where it is.
            if (_recorderData.VideoStandard.Width > 0)
            {
                var index = VideoStandards.VideoStandardNameList.IndexOf(_recorderData.VideoStandard.ToString());
                _dropdownFormat.SetValueWithoutNotify(index + 1);
            }

            if (_recorderData.CodecName != null)
            {
                // Works because the dropdown options were built from the same cached list.
                var codecIndex = GetCodecList().IndexOf(_recorderData.CodecName);
                _dropdownCodec.SetValueWithoutNotify(codecIndex);
            }
            _recordSettingsPopUp.SetActive(true);
        }
    }

    private void OpenDirectoryBrowser()
    {
        const string dialogTitle = "Select folder";
        const string defaultPath = "c:/";

        // The last argument turns off multi-selection, so at most one folder comes back.
        OnFilesSelected(StandaloneFileBrowser.OpenFolderPanel(dialogTitle, defaultPath, false));
    }

    /// <summary>
    /// change the directory where new recorded files are saved
    /// </summary>
    /// <param name="files"></param>
    private void OnFilesSelected(IList<ItemWithStream> files)
    {
        // Cancelling the dialog gives no items, and the stored path stays unchanged.
        if (files == null || files.Count == 0)
        {
            return;
        }
        // The first item's Name is the chosen folder path, which becomes the output folder for
        // later recordings.
        _recorderData.Path = files[0].Name;
        _inputFieldDirectory.text = files[0].Name;
        UpdateRecordSettings();
    }

    /// <summary>
    /// configures the record format suing the dropdown components to select format.
    /// </summary>
    /// <param name="dropdown"></param>
    private void SetRecordFormat(TMP_Dropdown dropdown)
    {
        Debug.Log("value " +  dropdown.value);
        // Option 0 ("Native") records at the original resolution and leaves VideoStandard
        // unchanged. Any other option picks VideoStandardList[value-1]; for example, option 2
        // picks entry 1.
        if (dropdown.value-1== -1)
        {
            _captureFromTexture.ResolutionDownScale = CaptureBase.DownScale.Original;
        }
        else
        {
            _captureFromTexture.ResolutionDownScale = CaptureBase.DownScale.Custom;
            _recorderData.VideoStandard = VideoStandards.VideoStandardList[dropdown.value-1];
        }
        // Reapplies everything, stopping a capture in progress.
        UpdateRecordSettings();
    }
    
    /// <summary>
    /// gets the current list of available compression codec's
    /// </summary>
    /// <returns></returns>
    private List<string> GetCodecList()
    {
        // Built once. Codecs that CodecManager reports later are not picked up.
        if (_cachedCodecList == null)
        {
            _cachedCodecList = new List<string>();
            foreach (var codec in CodecManager.VideoCodecs)
            {
                _cachedCodecList.Add(codec.Name);
            }
        }
        return _cachedCodecList;
    }
    
    /// <summary>
    /// configures the codec to use during recording using the AVPro CaptureFromTexture component.
    /// </summary>
    /// <param name="dropdown"></param>
    private void SetRecordCodec(TMP_Dropdown dropdown)
    {
      
        var index = dropdown.value;
        // The option text equals the cached list entry, so UpdateRecordSettings can find it again
        // by name.
        var codecName = dropdown.options[index].text;
        Debug.Log(" value " +  index);
        _recorderData.CodecName = codecName;
        UpdateRecordSettings();
    }

    
    /// <summary>
    /// configures the average bit rate.
    /// </summary>
    /// <param name="average"></param>
    private void SetAverage(string average)
    {
        // Rejects zero and non-numeric text. In that case RecorderData keeps its old value, even
        // though the field still shows the typed text.
        if (uint.TryParse(average, out var result) && result > 0)
        {
            _captureFromTexture.GetEncoderHints().videoHints.averageBitrate = result * 1000000;
            _recorderData.average = result;
        } else
        {
            Debug.LogWarning("Invalid input for average bitrate");
        }
    }
    
    /// <summary>
    /// configures the maximum bit rate (VBR).
    /// </summary>
    /// <param name="max"></param>
    private void SetMaximum(string max)
    {
        // Unlike the average, a maximum of 0 is accepted.
        if (uint.TryParse(max, out var result))
        {
            _captureFromTexture.GetEncoderHints().videoHints.maximumBitrate = result * 1000000;
            _recorderData.maximum = result;
        } else
        {
            Debug.LogWarning("Invalid input for maximum bitrate");
        }
    }
    
    /// <summary>
    /// configure the recording quality (VBR).
    /// </summary>
    /// <param name="value"></param>
    private void SetQuality(float value)
    {
        // Displays one decimal place; for example, 0.46 shows as "0.5".
        _qualityValue.text = value.ToString("0.0");
        _captureFromTexture.GetEncoderHints().videoHints.quality = value;
        _recorderData.quality = value;
    }

    /// <summary>
    /// configure the option to use hardware hardware during recording rather than software only (yet to be used)
    /// </summary>
    /// <param name="value"></param>
    private void SetHardEncoder(bool value)
    {
        // The field named hardDdecoder holds the hardware-encoding flag and is saved with the
        // recorder data.
        _captureFromTexture.GetEncoderHints().videoHints.useHardwareEncoding = value;
        _recorderData.hardDdecoder = value;
    }
    
    /// <summary>
    /// configure the option to use hardware hardware during recording rather than software only (yet to be used)
    /// </summary>
    /// <param name="value"></param>
    private void SetmixerSoftMode(bool value)
    {
        _captureFromTexture.GetEncoderHints().videoHints.useHardwareEncoding = value;
        _recorderData.hardDdecoder = value;
    }

    /// <summary>
    /// configure the interval btw frames (keyframe interval)
    /// </summary>
    /// <param name="value"></param>
    private void SetFrameInterval(float value)
    {
        // The keyframe hint drops the slider's fraction (12.7 becomes 12), while the label and the
        // stored value keep the raw float.
        _captureFromTexture.GetEncoderHints().videoHints.keyframeInterval = ((uint)value);
        _framintervalValue.text = value.ToString();
        _recorderData.frameInterval = value;
    }

    /// <summary>
    /// starts or stops the recording.
    /// </summary>
    /// <param name="toggle"></param>
    private void StartStopRecord(Toggle toggle)
    {
        // The record toggle's state alone decides the action: on starts a recording, off stops it.
        if (toggle.isOn)
        {
           Record(); 
        } else
        {
           Stop();
        }
    }

    /// <summary>
    /// Records with the given timecode; a bare record (null) keeps the recorder's own preset, as its Record button does.
    /// </summary>
    /// <param name="timecodePreset"></param>
    public void Record(string timecodePreset)
    {
        // This overload creates the output folder when it is missing; the parameterless Record
        // does not check for it.
        if (!Directory.Exists(_recorderData.Path))
        {
            Directory.CreateDirectory(_recorderData.Path);
        }
        _recorderData.TimecodePreset = timecodePreset ?? _recorderData.TimecodePreset;
        Record();
    }

    public void Record()
    {
        // Set without notify so that StartStopRecord is not entered again through the toggle's
        // listener.
        _toggleButtonRecord.SetIsOnWithoutNotify(true);
        var today = DateTime.Today;
        // The date is year-month-day without zero padding, so month 3, day 7 ends in "-3-7".
        var date = today.Year.ToString() + "-" + today.Month.ToString() + "-" + today.Day.ToString();

        // Used when the chosen external or internal timecode is null.
        var timecode = "00:00:00:00";

        switch (_recorderData.TimecodeSource)
        {
            case RecorderData.TimecodeSources.External:
            {
                if (_moduleUI.ModuleData.Timecode != null)
                {
                    timecode = _moduleUI.ModuleData.Timecode;
                }

                break;
            }
            case RecorderData.TimecodeSources.Internal:
            {
                if (_moduleUI.VideoRackUI.Timecode != null)
                {
                    timecode = _moduleUI.VideoRackUI.Timecode;
                }

                break;
            }
            case RecorderData.TimecodeSources.Preset:
            {
                timecode = _recorderData.TimecodePreset;
                break;
            }
        }

        // Colons are not allowed in Windows file names, so "10:00:00:00" becomes "10-00-00-00".
        timecode = timecode.Replace(":", "-");
        var index = 0;
        // The counter starts at "000" and goes up until no file with the capture's extension
        // exists. For example, if "Cam - 000 - …" already exists, the recording is named "Cam -
        // 001 - …".
        var filename = _moduleUI.ModuleData.Name + " - " + index.ToString("000") + " - " + date + " - " + timecode;
        var path = Path.Combine(_recorderData.Path, filename) + "." + _captureFromTexture.FilenameExtension;
        while (File.Exists(path))
        {
            index++;
            filename = _moduleUI.ModuleData.Name + " - " + index.ToString("000") + " - " + date + " - " + timecode;
            path = Path.Combine(_recorderData.Path, filename) + "." + _captureFromTexture.FilenameExtension;
        }

        // With the timestamp turned off, the file AVPro writes has exactly the name checked above.
        _captureFromTexture.FilenamePrefix = filename;
        _captureFromTexture.AppendFilenameTimestamp = false;

        _captureFromTexture.StartCapture();
        _toggleButtonRecord.isOn = true;
        
    }

    public void Stop()
    {
        _toggleButtonStopRecord.SetIsOnWithoutNotify(true);
        _captureFromTexture.StopCapture(false, false, false);
        _toggleButtonStopRecord.isOn = true;
        // Marks the module Stopped at once, without waiting for the next status refresh.
        _moduleUI.ModuleData.Status = ModuleData.StatusStates.Stopped;
    }

    /// <summary>
    /// updates the UI with recording information (resolution, frame rate, dropped frames).
    /// </summary>
    public void UpdateRecordingData()
    {
        var stats = _captureFromTexture.CaptureStats;
        var resolution = string.Format("{0}x{1}", _captureFromTexture.GetRecordingWidth(), _captureFromTexture.GetRecordingHeight());
        var fps = stats.FPS.ToString("F2");
        // Module status shows Recording while capturing and Stopped once the capture ends; other
        // states (an input's Connected) are left as they are.
        if (_captureFromTexture.IsCapturing())
        {
            _textRecordStatus.text = string.Format("Recording \n{0} {1} Dropped {2}", resolution, fps, stats.NumDroppedFrames);
            // The timecode shown is derived from the total frames captured and the capture frame
            // rate.
            _textTimecode.text = Timecode.FramesToTimecode(stats.FramesTotal, _captureFromTexture.FrameRate);
            if (_moduleUI.ModuleData.Status != ModuleData.StatusStates.Recording)
            {
                _moduleUI.ModuleData.Status = ModuleData.StatusStates.Recording;
            }
        }
        else
        {
            _textRecordStatus.text = "Ready to record " + resolution + " " + fps;
            // Only a Recording status is changed back; other states are left alone.
            if (_moduleUI.ModuleData.Status == ModuleData.StatusStates.Recording)
            {
                _moduleUI.ModuleData.Status = ModuleData.StatusStates.Stopped;
            }
        }
    }
}

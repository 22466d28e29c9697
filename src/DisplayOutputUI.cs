/*
 * Mirrors a module's texture onto a second physical display. Initialize reads the module's display
 * output settings, or creates new ones, then fills the display dropdown and applies the enable
 * state. UpdateSource allocates a RenderTexture sized like the module texture and shows it in a
 * small preview and in a fullscreen image whose root canvas targets the chosen display. Update
 * then copies the module texture into it every frame. Toggle and dropdown changes go through
 * SetDisplayEnable and SetDisplayIndex, which write the shared DisplayOutputData and rebuild the
 * output.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using VideoRack;

public class DisplayOutputUI : MonoBehaviour
{
    private ModuleUI _moduleUI;

    [SerializeField]
    private Toggle _toggleDisplayEnable;

    [SerializeField]
    private TMP_Dropdown _dropdownDisplayIndex;

    [SerializeField]
    private GameObject _displayOutputSettingsPopUp;

    [SerializeField]
    private Button _buttonSettings;

    [SerializeField]
    private RawImage _fullscreenMonitorDisplay;

    public RawImage displayImage;
    private DisplayOutputData _displayOutputData;
    /// <summary>
    /// Created by UpdateSource, filled each frame by Update; null until output has been enabled
    /// with a module texture present.
    /// </summary>
    public RenderTexture _outputTexture;
    private VideoRackUI _videoRackUI;
    private float _monitorDisplayWidth;
    private float _monitorDisplayHeight;


    private void Start()
    {
        _buttonSettings.onClick.AddListener(() =>
        {
            _displayOutputSettingsPopUp.gameObject.SetActive(true);
        });
        _toggleDisplayEnable.onValueChanged.AddListener(SetDisplayEnable);
        _dropdownDisplayIndex.onValueChanged.AddListener(SetDisplayIndex);
        // The preview's starting size is kept so each UpdateSource can reset to it before fitting
        // the aspect ratio; without that, repeated calls would shrink the image step by step.
        _monitorDisplayWidth = displayImage.rectTransform.rect.width;
        _monitorDisplayHeight = displayImage.rectTransform.rect.height;
    }

    public void Initialize(ModuleUI moduleUI)
    {
        _moduleUI = moduleUI;
        _videoRackUI = moduleUI.VideoRackUI;
        _displayOutputData = _moduleUI.ModuleData.DisplayOutput;

        // A new instance made here is held only by this component; it is not stored back on
        // ModuleData.
        if (_displayOutputData == null)
        {
            _displayOutputData = new DisplayOutputData();
        }

        UpdateUI();
        SetDisplayEnable(_displayOutputData.DisplayEnable);
        _toggleDisplayEnable.SetIsOnWithoutNotify(_displayOutputData.DisplayEnable);
        UpdateSource();
    }

    public void UpdateUI()
    {
        int displaysCount = Display.displays.Length;

        List<string> displayOptions = new List<string>();
        for (int index = 0; index < displaysCount; index++)
        {
            displayOptions.Add(string.Format("Display {0}", index + 1));
        }

        // Options are rebuilt only when the display count changes, so the current labels and
        // selection survive otherwise.
        if (_dropdownDisplayIndex.options.Count != displaysCount)
        {
            _dropdownDisplayIndex.ClearOptions();
            _dropdownDisplayIndex.AddOptions(displayOptions);
        }

        // A saved index past the last display falls back to the first one; with two displays
        // (indexes 0 and 1), a saved 2 becomes 0.
        if (_displayOutputData.DisplayIndex >= displaysCount)
        {
            _displayOutputData.DisplayIndex = 0;
        }

        // Set without notify so SetDisplayIndex does not fire, which would save and rebuild the
        // output.
        _dropdownDisplayIndex.SetValueWithoutNotify(_displayOutputData.DisplayIndex);
    }

    public void UpdateSource()
    {
        // Does nothing until the module has a texture and output is enabled; a new RenderTexture
        // replaces the previous one, which is released, on every call.
        if (_moduleUI?.ModuleData?.ModuleUI?.Texture != null && _displayOutputData.DisplayEnable)
        {
            _outputTexture?.Release();
            _outputTexture = new RenderTexture(_moduleUI.ModuleData.ModuleUI.Texture.width, _moduleUI.ModuleData.ModuleUI.Texture.height, 0);
            displayImage.texture = _outputTexture;
            _fullscreenMonitorDisplay.texture = _outputTexture;
            displayImage.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, _monitorDisplayWidth);
            displayImage.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, _monitorDisplayHeight);

            // The threshold treats the preview box as 16:9. A 1024x1024 texture has ratio 1.0, so
            // the width shrinks to height times 1.0; a 1920x800 texture has ratio 2.4, so the
            // height shrinks to width divided by 2.4.
            float rectRatio = (float)displayImage.texture.width / (float)displayImage.texture.height;

            if (rectRatio < 1.777777777f)
            {
                displayImage.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, displayImage.rectTransform.sizeDelta.y * rectRatio);
            }
            else
            {
                displayImage.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, displayImage.rectTransform.sizeDelta.x / rectRatio);
            }

            // The fullscreen canvas goes to the chosen display, which also drives the sizing below.
            _fullscreenMonitorDisplay.gameObject.GetComponentInParent<Canvas>().rootCanvas.targetDisplay = _displayOutputData.DisplayIndex;

            // The fullscreen image starts at the target display's native resolution and is then
            // fitted. For a 1920x1080 display (1.78) and a 1280x1024 texture (1.25), the width
            // becomes 1080 * 1.25 = 1350 and the height stays 1080.
            int displayWidth = Display.displays[_displayOutputData.DisplayIndex].systemWidth;
            int displayHeight = Display.displays[_displayOutputData.DisplayIndex].systemHeight;
            float outputRatio = (float)displayWidth / (float)displayHeight;

            _fullscreenMonitorDisplay.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, displayWidth);
            _fullscreenMonitorDisplay.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, displayHeight);

            float fsOutputRatio = (float)_fullscreenMonitorDisplay.texture.width / (float)_fullscreenMonitorDisplay.texture.height;

            if (fsOutputRatio < outputRatio)
            {
                _fullscreenMonitorDisplay.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, _fullscreenMonitorDisplay.rectTransform.sizeDelta.y * fsOutputRatio);
            }
            else
            {
                _fullscreenMonitorDisplay.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, _fullscreenMonitorDisplay.rectTransform.sizeDelta.x / fsOutputRatio);
            }
        }
    }

    private void Update()
    {
        // Relies on Initialize having run first; nothing is copied until an enabled UpdateSource
        // has made _outputTexture.
        if (_displayOutputData.DisplayEnable && _outputTexture != null)
        {
            // A GPU copy that also scales if the two textures differ in size.
            Graphics.Blit(_moduleUI.ModuleData.ModuleUI.Texture, _outputTexture);
        }
    }

    /// <summary>
    /// Disabling only stops Update's copying; the RenderTexture is kept and still holds the last
    /// frame.
    /// </summary>
    public void SetDisplayEnable(bool isEnable)
    {
        if (_displayOutputData == null)
        {
            return;
        }

        _displayOutputData.DisplayEnable = isEnable;
        _toggleDisplayEnable.SetIsOnWithoutNotify(_displayOutputData.DisplayEnable);

        if (isEnable)
        {
            UpdateSource();
        }
    }

    /// <summary>
    /// The new index is persisted, then the output is rebuilt on that display.
    /// </summary>
    private void SetDisplayIndex(int index)
    {
        if (_displayOutputData == null)
        {
            return;
        }

        _displayOutputData.DisplayIndex = index;
        _videoRackUI.SaveVideoRackData();

        UpdateSource();
    }

    /// <summary>
    /// Only records and saves the flag; the output is not rebuilt.
    /// </summary>
    private void SetDisplayTimecodeEnable(bool isEnable)
    {
        if (_displayOutputData == null)
        {
            return;
        }

        _displayOutputData.DisplayTimecode = isEnable;
        _videoRackUI.SaveVideoRackData();
    }

}

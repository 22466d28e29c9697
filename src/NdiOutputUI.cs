/*
 * Publishes a module's picture as an NDI stream. Initialize attaches an NdiSender to the media
 * player named "AVPROMediaPlayer 1", or to _bmdInputUI's _deckLinkHolder when that field is set.
 * It loads the saved name, video standard and enable flag into the settings controls and starts a
 * loop that refreshes the info text every second. Each frame, Update fits the module's texture
 * into the standard's width and height while keeping its aspect ratio. It recreates the output
 * render texture when that size changes and blits into it, and the sender reads from that texture.
 * The settings controls write straight back into the module's NdiOutputData.
 */
using System;
using System.Collections;
using System.Linq;
using System.Reflection;
using Klak.Ndi;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using VideoRack;
using VideoUtilities;

public class NdiOutputUI : MonoBehaviour
{
    [SerializeField] private TMP_Text _textOutputInfo;
    [SerializeField] private Toggle _toggleOutputEnable;

    [SerializeField] private Button _buttonSettings;
    [SerializeField] private GameObject _ndiOutputSettingsPopUp;
    [SerializeField] private TMP_InputField _inputFieldOutputName;
    [SerializeField] private TMP_Dropdown _dropdownMode;
    [SerializeField] private NdiResources _resources;

    // ================ HOLDER POUR NDI OUTPUT ================
    private ModuleUI _moduleUI;
    private NdiOutputData _ndiOutputData;

    public TMP_InputField _output_ndiName;

    // Sender NDI
    public NdiSender _ndiSender;
    private RenderTexture _outputTexture;
    public Texture2D _outputTexture_Mire;
    private Material _blitMaterial;

    private AudioListener _audiolistener;
    public Transform _mediaPlayersRoot;
    public BmdInputUI _bmdInputUI;

    int _widthSender;
    int _heightSender;


    // ==================== AWAKE METHOD ====================
    private void Awake()
    {

    }

    // ==================== START METHOD ====================
    private void Start()
    {
        // Listeners are wired only when the popup, the settings button and the toggle are all
        // assigned.
        if (_ndiOutputSettingsPopUp == null || _buttonSettings == null || _toggleOutputEnable == null)
        {
            Debug.LogError("Les références des objets UI ne sont pas configurées.");
            return;
        }
       
        _buttonSettings.onClick.AddListener(() => _ndiOutputSettingsPopUp.gameObject.SetActive(true));
        _toggleOutputEnable.onValueChanged.AddListener(SetOutputEnable);
        _inputFieldOutputName.onValueChanged.AddListener(SetOutputName);
        _dropdownMode.onValueChanged.AddListener(SelectMode);
    }

    //  ==================== INITIALIZE NDI OUTPUT ====================
    public void Initialize(ModuleUI moduleUI)
    {
        if (moduleUI == null)
        {
            Debug.LogError("ModuleUI est null lors de l'initialisation.");
            return;
        }

        _moduleUI = moduleUI;

        // For a media-player module the sender goes on the child named "AVPROMediaPlayer 1", and a
        // missing child ends initialization.
        if (_moduleUI.ModuleData.Type.Name == ModuleData.ModuleTypeList.ModuleTypeNames.MediaPlayerRenderHeads)
        {
            GameObject mediaPlayer1 = _mediaPlayersRoot?.Find("AVPROMediaPlayer 1")?.gameObject;

            if (mediaPlayer1 == null)
            {
                Debug.LogError("AVPROMediaPlayer 1 introuvable dans MediaPlayersRoot.");
                return;
            }

            _ndiSender = mediaPlayer1.AddComponent<NdiSender>();
        }

        if (_bmdInputUI != null)
        {
            // When _bmdInputUI is set, this sender takes _ndiSender's place even if a media-player
            // sender was just created. A missing holder leaves _ndiSender null, which the next
            // check rejects.
            _ndiSender = _bmdInputUI._deckLinkHolder?.AddComponent<NdiSender>();
        }

        if (_ndiSender == null)
        {
            Debug.LogError("Échec de la création du NdiSender.");
            return;
        }

        _ndiSender.SetResources(_resources);
        _ndiOutputData = _moduleUI.ModuleData.NdiOutput;

        // Charger les paramètres
        LoadSettings();

        // The stream name is the saved output name, a space and the module index, so "Out" with
        // index 2 gives "Out 2".
        _ndiSender.ndiName = _ndiOutputData.OutputName + " " + _moduleUI._modulIndex;

        // Configurer la sortie
        SetOutputMode();
        UpdateSource();
        // The saved flag applies only briefly. The next call forces output on and ticks the
        // toggle, and ticking it also calls SetOutputEnable when the saved flag was off.
        _ndiSender.enabled = _ndiOutputData.Enable;

        // Activer manuellement les sorties
        SetOutputEnableOnStart(true); // Force l'activation
        _toggleOutputEnable.isOn = true; // Coche le toggle pour refléter l'état

        // Lancer la mise à jour des infos
        StartCoroutine(UpdateInfo());
    }

    // ==================== CHARGEMENT/SAUVEGARDE NDI OUTPUT SETTINGS ====================
    private void LoadSettings()
    {
        _inputFieldOutputName.SetTextWithoutNotify(_ndiOutputData.OutputName);

        _dropdownMode.ClearOptions();
        _dropdownMode.AddOptions(VideoStandards.VideoStandardNameList);
        // Selects the entry whose name equals the saved standard's ToString() result.
        _dropdownMode.SetValueWithoutNotify(VideoStandards.VideoStandardNameList.IndexOf(_ndiOutputData.VideoStandard.ToString()));
        _toggleOutputEnable.SetIsOnWithoutNotify(_ndiOutputData.Enable);
    }

    // ==================== SETTINGS METHODS ====================
    private void SetOutputName(string name)
    {
        _ndiOutputData.OutputName = name;
        // A typed name is sent as at load, with the module index appended.
        _ndiSender.ndiName = _ndiOutputData.OutputName + " " + _moduleUI._modulIndex;
    }

    private void SelectMode(int modeIndex)
    {
        // The dropdown options come from VideoStandardNameList but the index picks from
        // VideoStandardList, so the two lists must be in the same order.
        _ndiOutputData.VideoStandard = VideoStandards.VideoStandardList[modeIndex];

        _widthSender = VideoStandards.VideoStandardList[modeIndex].Width;
        _heightSender = VideoStandards.VideoStandardList[modeIndex].Height;

        SetOutputMode();
    }

    private void SetOutputMode()
    {
        _ndiSender.captureMethod = CaptureMethod.Texture;

        // Trouver le champ correspondant dans la classe FrameRates
        float targetFramerate = _ndiOutputData.VideoStandard.Framerate;

        // Reflection collects every public static FrameRateData field of NdiSender.FrameRates by
        // name. The loop assigns each field whose FrameRate exactly equals the standard's frame
        // rate, so with several matches the last one assigned is kept. With no match the sender's
        // rate stays unchanged.
        var frameRatesFields = typeof(NdiSender.FrameRates)
            .GetFields(BindingFlags.Public | BindingFlags.Static)
            .Where(f => f.FieldType == typeof(NdiSender.FrameRates.FrameRateData))
            .ToDictionary(f => f.Name, f => (NdiSender.FrameRates.FrameRateData)f.GetValue(null));

        foreach (var field in frameRatesFields)
        {
            if (field.Value.FrameRate == targetFramerate)
            {
                _ndiSender.FrameRate = (NdiSender.FrameRates.FrameRateData)typeof(NdiSender.FrameRates)
                    .GetField(field.Key)
                    .GetValue(null);
            }
        }

        UpdateSource();
    }

    // ==================== OUTPUT TEXTURE ====================
    public void UpdateSource()
    {
        // A texture is built only when the module has a picture and output is enabled. Update
        // later resizes it to the aspect-fitted size.
        if (_moduleUI.ModuleData.ModuleUI.Texture != null && _ndiOutputData?.Enable == true)
        {
            // Créer ou réinitialiser la texture de sortie
            if (_outputTexture == null || _outputTexture.width != _widthSender || _outputTexture.height != _heightSender)
            {
                _outputTexture?.Release();
                _outputTexture = new RenderTexture(_ndiOutputData.VideoStandard.Width, _ndiOutputData.VideoStandard.Height, 0);
            }

            // Assigner la texture au sender
            _ndiSender.sourceTexture = _outputTexture;
        }
    }

    // ==================== ENABLE NDI OUTPUTS ====================
    private void SetOutputEnableOnStart(bool enable)
    {
        _ndiOutputData.Enable = enable;
        _ndiSender.enabled = enable;

        // While output is disabled, the sender is pointed at the _outputTexture_Mire image instead
        // of the live texture.
        if (!_ndiOutputData.Enable) _ndiSender.sourceTexture = _outputTexture_Mire;

        if (enable)
        {
            UpdateSource();
        }
    }

    private void SetOutputEnable(bool enable)
    {
        _ndiOutputData.Enable = enable;
        // This toggle handler performs the same steps as SetOutputEnableOnStart.
        _ndiSender.enabled = enable;

        if (!_ndiOutputData.Enable) _ndiSender.sourceTexture = _outputTexture_Mire;

        if (enable)
        {
            UpdateSource();
        }
    }

    // ==================== UPDATE METHOD ====================
    private void Update()
    {
        // Sécurité : vérifie si les composants sont valides
        if (_ndiOutputData == null || _moduleUI?.ModuleData?.ModuleUI?.Texture == null)
        {
            return;
        }

        Texture currentTexture = _moduleUI.ModuleData.ModuleUI.Texture;

        // Ratio de la texture actuelle
        float sourceRatio = (float)currentTexture.width / (float)currentTexture.height;

        // Ratio cible fixe (16:9)
        float targetRatio = 16f / 9f;

        // Calcul des dimensions cibles pour respecter le ratio 16:9
        int targetWidth = _ndiOutputData.VideoStandard.Width;
        // Width starts at the standard's width and height follows the source ratio. For example, a
        // 1440x1080 source (ratio 1.333) into 1920x1080 first gives height 1440, which is too
        // tall, so height is clamped to 1080 and width becomes 1440. A 3840x1600 source gives
        // 1920x800.
        int targetHeight = Mathf.RoundToInt(targetWidth / sourceRatio);

        // Limiter la hauteur pour ne pas dépasser la hauteur maximale
        if (targetHeight > _ndiOutputData.VideoStandard.Height)
        {
            targetHeight = _ndiOutputData.VideoStandard.Height;
            targetWidth = Mathf.RoundToInt(targetHeight * sourceRatio); // Réajuste la largeur en conservant le ratio
        }

        // Met à jour ou initialise la texture de sortie
        UpdateOutputTexture(targetWidth, targetHeight);

        // Calculer les ratios pour l'étirement et appliquer la texture
        ApplyTextureScalingAndBlit(currentTexture, sourceRatio, targetRatio);
    }

    // ==================== FUNCTIONS ====================
    private void UpdateOutputTexture(int targetWidth, int targetHeight)
    {
        // The texture is recreated only when the size changes, so a steady source reuses one
        // texture across frames.
        if (_outputTexture != null && _outputTexture.width == targetWidth && _outputTexture.height == targetHeight)
        {
            return;
        }

        if (_outputTexture != null)
        {
            _outputTexture.Release();
            _outputTexture = null;
        }

        _outputTexture = new RenderTexture(targetWidth, targetHeight, 0)
        {
            enableRandomWrite = false,
            useMipMap = false,
            wrapMode = TextureWrapMode.Clamp
        };

        // The sender has to be pointed at the new texture because the one it held has just been
        // released.
        _ndiSender.sourceTexture = _outputTexture;

        Debug.Log($"Output texture updated: {targetWidth}x{targetHeight}");
    }

    private void ApplyTextureScalingAndBlit(Texture currentTexture, float sourceRatio, float targetRatio)
    {
        if (_blitMaterial != null)
        {
            // This runs only with a blit material. The scale and offset written to _MainTex_ST
            // scale the UVs around the centre. For example, a source ratio of 2.4 against 16:9
            // gives widthScale 1.35 and x offset -0.175, so u runs from -0.175 to 1.175.
            float widthScale = (targetRatio > sourceRatio) ? 1.0f : (sourceRatio / targetRatio);
            float heightScale = (targetRatio > sourceRatio) ? (targetRatio / sourceRatio) : 1.0f;

            _blitMaterial.SetVector("_MainTex_ST", new Vector4(widthScale, heightScale, (1f - widthScale) / 2f, (1f - heightScale) / 2f));
            Graphics.Blit(currentTexture, _outputTexture, _blitMaterial);
        }
        else
        {
            // Without a material the whole source is stretched to the output size.
            Graphics.Blit(currentTexture, _outputTexture);
        }
    }

    private IEnumerator UpdateInfo()
    {
        while (true)
        {
            if (_moduleUI?.ModuleData?.ModuleUI?.Texture != null)
            {
                // The size shown is the sender's current source texture, which is the
                // aspect-fitted size once Update has run.
                if (_ndiOutputData.Enable && _ndiSender != null)
                {
                    _textOutputInfo.text = _ndiSender.ndiName + "\n" + _ndiSender.sourceTexture.width.ToString() + "x" + _ndiSender.sourceTexture.height.ToString();
                }
                else
                {
                    _textOutputInfo.text = "Off";
                }
            }
            // The loop has no exit and runs until the component or its game object stops it.
            yield return new WaitForSeconds(1.0f);
        }
    }
}

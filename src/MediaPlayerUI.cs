/*
 * Connects a video player's transport buttons, scrub bars and playlist editor to a
 * MediaPlayerBase. MediaPlayerBase is the abstract player nested below, and it derives from this
 * same component. Start sends control events into the player, and the public Set methods push
 * playback state back with WithoutNotify calls so a display update does not loop back into a seek
 * or a Play. The player keeps its shared state in MediaPlayerData (PlayList, ClipSelected,
 * ClipPlaying, durations) and rebuilds the playlist rows through UpdatePlaylist after its edits.
 * Playback itself (Play, Pause, Stop, LoadClip, SetClipPosition) is left as empty virtual methods
 * for a subclass, while the base maps playlist times to clips and offsets within them.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using TMPro;
using TriLibCore;
using TriLibCore.SFB;
using UnityEngine;
using UnityEngine.UI;
using VideoRack;
using VideoUtilities;
using XmlUtilities;

/// <summary>
/// Besides the scene-assigned controls, the only state of its own is the MediaPlayer reference, the
/// scrub position and the two render textures. Because MediaPlayerBase inherits these fields, a
/// player uses the control references set on its own component. Those match the ones wired in Start
/// only when both point at the same scene controls.
/// </summary>
public class MediaPlayerUI : MonoBehaviour
{
    #region SerializeField

    [SerializeField]
    private Toggle _togglePlay = null;
    [SerializeField]
    private Toggle _togglePause = null;
    [SerializeField]
    private Button _buttonRewind = null;
    [SerializeField]
    private Toggle _toggleStop = null;
    [SerializeField]
    private Button _buttonPrevious = null;
    [SerializeField]
    private Button _buttonNext = null;
    [SerializeField]
    private Toggle _toggleFastBackward = null;
    [SerializeField]
    private Toggle _toggleFastForward = null;
    [SerializeField]
    private Button _buttonAdd = null;
    [SerializeField]
    private Button _buttonDuplicate = null;
    [SerializeField]
    private Button _buttonRemove = null;
    [SerializeField]
    private Button _buttonMoveUp = null;
    [SerializeField]
    private Button _buttonMoveDown = null;
    [SerializeField]
    private Button _buttonSetAllClipsEndChain = null;
    [SerializeField]
    private Button _buttonSetAllClipsEndHold = null;    
    [SerializeField]
    private Button _buttonNew = null;
    [SerializeField]
    private Button _buttonLoadPlaylist = null;
    [SerializeField]
    private Button _buttonOpenSavePlaylistPopUp = null;
    [SerializeField]
    private GameObject _savePlaylistPopUp = null;
    [SerializeField]
    private TMP_InputField _inputFieldPlaylistName = null;
    [SerializeField]
    private Button _buttonBrowsePlaylistPath = null;
    [SerializeField]
    private TMP_Text _textPlaylistPath = null;
    [SerializeField]
    private Button _buttonSavePlaylist = null;    
    [SerializeField]
    private Scrollbar _scrollbarClipPosition = null;
    [SerializeField]
    private TMP_Text _textClipPosition = null;
    [SerializeField]
    private TMP_Text _textClipRemain = null;
    [SerializeField]
    private Scrollbar _scrollbarPlaylistPosition = null;
    [SerializeField]
    private TMP_Text _textPlaylistPosition = null;
    [SerializeField]
    private TMP_Text _textPlaylistRemain = null;
    [SerializeField]
    private Button _buttonSettings = null;    
    [SerializeField]
    private TMP_Text _textClipInfo = null;
    [SerializeField]
    public MediaPlayerClipEditorUI ClipEditor = null;
    [SerializeField]
    private MediaPlayerSettingsUI _mediaPlayerSettings = null;
    [SerializeField]
    private Transform _transformPlayList = null;
    [SerializeField]
    private ToggleGroup _toggleGroupClips = null;
    [SerializeField]
    private Toggle _toggleCueMode = null;
    [SerializeField]
    private Toggle _togglePlaylistLoop = null;
    /// <summary>
    /// Start turns several of this object's methods directly into listeners, so it has to be
    /// assigned before Start runs; the lambdas look it up only when a control fires.
    /// </summary>
    [SerializeField]
    public MediaPlayerUI.MediaPlayerBase MediaPlayer = null;

    #endregion

    #region Variables
    private GameObject _loadedGameObject = null;

    [SerializeField]
    private Button _loadModelButton = null;

    [SerializeField]
    private Text _progressText = null;

    private AssetLoaderOptions _assetLoaderOptions = null;

    /// <summary>
    /// Last playlist time in seconds asked through the playlist scrollbar, written by ScrubPlaylist
    /// as ratio times PlaylistDuration.
    /// </summary>
    public float position = 0.0f;

    public RenderTexture TexturePrevious { get; set; }
    public RenderTexture TextureNext { get; set; }

    #endregion Variables
    private void Start()
    {
        // media player
        _togglePlay.onValueChanged.AddListener((value) => { if (value) MediaPlayer.Play(); });
        _togglePause.onValueChanged.AddListener((value) => { if (value) MediaPlayer.Pause(); });
        _buttonPrevious.onClick.AddListener(MediaPlayer.Previous);
        _buttonNext.onClick.AddListener(MediaPlayer.Next);
        // Scrollbar values arrive as 0 to 1 ratios; ScrubClip and ScrubPlaylist turn them into
        // seconds.
        _scrollbarClipPosition.onValueChanged.AddListener(MediaPlayer.ScrubClip);
        _scrollbarPlaylistPosition.onValueChanged.AddListener(MediaPlayer.ScrubPlaylist);
        _buttonRewind.onClick.AddListener(MediaPlayer.Rewind);
        _toggleStop.onValueChanged.AddListener((value) => { if (value) MediaPlayer.Stop(); });
        _toggleFastBackward.onValueChanged.AddListener((value) => { if (value) MediaPlayer.FastBackward(); });
        _toggleFastForward.onValueChanged.AddListener((value) => { if (value) MediaPlayer.FastForward(); });


        // playlist editor
        _buttonAdd.onClick.AddListener(MediaPlayer.OpenFileBrowser);
        _buttonDuplicate.onClick.AddListener(MediaPlayer.Duplicate);
        _buttonRemove.onClick.AddListener(MediaPlayer.Remove);
        _buttonMoveUp.onClick.AddListener(MediaPlayer.MoveUp);
        _buttonMoveDown.onClick.AddListener(MediaPlayer.MoveDown);
        _buttonSetAllClipsEndChain.onClick.AddListener(MediaPlayer.SetAllClipEndModeToChain);
        _buttonSetAllClipsEndHold.onClick.AddListener(MediaPlayer.SetAllClipEndModeToHold);
        _buttonNew.onClick.AddListener(MediaPlayer.NewPlaylist);
        _buttonLoadPlaylist.onClick.AddListener(() => { MediaPlayer.OpenPlayListBrowser(); });
        _buttonOpenSavePlaylistPopUp.onClick.AddListener(() => { _savePlaylistPopUp.SetActive(true); }); 
        _buttonSavePlaylist.onClick.AddListener(MediaPlayer.SavePlaylist);
        _buttonBrowsePlaylistPath.onClick.AddListener(() => { MediaPlayer.OpenPlaylistDirectoryBrowser(); });

        // Opens the settings panel referenced by the player object, not this component's own
        // _mediaPlayerSettings field.
        _buttonSettings.onClick.AddListener(() => { MediaPlayer._mediaPlayerSettings.gameObject.SetActive(true); });

        // The cue and loop toggles write straight into the shared data; UpdateUI sets them back
        // from that data without notifying, so showing loaded data does not write it again.
        _toggleCueMode.onValueChanged.AddListener((value) => { MediaPlayer.MediaPlayerData.CueMode = value; });
        _togglePlaylistLoop.onValueChanged.AddListener((value) => { MediaPlayer.MediaPlayerData.PlaylistLoop = value;});


        // Two 1920 by 1080 render textures with no depth buffer, made each time Start runs and
        // exposed through the public properties.
        TexturePrevious = new RenderTexture(1920, 1080, 0);
        TextureNext = new RenderTexture(1920, 1080, 0);   
    }

     
    /// <summary>
    /// These setters only change what is shown; any time formatting of the text is done by the
    /// caller.
    /// </summary>
    public void SetTextinfo(string text)
    {
        _textClipInfo.text = text;
    }

    public void SetTextClipPosition(string text)
    {
        _textClipPosition.text = text;
    }

    public void SetTextClipRemain(string text)
    {
        _textClipRemain.text = text;
    }

    /// <summary>
    /// WithoutNotify keeps a position update coming from playback from calling ScrubClip and
    /// seeking the clip to where it already is.
    /// </summary>
    public void SetScrollbarClipPosition(float position)
    {
        _scrollbarClipPosition.SetValueWithoutNotify(position);
    }

    public void SetTextPlaylistPosition(string text)
    {
        _textPlaylistPosition.text = text;
    }

    public void SetTextPlaylistRemain(string text)
    {
        _textPlaylistRemain.text = text;
    }

    /// <summary>
    /// Set without notify like the clip bar, so ScrubPlaylist is not called back.
    /// </summary>
    public void SetScrollbarPlaylistPosition(float position)
    {
        _scrollbarPlaylistPosition.SetValueWithoutNotify(position);
    }

    /// <summary>
    /// The toggle states below are changed without notify, so reflecting the player state does not
    /// call Play, Pause or Stop through the listeners.
    /// </summary>
    public void SetTogglePlayIsOn(bool value)
    {
        _togglePlay.SetIsOnWithoutNotify(value);
    }

    public void SetTogglePauseIsOn(bool value)
    {
        _togglePause.SetIsOnWithoutNotify(value);
    }

    public void SetToggleStopIsOn(bool value)
    {
        _toggleStop.SetIsOnWithoutNotify(value);
    }

    #region Nested classes
    /// <summary>
    /// As a MediaPlayerUI itself, the player reaches the control fields directly, which UpdateUI,
    /// EnableTransport and the event handler use. Playlist editing, loading, saving and position
    /// mapping are done here; the transport methods are empty virtuals, so with no override the
    /// transport buttons change nothing.
    /// </summary>
    public abstract class MediaPlayerBase : MediaPlayerUI
    {
        #region Properties
        public ModuleUI _moduleUI = null;
        public MediaPlayerPlaylistTotalUI _playlistTotal = null;
        public bool _mediaParsed = false;
        public bool _clipLoaded = false;
        public bool _clipEnd = false;
        /// <summary>
        /// Set on each ClipSelectedChanged event in OnMediaPlayerDataEvent; nothing in this class
        /// clears it.
        /// </summary>
        public bool _clipSelectedChanged;
        public bool _loadMediaDialogOpen = false;
        public int _playerOnAir = 0;
        public int _playerNext = 1;
        public int _playerPrevious = 2;
        public ClipData ClipBefore { get; set; }
        public ClipData NextClip { get; set; }
        public float _lastTime = 0f;
        [HideInInspector]
        public MediaPlayerData MediaPlayerData { get; set; }
        /// <summary>
        /// True only while ScrubClip's SetClipPosition call runs, so an override can read it to
        /// tell a scrub from other seeks.
        /// </summary>
        public bool _scrubbingClip = false;
        public bool _scrubbingPlaylist;
        /// <summary>
        /// Clip position asked by a playlist seek into a clip not loaded yet, set once it is loaded;
        /// -1 when none.
        /// </summary>
        public float _clipPositionOnLoad = -1f;

        #endregion Properties
        #region Methods
        public virtual void Initialize(ModuleUI moduleUI)
        {
        }

        /// <summary>
        /// Copies the data into the cue, loop, name and path controls; the toggles and input field
        /// are set without notify so their listeners do not write the same values back.
        /// MediaPlayerData has to be assigned first.
        /// </summary>
        public void UpdateUI()
        {
            _toggleCueMode.SetIsOnWithoutNotify(MediaPlayerData.CueMode);
            _togglePlaylistLoop.SetIsOnWithoutNotify(MediaPlayerData.PlaylistLoop);
            _inputFieldPlaylistName.SetTextWithoutNotify(MediaPlayerData.LastPlaylistName);
            _textPlaylistPath.SetText(MediaPlayerData.LastPlaylistPath);
        }

        /// <summary>
        /// Every clip gets the same end mode, then the rows are rebuilt so they show it; an empty
        /// list just rebuilds.
        /// </summary>
        public void SetAllClipEndModeToChain()
        {
            MediaPlayerData.PlayList.ForEach((clip) => { clip.EndMode = ClipData.EndModes.Chain; });
            UpdatePlaylist();
        }

        public void SetAllClipEndModeToHold()
        {
            MediaPlayerData.PlayList.ForEach((clip) => { clip.EndMode = ClipData.EndModes.Hold; });
            UpdatePlaylist();
        }

        /// <summary>
        /// Covers the eight transport controls but not the two scrollbars; UpdatePlaylist enables
        /// them exactly when the list holds at least one clip.
        /// </summary>
        public void EnableTransport(bool enable)
        {
            _togglePlay.interactable = enable;
            _togglePause.interactable = enable;
            _buttonRewind.interactable = enable;
            _toggleStop.interactable = enable;
            _buttonPrevious.interactable = enable;
            _buttonNext.interactable = enable;
            _toggleFastBackward.interactable = enable;
            _toggleFastForward.interactable = enable;
        }

        /// <summary>
        /// Called by AutoCueNext right after ClipPlaying has been moved to the next clip, so an
        /// override loads ClipPlaying.
        /// </summary>
        public virtual void LoadClip()
        {

        }

        /// <summary>
        /// Coroutine, so it runs only through StartCoroutine. It waits PlaylistAutoCueNextDelay
        /// seconds, then, in cue mode, makes the clip after ClipPlaying the playing one and calls
        /// LoadClip. It does not wrap: with three clips and ClipPlaying at index 2, nextIndex is 3,
        /// which is not below 3, so only the end is logged even when PlaylistLoop is on.
        /// </summary>
        public IEnumerator AutoCueNext()
        {
            Debug.Log("Auto Cue Next");

            // Vérifiez que PlayList est bien initialisée
            if (MediaPlayerData.PlayList == null || MediaPlayerData.PlayList.Count == 0)
            {
                Debug.LogError("PlayList est vide ou non initialisée.");
                yield break;
            }

            // The empty-list check runs before this wait while CueMode is read after it, so
            // turning cue mode off during the delay stops the advance.
            yield return new WaitForSeconds(MediaPlayerData.PlaylistAutoCueNextDelay);

            if (MediaPlayerData.CueMode)
            {
                // Rechercher l'index du ClipPlaying dans PlayList
                int index = MediaPlayerData.PlayList.IndexOf(MediaPlayerData.ClipPlaying);

                if (index >= 0)
                {
                    // Example: ClipPlaying at index 0 of a four-clip list gives nextIndex 1, which
                    // becomes ClipPlaying.
                    int nextIndex = index + 1; // Incrémente l'index de 1
                    Debug.Log("Auto Cue Next in " + nextIndex);

                    // Vérifiez si le nextIndex est dans les limites de PlayList
                    if (nextIndex < MediaPlayerData.PlayList.Count)
                    {
                        MediaPlayerData.ClipPlaying = MediaPlayerData.PlayList[nextIndex];
                        LoadClip();
                    }
                    else
                    {
                        Debug.Log("Fin de la PlayList atteinte.");
                    }
                }
                else
                {
                    Debug.LogError("ClipPlaying n'existe pas dans la PlayList.");
                }
            }
            else
            {
                Debug.Log("CueMode est désactivé.");
            }
        }
        #endregion
        #region Playlist
        public void NewPlaylist()
        {
            // A list cleared while it plays is stopped first: Stop needs the clips still there.
            Stop();
            MediaPlayerData.PlayList.Clear();
            UpdatePlaylist();
        }

        /// <summary>
        /// Opens in the last playlist folder, or the Desktop when none is stored, showing only the
        /// playlist extension and allowing a single file. The chosen file goes to
        /// OnFilesSelectedPlayList.
        /// </summary>
        public void OpenPlayListBrowser()
        {
            string title = "Select Playlist File";
            string directory = MediaPlayerData.LastPlaylistPath;

            if (string.IsNullOrEmpty(directory))
            {
                // Set to your desktop by default
                directory = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
            }

            var extensions = new[]
            {
            new ExtensionFilter("Playlist Files", "vvbplst")
        };

            // Open the file panel asynchronously
            StandaloneFileBrowser.OpenFilePanelAsync(title, directory, extensions, false, OnFilesSelectedPlayList);
        }

        /// <summary>
        /// Only a null result is treated as a cancel, and only the first item is used. Backslashes
        /// become forward slashes, keeping a leading double backslash, so C:\Lists\a.vvbplst
        /// becomes C:/Lists/a.vvbplst. The folder and the file name, extension included, are stored
        /// as the last playlist path and name before the XML is read into PlayList.
        /// </summary>
        private void OnFilesSelectedPlayList(IList<ItemWithStream> files)
        {
            if (files == null)
            {
                Debug.LogWarning("No file selected.");
                return;
            }

            // Get the file path from the selected file
            string filePath = files[0].Name;
            // The path label is set to the selected file's directory, as LastPlaylistPath below:
            // Save reads it as the folder.
            _textPlaylistPath.text = System.IO.Path.GetDirectoryName(filePath);

            // Normalize UNC path by handling the double backslashes at the beginning
            if (filePath.StartsWith(@"\\"))
            {
                // Keep the UNC prefix and replace the remaining backslashes with forward slashes
                filePath = @"\\" + filePath.Substring(2).Replace("\\", "/");
            }
            else
            {
                // Normal path, just replace backslashes with forward slashes
                filePath = filePath.Replace("\\", "/");
            }

            // Extract the directory path
            string path = System.IO.Path.GetDirectoryName(filePath);

            // Extract the file name (with extension)
            string fileName = System.IO.Path.GetFileName(filePath);

            // Debug to confirm the results
            Debug.Log("Path: " + path);
            Debug.Log("Filename: " + fileName);

            // Update the player data with the last playlist path and name
            MediaPlayerData.LastPlaylistPath = path;
            MediaPlayerData.LastPlaylistName = fileName;

            // Load the playlist from the selected file
            try
            {
                // Deserialize replaces the list object instead of refilling it. A failure is only
                // logged, leaving the previous list in place while the path, name and path label
                // set above keep their new values.
                MediaPlayerData.PlayList = XmlFileOperation.Deserialize<List<ClipData>>(filePath);
                // The new list's first clip is selected, so Play starts it rather than a clip of
                // the old list.
                MediaPlayerData.ClipSelected = MediaPlayerData.PlayList.FirstOrDefault();
                UpdatePlaylist();
            }
            catch (Exception ex)
            {
                Debug.LogError("Error loading playlist: " + ex.Message);
            }
        }

        /// <summary>
        /// Picks a folder for saving; OnFolderSelected writes it only to the path label, which
        /// SavePlaylist then reads, and MediaPlayerData is updated only on save.
        /// </summary>
        public void OpenPlaylistDirectoryBrowser()
        {
            string title = "Select Playlist Directory";
            string directory = MediaPlayerData.LastPlaylistPath;

            if (string.IsNullOrEmpty(directory))
            {
                // Définir sur le bureau par défaut
                directory = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
            }

            // Ouvrir un dialogue asynchrone pour sélectionner un dossier
            StandaloneFileBrowser.OpenFolderPanelAsync(title, directory, false, OnFolderSelected);
        }

        private void OnFolderSelected(IList<ItemWithStream> files)
        {
            // A cancelled dialog returns nothing and leaves the path as it was.
            if (files == null || files.Count == 0)
            {
                return;
            }

            // Récupérer le chemin du dossier sélectionné
            string path = files[0].Name;
            _textPlaylistPath.text = path;
        }

        /// <summary>
        /// The file is the path label's folder joined with the name field plus
        /// PlaylistFileExtension, so folder D:/Lists and name Show give D:/Lists/Show followed by
        /// that extension. The last path and name are stored and the pop-up is closed only after
        /// Serialize returns, so an exception from it leaves both as they were.
        /// </summary>
        public void SavePlaylist()
        {
            string destinationPath = System.IO.Path.Combine(_textPlaylistPath.text, _inputFieldPlaylistName.text + MediaPlayerData.PlaylistFileExtension);
            XmlFileOperation.Serialize(MediaPlayerData.PlayList, destinationPath, true);
            MediaPlayerData.LastPlaylistPath = _textPlaylistPath.text;
            MediaPlayerData.LastPlaylistName = _inputFieldPlaylistName.text;
            _savePlaylistPopUp.SetActive(false);
        }
        #endregion

        #region Playlist Editor
        /// <summary>
        /// Starts in the user's Videos folder with five video filters and a single selection; the
        /// chosen file goes through OnFilesSelected to AddMedia.
        /// </summary>
        public void OpenFileBrowser()
        {

            string title = "Select file";

            var extensions = new[] {
               new ExtensionFilter("Mpeg", "mp4"),
               new ExtensionFilter("Mpeg", "mpg"),
               new ExtensionFilter("Quicktime", "mov"),
               new ExtensionFilter("Windows media", "avi"),
               new ExtensionFilter("Matroska", "mkv")
            };

            string directory = Environment.GetFolderPath(Environment.SpecialFolder.MyVideos);

            // Open the file panel asynchronously
            StandaloneFileBrowser.OpenFilePanelAsync(title, directory, extensions, false, OnFilesSelected);

        }

        private void OnFilesSelected(IList<ItemWithStream> files)
        {
            // A cancelled dialog returns nothing and adds nothing.
            if (files == null || files.Count == 0)
            {
                return;
            }

            Debug.Log(" fichier path " + files[0].Name);
            AddMedia(files[0].Name);
        }

        /// <summary>
        /// Builds a MediaData for a file on disk: the slash handling matches the playlist loader,
        /// then the folder and file name are split and the file is probed for duration, start time
        /// and video standard. The file is probed once here and again inside AddClip through
        /// UpdateMediaInfo. LastClipPath keeps the folder.
        /// </summary>
        public void AddMedia(string filepath)
        {
            Debug.Log(" fichier path " + filepath);

            // Normalize UNC path by handling the double backslashes at the beginning
            if (filepath.StartsWith(@"\\"))
            {
                // Keep the UNC prefix and replace the remaining backslashes with forward slashes
                filepath = @"\\" + filepath.Substring(2).Replace("\\", "/");
            }
            else
            {
                // Normal path, just replace backslashes with forward slashes
                filepath = filepath.Replace("\\", "/");
            }

            // Extract the directory path
            string path = System.IO.Path.GetDirectoryName(filepath);

            // Extract the file name (with extension)
            string fileName = System.IO.Path.GetFileName(filepath);

            MediaData media = new MediaData();
            media.Path = path;
            media.Filename = fileName;
            MediaInfo mediaInfo = ffmpegUtilities.GetMediaInfo(filepath);
            media.Duration = mediaInfo.Duration;
            media.StartTime = mediaInfo.StartTime;
            media.VideoStandard = mediaInfo.VideoStandard;
            // -1 marks media not taken from the media library; ImportEditList skips clips whose
            // index is outside the library, this one included.
            media.MediaLibraryIndex = -1;

            AddClip(media);

            MediaPlayerData.LastClipPath = path;
        }

        /// <summary>
        /// Creates a clip covering the whole media and appends it to the end of the list. The name
        /// is the file name without its extension, and the rows are rebuilt afterwards.
        /// </summary>
        public void AddClip(MediaData media)
        {
            ClipData clipData = new ClipData();

            // Assign a unique Id to the new clip
            int newId = 0; // Default Id if the playlist is empty
            // The Id is one above the highest present, so Ids 0, 3 and 4 give 5; an empty list
            // gives 0, and Ids below the maximum are not reused.
            if (MediaPlayerData.PlayList.Count > 0)
                newId = MediaPlayerData.PlayList.Max((clipToFind) => clipToFind.Id) + 1; // Find the max Id and increment by 1
            clipData.Id = newId;

            // Update and assign media and timing information
            UpdateMediaInfo(media);
            // UpdateMediaInfo above has already overwritten Duration, StartTime and VideoStandard
            // on this same MediaData object.
            clipData.Media = media;
            clipData.In = media.StartTime;
            // Example: StartTime 1.5 and Duration 60 give In 1.5 and Out 61.5, so the clip length
            // Out minus In is the full 60 seconds.
            clipData.Out = media.StartTime + media.Duration;

            // Set the clip name, extracting filename without extension
            clipData.Name = System.IO.Path.GetFileNameWithoutExtension(media.Filename);

            // Add the new clip to the playlist and update the view
            MediaPlayerData.PlayList.Add(clipData);
            UpdatePlaylist();
        }

        // Updates the media information based on file details
        private void UpdateMediaInfo(MediaData media)
        {
            // Retrieve media information
            VideoUtilities.MediaInfo mediaInfo = VideoUtilities.ffmpegUtilities.GetMediaInfo(
                System.IO.Path.Combine(media.Path, media.Filename));

            // Update duration, start time, and video standard based on retrieved information
            media.Duration = mediaInfo.Duration;
            media.StartTime = mediaInfo.StartTime;
            media.VideoStandard = mediaInfo.VideoStandard;
        }

        /// <summary>
        /// Each row is a prefab from Resources parented under the list. It is given this player and
        /// its clip, and joins the clip toggle group. The row of the selected clip is matched by Id
        /// and turned on without notify, so rebuilding does not fire the row's own toggle
        /// listeners.
        /// </summary>
        public void AddClipItemList(ClipData clip)
        {
            GameObject item = Instantiate(Resources.Load("Modules/MediaPlayerModulePlaylistItem"), _transformPlayList) as GameObject;
            item.GetComponent<MediaPlayerPlayListItemUI>().MediaPlayerUI = this;
            item.GetComponent<MediaPlayerPlayListItemUI>().Clip = clip;
            item.GetComponent<Toggle>().group = _toggleGroupClips;
            if (clip.Id == MediaPlayerData.ClipSelected?.Id)
                item.GetComponent<Toggle>().SetIsOnWithoutNotify(true);
        }
        #endregion Playlist Editor

        #region Playlist item buttons

        public void Duplicate()
        {
            if (MediaPlayerData.PlayList.Count > 0)
            {
                // The selected clip is matched by Id. The copy is inserted directly after it with
                // an Id one above the current maximum, so Ids stay unique. Nothing happens when no
                // listed clip is selected.
                ClipData clipData = MediaPlayerData.PlayList.Where((clip) => clip.Id == MediaPlayerData.ClipSelected?.Id).FirstOrDefault();
                if (clipData == null)
                    return;
                int index = MediaPlayerData.PlayList.IndexOf(clipData);

                ClipData duplicate = clipData.DeepCopy();
                // Example: Ids 0, 1, 2 with Id 1 selected at index 1 give a copy with Id 3
                // inserted at index 2.
                duplicate.Id = MediaPlayerData.PlayList.Max((clip) => clip.Id) + 1;
                MediaPlayerData.PlayList.Insert(index + 1, duplicate);

                UpdatePlaylist();
            }
        }

        /// <summary>
        /// Removes the selected clip, found by Id. The selection then jumps to the first clip, not
        /// to a neighbour, or becomes null when the list is empty; nothing changes when no listed
        /// clip is selected.
        /// </summary>
        public void Remove()
        {
            if (MediaPlayerData.PlayList.Count == 0)
                return;

            ClipData clipData = MediaPlayerData.PlayList.FirstOrDefault((clip) => clip.Id == MediaPlayerData.ClipSelected?.Id);

            if (clipData == null)
                return;

            MediaPlayerData.PlayList.Remove(clipData);

            if (MediaPlayerData.PlayList.Count > 0)
                MediaPlayerData.ClipSelected = MediaPlayerData.PlayList[0];
            else
                MediaPlayerData.ClipSelected = null;

            UpdatePlaylist();
        }

        public void MoveUp()
        {
            if (MediaPlayerData.PlayList.Count > 0)
            {
                ClipData clipData = MediaPlayerData.PlayList.Where((clip) => clip.Id == MediaPlayerData.ClipSelected?.Id).FirstOrDefault();
                int index = MediaPlayerData.PlayList.IndexOf(clipData);

                if (index > 0)
                {
                    // Example: [A, B, C] with B at index 1: Insert(0, B) gives [B, A, B, C], then
                    // RemoveAt(2) drops the old B, leaving [B, A, C]. The first clip (index 0) and
                    // an unselected clip (index -1) are left alone.
                    MediaPlayerData.PlayList.Insert(index - 1, MediaPlayerData.PlayList[index]);
                    MediaPlayerData.PlayList.RemoveAt(index + 1);

                    UpdatePlaylist();
                }
            }
        }

        public void MoveDown()
        {
            if (MediaPlayerData.PlayList.Count > 0)
            {
                ClipData clipData = MediaPlayerData.PlayList.Where((clip) => clip.Id == MediaPlayerData.ClipSelected?.Id).FirstOrDefault();
                int index = MediaPlayerData.PlayList.IndexOf(clipData);

                // Inserting at index + 2 puts the copy after the next clip while the original is
                // still at index, so the original is removed afterwards. No listed clip selected
                // (index -1) moves nothing.
                if (index >= 0 && index < MediaPlayerData.PlayList.Count - 1)
                {
                    // Example: [A, B, C] with A at index 0: Insert(2, A) gives [A, B, A, C], then
                    // RemoveAt(0) leaves [B, A, C]. The last clip is excluded by the bound above.
                    MediaPlayerData.PlayList.Insert(index + 2, MediaPlayerData.PlayList[index]);
                    MediaPlayerData.PlayList.RemoveAt(index);

                    UpdatePlaylist();
                }
            }
        }

        #endregion Playlist item buttons

        #region Playlist
        /// <summary>
        /// The steps run in this order: old rows are scheduled for removal, then rows are rebuilt
        /// while the durations are summed. The totals row is updated and moved below them, the
        /// transport is enabled for a non-empty list, and a lone clip is selected.
        /// </summary>
        public void UpdatePlaylist()
        {
            ClearPlaylistUI();
            UpdateMediaErrorsAndDurations();
            AddPlaylistSummary();
            UpdateTransportControls();
            SelectSingleClipAutomatically();
        }

        private void ClearPlaylistUI()
        {
            foreach (Transform child in _transformPlayList)
            {
                // Destroy takes effect at the end of the frame, so old rows are still children
                // while the new ones are added. The totals row is kept: AddPlaylistSummary reuses it.
                if (_playlistTotal == null || child != _playlistTotal.transform)
                    Destroy(child.gameObject);
            }
        }

        /// <summary>
        /// Walks the list once, marking clips whose file is missing, adding their rows and summing
        /// clip lengths into PlaylistDuration.
        /// </summary>
        private void UpdateMediaErrorsAndDurations()
        {
            float playlistDuration = 0;
            foreach (ClipData clip in MediaPlayerData.PlayList)
            {
                string path = System.IO.Path.Combine(clip.Media.Path, clip.Media.Filename);
                clip.MediaError = !System.IO.File.Exists(path);
                AddClipItemList(clip);
                // The playing clip starts where the clips before it end, which a playlist edit
                // may change.
                if (clip == MediaPlayerData.ClipPlaying)
                {
                    MediaPlayerData.clipPlayingStartPositionInPlaylist = playlistDuration;
                }
                // Example: lengths 10, 20 and 30 with the third clip playing store a start of 30
                // for it and a total of 60; a ClipPlaying not in the list keeps its old start.
                playlistDuration += (clip.Out - clip.In);
            }
            MediaPlayerData.PlaylistDuration = playlistDuration;
        }

        /// <summary>
        /// The totals row is created the first time the list holds more than one clip and is then
        /// kept and updated even if the list shrinks. It is moved last because the clip rows were
        /// added after it.
        /// </summary>
        private void AddPlaylistSummary()
        {
            if (MediaPlayerData.PlayList.Count > 1 && _playlistTotal == null)
            {
                GameObject item = Instantiate(Resources.Load("Modules/MediaPlayerModulePlaylistTotal"), _transformPlayList) as GameObject;
                _playlistTotal = item.GetComponent<MediaPlayerPlaylistTotalUI>();
            }

            if (_playlistTotal != null)
            {
                // The total is shown as timecode at a fixed 25 frames per second, whatever the
                // clips' own frame rates.
                _playlistTotal.UpdateTotals(Timecode.SecondsToTimecode(MediaPlayerData.PlaylistDuration, 25f));
                _playlistTotal.transform.SetAsLastSibling();
            }
        }

        private void UpdateTransportControls()
        {
            EnableTransport(MediaPlayerData.PlayList.Count > 0);
        }

        /// <summary>
        /// Only a list of exactly one clip forces the selection; longer lists keep whatever is
        /// selected.
        /// </summary>
        private void SelectSingleClipAutomatically()
        {
            if (MediaPlayerData.PlayList.Count == 1)
            {
                MediaPlayerData.ClipSelected = MediaPlayerData.PlayList[0];
            }
        }

        /// <summary>
        /// Replaces the playlist with copies of the given clips, selects the first one kept, or
        /// none, and rebuilds.
        /// </summary>
        public void ImportEditList(List<ClipData> clipList)
        {
            MediaPlayerData.PlayList.Clear();
            foreach (ClipData clip in clipList)
            {
                ClipData newClip = clip.DeepCopy();

                // Each copied clip is linked to the library's MediaData instance through
                // MediaLibraryIndex, not to its own copy. A clip whose index is outside the
                // library, such as the -1 used by file-added media, is skipped.
                if (clip.Media.MediaLibraryIndex < 0 || clip.Media.MediaLibraryIndex >= _moduleUI.MediaLibraryUI.MediaLibraryData.Medias.Count)
                {
                    continue;
                }
                MediaData mediaInLibrary = _moduleUI.MediaLibraryUI.MediaLibraryData.Medias[clip.Media.MediaLibraryIndex];
                // The library's MediaData is probed and updated in place, and clips sharing a
                // library index end up sharing that one object.
                UpdateMediaInfo(mediaInLibrary);
                newClip.Media = mediaInLibrary;
                MediaPlayerData.PlayList.Add(newClip);
            }

            MediaPlayerData.ClipSelected = MediaPlayerData.PlayList.FirstOrDefault();
            UpdatePlaylist();
        }

        #endregion Playlist

        #region Transport

        public virtual void Play()
        {

        }

        public virtual void Pause()
        {

        }

        public virtual void Stop()
        {

        }

        public virtual void Previous()
        {

        }

        public virtual void Next()
        {

        }

        public virtual void Rewind()
        {

        }

        public virtual void FastBackward()
        {

        }

        public virtual void FastForward()
        {

        }

        /// <summary>
        /// An unknown Id does nothing. For a match, the clip becomes both selected and playing, and
        /// _clipLoaded and ClipCued are reset, so Play treats it as a clip still to load.
        /// </summary>
        public void PlayClip(int clipId)
        {
            if (MediaPlayerData.PlayList.Count > 0)
            {

                int index = MediaPlayerData.PlayList.FindIndex(clip => clip.Id == clipId);
                if (index > -1)
                {
                    MediaPlayerData.ClipSelected = MediaPlayerData.PlayList[index];
                    MediaPlayerData.ClipPlaying = MediaPlayerData.PlayList[index];
                    _clipLoaded = false;
                    MediaPlayerData.ClipCued = false;
                    Play();
                }
            }
        }

        /// <summary>
        /// Seeks to one frame past the clip's In. SetPlaylistPosition matches the earlier clip at
        /// an exact boundary, so without the frame it would land at the end of the previous clip.
        /// Example: lengths 10 and 20, second clip at 25 fps, go to 10 + 0.04 = 10.04.
        /// </summary>
        public void GotoClipIn(int clipId)
        {
            if (MediaPlayerData.PlayList.Count > 0)
            {


                ClipData clipToLocateIn = MediaPlayerData.PlayList.Find(clip => clip.Id == clipId);

                int indexOfClip = MediaPlayerData.PlayList.IndexOf(clipToLocateIn);

                float positionToGo = 0;

                for (int i = 0; i < indexOfClip; i++)
                {
                    positionToGo += MediaPlayerData.PlayList[i].Out - MediaPlayerData.PlayList[i].In;
                }

                SetPlaylistPosition(positionToGo + 1f / MediaPlayerData.PlayList[indexOfClip].Media.VideoStandard.Framerate);
            }
        }

        /// <summary>
        /// Seeks to one frame before the clip's end on the playlist timeline. Example: lengths 10
        /// and 20, second clip at 25 fps: 10 + 20 - 0.04 = 29.96.
        /// </summary>
        public void GotoClipOut(int clipId)
        {
            if (MediaPlayerData.PlayList.Count > 0)
            {
                ClipData clipToLocateOut = MediaPlayerData.PlayList.Find(clip => clip.Id == clipId);

                int indexOfClip = MediaPlayerData.PlayList.IndexOf(clipToLocateOut);

                float positionToGo = 0;

                for (int i = 0; i < indexOfClip; i++)
                {
                    positionToGo += MediaPlayerData.PlayList[i].Out - MediaPlayerData.PlayList[i].In;
                }

                SetPlaylistPosition(positionToGo + MediaPlayerData.PlayList[indexOfClip].Out - MediaPlayerData.PlayList[indexOfClip].In - 1f / MediaPlayerData.PlayList[indexOfClip].Media.VideoStandard.Framerate);
            }
        }

        /// <summary>
        /// Takes seconds counted from the clip's In point, as ScrubClip and SetPlaylistPosition
        /// compute them.
        /// </summary>
        public virtual void SetClipPosition(float position)
        {

        }

        /// <summary>
        /// Turns a playlist time in seconds into a clip and an offset within it. An empty playlist
        /// returns, and a null ClipPlaying becomes the first clip. Example: lengths 10 and 20 with
        /// position 15 pass the first clip, since 15 is over 10, and land in the second at offset
        /// 5.
        /// </summary>
        public void SetPlaylistPosition(float playlistPosition)
        {
            if (MediaPlayerData?.PlayList.Count < 1)
                return;

            if (MediaPlayerData?.ClipPlaying == null)
                MediaPlayerData.ClipPlaying = MediaPlayerData.PlayList[0];

            // Only the upper end is clamped; a negative position matches no clip and changes
            // nothing.
            if (playlistPosition > MediaPlayerData.PlaylistDuration)
                playlistPosition = MediaPlayerData.PlaylistDuration;

            ClipData clipWhereToGo;
            float elapsedDuration = 0f;
            for (int i = 0; i < MediaPlayerData.PlayList.Count; i++)
            {
                clipWhereToGo = MediaPlayerData.PlayList[i];
                float clipDuration = clipWhereToGo.Out - clipWhereToGo.In;

                // Both ends are inclusive, so a time exactly on a boundary goes to the earlier
                // clip.
                if (playlistPosition >= elapsedDuration && playlistPosition <= elapsedDuration + clipDuration)
                {
                    float clipPosition = playlistPosition - elapsedDuration;

                    // Only the playing clip, matched by Id and already loaded, is sought in place;
                    // any other target goes through loading below.
                    if (clipWhereToGo.Id == MediaPlayerData.ClipPlaying.Id && _clipLoaded)
                    {
                        SetClipPosition(clipPosition);
                    }
                    else
                    {
                        // A clip not loaded is started, or loaded paused (as Pause takes a new
                        // selection) when the module isn't playing; its position is set once it is loaded.
                        _clipPositionOnLoad = clipPosition;
                        // Whether to play or just cue the target follows the module status, so
                        // scrubbing a stopped player does not start playback.
                        if (_moduleUI.ModuleData.Status == ModuleData.StatusStates.Playing)
                        {
                            PlayClip(clipWhereToGo.Id);
                        }
                        else
                        {
                            MediaPlayerData.ClipSelected = clipWhereToGo;
                            Pause();
                        }
                    }

                    return;
                }

                elapsedDuration += clipDuration;
            }
        }

        /// <summary>
        /// Example: In 2 and Out 12 with ratio 0.5 give 5 seconds into the clip. ClipPlaying has to
        /// be set, since its In and Out are read directly.
        /// </summary>
        public void ScrubClip(float ratio)
        {
            _scrubbingClip = true;
            float clipPosition = (MediaPlayerData.ClipPlaying.Out - MediaPlayerData.ClipPlaying.In) * ratio;
            SetClipPosition(clipPosition);
            _scrubbingClip = false;
        }

        /// <summary>
        /// Example: a 60-second playlist with ratio 0.25 goes to 15 seconds.
        /// </summary>
        public void ScrubPlaylist(float ratio)
        {
            _scrubbingPlaylist = true;
            position = MediaPlayerData.PlaylistDuration * ratio;
            SetPlaylistPosition(position);
            _scrubbingPlaylist = false;
        }

        /// <summary>
        /// Reacts to data changes by kind; kinds not listed are ignored.
        /// </summary>
        public void OnMediaPlayerDataEvent(object o, MediaPlayerData.MediaPlayerDataEventArgs eventArgs)
        {
            switch (eventArgs.MediaPlayerDataEventType)
            {
                case MediaPlayerData.MediaPlayerDataEventType.ClipSelectedChanged:
                    // In cue mode a new selection drops the cued state, which in turn raises
                    // ClipCuedChanged handling below if the data reports it.
                    if (MediaPlayerData.CueMode)
                    {
                        MediaPlayerData.ClipCued = false;
                    }
                    _clipSelectedChanged = true;
                    break;

                case MediaPlayerData.MediaPlayerDataEventType.ClipCuedChanged:
                    // The blink on the play toggle follows ClipCued, and while it blinks the
                    // toggle is shown on without notify, so Play is not called from here.
                    ImageBlinking ib = _togglePlay.gameObject.GetComponentInChildren<ImageBlinking>();
                    if (ib != null)
                        ib.Enable = MediaPlayerData.ClipCued;
                    {
                        if (ib != null && ib.Enable)
                        {
                            _togglePlay.SetIsOnWithoutNotify(true);
                        }
                    }
                    break;

                case MediaPlayerData.MediaPlayerDataEventType.ClipPlayingChanged:
                    float clipPlayingStartPositionInPlaylist = 0f;
                    // Recomputes the playing clip's start as the sum of the lengths before it; a
                    // ClipPlaying not in the list gives index -1 and a start of 0.
                    int indexOfCurrentClip = MediaPlayerData.PlayList.IndexOf(MediaPlayerData.ClipPlaying);
                    for (int i = 0; i < indexOfCurrentClip; i++)
                    {
                        clipPlayingStartPositionInPlaylist += MediaPlayerData.PlayList[i].Out - MediaPlayerData.PlayList[i].In;
                    }
                    MediaPlayerData.clipPlayingStartPositionInPlaylist = clipPlayingStartPositionInPlaylist;
                    break;

                case MediaPlayerData.MediaPlayerDataEventType.NewPlaylist:
                    UpdatePlaylist();
                    break;

                default:
                    break;
            }
        }

        #endregion
    }

    #endregion
}

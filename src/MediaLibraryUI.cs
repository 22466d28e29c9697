/*
 * Lists the video files of one folder as selectable rows and passes chosen media to both the media
 * player and the playlist editor. Initialize, or a folder picked in the browser, sets the
 * directory and forces UpdateMediaFileList. That method scans the folder, rebuilds
 * MediaLibraryData.Medias, then rebuilds the row objects through UpdateMediaItemList. Rows write
 * MediaSelected back through their toggles, and the add buttons read either MediaSelected or the
 * whole Medias list. Initialize has to run before the browse, scan or add-all paths, since they
 * all read MediaLibraryData.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System;
using TriLibCore.SFB;
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using VideoRack;

public class MediaLibraryUI : MonoBehaviour
{
    [SerializeField] private Button _buttonMediaLibrarySettings;
    [SerializeField] private GameObject _mediaLibrarySettingsPopUp;
    [SerializeField] private Button _buttonBrowse;
    public Button refreshMedialib;
    [SerializeField] private Button _buttonAddAllToMediaPlayer;
    [SerializeField] private Button _buttonAddOneToMediaPlayer;
    [SerializeField] private TMP_Text _textDirectoryPath;
    [SerializeField] private ToggleGroup _toggleGroupMediaList;

    private MediaPlayerUI _mediaPlayerUI;
    private PlaylistEditorUI _playlistEditorUI;

    public MediaLibraryData MediaLibraryData { get; set; }
    public MediaData MediaSelected { get; set; }

    /// <summary>
    /// Each is searched for as its own pattern, such as "*.mp4", in the folder's top level only.
    /// </summary>
    private readonly string[] _videoFileExtensions = { "mp4", "mov", "avi", "mkv", "wmv", "asf" };
    /// <summary>
    /// Forces the next UpdateMediaFileList to rebuild even when the file count has not changed; it
    /// is cleared as soon as a rebuild starts.
    /// </summary>
    private bool _refreshMedialibrary;

    private void Start()
    {
        _buttonMediaLibrarySettings.onClick.AddListener(() => _mediaLibrarySettingsPopUp.SetActive(true));

        _buttonBrowse.onClick.AddListener(() => OpenDirectoryBrowser());

        _buttonAddAllToMediaPlayer.onClick.AddListener(() => AddAllToMediaPlayer());

        _buttonAddOneToMediaPlayer.onClick.AddListener(() => AddSelectedToMediaPlayer());
    }

    public void Initialize(MediaLibraryData mediaLibraryData, MediaPlayerUI mediaPlayerUI, PlaylistEditorUI playlistEditorUI)
    {
        MediaLibraryData = mediaLibraryData;
        _mediaPlayerUI = mediaPlayerUI;
        _playlistEditorUI = playlistEditorUI;

        UpdateUI();

        // Without the flag, a saved library whose Medias count already equals the folder's file
        // count would skip the rebuild and leave the list with no rows.
        _refreshMedialibrary = true;
        UpdateMediaFileList();
    }

    private void OpenDirectoryBrowser()
    {
        string title = "Select folder";
        string directory = Environment.GetFolderPath(Environment.SpecialFolder.MyVideos);

        var files = StandaloneFileBrowser.OpenFolderPanel(title, directory, false);
        OnFilesSelected(files);
    }

    private void OnFilesSelected(IList<ItemWithStream> files)
    {
        if (files == null || files.Count == 0)
        {
            return;
        }

        // With multiselect off only the first returned entry is used, and its Name is taken as the
        // folder path.
        MediaLibraryData.DirectoryPath = files[0].Name;
        UpdateUI();

        _refreshMedialibrary = true;
        UpdateMediaFileList();
    }

    public void AddSelectedToMediaPlayer()
    {
        // Nothing is selected until a folder lists videos.
        if (MediaSelected == null)
        {
            return;
        }
        _mediaPlayerUI?.MediaPlayer.AddClip(MediaSelected);
        _playlistEditorUI?.AddClip(MediaSelected);
    }

    public void AddAllToMediaPlayer()    //AddAllToMediaPlayer
    {
        // Each media goes to both the player and the playlist editor in library order, and either
        // target is skipped while it is null.
        if (MediaLibraryData.Medias.Count > 0)
        {
            foreach (var media in MediaLibraryData.Medias)
            {
                _mediaPlayerUI?.MediaPlayer.AddClip(media);
                _playlistEditorUI?.AddClip(media);
            }
        }
    }

    private void UpdateUI()
    {
        _textDirectoryPath.SetText(MediaLibraryData.DirectoryPath);
    }

    private void UpdateMediaItemList()
    {
        // Remove all media list items in UI before repopulating
        for (int i = 0; i < _toggleGroupMediaList.transform.childCount; i++)
        {
            // Destroy takes effect at the end of the frame, so childCount and GetChild stay stable
            // while this loop runs.
            Destroy(_toggleGroupMediaList.transform.GetChild(i).gameObject);
        }

        // Populate the list of media files from the selected folder
        var itemNumber = 0;
        foreach (var media in MediaLibraryData.Medias)
        {
            var mediaLibraryItemUI = Instantiate(Resources.Load("MediaLibrary/MediaLibraryListItem"), _toggleGroupMediaList.transform) as GameObject;
            // The object name counts from 0 while the row is given itemNumber after the increment,
            // so the first row is named "Media 0" but shows 1.
            mediaLibraryItemUI.name = "Media " + itemNumber++;
            mediaLibraryItemUI.GetComponent<Toggle>().group = _toggleGroupMediaList;
            mediaLibraryItemUI.GetComponent<MediaLibraryListItemUI>().Initialize(this, media, itemNumber);
        }

        // Selection resets to the first media on every rebuild, which matches the toggle the list
        // starts with, or to none when the folder has no videos.
        if (MediaLibraryData.Medias.Count > 0)
        {
            MediaSelected = MediaLibraryData.Medias[0];
        }
        else
        {
            MediaSelected = null;
        }
    }

    private IEnumerator ScanLibrary()
    {
        while (true)
        {
            UpdateMediaFileList();
            yield return new WaitForSeconds(1.0f);
        }
    }

    public void UpdateMediaFileList()
    {
        List<string> files = new List<string>();

        // AddRange reads each enumeration in full before Medias is cleared, so a listing error is
        // only logged and leaves the previous library and rows in place.
        try
        {
            if (Directory.Exists(MediaLibraryData.DirectoryPath))
            {
                foreach (var fileExtension in _videoFileExtensions)
                {
                    IEnumerable<string> foundFiles = Directory.EnumerateFiles(MediaLibraryData.DirectoryPath, "*." + fileExtension, SearchOption.TopDirectoryOnly);
                    files.AddRange(foundFiles);
                }
                // Files from all extensions are merged into one sorted list, so row order does not
                // depend on the extension.
                files.Sort();

                // Only a change in count triggers a rebuild here, so a rename that keeps the count
                // the same leaves the list as it is unless the refresh flag is set.
                if (files.Count != MediaLibraryData.Medias.Count || _refreshMedialibrary)
                {
                    _refreshMedialibrary = false;

                    // Update media library data
                    MediaLibraryData.Medias.Clear();
                    var itemNumber = 0;
                    foreach (string file in files)
                    {
                        var media = new MediaData();
                        // Splits at the last separator: with backslash separators,
                        // "C:\Videos\a.mp4" has lastIndex 9, which gives Path "C:\Videos" and
                        // Filename "a.mp4".
                        var lastIndex = file.LastIndexOf(Path.DirectorySeparatorChar);
                        var pathStartIndex = 0;
                        var pathLength = lastIndex - pathStartIndex;
                        media.Path = file.Substring(pathStartIndex, pathLength);

                        var filenameStartIndex = lastIndex + 1;
                        var filenameLength = file.Length - filenameStartIndex;
                        media.Filename = file.Substring(filenameStartIndex, filenameLength);

                        // MediaLibraryIndex follows the sorted order and starts at 0.
                        media.MediaLibraryIndex = itemNumber++;
                        MediaLibraryData.Medias.Add(media);
                    }

                    // Update media items in UI to match the media library data
                    UpdateMediaItemList();
                }
            }
            else
            {
                Debug.LogWarning("Directory does not exist: " + MediaLibraryData.DirectoryPath);
            }
        }
        catch (UnauthorizedAccessException e)
        {
            Debug.LogError("Access denied to directory: " + MediaLibraryData.DirectoryPath + ". " + e.Message);
        }
        catch (IOException e)
        {
            Debug.LogError("I/O error while accessing directory: " + MediaLibraryData.DirectoryPath + ". " + e.Message);
        }
        catch (Exception e)
        {
            Debug.LogError("An unexpected error occurred: " + e.Message);
        }
    }
}

/*
 * Runs a playlist on three AVPro players that hold the previous, on-air and next clips. Moving one
 * step rotates the three role indices instead of reopening files. Initialize reads the module's
 * data, creates the players and starts two coroutines: one refreshes the info text each second,
 * the other the timecodes every tenth of a second. A clip loads through LoadClip, then LoadMedia,
 * then the player's FirstFrameReady event, then CueClip and OnClipLoaded, which seeks to the
 * clip's In point, plays or pauses and sizes the output texture. Each frame, Update checks the out
 * point, runs OnClipEnd for the clip's end mode and copies the on-air picture to _playerTexture,
 * directly or through a frame-delay chain.
 */
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.UI;
using VideoRack;
using VideoUtilities;
using RenderHeads.Media.AVProVideo;
using System.Linq;
using System;
using System.IO;
using static MediaPlayerUI;


public class MediaPlayerRenderHeads : MediaPlayerBase
{
    /// <summary>
    /// Set from the module data in UpdateUIRenderHeads without firing listeners; the DirectShow
    /// toggle is always shown as the opposite of the Media Foundation flag.
    /// </summary>
    [SerializeField] private Toggle _toggleCodecMediaFundation;
    [SerializeField] private Toggle _toggleCodecDirectShow;
    [SerializeField] private Toggle _toggleHardwareAcceleration;
    /// <summary>
    /// Delay chain of _delay render textures: slot 0 takes the newest frame and the last slot holds
    /// the frame sent to the output.
    /// </summary>
    private RenderTexture[] _delayTextureBuffer;
    /// <summary>
    /// Delay in frames, cut to an int from the slider; at 0 Update copies the on-air picture
    /// straight to the output.
    /// </summary>
    private int _delay;
    public TMP_Text _delayValue;
    public Slider _delaySlider;
    /// <summary>
    /// Flip material loaded once from Resources and then reused by the delayed path.
    /// </summary>
    private Material _flipMaterial;
    /// <summary>
    /// Temporary texture for a flipped frame; it is got and released within the same
    /// UpdatePlayerTextureWithDelay call.
    /// </summary>
    private RenderTexture flippedTexture;

    /// <summary>
    /// Three players indexed through _playerPrevious, _playerOnAir and _playerNext, which rotate
    /// among 0, 1 and 2.
    /// </summary>
    private RenderHeads.Media.AVProVideo.MediaPlayer[] _player;
    public AudioMixerGroup bmd_AudioMixerGroup;

    // Clips loaded in players
    private ClipData[] _playerClip;

    /// <summary>
    /// Output given to the module UI. On a size change it is replaced, not resized, so
    /// _moduleUI.Texture must be assigned again each time.
    /// </summary>
    public RenderTexture _playerTexture;

    /// <summary>
    /// Found by GameObject name, both in Initialize and in AVProMediaPlayerInit.
    /// </summary>
    private VideoRackSettingsUI _videoRackSettingsUI;
    /// <summary>
    /// Read only when the players are built in AVProMediaPlayerInit; SetVideoApi just stores the
    /// value, so players that already exist keep their API.
    /// </summary>
    private RenderHeads.Media.AVProVideo.Windows.VideoApi videoApi;

    /// <summary>
    /// After setup this holds the AudioOutput of the last player created; Play, Next and Previous
    /// replace it with the one on the object named AVPROMediaPlayer 1.
    /// </summary>
    private AudioOutput audioOutput;
    public Transform mediaPlayersroot;

    /// <summary>
    /// AudioSource of player 1, the object that audio is routed through.
    /// </summary>
    public AudioSource _curentAdioSource;



    /// <summary>
    /// The order matters: listeners first, then state and data, then the players, and only then the
    /// coroutines, which index _player. If the settings button is missing, the method returns
    /// before any of this is set.
    /// </summary>
    public override void Initialize(ModuleUI moduleUI)
    {


        _delaySlider.onValueChanged.AddListener(OnSettingDelayChanged);
        // Recherche de l'objet Button VideoRack Settings par son nom
        GameObject videoRackSettingsGameObject = GameObject.Find("Button VideoRack Settings");

        // The null-conditional call lets a missing object reach the error log below instead of
        // throwing.
        _videoRackSettingsUI = videoRackSettingsGameObject?.GetComponent<VideoRackSettingsUI>();
        if (_videoRackSettingsUI == null)
        {
            Debug.LogError("VideoRackSettingsUI not found.");
            return;
        }

        // Only the Media Foundation toggle is subscribed; a false value selects DirectShow.
        _videoRackSettingsUI._toggleCodecMediaFundation.onValueChanged.AddListener(SetVideoApi);

        // Ajouter un listener pour le toggle Hardware Acceleration
        _toggleHardwareAcceleration.onValueChanged.AddListener(value =>
        {
            // The cast requires the data to be MediaPlayerDataRenderHeads. The flag is only stored
            // here and is read as useHardwareDecoding when the players are created.
            var data = (MediaPlayerDataRenderHeads)MediaPlayerData;
            data.HardwareAcceleration = value;
        });

        // Initialize
        _moduleUI = moduleUI;
        // This reference is read by every later step, including the hardware listener above, which
        // runs only when the toggle changes.
        MediaPlayerData = _moduleUI.ModuleData.MediaPlayer;
        _clipLoaded = false;
        _clipEnd = false;
        _clipSelectedChanged = false;
        _loadMediaDialogOpen = false;
        // The roles start as previous 0, on air 1 and next 2, so player 1 is on air, the one whose
        // object carries the routed audio.
        _playerPrevious = 0;
        _playerOnAir = 1;
        _playerNext = 2;
        _lastTime = 0;

        // Clips
        _playerClip = new ClipData[3];

        // Texture
        _playerTexture = new RenderTexture(1920, 1080, 0);
        // 1920x1080 is the starting size; a resolution change or OnClipLoaded replaces the texture
        // with the clip's own size.
        _moduleUI.Texture = _playerTexture;

        // Module Status
        _moduleUI.ModuleData.Status = ModuleData.StatusStates.Stopped;

        // Validate Clips
        if (MediaPlayerData?.PlayList?.Count > 0)
        {
            // Stored clips are matched to playlist entries by Id, so that later IndexOf lookups
            // and reference comparisons with _playerClip work on the playlist's own objects.
            MediaPlayerData.ClipPlaying = GetValidClip(MediaPlayerData.ClipPlaying, MediaPlayerData.PlayList);
            MediaPlayerData.ClipSelected = GetValidClip(MediaPlayerData.ClipSelected, MediaPlayerData.PlayList);
        }

        // Event triggered when MediaPlayerData is modified
        MediaPlayerData.MediaPlayerDataEvent += OnMediaPlayerDataEvent;

        // UI
        UpdateUI();
        // Copies the codec and hardware flags into the toggles without calling their listeners
        // back.
        UpdateUIRenderHeads();
        UpdatePlaylist();

        // AVProMediaPlayer
        AVProMediaPlayerInit();


        // Coroutines
        StartCoroutine(UpdateDisplayInfos());
        // Both coroutines loop forever at fixed intervals while the component is active.
        StartCoroutine(UpdateTC());

        // Apply Settings
        if (MediaPlayerData.PlaylistAutoStartEnable)
        {
            if (MediaPlayerData.PlayList?.Count > 0)
            {
                // Auto start runs only when the playlist has at least one clip.
                Play();
            }
        }

    }
    /// <summary>
    /// Returns the entry with the same Id as clip. If no entry matches, it returns the first entry,
    /// or null when the list is empty.
    /// </summary>
    private ClipData GetValidClip(ClipData clip, List<ClipData> playList)
    {
        return playList.FirstOrDefault(c => c.Id == clip?.Id) ?? playList.FirstOrDefault();
    }

    private void UpdateUIRenderHeads()
    {
        _toggleCodecMediaFundation.SetIsOnWithoutNotify(((MediaPlayerDataRenderHeads)MediaPlayerData).CodecMediaFundation);
        _toggleCodecDirectShow.SetIsOnWithoutNotify(!((MediaPlayerDataRenderHeads)MediaPlayerData).CodecMediaFundation);
        _toggleHardwareAcceleration.SetIsOnWithoutNotify(((MediaPlayerDataRenderHeads)MediaPlayerData).HardwareAcceleration);
    }

    /// <summary>
    /// Refreshes the info line once a second. While the on-air Control is null, the last built
    /// string is shown again.
    /// </summary>
    private IEnumerator UpdateDisplayInfos()
    {
        string infos = "";
        while (true)
        {
            if (_player[_playerOnAir].Control != null)
            {
                if (_player[_playerOnAir].Control.IsPlaying())
                {
                    // Builds text such as "name.mp4 - 1920x1080 25p" from the clip's stored video
                    // standard; i or p comes from the Interlaced flag.
                    infos = MediaPlayerData.ClipPlaying.Media.Filename + " - " +
                    MediaPlayerData.ClipPlaying.Media.VideoStandard.Width.ToString() + "x" + MediaPlayerData.ClipPlaying.Media.VideoStandard.Height.ToString() + " " +
                    MediaPlayerData.ClipPlaying.Media.VideoStandard.Framerate.ToString() +
                    (MediaPlayerData.ClipPlaying.Media.VideoStandard.Interlaced ? "i" : "p");

                    if (_player[_playerOnAir].Control != null)
                    {
                        // Adds the decoder's measured frame rate, which can differ from the stored
                        // standard.
                        infos += " - " + _player[_playerOnAir].Info.GetVideoFrameRate().ToString() + "Fps";
                    }

                    // The clip number is its playlist index plus one; a clip not found in the list
                    // shows as 0.
                    infos += " - Clip n° " + (MediaPlayerData.PlayList.IndexOf(MediaPlayerData.ClipPlaying) + 1).ToString() + " / " + MediaPlayerData.PlayList.Count.ToString();
                }
                else
                {
                    infos = "---";
                }

            }
            SetTextinfo(infos);
            yield return new WaitForSeconds(1);
        }
    }


    /// <summary>
    /// Every 0.1 s, turns the on-air player's time into clip and playlist positions and pushes them
    /// to the texts, bars and module timecode.
    /// </summary>
    private IEnumerator UpdateTC()
    {
        while (true)
        {
            string strPlaylistPosition = "--:--:--:--";
            if (_clipLoaded)
            {
                // In and Out are on the media's own clock, and StartTime is the file's first value
                // on that clock. Example: StartTime 3600, In 3610 and Out 3630 put the clip at 10
                // s into the file; a player time of 15 gives position 5, duration 20, remain 15
                // and progress 0.25.
                float clipIn = MediaPlayerData.ClipPlaying.In - MediaPlayerData.ClipPlaying.Media.StartTime;
                double clipPosition = _player[_playerOnAir].Control.GetCurrentTime() - clipIn;
                float clipDuration = MediaPlayerData.ClipPlaying.Out - MediaPlayerData.ClipPlaying.In;
                double clipRemain = clipDuration - clipPosition;
                double clipProgress = clipPosition / clipDuration;

                // The playlist position adds the clip's start offset in the playlist; it is also
                // stored as currentPosition.
                double playlistPosition = MediaPlayerData.clipPlayingStartPositionInPlaylist + clipPosition;
                MediaPlayerData.currentPosition = (float)playlistPosition;
                double playlistRemain = MediaPlayerData.PlaylistDuration - playlistPosition;
                double playlistProgress = playlistPosition / MediaPlayerData.PlaylistDuration;

                // Local Clip
                float framerate = _player[_playerOnAir].Info.GetVideoFrameRate();
                // Every timecode string uses the decoder's measured frame rate.
                string strClipPosition = Timecode.SecondsToTimecode((float)clipPosition, framerate);
                string strClipRemain = Timecode.SecondsToTimecode((float)clipRemain, framerate);
                strPlaylistPosition = Timecode.SecondsToTimecode((float)playlistPosition, framerate);
                string strPlaylistRemain = Timecode.SecondsToTimecode((float)playlistRemain, framerate);

                SetTextClipPosition(strClipPosition);
                SetTextClipRemain(strClipRemain);
                // While the user drags a scrollbar, its position is left alone so the drag is not
                // overwritten.
                if (!_scrubbingClip)
                {
                    SetScrollbarClipPosition((float)clipProgress);
                }

                // Playlist
                SetTextPlaylistPosition(strPlaylistPosition);
                SetTextPlaylistRemain(strPlaylistRemain);
                if (!_scrubbingPlaylist)
                {
                    SetScrollbarPlaylistPosition((float)playlistProgress);
                }

            }
            else
            {

                // With no clip loaded, all four fields show the empty timecode and both bars reset
                // to 0.
                SetTextClipPosition(strPlaylistPosition);
                SetTextClipRemain(strPlaylistPosition);
                SetScrollbarClipPosition(0);

                SetTextPlaylistPosition(strPlaylistPosition);
                SetTextPlaylistRemain(strPlaylistPosition);
                SetScrollbarPlaylistPosition(0);
            }

            // Timecode
            _moduleUI.ModuleData.Timecode = strPlaylistPosition;

            // The module timecode takes the playlist position, or the empty timecode when nothing
            // is loaded.
            yield return new WaitForSeconds(0.1f);
        }
    }

    /// <summary>
    /// Load Media in Player
    /// </summary>
    /// <param name="playerIndex"></param>
    /// <param name="clip"></param>
    private void LoadMedia(int playerIndex, ClipData clip)
    {
        // Any exception is only reported in the status bar; the module status is left as it was.
        try
        {
            //Volume
            _player[playerIndex].AudioVolume = clip.Volume;

            //Path
            if (_player[playerIndex] == null | _playerClip[playerIndex]?.Media == null | _playerClip[playerIndex]?.Media.Filename != clip.Media.Filename)
            {
                // A new file is opened only when the player's current clip has no media or a
                // different filename. Cueing then waits for the FirstFrameReady event.
                _playerClip[playerIndex] = clip;

                // The full path is the clip media's folder combined with its filename.
                string filePath = Path.Combine(clip.Media.Path, clip.Media.Filename);

                var mediaPath = new MediaPath(filePath, MediaPathType.AbsolutePathOrURL);

                // The file opens without auto play; OnClipLoaded decides later whether the on-air
                // player plays.
                if (!_player[playerIndex].OpenMedia(mediaPath, false))                {
                    // A failed open shows a message, sets the module to Error and marks the clip
                    // with MediaError.
                    _moduleUI.VideoRackUI.Status.DisplayMessage("Failed to load media " + filePath, true);
                    _moduleUI.ModuleData.Status = ModuleData.StatusStates.Error;
                    clip.MediaError = true;
                }
            }
            else
            {
                // When the same file is already open, no new FirstFrameReady will come, so the
                // clip is cued right away at its new In point.
                _playerClip[playerIndex] = clip;
                CueClip(playerIndex);
            } 
        }
        catch (Exception e)
        {
            // The text shows the exception message instead of the file path.
            _moduleUI.VideoRackUI.Status.DisplayMessage("Failed to load media " + e.Message, true);
        }
    }



    /// <summary>
    /// Cue clip
    /// </summary>
    private void CueClip(int playerIndex)
    {
        // A player that gets its first frame after Stop has no clip left to cue.
        if (_playerClip[playerIndex] == null) { return; }

        // The In point is turned into file time. Example: In 3610 and StartTime 3600 give a seek
        // to 10 s.
        float seekPosition = _playerClip[playerIndex].In - _playerClip[playerIndex].Media.StartTime;

        // Vérification de validité avant le seek
        if (seekPosition < 0 || seekPosition > _playerClip[playerIndex].Media.Duration)
        {
            // A position below 0 or past the media duration stops here, before OnClipLoaded, so
            // the clip stays uncued and _clipLoaded is unchanged.
            Debug.LogError($"Invalid seek position {seekPosition} for playerIndex {playerIndex}");
            return;
        }

        // Seek sur la bonne position
        _player[playerIndex].Control.Seek(seekPosition);

        // Log pour vérifier la valeur passée au Seek
        Debug.Log($"Seeking to position {seekPosition} for clip index {playerIndex}");


        // Ne pas mettre en pause si NEXT a un In invalide
        if (playerIndex == _playerNext)
        {
            // For the next player, an In of 0 or less returns after the first seek, without the
            // pause handling and ready check below.
            if (_playerClip[playerIndex].In <= 0)
            {
                Debug.Log("Skipping NEXT playback due to invalid 'In' value.");
                return; // Ignorer l'exécution de cue()
            }
        }

        // Checks that the index is in range for both _player and _playerClip.
        if (playerIndex >= 0 && playerIndex < _player.Length && playerIndex < _playerClip.Length)
        {
            if (_playerClip[playerIndex]?.Media != null)
            {
                // Seeks again to the same file position before the role handling.
                _player[playerIndex].Control.Seek(_playerClip[playerIndex].In - _playerClip[playerIndex].Media.StartTime);

                // A side-player cue still runs OnClipLoaded, which acts on the on-air player: it
                // plays or pauses it by mode and sizes the texture. Half a second later the ready
                // check may call Play.
                if (playerIndex == _playerPrevious)
                {
                    OnClipLoaded();
                    StartCoroutine(WaitAndCheckClipReady(playerIndex));
                }
                if (playerIndex == _playerNext)
                {
                    OnClipLoaded();
                    StartCoroutine(WaitAndCheckClipReady(playerIndex));
                }
                if (playerIndex == _playerOnAir)
                {
                    // ClipCued is set before OnClipLoaded; in cue mode OnClipLoaded sets it again
                    // and pauses.
                    MediaPlayerData.ClipCued = true;
                    OnClipLoaded();

                }
            }
        }
    }

    /// <summary>
    /// Waits briefly, then plays if the player is still active and the module is playing
    /// </summary>
    private IEnumerator WaitAndCheckClipReady(int playerIndex)
    {
        // The half-second wait gives the seek time to settle before playback is resumed.
        yield return new WaitForSeconds(0.5f);
        // Play here is the module-level Play. With a clip loaded and not ended, it resumes the
        // on-air player and routes audio again.
        if (_player[playerIndex].isActiveAndEnabled && _moduleUI.ModuleData.Status == ModuleData.StatusStates.Playing)
        {
            Play();
        }
    }

    /// <summary>
    /// Handle toggle changes.
    /// </summary>
    /// <param name="value">True if Media Foundation is selected.</param>
    private void SetVideoApi(bool value)
    {

        // true selects Media Foundation and false selects DirectShow; players already built keep
        // their API.
        if (value)
            videoApi = RenderHeads.Media.AVProVideo.Windows.VideoApi.MediaFoundation;
        else
            videoApi = RenderHeads.Media.AVProVideo.Windows.VideoApi.DirectShow; //DirectShow
    }

    /// <summary>
    /// AVProMediaPlayer Init
    /// </summary>
    private void AVProMediaPlayerInit()
    {

        // Recherche de l'objet Button VideoRack Settings par son nom
        GameObject videoRackSettingsGameObject = GameObject.Find("Button VideoRack Settings");
        // No null check is needed here, because Initialize has already returned if this object was
        // not found.
        _videoRackSettingsUI = videoRackSettingsGameObject.GetComponent<VideoRackSettingsUI>();

        // The starting API follows the settings toggle at the moment the players are built.
        if (_videoRackSettingsUI._toggleCodecMediaFundation.isOn)
        {
            videoApi = RenderHeads.Media.AVProVideo.Windows.VideoApi.MediaFoundation;
        }
        else
            videoApi = RenderHeads.Media.AVProVideo.Windows.VideoApi.DirectShow; //DirectShow

        // AVProMediaPlayerInit

        _player = new RenderHeads.Media.AVProVideo.MediaPlayer[3];

        // Creates three child objects named AVPROMediaPlayer 0, 1 and 2. Play, Next and Previous
        // later look up the object named AVPROMediaPlayer 1 under mediaPlayersroot.
        for (int i = 0; i < _player.Length; i++)
        {
            GameObject mediaPlayerInstance = new GameObject();
            mediaPlayerInstance.transform.parent = transform;
            mediaPlayerInstance.name = "AVPROMediaPlayer " + i.ToString();

            _player[i] = mediaPlayerInstance.AddComponent<RenderHeads.Media.AVProVideo.MediaPlayer>();

            // AVPROPlayer

            _player[i].AutoOpen = false;
            // Media is opened only by LoadMedia and started only by OnClipLoaded or Play, never by
            // the player itself.
            _player[i].AutoStart = false;

            // Turns off the optional Windows features: 10-bit textures, spatial audio, mips, text
            // tracks, stereo detection and low latency.
            _player[i].PlatformOptionsWindows.use10BitTextures = false;
            _player[i].PlatformOptionsWindows.useFacebookAudio360Support = false;
            _player[i].PlatformOptionsWindows.useTextureMips = false;
            _player[i].PlatformOptionsWindows.useTextTrackSupport = false;
            _player[i].PlatformOptionsWindows.useStereoDetection = false;
            _player[i].PlatformOptionsWindows.useLowLatency = false;

            // The API is fixed per player at this point.
            _player[i].PlatformOptionsWindows.videoApi = videoApi;


            // Audio is sent to Unity so that an AudioSource and an AudioOutput on the same object
            // can carry it.
            _player[i].PlatformOptionsWindows.audioOutput = RenderHeads.Media.AVProVideo.Windows.AudioOutput.Unity;
            // Hardware decoding follows the stored data flag at creation time.
            _player[i].PlatformOptionsWindows.useHardwareDecoding = ((MediaPlayerDataRenderHeads)MediaPlayerData).HardwareAcceleration;

            
            // add Audio source

            AudioSource audioSourceAVPROMediaPlayer = mediaPlayerInstance.AddComponent<AudioSource>();
            // The source skips listener effects and reverb zones but keeps its own effects,
            // including the mixer routing.
            audioSourceAVPROMediaPlayer.bypassListenerEffects = true;
            audioSourceAVPROMediaPlayer.bypassReverbZones = true;
            audioSourceAVPROMediaPlayer.bypassEffects = false;
            // Add AudioOutput.cs
            audioOutput = mediaPlayerInstance.AddComponent<AudioOutput>();
            // Each player's AudioOutput is first bound to that player; the field ends up holding
            // the AudioOutput of player 2.
            audioOutput.ChangeMediaPlayer(_player[i]);

            // Add event listeners
            _player[i].Events.AddListener(OnMediaPlayerEvent);
        }
        // Player 1's AudioSource is recorded as the current source, matching the audio routing
        // used by Play, Next and Previous.
        _curentAdioSource = _player[1].GetComponent<AudioSource>();
    }
    /// <summary>
    /// Handler for AVPro video events.
    /// </summary>
    /// <param name="mediaPlayer"></param>
    /// <param name="avProMediaPlayerEvent"></param>
    /// <param name="errorCode"></param>
    public void OnMediaPlayerEvent(RenderHeads.Media.AVProVideo.MediaPlayer mediaPlayer, MediaPlayerEvent.EventType avProMediaPlayerEvent, ErrorCode errorCode)
    {

        // Whatever the on-air index, player 1's AudioSource is enabled and the other two are
        // disabled, since audio leaves through player 1's object.
        if (_playerOnAir == 1)
        {
            _player[1].GetComponent<AudioSource>().enabled = true;
            _player[0].GetComponent<AudioSource>().enabled = false;
            _player[2].GetComponent<AudioSource>().enabled = false;
        }
        if (_playerOnAir == 0)
        {
            _player[1].GetComponent<AudioSource>().enabled = true;
            _player[0].GetComponent<AudioSource>().enabled = false;
            _player[2].GetComponent<AudioSource>().enabled = false;
        }
        if (_playerOnAir == 2)
        {
            _player[1].GetComponent<AudioSource>().enabled = true;
            _player[0].GetComponent<AudioSource>().enabled = false;
            _player[2].GetComponent<AudioSource>().enabled = false;
        }


        switch (avProMediaPlayerEvent)
        {
            case MediaPlayerEvent.EventType.FirstFrameReady:
                // FirstFrameReady cues the clip held by whichever role raised it; players are
                // compared by reference.
                if (mediaPlayer == _player[_playerPrevious])
                {
                    CueClip(_playerPrevious);
                }

                if (mediaPlayer == _player[_playerOnAir])
                {
                    CueClip(_playerOnAir);
                }

                if (mediaPlayer == _player[_playerNext])
                {
                    CueClip(_playerNext);
                }

                break;
            case MediaPlayerEvent.EventType.ResolutionChanged:
                if (mediaPlayer == _player[_playerOnAir])
                {
                    
                    // Only an on-air size change replaces the output, and zero sizes are ignored.
                    // A side player's new size is taken up in OnClipLoaded once it goes on air.
                    if (mediaPlayer.Info.GetVideoWidth() > 0 && mediaPlayer.Info.GetVideoHeight() > 0)
                    {
                        _playerTexture.Release();
                        _playerTexture = new RenderTexture(mediaPlayer.Info.GetVideoWidth(), mediaPlayer.Info.GetVideoHeight(), 0);
                        _moduleUI.Texture = _playerTexture;
                        
                        // UpdateOutputs lets consumers pick up the new texture object.
                        _moduleUI.UpdateOutputs();
                    }
                }
                break;
            case MediaPlayerEvent.EventType.Started:
                if (mediaPlayer == _player[_playerOnAir])
                {
                    // Only the on-air player's Started event sets the module to Playing.
                    _moduleUI.ModuleData.Status = ModuleData.StatusStates.Playing;
                }
                break;
            // Every error code sets the module to Error; only load and decode failures show a
            // message and set _mediaParsed.
            case MediaPlayerEvent.EventType.Error:
                switch (errorCode)
                {
                    case ErrorCode.LoadFailed:
                        _moduleUI.VideoRackUI.Status.DisplayMessage("Failed to load media " + mediaPlayer.MediaPath.Path, true);
                        _mediaParsed = true;
                        break;
                    case ErrorCode.DecodeFailed:
                        _moduleUI.VideoRackUI.Status.DisplayMessage("Media format is not supported", true);
                        _mediaParsed = true;
                        break;
                }
                _moduleUI.ModuleData.Status = ModuleData.StatusStates.Error;
                break;
        }
    }

    /// <summary>
    /// Callback: Clip loaded
    /// </summary>
    private void OnClipLoaded()
    {
        // Marks a clip ready, clears the end flag so UpdateClipPlayback checks the out point
        // again, and ends any scrubbing.
        _clipLoaded = true;
        _clipEnd = false;
        _scrubbingClip = false;
        _scrubbingPlaylist = false;

        if (IsPlayerIndexValid(_playerOnAir))
        {
            // The on-air player is paused first; the mode checks below decide whether it resumes.
            _player[_playerOnAir].Control.Pause();
        }

        // Cue mode always leaves the clip paused and cued, so the operator starts it by hand.
        if (MediaPlayerData.CueMode)
        {
            MediaPlayerData.ClipCued = true;
            _player[_playerOnAir].Control.Pause();
            _moduleUI.ModuleData.Status = ModuleData.StatusStates.Paused;
        }
        else
        {
            // Outside cue mode, a Paused status is kept; any other status starts playback.
            if (_moduleUI.ModuleData.Status == ModuleData.StatusStates.Paused)
            {
                _player[_playerOnAir].Control.Pause();
            }
            else
            {
                _player[_playerOnAir].Control.Play();
            }

        }
        // Side players are always paused, so only the on-air player moves forward.
        _player[_playerPrevious].Control.Pause();
        _player[_playerNext].Control.Pause();

        // Update fond video tampon
        // A clip preloaded on a side player raised its size change off air, so the output takes
        // the on-air clip's size here.
        int width = _player[_playerOnAir].Info.GetVideoWidth();
        // Example: an on-air clip of 1280x720 against a 1920x1080 output replaces the output. A
        // size of 0 keeps the current texture.
        int height = _player[_playerOnAir].Info.GetVideoHeight();
        if (width > 0 && height > 0 && (width != _playerTexture.width || height != _playerTexture.height))
        {
            _playerTexture.Release();
            _playerTexture = new RenderTexture(width, height, 0);
        }
        // The texture is assigned again in every case, because after a rotation the on-air player
        // has changed.
        _moduleUI.Texture = _playerTexture;


        _moduleUI.UpdateOutputs();

        // A playlist seek into this clip is set once the on-air player has its media; the seek
        // keeps the status, so later side-player cues keep it paused.
        if (_clipPositionOnLoad >= 0 && _player[_playerOnAir].Info.GetDuration() > 0)
        {
            // Example: In less StartTime of 10 s and a pending offset of 4 s give a seek to 14 s
            // in the file.
            _player[_playerOnAir].Control.SeekFast(MediaPlayerData.ClipPlaying.In - MediaPlayerData.ClipPlaying.Media.StartTime + _clipPositionOnLoad);
            // Setting -1 marks the pending position as used, so it is applied only once.
            _clipPositionOnLoad = -1f;
        }
    }
    /// <summary>
    /// True only for 0 up to the number of players minus one.
    /// </summary>
    bool IsPlayerIndexValid(int index)
    {
        return index >= 0 && index < _player.Length;
    }

    /// <summary>
    /// Force a clip to forceLoad
    /// </summary>
    public override void LoadClip()
    {
        // -1 when the playing clip is not in the playlist; each branch below then skips its
        // reload.
        int playListIndex = MediaPlayerData.PlayList.IndexOf(MediaPlayerData.ClipPlaying);

        // If the target is already loaded in the next player, the roles rotate by +1. Example:
        // (previous, on air, next) = (0, 1, 2) becomes (1, 2, 0): the old on-air player becomes
        // previous and the old previous player gets the new next clip.
        if (MediaPlayerData.ClipPlaying == _playerClip[_playerNext])
        {
            //On Air -> Previous Next -> On Air
            ShiftPlayers(1);
            // The media is already open and cued, so the clip is marked loaded straight away with
            // no new FirstFrameReady.
            OnClipLoaded();
            // The old on-air player, now previous, is sent back to its In point.
            CueClip(_playerPrevious);

            if (playListIndex > -1)
            {
                int index = playListIndex;
                // The next index wraps: the last clip's next is clip 0. Example: with 5 clips,
                // index 4 loads index 0.
                if (playListIndex + 1 < MediaPlayerData.PlayList.Count)
                {
                    index++;
                }
                else
                {
                    index = 0;
                }
                LoadMedia(_playerNext, MediaPlayerData.PlayList[index]);
            }
        }
        else if (MediaPlayerData.ClipPlaying == _playerClip[_playerPrevious])
        {
            //On Air -> Next -> Previous -> On Air
            ShiftPlayers(-1);
            // Rotating by -1 makes the old previous player the on-air one, and the old on-air
            // player becomes next.
            OnClipLoaded();
            CueClip(_playerNext);

            if (playListIndex > -1)
            {
                int index = playListIndex;
                // The previous index wraps: clip 0's previous is the last clip. Example: with 5
                // clips, index 0 loads index 4.
                if (index - 1 >= 0)
                {
                    index--;
                }
                else
                {
                    index = MediaPlayerData.PlayList.Count - 1;
                }
                LoadMedia(_playerPrevious, MediaPlayerData.PlayList[index]);
            }
        }
        else
        {
            // Neither side player holds the clip, so all three are loaded. ClipCued stays false
            // until the on-air player is cued.
            MediaPlayerData.ClipCued = false;

            //OnAir
            if (playListIndex > -1)
            {
                // The on-air player is loaded first, so it receives its media before the side
                // players.
                LoadMedia(_playerOnAir, MediaPlayerData.PlayList[playListIndex]);
            }

            //Next
            if (playListIndex > -1)
            {
                int index = playListIndex;
                if (playListIndex + 1 < MediaPlayerData.PlayList.Count)
                {
                    index++;
                }
                else
                {
                    index = 0;
                }
                LoadMedia(_playerNext, MediaPlayerData.PlayList[index]);
            }
            //Previous
            if (playListIndex > -1)
            {
                int index = playListIndex;
                if (index - 1 >= 0)
                {
                    index--;
                }
                else
                {
                    index = MediaPlayerData.PlayList.Count - 1;
                }
                LoadMedia(_playerPrevious, MediaPlayerData.PlayList[index]);
            }
        }
    }

    /// <summary>
    /// Shift Players
    /// </summary>
    /// <param name="offset"></param>
    private void ShiftPlayers(int offset)
    {
        // Each role moves one step with wraparound, for example 2 + 1 becomes 0 and 0 - 1 becomes
        // 2. The code calls it only with +1 and -1.
        _playerPrevious += offset;
        if (_playerPrevious < 0) { _playerPrevious = 2; }
        if (_playerPrevious > 2) { _playerPrevious = 0; }

        _playerOnAir += offset;
        if (_playerOnAir < 0) { _playerOnAir = 2; }
        if (_playerOnAir > 2) { _playerOnAir = 0; }

        _playerNext += offset;
        if (_playerNext < 0) { _playerNext = 2; }
        if (_playerNext > 2) { _playerNext = 0; }
    }

    /// <summary>
    /// Callback: Clip ended, triggers different actions based on EndMode
    /// </summary>
    private void OnClipEnd()
    {
        // Picks the action from the playing clip's end mode when UpdateClipPlayback finds the out
        // point.
        switch (MediaPlayerData.ClipPlaying.EndMode)
        {
            case ClipData.EndModes.Chain:
                // Chain moves to the following clip. After the last clip it goes back to clip 0 if
                // the playlist loops, and pauses if it does not.
                if (MediaPlayerData.PlayList.IndexOf(MediaPlayerData.ClipPlaying) < MediaPlayerData.PlayList.Count - 1)
                {
                    Next();
                }
                else
                {
                    if (MediaPlayerData.PlaylistLoop)
                    {
                        MediaPlayerData.ClipPlaying = MediaPlayerData.PlayList[0];
                        LoadClip();
                    }
                    else
                    {
                        Pause();
                    }
                }
                break;
            case ClipData.EndModes.Hold:
                // _clipEnd stops further out-point checks, and Play will not resume this clip
                // until it is reloaded or rewound.
                _clipEnd = true;

                Pause();
                Debug.Log(">>>> Hold avant Autocute <<<<<");

                if (MediaPlayerData.CueMode && MediaPlayerData.PlaylistAutoCueNext)
                {
                    StartCoroutine(AutoCueNext());
                }
                break;
            case ClipData.EndModes.Loop:
                // Loop seeks back to In while playback goes on.
                _player[_playerOnAir].Control.Seek(MediaPlayerData.ClipPlaying.In - MediaPlayerData.ClipPlaying.Media.StartTime);
                break;
            case ClipData.EndModes.Stop:
                // Stop clears all three players as well as the playing clip.
                _clipEnd = true;
                Stop();
                break;
            case ClipData.EndModes.Goto:
                // Goto jumps to the stored clip index; an index at or past the playlist length
                // pauses instead.
                if (MediaPlayerData.ClipPlaying.NextClipIndex < MediaPlayerData.PlayList.Count)
                {
                    MediaPlayerData.ClipPlaying = MediaPlayerData.PlayList[MediaPlayerData.ClipPlaying.NextClipIndex];
                    LoadClip();
                }
                else
                {
                    Pause();
                }
                break;
            case ClipData.EndModes.First:
                // First and Last reload the clip at either end of the playlist.
                MediaPlayerData.ClipPlaying = MediaPlayerData.PlayList[0];
                LoadClip();
                break;
            case ClipData.EndModes.Last:
                MediaPlayerData.ClipPlaying = MediaPlayerData.PlayList.Last();
                LoadClip();
                break;
        }
    }
    public override void Play()
    {
        Debug.Log("Play method called.");

        // The null-conditional call turns a missing child into a logged error instead of an
        // exception.
        GameObject player1Object = mediaPlayersroot.Find("AVPROMediaPlayer 1")?.gameObject;
        if (player1Object == null)
        {
            Debug.LogError("Player01Holder not found in mediaPlayersroot. Ensure the object exists.");
            return;
        }

        audioOutput = player1Object.GetComponent<AudioOutput>();
        if (audioOutput == null)
        {
            Debug.LogError("AudioOutput component not found on Player01Holder. Ensure it is attached.");
            return;
        }
        // Audio output is turned off while the clip changes and turned on again at the end, after
        // being bound to the on-air player.
        audioOutput.enabled = false;

        if (MediaPlayerData.PlayList == null || MediaPlayerData.PlayList.Count == 0)
        {
            Debug.LogWarning("Playlist is empty. Aborting Play.");
            return;
        }

        // Set the visual toggle for play
        SetTogglePlayIsOn(true);

        // Common initialization
        MediaPlayerData.ClipCued = false;
        _scrubbingClip = false;
        _scrubbingPlaylist = false;
        // The status is set to Playing before any loading, so OnClipLoaded and the delayed ready
        // check start playback.
        this._moduleUI.ModuleData.Status = ModuleData.StatusStates.Playing;

        // Validate player array and index
        if (_player == null || _player.Length <= _playerOnAir || _player[_playerOnAir]?.Control == null)
        {
            Debug.LogError("Player or its control is not properly initialized. Aborting Play.");
            return;
        }

        // The rate is reset to 1, so Play after a fast forward or fast backward runs at normal
        // speed.
        _player[_playerOnAir].Control.SetPlaybackRate(1);

        // Handle clip selection and loading states
        if (_clipSelectedChanged)
        {
            // A newly selected clip replaces the playing one and forces a reload.
            _clipSelectedChanged = false;
            MediaPlayerData.ClipPlaying = MediaPlayerData.ClipSelected;
            _clipLoaded = false;
        }

        if (_clipLoaded)
        {
            // An ended clip is not resumed; the toggles show Stop or Pause to match its end mode.
            if (!_clipEnd)
            {
                _player[_playerOnAir].Control.Play();
            }
            else
            {
                if (MediaPlayerData.ClipPlaying.EndMode == ClipData.EndModes.Stop)
                {
                    SetToggleStopIsOn(true);
                }
                else
                {
                    SetTogglePauseIsOn(true);
                }
            }
        }
        else
        {
            // Set clip to be played if not already assigned
            if (MediaPlayerData.ClipPlaying == null)
            {
                // When no clip is playing, the selected clip is used, or else clip 0, which also
                // becomes the selection.
                if (MediaPlayerData.ClipSelected != null)
                {
                    MediaPlayerData.ClipPlaying = MediaPlayerData.ClipSelected;
                }
                else
                {
                    // Force-select the first clip if none is assigned
                    if (MediaPlayerData.PlayList.Count > 0)
                    {
                        MediaPlayerData.ClipSelected = MediaPlayerData.PlayList[0];
                        MediaPlayerData.ClipPlaying = MediaPlayerData.PlayList[0];
                    }
                }
            }

            // With no clip loaded, LoadClip starts the chain that ends in OnClipLoaded.
            LoadClip();
        }

        // Attach the AudioSource component of Player01Holder
        _curentAdioSource = player1Object.GetComponent<AudioSource>();

        if (_curentAdioSource == null)
        {
            Debug.LogError("AudioSource component not found on Player01Holder. Ensure it is attached.");
            return;
        }

      
        // Metter à jour l'audioOutput
        audioOutput.ChangeMediaPlayer(_player[_playerOnAir]);
        // The AudioOutput on player 1's object is bound to whichever player is on air.
        audioOutput.enabled = true; 
    }

    public override void Pause()
    {
        // With an empty playlist, Pause does nothing at all, toggles included.
        if (MediaPlayerData.PlayList.Count <= 0)
        {
            return;
        }

        SetTogglePauseIsOn(true);

        // Paused is set before any reload, so OnClipLoaded keeps the new clip paused.
        this._moduleUI.ModuleData.Status = ModuleData.StatusStates.Paused;

        // The rate is reset to 1 to end any fast forward or fast backward.
        if (_player[_playerOnAir].Control != null)
            _player[_playerOnAir].Control.SetPlaybackRate(1.0f);

        if (_clipSelectedChanged)
        {
            _clipSelectedChanged = false;
            MediaPlayerData.ClipPlaying = MediaPlayerData.ClipSelected;
            _clipLoaded = false;
            // A changed selection also clears ClipCued, because the clip will be cued again after
            // loading.
            MediaPlayerData.ClipCued = false;
        }

        if (_clipLoaded)
        {
            SetTogglePauseIsOn(true);
            _player[_playerOnAir].Control.Pause();
        }
        else
        {
            if (MediaPlayerData.ClipPlaying == null)
            {
                if (MediaPlayerData.ClipSelected != null)
                {
                    MediaPlayerData.ClipPlaying = MediaPlayerData.ClipSelected;
                }
                else
                {
                    if (MediaPlayerData.PlayList.Count > 0)
                    {
                        MediaPlayerData.ClipSelected = MediaPlayerData.PlayList[0];
                        MediaPlayerData.ClipPlaying = MediaPlayerData.PlayList[0];
                    }
                }
            }
            // Loads and cues the clip; it stays paused because the status is now Paused.
            LoadClip();
        }
    }

    public override void Stop()
    {
        if (MediaPlayerData.PlayList.Count <= 0)
        {
            return;
        }

        SetToggleStopIsOn(true);

        // Stopped is set before the players stop, so Started events no longer switch to Playing.
        this._moduleUI.ModuleData.Status = ModuleData.StatusStates.Stopped;

        MediaPlayerData.ClipPlaying = null;
        MediaPlayerData.ClipCued = false;

        _clipLoaded = false;
        _clipEnd = false;

        MediaPlayerData.ClipPlaying = null;


        // All three players stop, not only the on-air one.
        _player[_playerPrevious].Control.Stop();
        _player[_playerOnAir].Control.Stop();
        _player[_playerNext].Control.Stop();

        // Clearing the held clips forces LoadMedia to reopen files and makes a later
        // FirstFrameReady return early in CueClip.
        _playerClip[_playerPrevious] = null;
        _playerClip[_playerOnAir] = null;
        _playerClip[_playerNext] = null;

        // The output goes back to the module's default texture.
        _moduleUI.InitTexture();

        _moduleUI.UpdateOutputs();
    }

    public override void Previous()
    {
        // Audio is switched off while the clip changes, as in Play.
        GameObject player1Object = mediaPlayersroot.Find("AVPROMediaPlayer 1").gameObject;
        audioOutput = player1Object.GetComponent<AudioOutput>();
        audioOutput.enabled = false;
        // Check if the playlist is empty
        if (MediaPlayerData.PlayList.Count <= 0)
        {
            return;
        }

        // Ensure playback adjustments
        if (_player[_playerOnAir].Control != null)
        {
            _player[_playerOnAir].Control.SetPlaybackRate(1.0f);
        }

        // Handle clip selection
        if (MediaPlayerData.ClipPlaying == null)
        {
            MediaPlayerData.ClipPlaying = MediaPlayerData.ClipSelected;
        }

        // An index of -1, for a clip not in the playlist, matches neither branch, so only the
        // audio routing is redone.
        int i = MediaPlayerData.PlayList.IndexOf(MediaPlayerData.ClipPlaying);

        // Navigate to the previous clip if possible
        if (i > 0)
        {
            // Moving back reuses the previous player through the rotation in LoadClip.
            MediaPlayerData.ClipPlaying = MediaPlayerData.PlayList[i - 1];
            LoadClip();
        }

        // Rewind the current clip if it's the first in the playlist
        if (i == 0)
        {
            // On the first clip, Previous rewinds to its In point instead of moving.
            Rewind();
        }
        // Audio is bound to the new on-air player and switched back on.
        _curentAdioSource = player1Object.GetComponent<AudioSource>();
        audioOutput.ChangeMediaPlayer(_player[_playerOnAir]);
        audioOutput.enabled = true;
    }

    public override void Next()
    {
        GameObject player1Object = mediaPlayersroot.Find("AVPROMediaPlayer 1").gameObject;
        audioOutput = player1Object.GetComponent<AudioOutput>();
        audioOutput.enabled = false;
        // Check if the playlist is empty
        if (MediaPlayerData.PlayList.Count <= 0)
        {
            return;
        }

        // Ensure playback adjustments
        if (_player[_playerOnAir].Control != null)
        {
            _player[_playerOnAir].Control.SetPlaybackRate(1.0f);
        }

        // Handle clip selection
        if (MediaPlayerData.ClipPlaying == null)
        {
            MediaPlayerData.ClipPlaying = MediaPlayerData.ClipSelected;
        }

        // On the last clip nothing changes. An index of -1 is below Count - 1, so it moves to clip
        // 0.
        int i = MediaPlayerData.PlayList.IndexOf(MediaPlayerData.ClipPlaying);

        // Navigate to the next clip if possible
        if (i < MediaPlayerData.PlayList.Count - 1)
        {
            // Moving forward reuses the next player through the rotation in LoadClip.
            MediaPlayerData.ClipPlaying = MediaPlayerData.PlayList[i + 1];
            LoadClip();
        }
        // Audio is bound to the new on-air player and switched back on.
        _curentAdioSource = player1Object.GetComponent<AudioSource>();
        audioOutput.ChangeMediaPlayer(_player[_playerOnAir]);
        audioOutput.enabled = true;
    }

    public override void Rewind()
    {
        if (MediaPlayerData.PlayList.Count <= 0)
        {
            return;
        }


        if (_clipLoaded)
        {
            // Rewind seeks only when a clip is loaded, and it clears the end flag so out-point
            // checks start again.
            _player[_playerOnAir].Control.Seek(MediaPlayerData.ClipPlaying.In - MediaPlayerData.ClipPlaying.Media.StartTime);
            _clipEnd = false;

            // In cue mode, rewinding leaves the clip paused and cued.
            if (MediaPlayerData.CueMode)
            {
                MediaPlayerData.ClipCued = true;
                _player[_playerOnAir].Control.Pause();
            }
        }
    }

    public override void FastBackward()
    {
        // Current time is in the player's own timeline, so it is compared with In less the
        // file's start time: the rate changes once the position is past In.
        if (_clipLoaded && _player[_playerOnAir].Control.GetCurrentTime() > MediaPlayerData.ClipPlaying.In - MediaPlayerData.ClipPlaying.Media.StartTime)
        {
            // Each press makes the rate 1.5 times faster and backward, so repeated presses rewind
            // faster: -1.5, -2.25.
            float playbackRate = -Math.Abs(_player[_playerOnAir].Control.GetPlaybackRate()) * 1.5f;
            _player[_playerOnAir].Control.SetPlaybackRate(playbackRate);
            _player[_playerOnAir].Control.Play();
            _moduleUI.ModuleData.Status = ModuleData.StatusStates.Seeking;
        }
    }

    public override void FastForward()
    {
        // Each press makes the rate 1.5 times larger and forward. Example: 1, then 1.5, then 2.25;
        // after a fast backward at -1.5, the next press gives 2.25.
        if (_clipLoaded && _player[_playerOnAir].Control.GetCurrentTime() > MediaPlayerData.ClipPlaying.In - MediaPlayerData.ClipPlaying.Media.StartTime)
        {
            float playbackRate = Math.Abs(_player[_playerOnAir].Control.GetPlaybackRate()) * 1.5f;
            _player[_playerOnAir].Control.SetPlaybackRate(playbackRate);
            _player[_playerOnAir].Control.Play();
            // The status changes to Seeking, and UpdateClipPlayback only ends clips while Playing,
            // so fast play does not trigger the end mode.
            _moduleUI.ModuleData.Status = ModuleData.StatusStates.Seeking;
        }
    }

    public override void SetClipPosition(float position)
    {
        // Pause runs first: it sets Paused and loads the clip if none is loaded.
        Pause();

	if (_clipLoaded)
    {
            // position is in seconds from the clip's In. Example: In less StartTime of 10 and a
            // position of 3 seek to 13 s in the file.
            _player[_playerOnAir].Control.SeekFast(MediaPlayerData.ClipPlaying.In - MediaPlayerData.ClipPlaying.Media.StartTime + position);
        }

        // Seeking replaces the Paused status just set, which also keeps out-point checks from
        // ending the clip.
        if (_moduleUI.ModuleData.Status != ModuleData.StatusStates.Seeking)
        {
            _moduleUI.ModuleData.Status = ModuleData.StatusStates.Seeking;
        }

        // Clearing the end flag lets a clip that was held at its end play again from the new
        // position.
        _clipEnd = false;
    }


    void Update()
    {
        // The out point is checked before the frame is copied.
        UpdateClipPlayback();

        // A delay above 0 routes frames through the delay chain instead of copying them directly.
        if (_delay > 0)
        {
            UpdatePlayerTextureWithDelay();
        }
        else
        {
            if (_player[_playerOnAir].TextureProducer.RequiresVerticalFlip())
            {
                // The flip material is loaded through Resources on every frame that needs a flip
                // in this path.
                Graphics.Blit(_player[_playerOnAir].TextureProducer.GetTexture(0), _playerTexture, (Material)Resources.Load("Materials/FlipVertical"));
            }
            else
            {
                Graphics.Blit(_player[_playerOnAir].TextureProducer.GetTexture(0), _playerTexture);
            }
        }
    }

    private void OnSettingDelayChanged(float value)
    {
        // Slider values are cut down to whole frames, for example 2.7 becomes 2.
        _delay = (int)value;
        _delayValue.text = _delay.ToString();
        _moduleUI.ModuleData.VideoDelay = _delay;
        // The delay chain is rebuilt at the new length right away.
        UpdateDelayBuffer();
    }

    private void UpdatePlayerTextureWithDelay()
    {
        if (_playerTexture == null)
        {
            return;
        }

        // The flip is applied only to the frame written into the chain.
        Texture sourceTexture = _player[_playerOnAir].TextureProducer.GetTexture(0);
        bool requiresVerticalFlip = _player[_playerOnAir].TextureProducer.RequiresVerticalFlip();

        // Initialiser le matériau uniquement s'il est null
        if (_flipMaterial == null)
        {
            _flipMaterial = (Material)Resources.Load("Materials/FlipVertical");
            if (_flipMaterial == null)
            {
                Debug.LogError("FlipVertical material not found in Resources/Materials.");
                return;
            }
        }

        if (requiresVerticalFlip && sourceTexture != null)
        {
            // The temporary texture has the same size as the decoder output and is released at the
            // end of this call.
            flippedTexture = RenderTexture.GetTemporary(sourceTexture.width, sourceTexture.height);
            Graphics.Blit(sourceTexture, flippedTexture, _flipMaterial);
        }

        Texture textureToUse = requiresVerticalFlip ? flippedTexture : sourceTexture;

        // Update only calls this method when the delay is above 0, but a delay of 0 still copies
        // the source straight through.
        if (_delay == 0)
        {
            Graphics.Blit(sourceTexture, _playerTexture);
        }
        else
        {
            // The chain is rebuilt if its length no longer matches the delay.
            if (_delayTextureBuffer == null || _delayTextureBuffer.Length != _delay)
            {
                UpdateDelayBuffer();
            }

            // The oldest slot goes to the output first. Example: with a delay of 3, the frame
            // shown was stored three calls earlier.
            Graphics.Blit(_delayTextureBuffer[_delay - 1], _playerTexture);

            // Frames move from the end toward the start, so each slot is copied forward before it
            // is overwritten.
            for (int i = _delay - 1; i > 0; i--)
            {
                Graphics.Blit(_delayTextureBuffer[i - 1], _delayTextureBuffer[i]);
            }

            // The newest frame, flipped if needed, enters slot 0.
            Graphics.Blit(textureToUse, _delayTextureBuffer[0]);
        }

        if (flippedTexture != null)
        {
            // The temporary texture goes back to the pool, and the field is cleared so the next
            // call starts empty.
            RenderTexture.ReleaseTemporary(flippedTexture);
            flippedTexture = null;
        }
    }

    private void UpdateDelayBuffer()
    {
        // The old textures are released before the array is replaced.
        if (_delayTextureBuffer != null)
        {
            foreach (RenderTexture tex in _delayTextureBuffer)
            {
                tex.Release();
            }
        }

        // A delay of 0 gives an empty array.
        _delayTextureBuffer = new RenderTexture[_delay];
        if (_playerTexture != null)
        {
            for (int i = 0; i < _delay; i++)
            {
                // Each slot takes the output's size at this moment, with a 32-bit depth buffer.
                _delayTextureBuffer[i] = new RenderTexture(_playerTexture.width, _playerTexture.height, 32);
            }
        }
    }


    private void UpdateClipPlayback()
    {
        // Out-point checks run only while a clip is loaded and has not ended.
        if (!_clipLoaded || _clipEnd)
        {
            return;
        }

        // Checks run at most once per frame interval of the clip. Example: at 25 fps, once per
        // 0.04 s of accumulated time.
        _lastTime += Time.deltaTime;

        float clipFramerate = MediaPlayerData.ClipPlaying.Media.VideoStandard.Framerate;
        if (_lastTime <= 1f / clipFramerate)
        {
            return;
        }

        _lastTime = 0;

        // The video does not stop exactly at the last interesting frame(out frame)
        // To solve this, we need only pre-empt the clip by one frame.
        // (max it will be 1s/FPS of an error)
        double absTime = MediaPlayerData.ClipPlaying.Media.StartTime + _player[_playerOnAir].Control.GetCurrentTime();
        // The end fires one frame early. Example: Out 3630 at 25 fps gives 3629.96.
        float outFrame = MediaPlayerData.ClipPlaying.Out - 1f / clipFramerate;
        // The end action runs only while Playing, so pausing, seeking or fast play past Out does
        // not trigger it.
        if (absTime > outFrame && _moduleUI.ModuleData.Status == ModuleData.StatusStates.Playing)
        {
            OnClipEnd();
        }
    }
    private void OnDestroy()
    {
        // The data event is unsubscribed before the players go, so data changes no longer reach
        // this object.
        MediaPlayerData.MediaPlayerDataEvent -= OnMediaPlayerDataEvent;
        for (int i = 0; i < _player.Length; i++)
        {
            // Destroys each player's object, together with its AudioSource and AudioOutput.
            Destroy(_player[i].gameObject);
        }

        if (_delayTextureBuffer != null)
        {
            foreach (RenderTexture tex in _delayTextureBuffer)
            {
                // The delay textures are released explicitly, since they were created with new
                // RenderTexture.
                tex.Release();
            }
        }
    }

}

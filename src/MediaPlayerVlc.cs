/*
 * Drives a three-deck libVLC playout for one module. The clip on air, the one after it and the one
 * before it are each kept open and paused at their In point in their own Vlc player, so moving by
 * one clip only rotates the deck roles. Transport commands and clip-end rules choose the
 * ClipPlaying; LoadClip maps it onto the decks, LoadMedia and CueClip open and seek them, and
 * OnClipLoaded sets play or pause on the on-air deck. Each frame, Update steps fast backward,
 * refreshes timecodes and polls for the clip end, while coroutines copy the on-air frame into the
 * module's render texture and refresh the info line. Picture adjustments go to all decks and are
 * stored in the module data.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using VideoRack;
using VideoUtilities;
using UnityEngine.Rendering;

/// <summary>
/// Expects exactly three entries in _player, because the role indexes wrap at 2 and the adjustment
/// setters address decks 0, 1 and 2 directly; MediaPlayerData must be a MediaPlayerDataVlc for its
/// casts to succeed.
/// </summary>
public class MediaPlayerVlc : MediaPlayerUI.MediaPlayerBase
{
	#region Variables

	[SerializeField]
	private Toggle _toggleHardwareAcceleration;

	[SerializeField]
	private Vlc[] _player;

	[SerializeField]
	private Slider _sliderContrast;
	[SerializeField]
	private Slider _sliderBrightness;
	[SerializeField]
	private Slider _sliderHue;
	[SerializeField]
	private Slider _sliderSaturation;
	[SerializeField]
	private Slider _sliderGamma;

	[SerializeField]
	private Button _buttonReset;

	/// <summary>
	/// Playback time of the on-air deck in milliseconds, read each frame in UpdateTC and reused by
	/// the fast seek guards and the end-of-clip poll.
	/// </summary>
	private float _time;

	/// <summary>
	/// Clip opened in each deck, at the same index as _player. Null means empty, which forces
	/// LoadMedia to reopen the file and makes CueClip return at once.
	/// </summary>
	private ClipData[] _playerClip;

	/// <summary>
	/// External texture wrapping the on-air deck's native frame; it is destroyed and rebuilt when
	/// the frame size changes.
	/// </summary>
	private Texture2D _playerTexture;
	/// <summary>
	/// Output handed to the module once and never replaced, only resized; each new frame is blitted
	/// into it.
	/// </summary>
	private RenderTexture _playerRenderTexture;
	private Material _materialFlipAndConvertToGamma;

	/// <summary>
	/// Set by the VLC event handler when the on-air deck reports end of media, and consumed and
	/// cleared by the next CheckEndOfClip.
	/// </summary>
	private bool _mediaEndEvent;

	/// <summary>
	/// Seconds of media stepped back per second of real time during fast backward; zero means it is
	/// off.
	/// </summary>
	private float _backwardRate;

	#endregion


	#region Methods

	/// <summary>
	/// Listeners and stored settings are set up before the decks are initialised, so each deck
	/// starts with the stored adjustments. Roles start as 0 previous, 1 on air and 2 next, and the
	/// slot array exists before UpdateDisplayInfos reads it. Autostart runs last, after the
	/// playlist and UI are refreshed.
	/// </summary>
	public override void Initialize(ModuleUI moduleUI)
	{
		_moduleUI = moduleUI;

		MediaPlayerData = _moduleUI.ModuleData.MediaPlayer;

		_toggleHardwareAcceleration.onValueChanged.AddListener(delegate (bool value) {
			((MediaPlayerDataVlc)MediaPlayerData).HardwareAcceleration = value;
		});

		_sliderContrast.onValueChanged.AddListener(SetContrast);
		_sliderBrightness.onValueChanged.AddListener(SetBrightness);
		_sliderHue.onValueChanged.AddListener(SetHue);
		_sliderSaturation.onValueChanged.AddListener(SetSaturation);
		_sliderGamma.onValueChanged.AddListener(SetGamma);

		_buttonReset.onClick.AddListener(Reset);

		// Fills the controls without notification, so the setters do not run before the decks
		// exist.
		LoadSettings();

		_clipLoaded = false;
        MediaPlayerData.ClipCued = false;
		_clipEnd = false;
		_clipSelectedChanged = false;
		_loadMediaDialogOpen = false;
		_playerPrevious = 0;
		_playerOnAir = 1;
		_playerNext = 2;
		_lastTime =0f;

		for (int i = 0; i < _player.Count(); i++)
		{
			_player[i].Init(i);

			_player[i].Player.EnableHardwareDecoding = ((MediaPlayerDataVlc)MediaPlayerData).HardwareAcceleration;
			_player[i].Player.SetAdjustFloat(LibVLCSharp.VideoAdjustOption.Contrast, ((MediaPlayerDataVlc)MediaPlayerData).Contrast);
			_player[i].Player.SetAdjustFloat(LibVLCSharp.VideoAdjustOption.Brightness, ((MediaPlayerDataVlc)MediaPlayerData).Brightness);
			_player[i].Player.SetAdjustFloat(LibVLCSharp.VideoAdjustOption.Hue, ((MediaPlayerDataVlc)MediaPlayerData).Hue);
			_player[i].Player.SetAdjustFloat(LibVLCSharp.VideoAdjustOption.Saturation, ((MediaPlayerDataVlc)MediaPlayerData).Saturation);
			_player[i].Player.SetAdjustFloat(LibVLCSharp.VideoAdjustOption.Gamma, ((MediaPlayerDataVlc)MediaPlayerData).Gamma);

			_player[i].VlcEvent += OnVlcEvent;
		}

		// Created at 2 by 2 and resized by UpdateTexture once the first frame size is known.
		RenderTextureDescriptor desc = new RenderTextureDescriptor(2, 2, RenderTextureFormat.ARGB32);
		desc.useDynamicScale = true;
		desc.sRGB = false;
		desc.colorFormat = RenderTextureFormat.ARGB32;
		_playerRenderTexture = new RenderTexture(desc);
		_moduleUI.Texture = _playerRenderTexture;

		_materialFlipAndConvertToGamma = Resources.Load("Materials/FlipVerticalAndConvertToGamma") as Material;

		StartCoroutine(UpdateTexture());

		_playerClip = new ClipData[3];

		_moduleUI.ModuleData.Status = ModuleData.StatusStates.Stopped;

		// Restores the stored playing and selected clips by Id against the current playlist. A
		// clip that is not found and one found at index 0 both resolve to the first entry.
		if (MediaPlayerData.PlayList?.Count > 0)
		{
			if (MediaPlayerData.ClipPlaying != null)
			{
				ClipData lastClipPlaying = MediaPlayerData.PlayList.Where((clip) => clip.Id == MediaPlayerData.ClipPlaying.Id).FirstOrDefault();
				if (MediaPlayerData.PlayList.IndexOf(lastClipPlaying) > 0)
				{
					MediaPlayerData.ClipPlaying = MediaPlayerData.PlayList[MediaPlayerData.PlayList.IndexOf(lastClipPlaying)];
				}
				else
				{
					MediaPlayerData.ClipPlaying = MediaPlayerData.PlayList[0];
				}
			}
			else
			{
				MediaPlayerData.ClipPlaying = MediaPlayerData.PlayList[0];
			}

			if (MediaPlayerData.ClipSelected != null)
			{
				ClipData lastClipSelected = MediaPlayerData.PlayList.Where((clip) => clip.Id == MediaPlayerData.ClipSelected.Id).FirstOrDefault();
				if (MediaPlayerData.PlayList.IndexOf(lastClipSelected) > 0)
				{
					MediaPlayerData.ClipSelected = MediaPlayerData.PlayList[MediaPlayerData.PlayList.IndexOf(lastClipSelected)];
				}
				else
				{
					MediaPlayerData.ClipSelected = MediaPlayerData.PlayList[0];
				}
			}
			else
			{
				MediaPlayerData.ClipSelected = MediaPlayerData.PlayList[0];
			}
		}

		// Unsubscribed in OnDisable.
		MediaPlayerData.MediaPlayerDataEvent += OnMediaPlayerDataEvent;

		UpdateUI();
        UpdatePlaylist();

		StartCoroutine(UpdateDisplayInfos());

		if (MediaPlayerData.PlaylistAutoStartEnable && MediaPlayerData.PlayList.Count > 0)
		{
			Play();
		}
	}

	/// <summary>
	/// Pushes stored values into the controls without firing their listeners; Reset calls it after
	/// the setters so the sliders show the new values.
	/// </summary>
	private void LoadSettings()
	{
		_toggleHardwareAcceleration.SetIsOnWithoutNotify(((MediaPlayerDataVlc)MediaPlayerData).HardwareAcceleration);
		_sliderContrast.SetValueWithoutNotify(((MediaPlayerDataVlc)MediaPlayerData).Contrast);
		_sliderBrightness.SetValueWithoutNotify(((MediaPlayerDataVlc)MediaPlayerData).Brightness);
		_sliderHue.SetValueWithoutNotify(((MediaPlayerDataVlc)MediaPlayerData).Hue);
		_sliderSaturation.SetValueWithoutNotify(((MediaPlayerDataVlc)MediaPlayerData).Saturation);
		_sliderGamma.SetValueWithoutNotify(((MediaPlayerDataVlc)MediaPlayerData).Gamma);
	}

	/// <summary>
	/// Rebuilds the info line once a second, for example "Clip n° 2 / 5" when the clip playing sits
	/// at index 1 of five. While the on-air slot is empty the previous string is shown again, so
	/// the last text stays after Stop.
	/// </summary>
	IEnumerator UpdateDisplayInfos()
	{
		string infos = "";

		while (true)
		{
			if (_playerClip[_playerOnAir] != null)
			{
				if (MediaPlayerData?.ClipPlaying != null)
				{
					infos = MediaPlayerData.ClipPlaying.Media.Filename + " - " + MediaPlayerData.ClipPlaying.Media.VideoStandard.Width.ToString() + "x" + MediaPlayerData.ClipPlaying.Media.VideoStandard.Height.ToString() + " " + MediaPlayerData.ClipPlaying.Media.VideoStandard.Framerate.ToString() + (MediaPlayerData.ClipPlaying.Media.VideoStandard.Interlaced ? "i" : "p");

					infos += " - Clip n° " + (MediaPlayerData.PlayList.IndexOf(MediaPlayerData.ClipPlaying) + 1).ToString() + " / " + MediaPlayerData.PlayList.Count.ToString();
					infos += " In: " + Timecode.SecondsToHms(_playerClip[_playerOnAir].In);
					infos += " Out: " + Timecode.SecondsToHms(_playerClip[_playerOnAir].Out);
				}
				else
				{
					infos = "---";
				}
			}

			SetTextinfo(infos);

			yield return new WaitForSeconds(1f);
		}
	}

	/// <summary>
	/// Converts the on-air deck time into clip and playlist timecodes. Example: StartTime 10 s, In
	/// 12 s, Out 22 s and deck time 5000 ms give a clip time of 3 s, 7 s remaining and progress
	/// 0.3; with the clip starting 30 s into the playlist, the playlist position is 33 s.
	/// </summary>
	void UpdateTC()
	{
		_time = Convert.ToSingle(_player[_playerOnAir].Player.Time);

		string tcPlaylistPosition = "--:--:--:--";

		if (_clipLoaded)
		{
			// In on the deck's own time base, since the deck counts from the media start rather
			// than from StartTime.
			float clipInTime = MediaPlayerData.ClipPlaying.In - MediaPlayerData.ClipPlaying.Media.StartTime;
			float currentClipTime = (_time / 1000) - clipInTime;
			float clipRemainTime = (MediaPlayerData.ClipPlaying.Out - MediaPlayerData.ClipPlaying.In) - currentClipTime;
			float currentClipProgress = currentClipTime / (MediaPlayerData.ClipPlaying.Out - MediaPlayerData.ClipPlaying.In);

			float currentPosition = MediaPlayerData.clipPlayingStartPositionInPlaylist + currentClipTime;

            MediaPlayerData.currentPosition = currentPosition;

			float playlistRemainTime = MediaPlayerData.PlaylistDuration - currentPosition;
            float playlistProgress = currentPosition / MediaPlayerData.PlaylistDuration;

			float framerate = MediaPlayerData.ClipPlaying.Media.VideoStandard.Framerate;

			SetTextClipPosition(Timecode.SecondsToTimecode(currentClipTime, framerate));
			SetTextClipRemain(Timecode.SecondsToTimecode(clipRemainTime, framerate));

			// The scrollbars are left alone while the user drags them, so the drag is not
			// overwritten each frame.
			if (!_scrubbingClip)
			{
				SetScrollbarClipPosition(currentClipProgress);
			}

			tcPlaylistPosition = Timecode.SecondsToTimecode(currentPosition, framerate);
			SetTextPlaylistPosition(tcPlaylistPosition);
			SetTextPlaylistRemain(Timecode.SecondsToTimecode(playlistRemainTime, framerate));

			if (!_scrubbingPlaylist)
			{
				SetScrollbarPlaylistPosition(playlistProgress);
			}
		}
		else
		{
			SetTextClipPosition(tcPlaylistPosition);
			SetTextClipRemain(tcPlaylistPosition);
			SetScrollbarClipPosition(0);

			SetTextPlaylistPosition(tcPlaylistPosition);
			SetTextPlaylistRemain(tcPlaylistPosition);
			SetScrollbarPlaylistPosition(0);

		}

	// The module timecode is the playlist position, or the dash placeholder when no clip is
	// loaded.
	_moduleUI.ModuleData.Timecode = tcPlaylistPosition;

	}

	#region VLC media player

    /// <summary>
    /// Each adjustment setter applies the value to all three decks, so a deck rotated on air
    /// already matches, then stores it in the module data.
    /// </summary>
    private void SetContrast(float value)
	{
		_player[0]?.Player.SetAdjustFloat(LibVLCSharp.VideoAdjustOption.Contrast, value);
		_player[1]?.Player.SetAdjustFloat(LibVLCSharp.VideoAdjustOption.Contrast, value);
		_player[2]?.Player.SetAdjustFloat(LibVLCSharp.VideoAdjustOption.Contrast, value);

		((MediaPlayerDataVlc)MediaPlayerData).Contrast = value;
	}

	private void SetBrightness(float value)
	{
		_player[0]?.Player.SetAdjustFloat(LibVLCSharp.VideoAdjustOption.Brightness, value);
		_player[1]?.Player.SetAdjustFloat(LibVLCSharp.VideoAdjustOption.Brightness, value);
		_player[2]?.Player.SetAdjustFloat(LibVLCSharp.VideoAdjustOption.Brightness, value);

		((MediaPlayerDataVlc)MediaPlayerData).Brightness = value;
	}

	private void SetHue(float value)
	{
		_player[0]?.Player.SetAdjustFloat(LibVLCSharp.VideoAdjustOption.Hue, value);
		_player[1]?.Player.SetAdjustFloat(LibVLCSharp.VideoAdjustOption.Hue, value);
		_player[2]?.Player.SetAdjustFloat(LibVLCSharp.VideoAdjustOption.Hue, value);

		((MediaPlayerDataVlc)MediaPlayerData).Hue = value;
	}

	private void SetSaturation(float value)
	{
		_player[0]?.Player.SetAdjustFloat(LibVLCSharp.VideoAdjustOption.Saturation, value);
		_player[1]?.Player.SetAdjustFloat(LibVLCSharp.VideoAdjustOption.Saturation, value);
		_player[2]?.Player.SetAdjustFloat(LibVLCSharp.VideoAdjustOption.Saturation, value);

		((MediaPlayerDataVlc)MediaPlayerData).Saturation = value;
	}

	private void SetGamma(float value)
	{
		_player[0]?.Player.SetAdjustFloat(LibVLCSharp.VideoAdjustOption.Gamma, value);
		_player[1]?.Player.SetAdjustFloat(LibVLCSharp.VideoAdjustOption.Gamma, value);
		_player[2]?.Player.SetAdjustFloat(LibVLCSharp.VideoAdjustOption.Gamma, value);

		((MediaPlayerDataVlc)MediaPlayerData).Gamma = value;
	}

	/// <summary>
	/// Writes the default adjustments through the setters, then refreshes the controls, which the
	/// setters do not touch.
	/// </summary>
	private void Reset()
	{
		SetBrightness(1f);
		SetContrast(1f);
		SetHue(0f);
		SetSaturation(1.5f);
		SetGamma(1f);

		LoadSettings();
	}

	public override void LoadClip() // Charge le clip selectionné dans le bon player et charge aussi le suivant et le précédent
	{
		int currentClipIndexInPlaylist = MediaPlayerData.PlayList.IndexOf(MediaPlayerData.ClipPlaying);

		Debug.Log("Playing clip " + currentClipIndexInPlaylist);

		if (MediaPlayerData.ClipPlaying == _playerClip[_playerNext]) // si le clip chargé sur le player next est aussi le clip playing, on prends la place du next, on charge les clips voisins
		{
			// With roles 0, 1, 2 a shift of 1 gives previous 1, on air 2, next 0: the old on-air
			// deck becomes previous and is re-cued at its In, and the deck freed from previous is
			// reused for the following clip.
			ShiftPlayers(1);
			OnClipLoaded();
			CueClip(_playerPrevious);

			if (currentClipIndexInPlaylist > -1) // charge le clip suivant sur le player next
			{
				int nextClipIndex = currentClipIndexInPlaylist;
				// Wraps to the first clip after the last, so in a one-clip playlist the next deck
				// gets the same clip.
				if (currentClipIndexInPlaylist + 1 < MediaPlayerData.PlayList.Count)
				{
					nextClipIndex += 1;
				}
				else
				{
					nextClipIndex = 0;
				}
				LoadMedia(_playerNext, MediaPlayerData.PlayList[nextClipIndex]);
			}
		}
		else if (MediaPlayerData.ClipPlaying == _playerClip[_playerPrevious]) // si le clip chargé sur le player previous est aussi le clip playing, on prends la place du previous, on charge les clips voisins
		{
			// With roles 0, 1, 2 a shift of -1 gives previous 2, on air 0, next 1: the old on-air
			// deck becomes next and is re-cued, and the deck freed from next is reused for the
			// clip before.
			ShiftPlayers(-1);
			OnClipLoaded();
			CueClip(_playerNext);

			if (currentClipIndexInPlaylist > -1) // charge le clip précédent sur le player previous
			{
				int previousClipIndex = currentClipIndexInPlaylist;
				if (currentClipIndexInPlaylist - 1 >= 0)
				{
					previousClipIndex -= 1;
				}
				else
				{
					// Wraps to the last clip before the first.
					previousClipIndex = MediaPlayerData.PlayList.Count -1;
				}
				LoadMedia(_playerPrevious, MediaPlayerData.PlayList[previousClipIndex]);
			}
		}
		else
		{
			// No deck holds the clip, so all three are loaded. ClipCued stays false until CueClip
			// reports the on-air deck cued.
			MediaPlayerData.ClipCued = false;

			// A ClipPlaying missing from the playlist gives index -1, and then no deck is loaded.
			if (currentClipIndexInPlaylist > -1)
			{
				LoadMedia(_playerOnAir, MediaPlayerData.PlayList[currentClipIndexInPlaylist]);
			}

			if (currentClipIndexInPlaylist > -1) // charge le clip suivant sur le player next
			{
				int nextClipIndex = currentClipIndexInPlaylist;
				if (currentClipIndexInPlaylist + 1 < MediaPlayerData.PlayList.Count)
				{
					nextClipIndex += 1;
				}
				else
				{
					nextClipIndex = 0;
				}
				LoadMedia(_playerNext, MediaPlayerData.PlayList[nextClipIndex]);
			}

			if (currentClipIndexInPlaylist > -1) // charge le clip précédent sur le player previous
			{
				int previousClipIndex = currentClipIndexInPlaylist;
				if (currentClipIndexInPlaylist - 1 >= 0)
				{
					previousClipIndex -= 1;
				}
				else
				{
					previousClipIndex = MediaPlayerData.PlayList.Count -1;
				}
				LoadMedia(_playerPrevious, MediaPlayerData.PlayList[previousClipIndex]);
			}
		}
	}

	/// <summary>
	/// Rotates each role index by offset within 0 to 2. Each index is corrected by one step only,
	/// so only offsets of -1, 0 and 1 keep the three roles distinct.
	/// </summary>
	private void ShiftPlayers(int offset)
    {
		_playerPrevious += offset;

		if (_playerPrevious < 0)
        {
			_playerPrevious = 2;
		}
		if (_playerPrevious > 2)
		{
			_playerPrevious = 0;
		}

		_playerOnAir += offset;

		if (_playerOnAir < 0)
		{
			_playerOnAir = 2;
		}
		if (_playerOnAir > 2)
		{
			_playerOnAir = 0;
		}

		_playerNext += offset;

		if (_playerNext < 0)
		{
			_playerNext = 2;
		}
		if (_playerNext > 2)
		{
			_playerNext = 0;
		}
	}

	/// <summary>
	/// Reopens the file only when the slot is empty or holds another file. A clip from the same
	/// file only replaces the slot and seeks to its In. Volume is set on every call, so a clip
	/// volume of 0.8 becomes 80.
	/// </summary>
	private void LoadMedia(int playerIndex, ClipData clip) // charge le media dans le player
	{
		try
		{
			_player[playerIndex].Player.Volume = (int)(clip.Volume * 100);

			if (_player[playerIndex] == null | _playerClip[playerIndex]?.Media == null | _playerClip[playerIndex]?.Media.Filename != clip.Media.Filename)
			{
				_playerClip[playerIndex] = clip;

				string mediaPath = Path.Combine(clip.Media.Path, clip.Media.Filename);
				// libVLC is given a file URI built from the absolute path.
				string mediaFullPath = "file:///" + Path.GetFullPath(mediaPath);

				if (playerIndex == _playerPrevious)
				{
					Debug.Log("Load media: " + mediaFullPath + " in player Before");
				}
				if (playerIndex == _playerOnAir)
				{
					Debug.Log("Load media: " + mediaFullPath + " in player On Air");
				}
				if (playerIndex == _playerNext)
				{
					Debug.Log("Load media: " + mediaFullPath + " in player Next");
				}

				try
				{
					_player[playerIndex].OpenMedia(mediaFullPath);
				}
				catch (Exception e)
				{
					_moduleUI.VideoRackUI.Status.DisplayMessage("Failed to load media " + mediaPath + " " + e.Message, true);
					_moduleUI.ModuleData.Status = ModuleData.StatusStates.Error;
					clip.MediaError = true;
					Debug.Log(e.Message);
				}

				StartCoroutine(WaitMediaLoaded(playerIndex));
			}
			else
			{
				_playerClip[playerIndex] = clip;
				CueClip(playerIndex);
			}
		}
		catch (Exception e)
		{
			_moduleUI.VideoRackUI.Status.DisplayMessage("Failed to load media " + e.Message, true);
		}
	}

	/// <summary>
	/// Cueing waits until the deck reports seekable, then a further half second, before seeking to
	/// In.
	/// </summary>
	IEnumerator WaitMediaLoaded(int playerIndex)
	{
		yield return new WaitWhile(() => !_player[playerIndex].Player.IsSeekable);
		yield return new WaitForSeconds(0.5f);

		CueClip(playerIndex);
	}

	private void CueClip(int playerIndex)
	{
		// A player that gets seekable after Stop has no clip left to cue.
		if (_playerClip[playerIndex] == null) { return; }

		// Seek target is In on the deck's time base; In 12.5 s with StartTime 10 s gives 2500 ms.
		_player[playerIndex].Player.SetTime(Convert.ToInt64(((_playerClip[playerIndex].In - _playerClip[playerIndex].Media.StartTime) * 1000) + 0), false);

		// The player being cued waits paused on its In; OnClipLoaded decides for the on-air one.
		if(_player[playerIndex].Player.IsPlaying)
        {
			_player[playerIndex].Player.Pause();
		}

		if (playerIndex == _playerPrevious)
		{
			Debug.Log("Media loaded in player Before - cue at " + _playerClip[playerIndex].In);
		}
		if (playerIndex == _playerOnAir)
		{
			Debug.Log("Media loaded in player On Air - cue at " + _playerClip[playerIndex].In);
		}
		if (playerIndex == _playerNext)
		{
			Debug.Log("Media loaded in player Next - cue at " + _playerClip[playerIndex].In);
		}

		// Only the on-air deck goes on to decide playback; the neighbour decks stay paused at
		// their In.
		if (playerIndex == _playerOnAir)
		{
            MediaPlayerData.ClipCued = true;
			OnClipLoaded();
		}
	}

	/// <summary>
	/// Applies the play state to the on-air deck. Cue mode always holds it paused and cued;
	/// otherwise a module already Paused stays paused, and any other status starts playback. The
	/// end and scrubbing flags are cleared so the timecode and scrollbars follow the new clip.
	/// </summary>
	private void OnClipLoaded()
	{
		_clipLoaded = true;
		_clipEnd = false;
		_scrubbingClip = false;
		_scrubbingPlaylist = false;

		if (MediaPlayerData.CueMode)
		{
			if (_player[_playerOnAir].Player.State != LibVLCSharp.VLCState.Paused)
			{
				_player[_playerOnAir].Player.Pause();
			}

			MediaPlayerData.ClipCued = true;
			_moduleUI.ModuleData.Status = ModuleData.StatusStates.Paused;
		}
		else
		{
			if (_moduleUI.ModuleData.Status == ModuleData.StatusStates.Paused)
			{
				if (_player[_playerOnAir].Player.State != LibVLCSharp.VLCState.Paused)
				{
					_player[_playerOnAir].Player.Pause();
				}
			}
			else
			{
				MediaPlayerData.ClipCued = false;

				_moduleUI.ModuleData.Status = ModuleData.StatusStates.Playing;

				if (_player[_playerOnAir].Player.State != LibVLCSharp.VLCState.Playing)
				{
					_player[_playerOnAir].Player.Play();
				}
			}
		}

		// A playlist seek into this clip is set now that it is loaded.
		if (_clipPositionOnLoad >= 0)
		{
			SetClipPosition(_clipPositionOnLoad);
			_clipPositionOnLoad = -1f;
		}
	}

	private void OnClipEnd()
	{
		// Runs once per clip end, from the VLC end event or from the poll. A null data object,
		// clip or end mode matches no case and does nothing.
		switch (MediaPlayerData?.ClipPlaying?.EndMode)
		{
			case ClipData.EndModes.Chain:
				// Chain moves on while the clip is not the last; from the last it returns to the
				// first only with PlaylistLoop set, and pauses otherwise.
				if (MediaPlayerData.PlayList.IndexOf(MediaPlayerData.ClipPlaying) < MediaPlayerData.PlayList.Count - 1)
				{
					Next();
				}
				else if (MediaPlayerData.PlaylistLoop)
				{
					if (MediaPlayerData.PlayList.Count > 0)
					{
						MediaPlayerData.ClipPlaying = MediaPlayerData.PlayList[0];
						LoadClip();
					}
				}
				else
				{
					Pause();
				}
				break;
			case ClipData.EndModes.Hold:
				// Setting _clipEnd stops the end poll and makes Play update only the toggles
				// instead of restarting.
				_clipEnd = true;
				Pause();
				if (MediaPlayerData.CueMode && MediaPlayerData.PlaylistAutoCueNext)
                {
					StartCoroutine(AutoCueNext());
				}
				break;
			case ClipData.EndModes.Loop:
				// Loop seeks back to In without changing the play state. A player that has ended
				// ignores the seek, so its clip is loaded again, which cues it at In and plays it.
				if (_player[_playerOnAir].Player.State == LibVLCSharp.VLCState.Ended)
				{
					_playerClip[_playerOnAir] = null;
					LoadMedia(_playerOnAir, MediaPlayerData.ClipPlaying);
					break;
				}
				_player[_playerOnAir].Player.SetTime(Convert.ToInt64(((MediaPlayerData.ClipPlaying.In - MediaPlayerData.ClipPlaying.Media.StartTime) * 1000) + 0), false);
				break;
			case ClipData.EndModes.Stop:
				_clipEnd = true;
				Stop();
				break;
			case ClipData.EndModes.Goto:
				// An index at or past the playlist count pauses instead of jumping.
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
				MediaPlayerData.ClipPlaying = MediaPlayerData.PlayList[0];
				LoadClip();
				break;
			case ClipData.EndModes.Last:
				MediaPlayerData.ClipPlaying = MediaPlayerData.PlayList.Last();
				LoadClip();
				break;
		}
	}

	/// <summary>
	/// Does nothing on an empty playlist. Resets the deck rate to 1, so any fast forward ends.
	/// </summary>
	public override void Play()
	{
		if(MediaPlayerData.PlayList.Count <= 0) { return; }

		SetTogglePlayIsOn(true);
		_moduleUI.ModuleData.Status = ModuleData.StatusStates.Playing;

		MediaPlayerData.ClipCued = false;

		_scrubbingClip = false;
		_scrubbingPlaylist = false;

		if (_player[_playerOnAir] != null)
		{
			_player[_playerOnAir].Player.SetRate(1f);
		}

		// A selection changed since the last load takes effect here: the selected clip becomes the
		// playing one and is loaded fresh.
		if (_clipSelectedChanged)
		{
			_clipSelectedChanged = false;
			MediaPlayerData.ClipPlaying = MediaPlayerData.ClipSelected;
			_clipLoaded = false;
		}

		// A loaded clip resumes, but one that has reached its end is not restarted; the toggles
		// are set back to stop or pause to match its end mode.
		if (_clipLoaded)
		{
			if (!_clipEnd)
			{
				_player[_playerOnAir].Player.Play();
			}
			else
			{
				if(MediaPlayerData.ClipPlaying.EndMode == ClipData.EndModes.Stop)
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
			// With nothing playing, falls back to the selection, then to the first playlist entry.
			if (MediaPlayerData.ClipPlaying == null)
			{
				if(MediaPlayerData.ClipSelected != null)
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

			LoadClip();
		}
	}

	/// <summary>
	/// Mirrors Play, but with the status already Paused, so a clip it has to load stays paused once
	/// OnClipLoaded runs.
	/// </summary>
	public override void Pause()
	{
		if (MediaPlayerData.PlayList.Count <= 0) { return; }

		SetTogglePauseIsOn(true);
		_moduleUI.ModuleData.Status = ModuleData.StatusStates.Paused;

		if (_player[_playerOnAir] != null)
		{
			_player[_playerOnAir].Player.SetRate(1f);
		}

		if (_clipSelectedChanged)
		{
			_clipSelectedChanged = false;
			MediaPlayerData.ClipPlaying = MediaPlayerData.ClipSelected;
			_clipLoaded = false;
			MediaPlayerData.ClipCued = false;
		}

		if (_clipLoaded)
		{
			SetTogglePauseIsOn(true);

			if (_player[_playerOnAir].Player.State != LibVLCSharp.VLCState.Paused)
			{
				_player[_playerOnAir].Player.Pause();
			}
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

			LoadClip();
		}
	}

	/// <summary>
	/// Clearing every slot makes CueClip return early for decks that become seekable later, and
	/// makes the next LoadMedia reopen each file.
	/// </summary>
	public override void Stop()
	{
		if (MediaPlayerData.PlayList.Count <= 0) { return; }

		SetToggleStopIsOn(true);
		_moduleUI.ModuleData.Status = ModuleData.StatusStates.Stopped;

		MediaPlayerData.ClipPlaying = null;
		MediaPlayerData.ClipCued = false;
		_clipLoaded = false;
		_clipEnd = false;

		_player[_playerPrevious].Player.Stop();
		_player[_playerOnAir].Player.Stop();
		_player[_playerNext].Player.Stop();

		_playerClip[_playerPrevious] = null;
		_playerClip[_playerOnAir] = null;
		_playerClip[_playerNext] = null;
	}

	/// <summary>
	/// On the first clip it rewinds instead; a ClipPlaying not found in the playlist gives -1 and
	/// nothing happens.
	/// </summary>
	public override void Previous()
	{
		if (MediaPlayerData.PlayList.Count <= 0) { return; }

		if (_player[_playerOnAir] != null)
		{
			_player[_playerOnAir].Player.SetRate(1f);
		}

		if (MediaPlayerData.ClipPlaying == null)
		{
			MediaPlayerData.ClipPlaying = MediaPlayerData.ClipSelected;
		}

		int indexOfElementToFind = MediaPlayerData.PlayList.IndexOf(MediaPlayerData.ClipPlaying);
		if (indexOfElementToFind > 0)
		{
			MediaPlayerData.ClipPlaying = MediaPlayerData.PlayList[indexOfElementToFind - 1];
			LoadClip();
		}

		if (indexOfElementToFind == 0)
		{
			Rewind();
		}
	}

	/// <summary>
	/// On the last clip nothing happens; a ClipPlaying not found gives -1, so the first entry is
	/// loaded.
	/// </summary>
	public override void Next()
	{
		if (MediaPlayerData.PlayList.Count <= 0) { return; }

		if (_player[_playerOnAir] != null)
		{
			_player[_playerOnAir].Player.SetRate(1f);
		}

		if (MediaPlayerData.ClipPlaying == null)
		{
			MediaPlayerData.ClipPlaying = MediaPlayerData.ClipSelected;
		}

		int indexOfElementToFind = MediaPlayerData.PlayList.IndexOf(MediaPlayerData.ClipPlaying);
		if (indexOfElementToFind < MediaPlayerData.PlayList.Count - 1)
		{
			MediaPlayerData.ClipPlaying = MediaPlayerData.PlayList[indexOfElementToFind + 1];
			LoadClip();
		}
	}

	/// <summary>
	/// Seeks to In and clears the end flag so Play resumes; in cue mode it holds the deck paused
	/// and marks it cued.
	/// </summary>
	public override void Rewind()
	{
		if (MediaPlayerData.PlayList.Count <= 0) { return; }

		if (_clipLoaded)
		{
			_player[_playerOnAir].Player.SetTime(Convert.ToInt64(((MediaPlayerData.ClipPlaying.In - MediaPlayerData.ClipPlaying.Media.StartTime) * 1000) + 0), false);

			_clipEnd = false;

			if (MediaPlayerData.CueMode)
			{
                MediaPlayerData.ClipCued = true;
				if (_player[_playerOnAir].Player.State != LibVLCSharp.VLCState.Paused)
				{
					_player[_playerOnAir].Player.Pause();
				}
			}
		}
	}

	public override void FastBackward()
	{
		// Acts only past In: deck time over 1000 in seconds is compared with In minus StartTime,
		// for example 5000 ms against 2 s.
		if (_clipLoaded && _time/1000 > MediaPlayerData.ClipPlaying.In - MediaPlayerData.ClipPlaying.Media.StartTime)
		{
			// libvlc plays forward only, so the player waits paused while Update steps its time
			// back. Each press rewinds 1.5 times faster, for example 1.5, 2.25. Play, Pause, Stop
			// and the skip commands end it, as they leave Seeking.
			_backwardRate = _backwardRate > 0 ? _backwardRate * 1.5f : 1.5f;
			if (_player[_playerOnAir].Player.State != LibVLCSharp.VLCState.Paused)
			{
				_player[_playerOnAir].Player.Pause();
			}
			_moduleUI.ModuleData.Status = ModuleData.StatusStates.Seeking;

			Debug.Log("Fast backward");
		}
	}

	/// <summary>
	/// Multiplies the deck's current rate, so repeated presses give 1.5, then 2.25, and it clears
	/// any backward stepping. Play, Pause, Previous and Next set the rate back to 1.
	/// </summary>
	public override void FastForward()
	{
		if (_clipLoaded && _time / 1000 > MediaPlayerData.ClipPlaying.In - MediaPlayerData.ClipPlaying.Media.StartTime)
		{
			_backwardRate = 0;
			float newRate = _player[_playerOnAir].Player.Rate * 1.5f;
			_player[_playerOnAir].Player.SetRate(newRate);
			_player[_playerOnAir].Player.Play();
			_moduleUI.ModuleData.Status = ModuleData.StatusStates.Seeking;
		}
	}

	/// <summary>
	/// Also called by OnClipLoaded for a position held back until the clip loaded.
	/// </summary>
	public override void SetClipPosition(float position)
	{
		_backwardRate = 0;
		if (_clipLoaded)
		{
			// Position is in seconds relative to In.
			_player[_playerOnAir].Player.SetTime(Convert.ToInt64(((MediaPlayerData.ClipPlaying.In - MediaPlayerData.ClipPlaying.Media.StartTime) + position) * 1000), true);

			if (_player[_playerOnAir].Player.State != LibVLCSharp.VLCState.Paused)
			{
				_player[_playerOnAir].Player.Pause();
			}

			// Keeps Seeking so a fast backward in progress is not ended by the scrub.
			if(_moduleUI.ModuleData.Status != ModuleData.StatusStates.Seeking)
			{
				_moduleUI.ModuleData.Status = ModuleData.StatusStates.Paused;
			}
		}
	}

	#endregion

	#region Unity events
	/// <summary>
	/// The backward step runs before UpdateTC, so the timecode and the end poll see the stepped
	/// time in the same frame.
	/// </summary>
	void Update()
	{
		// Fast backward steps the paused on-air player back by its rate each frame, down to In.
		if (_backwardRate > 0 && _moduleUI.ModuleData.Status == ModuleData.StatusStates.Seeking)
		{
			long inTime = Convert.ToInt64((MediaPlayerData.ClipPlaying.In - MediaPlayerData.ClipPlaying.Media.StartTime) * 1000);
			// Rate 1.5 with a 0.02 s frame moves back 30 ms, never before In.
			_player[_playerOnAir].Player.SetTime(Math.Max(inTime, _player[_playerOnAir].Player.Time - Convert.ToInt64(_backwardRate * Time.deltaTime * 1000)), true);
		}
		else
		{
			// Any status other than Seeking turns fast backward off.
			_backwardRate = 0;
		}

		UpdateTC();
		CheckEndOfClip();
	}

	void CheckEndOfClip()
	{
		// Consumes the flag set by OnVlcEvent, so OnClipEnd runs here in Update rather than inside
		// the event handler.
		if (_mediaEndEvent) // fin d'un clip
		{
			_mediaEndEvent = false;
			OnClipEnd();
		}
		else if (_clipLoaded && !_clipEnd) // this a work around to detect end of clip when the twice player are @ the same media time and may be end not detected
		{
			_lastTime += Time.deltaTime;

			// Checks once per frame period; at 25 fps that is every 0.04 s of real time.
			if(_lastTime > 1f / MediaPlayerData.ClipPlaying.Media.VideoStandard.Framerate)
            {
				_lastTime = 0;

				// Back on the media's time base: StartTime 10 s plus 12 s of deck time gives 22 s,
				// directly comparable with Out.
				float currentClipTime = MediaPlayerData.ClipPlaying.Media.StartTime + (_time / 1000);
				float framerate = MediaPlayerData.ClipPlaying.Media.VideoStandard.Framerate;

				// With Out 22 s at 25 fps the clip ends once past 21.96 s, and only while the
				// status is Playing.
				if (currentClipTime > MediaPlayerData.ClipPlaying.Out - (1f/ framerate) && _moduleUI.ModuleData.Status == ModuleData.StatusStates.Playing)
				{
					OnClipEnd();
				}
            }
		}
	}

	IEnumerator UpdateTexture()
	{
		while (true)
		{
			// The external texture is created from the first decoded frame that has a non-zero
			// size, and again once a clip of another size is on air. Otherwise only its native
			// pointer is swapped. The render texture is resized to match and the outputs are
			// refreshed.
			uint width = 0;
			uint height = 0;
			_player[_playerOnAir].Player.Size(0, ref width, ref height);
			// A size change only destroys the texture; a new one is built below from the next
			// updated frame.
			if (_playerTexture != null && width != 0 && height != 0 && (width != _playerTexture.width || height != _playerTexture.height))
			{
				Destroy(_playerTexture);
				_playerTexture = null;
			}

			if (_playerTexture == null)
			{
				var texturePointer = _player[_playerOnAir].Player.GetTexture(out var updated);

				if (width != 0 && height != 0 && updated && texturePointer != IntPtr.Zero)
				{
					_playerTexture = Texture2D.CreateExternalTexture((int)width, (int)height, TextureFormat.BGRA32, false, true, texturePointer);
					_playerRenderTexture.Release();
					_playerRenderTexture.width = (int)width;
					_playerRenderTexture.height = (int)height;

					_moduleUI.UpdateOutputs();
				}
			}
			else if (_playerTexture != null)
			{
				var texturePointer = _player[_playerOnAir].Player.GetTexture(out var updated);
				if (updated)
				{
					// Each new frame swaps in the native pointer, then is flipped and converted
					// into the module's render texture.
					_playerTexture.UpdateExternalTexture(texturePointer);

					if (_playerRenderTexture != null && _materialFlipAndConvertToGamma != null)
					{
						Graphics.Blit(_playerTexture, _playerRenderTexture, _materialFlipAndConvertToGamma);
					}
				}
			}

			yield return null;
		}
	}

	/// <summary>
	/// Events from every deck arrive here tagged with the deck index; only end of media on the
	/// on-air deck is acted on.
	/// </summary>
	void OnVlcEvent(object o, Vlc.VlcEventArgs args)
	{
		switch (args.VlcEventType)
		{
			case Vlc.VlcEventArgs.VlcEventTypes.EndReached:
				Debug.Log("Clip end in player " + args.Id);
				if (args.Id == _playerOnAir)
				{
					_mediaEndEvent = true;
				}
				break;

			case Vlc.VlcEventArgs.VlcEventTypes.Buffering:
				// The buffering argument is compared as text, so only exactly 100 is logged.
				if (args.Args.ToString() == "100")
				{
					Debug.Log("Buffering complete " + args.Id);
				}
				break;

			case Vlc.VlcEventArgs.VlcEventTypes.Opening:
				Debug.Log("Opening " + args.Id);
				break;

			case Vlc.VlcEventArgs.VlcEventTypes.EncounteredError:
				break;
		}
	}

	void OnDisable()
	{
		// Removes the handlers added in Initialize.
		MediaPlayerData.MediaPlayerDataEvent -= OnMediaPlayerDataEvent;

		for (int i = 0; i < _player.Count(); i++)
		{
			_player[i].VlcEvent -= OnVlcEvent;
		}
	}
	#endregion

	#endregion
}

/*
 * Keeps three playlist controls in step with the media player's settings data: edits write
 * straight into that data, and Start attaches the listeners before loading the current values into
 * the controls. The delay field commits only when editing ends.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class MediaPlayerSettingsUI : MonoBehaviour
{
    [SerializeField] private Toggle _togglePlaylistAutoCueNext;
    [SerializeField] private TMP_InputField _inputFieldAutoCueNextDelay;
    [SerializeField] private Toggle _togglePlaylistAutoStartEnable;

    /// <summary>
    /// Every control reads and writes its setting through this reference, so it must be assigned
    /// before Start runs.
    /// </summary>
    [SerializeField] private MediaPlayerUI _mediaPlayerUI;

    void Start()
    {
        _togglePlaylistAutoCueNext.onValueChanged.AddListener(value =>
            _mediaPlayerUI.MediaPlayer.MediaPlayerData.PlaylistAutoCueNext = value);
        _inputFieldAutoCueNextDelay.onEndEdit.AddListener(SetPlaylistAutoCueNextDelay);
        _togglePlaylistAutoStartEnable.onValueChanged.AddListener(value =>
            _mediaPlayerUI.MediaPlayer.MediaPlayerData.PlaylistAutoStartEnable = value);

        UpdateUI();
    }

    /// <summary>
    /// The WithoutNotify setters fill the controls without firing their listeners, so values aren't
    /// written back into the data.
    /// </summary>
    private void UpdateUI()
    {
        _togglePlaylistAutoCueNext.SetIsOnWithoutNotify(_mediaPlayerUI.MediaPlayer.MediaPlayerData.PlaylistAutoCueNext);
        _inputFieldAutoCueNextDelay.SetTextWithoutNotify(_mediaPlayerUI.MediaPlayer.MediaPlayerData
            .PlaylistAutoCueNextDelay.ToString());
        _togglePlaylistAutoStartEnable.SetIsOnWithoutNotify(_mediaPlayerUI.MediaPlayer.MediaPlayerData
            .PlaylistAutoStartEnable);
    }

    private void SetPlaylistAutoCueNextDelay(string delay)
    {
        // Text that isn't an integer, such as "1.5" or an empty field, leaves the stored delay
        // unchanged and restores the field's text.
        if (int.TryParse(delay, out _))
        {
            _mediaPlayerUI.MediaPlayer.MediaPlayerData.PlaylistAutoCueNextDelay = int.Parse(delay);
        }
        else
        {
            _inputFieldAutoCueNextDelay.SetTextWithoutNotify(_mediaPlayerUI.MediaPlayer.MediaPlayerData
                .PlaylistAutoCueNextDelay.ToString());
        }
    }
}

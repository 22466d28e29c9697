/*
 * Shows the playlist's total duration as a preformatted string passed in by the caller.
 */
using System;
using TMPro;
using UnityEngine;

public class MediaPlayerPlaylistTotalUI : MonoBehaviour
{
    [SerializeField] private TMP_Text textTotalDuration;

    public VideoRack.MediaPlayerData mediaPlayerData;

    public void UpdateTotals(String totalDuration ) {
        textTotalDuration.text = totalDuration;
    }
}

using UnityEngine;
using RenderHeads.Media.AVProVideo;

/// <summary>
/// Routes the audio output to the player named "AVPROMediaPlayer 1" among the players under the
/// holder.
/// </summary>
public class InitAudioDevice : MonoBehaviour
{
    public AudioOutput audioOutput;

    public GameObject _playersHolder;

    // Start is called before the first frame update
    void Start()
    {
        MediaPlayer[] players = _playersHolder.GetComponentsInChildren<MediaPlayer>();
        foreach (MediaPlayer player in players)
        {
            // The match is by exact GameObject name, so renaming that player silently leaves the
            // audio output unassigned.
            if (player.name == "AVPROMediaPlayer 1")
            {
                audioOutput.ChangeMediaPlayer(player);
            }
        }
    }

    // Update is called once per frame
    void Update()
    {
        
    }
}

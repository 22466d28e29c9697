// Stand-in for the AVPro Movie Capture plug-in's AudioCaptureSource and UnityAudioCapture, written
// for this project: which audio a capture takes, and the component that would gather Unity's
// audio (the stand-in records no sound).
using UnityEngine;

namespace RenderHeads.Media.AVProMovieCapture
{
    public enum AudioCaptureSource
    {
        None,
        Unity
    }

    public class UnityAudioCapture : MonoBehaviour
    {
    }
}

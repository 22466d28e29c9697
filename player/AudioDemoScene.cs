// The audio input demo scene: the objects, components and references that its scene asset would hold.
using AudioStream;
using AudioStreamDemo;
using AudioStreamSupport;
using UnityEngine;
using static Player.SceneBuilder;

namespace Player
{
    public static class AudioDemoScene
    {
        /// <summary>
        /// "Main Camera" with an AudioListener, and "AudioStreamInput2D" holding the input, its
        /// AudioSource (muted against feedback), the level-to-cube helper, the audio textures and the
        /// demo screen, with the input's events wired to the demo's handlers.
        /// </summary>
        public static AudioStreamInput2DDemo Build()
        {
            GameObject camera = Node("Main Camera", null);
            camera.AddComponent<Camera>();
            camera.AddComponent<AudioListener>();
            camera.transform.position = new Vector3(0f, 1f, -10f);

            GameObject node = Node("AudioStreamInput2D", null, false);
            node.AddComponent<AudioSource>();
            node.AddComponent<AudioSourceMute>().mute = true;
            AudioStreamInput2D input = node.AddComponent<AudioStreamInput2D>();
            AudioStreamInput2DDemo demo = node.AddComponent<AudioStreamInput2DDemo>();
            demo.audioStreamInput = input;
            demo.rmsPerChannelToTransforms = node.AddComponent<RMSPerChannelToTransforms>();
            demo.audioTexture_OutputData = node.AddComponent<AudioTexture_OutputData>();
            demo.audioTexture_SpectrumData = node.AddComponent<AudioTexture_SpectrumData>();

            input.OnRecordingStarted.AddListener(demo.OnRecordingStarted);
            input.OnRecordingPaused.AddListener(demo.OnRecordingPaused);
            input.OnRecordingStopped.AddListener(demo.OnRecordingStopped);
            input.OnError.AddListener(demo.OnError);
            input.OnRecordDevicesChanged.AddListener(demo.OnRecordDevicesChanged);
            Activate(node);
            return demo;
        }
    }
}

// Stand-in for AudioStream's support library, written for this project: log levels, the event
// types the input raises, the speaker-mode helper, the demo's GUI helpers and the devices setting.
using UnityEngine;
using UnityEngine.Events;

namespace AudioStreamSupport
{
    public enum LogLevel
    {
        ERROR,
        WARNING,
        INFO,
        DEBUG,
    }

    public class EventWithStringParameter : UnityEvent<string>
    {
    }

    public class EventWithStringBoolParameter : UnityEvent<string, bool>
    {
    }

    public class EventWithStringStringParameter : UnityEvent<string, string>
    {
    }

    public static class UnityAudio
    {
        public static int ChannelsFromUnityDefaultSpeakerMode()
        {
            return 2;
        }
    }

    public class DevicesConfiguration
    {
        private static DevicesConfiguration _instance;

        public static DevicesConfiguration Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new DevicesConfiguration();
                }
                return _instance;
            }
        }

        // The stand-in machine has no ASIO driver.
        public bool ASIO
        {
            get { return false; }
        }
    }

    public static class AudioStreamDemoSupport
    {
        public static void OnGUI_GUIHeader(string fmodVersion)
        {
            GUILayout.Label("AudioStream" + fmodVersion, UX.guiStyleLabelNormal);
        }
    }

    public static class UX
    {
        public static GUIStyle guiStyleLabelNormal = new GUIStyle();
        public static GUIStyle guiStyleLabelSmall = new GUIStyle();
        public static GUIStyle guiStyleLabelMiddle = new GUIStyle();
        public static GUIStyle guiStyleButtonNormal = new GUIStyle();

        // The textures carry no pixels here, so there is nothing to draw.
        public static void OnGUI_AudioTextures(AudioTexture_OutputData outputData, AudioTexture_SpectrumData spectrumData)
        {
        }
    }
}

// Stand-in for AudioStream, written for this project: the recording devices of the stand-in
// machine, one microphone and, when asked for, the loopback of its speakers.
using System;
using System.Collections.Generic;
using AudioStreamSupport;
using FMOD;

namespace AudioStream
{
    public static class FMOD_SystemW
    {
        public struct INPUT_DEVICE_INFO
        {
            public Guid guid;
            public int id;
            public string name;
            public bool isDefault;
            public int samplerate;
            public SPEAKERMODE speakermode;
            public int channels;
        }

        private static readonly Guid MicrophoneGuid = new Guid("5e1c0a00-0000-4000-8000-000000000001");
        private static readonly Guid LoopbackGuid = new Guid("5e1c0a00-0000-4000-8000-000000000002");

        /// <summary>
        /// A fixed device list; logLevel, gameObjectName and onError go unused, where AudioStream
        /// asks FMOD for the recording drivers.
        /// </summary>
        public static List<INPUT_DEVICE_INFO> AvailableInputs(LogLevel logLevel, string gameObjectName, EventWithStringStringParameter onError, bool includeLoopbacks)
        {
            List<INPUT_DEVICE_INFO> inputs = new List<INPUT_DEVICE_INFO>
            {
                new INPUT_DEVICE_INFO
                {
                    guid = MicrophoneGuid,
                    id = 0,
                    name = "Microphone (Stand-in)",
                    isDefault = true,
                    samplerate = 48000,
                    speakermode = SPEAKERMODE.MONO,
                    channels = 1,
                },
            };
            if (includeLoopbacks)
            {
                inputs.Add(new INPUT_DEVICE_INFO
                {
                    guid = LoopbackGuid,
                    id = 1,
                    name = "Speakers (Stand-in) [loopback]",
                    isDefault = false,
                    samplerate = 48000,
                    speakermode = SPEAKERMODE.STEREO,
                    channels = 2,
                });
            }
            return inputs;
        }
    }
}

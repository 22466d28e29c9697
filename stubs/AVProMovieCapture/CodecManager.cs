// Stand-in for the AVPro Movie Capture plug-in's CodecManager, codecs and audio input devices,
// written for this project: a fixed short list of video and audio codecs (with the file extension
// each video codec records to) and one audio input device. Nothing is encoded with them.
using System.Collections.Generic;

namespace RenderHeads.Media.AVProMovieCapture
{
    public class Codec
    {
        internal Codec(int index, string name, string fileExtension)
        {
            Index = index;
            Name = name;
            FileExtension = fileExtension;
        }

        public int Index { get; private set; }

        public string Name { get; private set; }

        internal string FileExtension { get; private set; }
    }

    public class Device
    {
        internal Device(int index, string name)
        {
            Index = index;
            Name = name;
        }

        public int Index { get; private set; }

        public string Name { get; private set; }
    }

    public static class CodecManager
    {
        private static readonly Codec[] _videoCodecs =
        {
            new Codec(0, "H.264", "mp4"),
            new Codec(1, "HEVC", "mp4"),
            new Codec(2, "Motion JPEG", "avi"),
            new Codec(3, "Uncompressed", "avi")
        };

        private static readonly Codec[] _audioCodecs =
        {
            new Codec(0, "AAC", null),
            new Codec(1, "PCM", null)
        };

        private static readonly Device[] _audioInputDevices =
        {
            new Device(0, "Default audio input")
        };

        public static IEnumerable<Codec> VideoCodecs
        {
            get { return _videoCodecs; }
        }

        internal static IReadOnlyList<Codec> VideoCodecList
        {
            get { return _videoCodecs; }
        }

        internal static IReadOnlyList<Codec> AudioCodecList
        {
            get { return _audioCodecs; }
        }

        internal static IReadOnlyList<Device> AudioInputDeviceList
        {
            get { return _audioInputDevices; }
        }
    }
}

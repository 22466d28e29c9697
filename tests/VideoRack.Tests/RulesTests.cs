/*
 * Unit checks with no scene: Timecode conversions and validation, VideoStandard name parsing,
 * XmlFileOperation result codes and null on bad input, and HyperdeckRemote building its state from
 * raw protocol lines.
 */
using System.IO;
using VideoUtilities;
using XmlUtilities;
using Xunit;

namespace VideoRack.Tests
{
    public class RulesTests
    {
        [Fact]
        public void TimecodeConvertsBothWaysAndRejectsMalformedText()
        {
            Assert.Equal("01:02:03:04", Timecode.SecondsToTimecode(Timecode.TimecodeToSeconds("01:02:03:04", 25), 25));
            // At 25 fps, 01:02:03:04 is 3600 + 120 + 3 + 4/25 = 3723.16 seconds.
            Assert.Equal(3723.16f, Timecode.TimecodeToSeconds("01:02:03:04", 25), 2);
            Assert.Equal("00:01:00:29", Timecode.SecondsToTimecode(Timecode.TimecodeToSeconds("00:01:00:29", 29.97f), 29.97f));
            // 1.4 seconds at 25 fps is 1 second and 0.4 × 25 = 10 frames; the subtraction from
            // 3601.4 checks float rounding still lands on frame 10.
            Assert.Equal("00:00:01:10", Timecode.SecondsToTimecode(3601.4f - 3600f, 25));
            Assert.Equal("00:10:00:00", Timecode.SecondsToTimecode(Timecode.TimecodeToSeconds("00:10:00:00", 29.97f), 29.97f));
            Assert.Equal("01:02:03:04", Timecode.FormatTimecode("1:2:3:4", 25));
            // Validation returns an empty string: 25 frames at 25 fps, 61 minutes, three fields
            // and non-digits are all rejected.
            Assert.Equal(string.Empty, Timecode.FormatTimecode("00:00:00:25", 25));
            Assert.Equal(string.Empty, Timecode.FormatTimecode("00:61:00:00", 25));
            Assert.Equal(string.Empty, Timecode.FormatTimecode("12:00:00", 25));
            Assert.Equal(string.Empty, Timecode.FormatTimecode("ab:cd:ef:gh", 25));
            // 09:20 is 9 × 25 + 20 = 245 frames; adding 10 gives 255, i.e. 10 seconds and 5
            // frames.
            Assert.Equal("00:00:10:05", Timecode.TimecodeSum("00:00:09:20", "00:00:00:10", 25));
            // 10:10 is 260 frames, minus 245 gives 15 frames.
            Assert.Equal("00:00:00:15", Timecode.TimecodeDuration("00:00:09:20", "00:00:10:10", 25));
            // The 0.7 second fraction is dropped, not rounded.
            Assert.Equal("01:00:05", Timecode.SecondsToHms(3605.7f));
            Assert.Equal("00:00:04:00", Timecode.FramesToTimecode(100, 25));
        }

        [Fact]
        public void VideoStandardParseReadsDeckFormatNames()
        {
            (int, int, float, bool) Parse(string text)
            {
                VideoStandards.VideoStandard standard = VideoStandards.VideoStandard.Parse(text);
                return (standard.Width, standard.Height, standard.Framerate, standard.Interlaced);
            }
            Assert.Equal((3840, 2160, 25f, false), Parse(VideoStandards.Video2160p25.ToString()));
            Assert.Equal((3840, 2160, 60f, false), Parse(VideoStandards.Video2160p60.ToString()));
            Assert.Equal((720, 576, 50f, true), Parse("PAL"));
            Assert.Equal((4096, 2160, 25f, false), Parse("4Kp25"));
            // "1080p23976" resolves to entry 4 of the standards list.
            Assert.Equal(4, VideoStandards.GetVideoStandardIndex(VideoStandards.VideoStandard.Parse("1080p23976")));
        }

        [Fact]
        public void XmlFileOperationReportsWrittenExistingFailedAndUnreadable()
        {
            string folder = Directory.CreateTempSubdirectory().FullName;
            string path = Path.Combine(folder, "data.xml");
            RecorderData data = new RecorderData { CodecName = "Take" };

            // Result codes: 1 when written, 2 when the flag is false and the file exists, 0 when
            // the folder is missing.
            Assert.Equal(1, XmlFileOperation.Serialize(data, path, true));
            Assert.Equal(2, XmlFileOperation.Serialize(data, path, false));
            Assert.Equal(0, XmlFileOperation.Serialize(data, Path.Combine(folder, "missing", "data.xml"), true));
            Assert.Equal("Take", XmlFileOperation.Deserialize<RecorderData>(path).CodecName);

            File.WriteAllText(path, "<not xml");
            // Malformed and missing files both give null rather than an exception.
            Assert.Null(XmlFileOperation.Deserialize<RecorderData>(path));
            Assert.Null(XmlFileOperation.Deserialize<RecorderData>(Path.Combine(folder, "none.xml")));
        }

        [Fact]
        public void DeckTransportBlockKeepsBothTimecodesAndNoSelectedClipLeavesInAndOut()
        {
            BmdUtilities.HyperdeckRemote deck = new BmdUtilities.HyperdeckRemote();
            string[] lines = { "205 clips info:", "clip count: 1", "1: 10:00:00:00 00:00:20:00 10:00:00:00 10:00:20:00 Opening.mov", "",
                "208 transport info:", "status: stopped", "clip id: none", "display timecode: 00:00:05:00", "timecode: 10:00:05:00", "video format: 1080p25", "" };
            foreach (string line in lines)
            {
                // Lines are fed with CRLF ends, one at a time, as they come from the socket.
                deck.ProcessLine(line + "\r\n");
            }
            // "clip id: none" becomes 0, and both the timecode and the display timecode are kept.
            Assert.Equal(("10:00:05:00", "00:00:05:00", 0), (deck.TransportInfo.Timecode, deck.TransportInfo.DisplayTimecode, deck.TransportInfo.ClipId));

            deck.SetClipIn("10:00:01:00");
            deck.SetClipOut("10:00:19:00");
            deck.ClearClipIn();
            deck.ClearClipOut();
            // With no clip selected, setting and clearing the points leaves the timeline clip at
            // its original 10:00:00:00 to 10:00:20:00.
            Assert.Equal(("10:00:00:00", "10:00:20:00"), (deck.Timeline.ClipList[0].InTimecode, deck.Timeline.ClipList[0].OutTimecode));
        }
    }
}

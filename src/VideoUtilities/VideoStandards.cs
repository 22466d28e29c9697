/*
 * Defines a fixed catalogue of video formats, each a width, height, frame rate and scan flag, and
 * converts between these formats and text. The static fields are the catalogue entries. The two
 * list properties present them in one shared order, as display names or as objects, so an index in
 * one matches the other. GetVideoStandardIndex finds a format's position by comparing its ToString
 * text with the name list. VideoStandard.Parse builds a format from free text by keyword and
 * number matching, and the result can lie outside the catalogue.
 */
using System.Collections.Generic;

namespace VideoUtilities
{
    public static class VideoStandards
    {
        /// <summary>
        /// Entries are plain static fields holding mutable objects, and both list properties read
        /// them at each access, so a change to an entry shows in both lists.
        /// </summary>
        public static VideoStandard Video720p25 = new VideoStandard(1280, 720, 25, false);

        public static VideoStandard Video720p50 = new VideoStandard(1280, 720, 50, false);

        public static VideoStandard Video720p59 = new VideoStandard(1280, 720, 59.94f, false);

        public static VideoStandard Video720p60 = new VideoStandard(1280, 720, 60, false);

        public static VideoStandard Video1080p23 = new VideoStandard(1920, 1080, 23.98f, false);

        public static VideoStandard Video1080p24 = new VideoStandard(1920, 1080, 24, false);

        public static VideoStandard Video1080p25 = new VideoStandard(1920, 1080, 25, false);

        public static VideoStandard Video1080p29 = new VideoStandard(1920, 1080, 29.97f, false);

        public static VideoStandard Video1080p30 = new VideoStandard(1920, 1080, 30, false);

        public static VideoStandard Video1080p50 = new VideoStandard(1920, 1080, 50, false);

        public static VideoStandard Video1080p59 = new VideoStandard(1920, 1080, 59.94f, false);

        public static VideoStandard Video1080p60 = new VideoStandard(1920, 1080, 60, false);

        public static VideoStandard Video1080i50 = new VideoStandard(1920, 1080, 50, true);

        public static VideoStandard Video1080i59 = new VideoStandard(1920, 1080, 59.94f, true);

        public static VideoStandard Video1080i60 = new VideoStandard(1920, 1080, 60, true);

        public static VideoStandard Video2Kp23DCI = new VideoStandard(2048, 1080, 23.98f, false);

        public static VideoStandard Video2Kp24DCI = new VideoStandard(2048, 1080, 24, false);

        public static VideoStandard Video2Kp25DCI = new VideoStandard(2048, 1080, 25, false);

        public static VideoStandard Video2160p23 = new VideoStandard(3840, 2160, 23.98f, false);

        public static VideoStandard Video2160p24 = new VideoStandard(3840, 2160, 24, false);

        public static VideoStandard Video2160p25 = new VideoStandard(3840, 2160, 25, false);

        public static VideoStandard Video2160p29 = new VideoStandard(3840, 2160, 29.97f, false);

        public static VideoStandard Video2160p30 = new VideoStandard(3840, 2160, 30, false);

        public static VideoStandard Video2160p50 = new VideoStandard(3840, 2160, 50, false);

        public static VideoStandard Video2160p59 = new VideoStandard(3840, 2160, 59.94f, false);

        public static VideoStandard Video2160p60 = new VideoStandard(3840, 2160, 60, false);

        public static VideoStandard Video4Kp23DCI = new VideoStandard(4096, 2160, 23.98f, false);

        public static VideoStandard Video4Kp24DCI = new VideoStandard(4096, 2160, 24, false);

        public static VideoStandard Video4Kp25DCI = new VideoStandard(4096, 2160, 25, false);

        /// <summary>
        /// A new list is built on every access, in the same order as VideoStandardList. Each name
        /// comes from ToString, so Video1080i50 gives "1920 x 1080 - 50i". Interpolation uses the
        /// current culture, so fractional rates print with that culture's decimal separator, for
        /// example 59,94 under a French culture.
        /// </summary>
        public static List<string> VideoStandardNameList => new List<string>
        {
            Video720p25.ToString(),
            Video720p50.ToString(),
            Video720p59.ToString(),
            Video720p60.ToString(),
            Video1080p23.ToString(),
            Video1080p24.ToString(),
            Video1080p25.ToString(),
            Video1080p29.ToString(),
            Video1080p30.ToString(),
            Video1080p50.ToString(),
            Video1080p59.ToString(),
            Video1080p60.ToString(),
            Video1080i50.ToString(),
            Video1080i59.ToString(),
            Video1080i60.ToString(),
            Video2Kp23DCI.ToString(),
            Video2Kp24DCI.ToString(),
            Video2Kp25DCI.ToString(),
            Video2160p23.ToString(),
            Video2160p24.ToString(),
            Video2160p25.ToString(),
            Video2160p29.ToString(),
            Video2160p30.ToString(),
            Video2160p50.ToString(),
            Video2160p59.ToString(),
            Video2160p60.ToString(),
            Video4Kp23DCI.ToString(),
            Video4Kp24DCI.ToString(),
            Video4Kp25DCI.ToString()
        };


        /// <summary>
        /// A fresh list is also built per access, holding the shared field instances. Its order
        /// must stay identical to VideoStandardNameList, so that an index from
        /// GetVideoStandardIndex picks the same format here.
        /// </summary>
        public static List<VideoStandard> VideoStandardList => new List<VideoStandard>
        {
            Video720p25,
            Video720p50,
            Video720p59,
            Video720p60,
            Video1080p23,
            Video1080p24,
            Video1080p25,
            Video1080p29,
            Video1080p30,
            Video1080p50,
            Video1080p59,
            Video1080p60,
            Video1080i50,
            Video1080i59,
            Video1080i60,
            Video2Kp23DCI,
            Video2Kp24DCI,
            Video2Kp25DCI,
            Video2160p23,
            Video2160p24,
            Video2160p25,
            Video2160p29,
            Video2160p30,
            Video2160p50,
            Video2160p59,
            Video2160p60,
            Video4Kp23DCI,
            Video4Kp24DCI,
            Video4Kp25DCI
        };

        /// <summary>
        /// Matching is by text rather than by reference, so a separately built format with equal
        /// values is found. For example, new VideoStandard(1920, 1080, 50, true) gives "1920 x 1080
        /// - 50i", which is index 12. A format not in the catalogue, such as a parsed PAL 720 x
        /// 576, gives -1.
        /// </summary>
        public static int GetVideoStandardIndex(VideoStandard videoStandard)
        {
            if (videoStandard == null)
            {
                // A null format maps to 0, which is also the index of Video720p25, so the result
                // alone does not tell the two apart.
                return 0;
            }
            return VideoStandardNameList.IndexOf(videoStandard.ToString());
        }

        /// <summary>
        /// This is a mutable value holder. The parameterless constructor leaves width, height and
        /// rate at 0 and the flag false, so it prints "0 x 0 - 0p".
        /// </summary>
        public class VideoStandard
        {
            public VideoStandard()
            {

            }

            public VideoStandard(int width, int height, float framerate, bool interlaced)
            {
                Width = width;
                Height = height;
                Framerate = framerate;
                Interlaced = interlaced;
            }

            public int Width { set; get; }

            public int Height { set; get; }

            public float Framerate { set; get; }

            public bool Interlaced { get; set; }


            /// <summary>
            /// This text is what GetVideoStandardIndex compares, so changing the format here
            /// changes which formats match.
            /// </summary>
            public override string ToString()
            {
                return $"{Width} x {Height} - {Framerate}{(Interlaced ? "i" : "p")}";
            }

            /// <summary>
            /// Parsing starts from 1920 x 1080 at 25p and runs every test in turn with no early
            /// exit, so later matches override earlier ones. Text with no recognised token,
            /// including an empty string, returns that default.
            /// </summary>
            public static VideoStandard Parse(string textVideoformat)
            {
                if (textVideoformat == null)
                {
                    return null;
                }

                var result = new VideoStandard(1920, 1080, 25f, false);

                // The keyword tests ignore case and come first, so explicit numbers further down
                // refine them. For "2K 2048x1080", the 2k test gives 2560 x 1440, then 1080 sets
                // the height and 2048 sets the width, ending at 2048 x 1080.
                if (textVideoformat.IndexOf("PAL", System.StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    result.Width = 720;
                    result.Height = 576;
                    result.Framerate = 50f;
                    result.Interlaced = true;
                }

                if (textVideoformat.IndexOf("NTSC", System.StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    result.Width = 720;
                    result.Height = 480;
                    result.Framerate = 60f;
                    result.Interlaced = true;
                }

                // This runs after PAL and NTSC, so text holding both NTSC and sd ends at 576 lines
                // while keeping the NTSC rate and interlace.
                if (textVideoformat.IndexOf("sd", System.StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    result.Width = 720;
                    result.Height = 576;
                }

                if (textVideoformat.IndexOf("2k", System.StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    result.Width = 2560;
                    result.Height = 1440;
                }

                // The 4k keyword gives 4096 x 2160, and a later 3840 in the same text narrows the
                // width to 3840.
                if (textVideoformat.IndexOf("4k", System.StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    result.Width = 4096;
                    result.Height = 2160;
                }

                // Each dimension test sets one axis only, so "1280x720" needs both numbers to
                // leave the default. "720p" alone gives 1920 x 720 at 25p.
                if (textVideoformat.IndexOf("720") > -1)
                {
                    result.Height = 720;
                }

                if (textVideoformat.IndexOf("1280") > -1)
                {
                    result.Width = 1280;
                }

                if (textVideoformat.IndexOf("1080") > -1)
                {
                    result.Height = 1080;
                }

                if (textVideoformat.IndexOf("1920") > -1)
                {
                    result.Width = 1920;
                }

                if (textVideoformat.IndexOf("2048") > -1)
                {
                    result.Width = 2048;
                }

                if (textVideoformat.IndexOf("2160") > -1)
                {
                    result.Height = 2160;
                }

                if (textVideoformat.IndexOf("3840") > -1)
                {
                    result.Width = 3840;
                }

                if (textVideoformat.IndexOf("4096") > -1)
                {
                    result.Width = 4096;
                }

                // Each rate test requires the match to start at index 2 or later, so a rate at the
                // very start is ignored. For "50i", the rate stays 25 and only the i test applies,
                // giving 1920 x 1080 - 25i. When several rates are present, the last matching test
                // decides.
                if (textVideoformat.IndexOf("23") > 1)
                {
                    result.Framerate = 23.98f;
                }

                if (textVideoformat.IndexOf("24") > 1)
                {
                    result.Framerate = 24f;
                }

                if (textVideoformat.IndexOf("29") > 1)
                {
                    result.Framerate = 29.970f;
                }

                if (textVideoformat.IndexOf("30") > 1)
                {
                    result.Framerate = 30f;
                }

                if (textVideoformat.IndexOf("50") > 1)
                {
                    result.Framerate = 50f;
                }

                if (textVideoformat.IndexOf("59") > 1)
                {
                    result.Framerate = 59.94f;
                }

                // The 60 inside a 2160 height is not a rate.
                if (textVideoformat.LastIndexOf("60") > textVideoformat.IndexOf("2160") + 2)
                {
                    // For "3840x2160p25", the only 60 is at index 7, which equals IndexOf("2160")
                    // + 2, so the rate stays 25. For "3840x2160p60", LastIndexOf finds index 10
                    // and sets 60. Without 2160 in the text the bound is 1, the same as for the
                    // other rate tests.
                    result.Framerate = 60f;
                }

                // The letter tests are case-sensitive and take any i or p at index 2 or later, not
                // only one next to the rate. Because p is tested after i, text holding both reads
                // as progressive, overriding any flag PAL or NTSC set.
                if (textVideoformat.IndexOf("i") > 1)
                {
                    result.Interlaced = true;
                }

                if (textVideoformat.IndexOf("p") > 1)
                {
                    result.Interlaced = false;
                }

                // A new instance is returned rather than a catalogue entry, so it may describe a
                // format for which GetVideoStandardIndex reports -1.
                return result;
            }
        }
    }
}

/*
 * Converts between seconds, frame counts and "HH:MM:SS:FF" text. Each public method turns the
 * frame rate into a whole fps with FramesPerSecond, parses text into a total frame count with
 * TryParseFrames, and formats a count with FramesToText. Text that does not parse counts as zero
 * frames in sums and durations, and TimecodeToSeconds returns 0 for it.
 */
using System;
using System.Globalization;

namespace VideoUtilities
{
    /// <summary>
    /// SMPTE timecode text "HH:MM:SS:FF", counted in whole frames at the rounded frame rate
    /// (29.97 counts 30 frames a second, without dropped frame numbers).
    /// </summary>
    public static class Timecode
    {
        /// <summary>
        /// 23.976 counts 24 and 29.97 counts 30; Math.Max keeps rates below 0.5 at 1 fps, so the
        /// divisions never divide by zero.
        /// </summary>
        private static int FramesPerSecond(float framerate)
        {
            // Rate 0 (the "Native" standard) counts 25 frames a second, as the recorder does.
            return framerate > 0 ? Math.Max(1, (int)Math.Round(framerate)) : 25;
        }

        private static string FramesToText(long frames, int fps)
        {
            // Negative counts show as zero, so an out point before the in point gives
            // "00:00:00:00".
            if (frames < 0)
            {
                frames = 0;
            }
            long seconds = frames / fps;
            // 90061 frames at 25 fps is 3602 s and 11 frames, giving "01:00:02:11"; hours are not
            // wrapped at 24.
            return string.Format("{0:D2}:{1:D2}:{2:D2}:{3:D2}", seconds / 3600, seconds / 60 % 60, seconds % 60, frames % fps);
        }

        private static bool TryParseFrames(string timecode, int fps, out long frames)
        {
            frames = 0;
            // ':', ';' and '.' all separate fields, so "01;00;00;00" parses; NumberStyles.None
            // rejects signs and spaces inside a field.
            string[] fields = (timecode ?? string.Empty).Trim().Split(':', ';', '.');
            if (fields.Length != 4)
            {
                return false;
            }
            int[] values = new int[4];
            for (int i = 0; i < 4; i++)
            {
                if (!int.TryParse(fields[i], NumberStyles.None, CultureInfo.InvariantCulture, out values[i]))
                {
                    return false;
                }
            }
            // Hours have no upper limit; the frame field must stay below the rounded fps.
            if (values[1] > 59 || values[2] > 59 || values[3] >= fps)
            {
                return false;
            }
            // "00:01:00:05" at 25 fps gives (0·60+1)·60+0 = 60 s, then 60·25+5 = 1505 frames.
            frames = ((values[0] * 60L + values[1]) * 60 + values[2]) * fps + values[3];
            return true;
        }

        public static string SecondsToTimecode(float seconds, float framerate)
        {
            // Multiplies by the real rate, not the rounded fps, and the 0.01 keeps a value like
            // 2.9999 frames from flooring to 2; 10 s at 29.97 gives 299 frames, shown at 30 fps as
            // "00:00:09:29".
            return FramesToText((long)Math.Floor(seconds * framerate + 0.01), FramesPerSecond(framerate));
        }

        public static float TimecodeToSeconds(string timecode, float framerate)
        {
            // Divides by the real rate, so "00:00:10:00" at 29.97 is 300 frames, about 10.01 s.
            return TryParseFrames(timecode, FramesPerSecond(framerate), out long frames) ? frames / framerate : 0f;
        }

        /// <summary>
        /// The timecode laid out as "HH:MM:SS:FF", or string.Empty when the text is not a timecode.
        /// </summary>
        public static string FormatTimecode(string timecode, float framerate)
        {
            int fps = FramesPerSecond(framerate);
            // Normalises the layout: "1:2:3.4" at 25 fps becomes "01:02:03:04".
            return TryParseFrames(timecode, fps, out long frames) ? FramesToText(frames, fps) : string.Empty;
        }

        public static string TimecodeSum(string timecodeA, string timecodeB, float framerate)
        {
            int fps = FramesPerSecond(framerate);
            // A failed parse leaves zero, so a sum with one bad operand returns the other operand.
            TryParseFrames(timecodeA, fps, out long a);
            TryParseFrames(timecodeB, fps, out long b);
            return FramesToText(a + b, fps);
        }

        public static string TimecodeDuration(string timecodeIn, string timecodeOut, float framerate)
        {
            int fps = FramesPerSecond(framerate);
            TryParseFrames(timecodeIn, fps, out long a);
            TryParseFrames(timecodeOut, fps, out long b);
            // Out minus in, clamped at zero by FramesToText.
            return FramesToText(b - a, fps);
        }

        public static string SecondsToHms(float seconds)
        {
            // Fractional seconds are truncated and negative values become 0.
            long whole = Math.Max(0, (long)seconds);
            return string.Format("{0:D2}:{1:D2}:{2:D2}", whole / 3600, whole / 60 % 60, whole % 60);
        }

        public static string FramesToTimecode(long frames, float framerate)
        {
            // The count is formatted as given, with no conversion from seconds.
            return FramesToText(frames, FramesPerSecond(framerate));
        }
    }
}

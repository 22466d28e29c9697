/*
 * Reads a media file's duration, frame size, frame rate, interlacing and start timecode by running
 * ffprobe as a child process and parsing its JSON output. GetMediaInfo checks the path, RunFfprobe
 * returns standard output only when the process exits cleanly within the timeout, and
 * ReadMediaInfo walks the container format and the first video stream to fill the MediaInfo it is
 * handed. The Get helpers turn JSON strings or numbers into typed values and give NaN, 0 or null
 * for absent or unreadable fields, so each field falls back on its own. Any failure before parsing
 * returns the MediaInfo as constructed.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Text.Json;

namespace VideoUtilities
{
    /// <summary>
    /// Media probe with ffprobe (from ffmpeg), which must be on the PATH.
    /// </summary>
    public static class ffmpegUtilities
    {
        /// <summary>
        /// No directory is given, so the process start resolves the name through the PATH.
        /// </summary>
        private const string FfprobeFileName = "ffprobe";
        /// <summary>
        /// After 15 seconds the process is killed and the file counts as unreadable.
        /// </summary>
        private const int FfprobeTimeoutMilliseconds = 15000;

        /// <summary>
        /// Never null. A file that ffprobe cannot read gives a zero duration and start time and the
        /// default video standard (1920 x 1080, 25p).
        /// </summary>
        public static MediaInfo GetMediaInfo(string fullFilePath)
        {
            MediaInfo mediaInfo = new MediaInfo();

            // A null, empty or missing path returns the defaults without starting ffprobe.
            if (string.IsNullOrEmpty(fullFilePath) || !File.Exists(fullFilePath))
            {
                UnityEngine.Debug.LogWarning("Media not found: " + fullFilePath);
                return mediaInfo;
            }

            // Null here covers a failed start, a timeout and a nonzero exit code alike.
            string json = RunFfprobe(fullFilePath);
            if (string.IsNullOrEmpty(json))
            {
                UnityEngine.Debug.LogWarning("Media not readable: " + fullFilePath);
                return mediaInfo;
            }

            try
            {
                // JsonElements become invalid once the document is disposed, so ReadMediaInfo must
                // copy everything it needs into mediaInfo inside this block.
                using (JsonDocument document = JsonDocument.Parse(json))
                {
                    ReadMediaInfo(document.RootElement, mediaInfo);
                }
            }
            catch (JsonException)
            {
                // A parse failure is logged and the MediaInfo is returned with its defaults.
                UnityEngine.Debug.LogWarning("Media not readable: " + fullFilePath);
            }

            return mediaInfo;
        }

        private static string RunFfprobe(string fullFilePath)
        {
            ProcessStartInfo startInfo = new ProcessStartInfo(FfprobeFileName);
            // With the log level set to error, ffprobe's own messages stay few and go to stderr,
            // leaving stdout as pure JSON.
            startInfo.ArgumentList.Add("-v");
            startInfo.ArgumentList.Add("error");
            startInfo.ArgumentList.Add("-print_format");
            startInfo.ArgumentList.Add("json");
            startInfo.ArgumentList.Add("-show_format");
            startInfo.ArgumentList.Add("-show_streams");
            // As a separate ArgumentList entry, a path with spaces needs no quoting.
            startInfo.ArgumentList.Add(fullFilePath);
            startInfo.UseShellExecute = false;
            startInfo.RedirectStandardOutput = true;
            startInfo.RedirectStandardError = true;
            startInfo.CreateNoWindow = true;

            try
            {
                using (Process process = Process.Start(startInfo))
                {
                    // Process.Start can return null when no new process was started.
                    if (process == null)
                    {
                        return null;
                    }
                    // Both pipes are read at once so a full stderr cannot block the process.
                    var output = process.StandardOutput.ReadToEndAsync();
                    var error = process.StandardError.ReadToEndAsync();
                    if (!process.WaitForExit(FfprobeTimeoutMilliseconds))
                    {
                        // Kill(true) also ends any child processes before giving up on the file.
                        process.Kill(true);
                        return null;
                    }
                    // After the timed wait succeeds, this untimed wait lets the redirected output
                    // reach its end before Result is read.
                    process.WaitForExit();
                    if (process.ExitCode != 0)
                    {
                        return null;
                    }
                    // Result blocks until the whole of stdout has been read.
                    return output.Result;
                }
            }
            catch (Exception exception)
            {
                // ffprobe missing or not startable.
                UnityEngine.Debug.LogWarning("ffprobe failed: " + exception.Message);
                return null;
            }
        }

        private static void ReadMediaInfo(JsonElement root, MediaInfo mediaInfo)
        {
            JsonElement format;
            // The format object is optional; without it, duration comes only from the video
            // stream.
            bool hasFormat = root.TryGetProperty("format", out format) && format.ValueKind == JsonValueKind.Object;

            JsonElement video = default;
            bool hasVideo = false;
            string timecode = null;

            if (root.TryGetProperty("streams", out JsonElement streams) && streams.ValueKind == JsonValueKind.Array)
            {
                foreach (JsonElement stream in streams.EnumerateArray())
                {
                    // The hasVideo guard keeps the first video stream; later ones are ignored.
                    if (!hasVideo && GetString(stream, "codec_type") == "video")
                    {
                        video = stream;
                        hasVideo = true;
                    }
                }
            }

            // Duration
            double duration = hasFormat ? GetDouble(format, "duration") : double.NaN;
            // When the container gives no usable duration (absent, "N/A", which parses to NaN, or
            // zero), the video stream's own duration is tried, e.g. "12.48" gives 12.48 seconds.
            if ((double.IsNaN(duration) || duration <= 0) && hasVideo)
            {
                duration = GetDouble(video, "duration");
            }
            // A duration that is still NaN or not positive leaves mediaInfo.Duration untouched.
            if (!double.IsNaN(duration) && duration > 0)
            {
                mediaInfo.Duration = (float)duration;
            }

            // Video standard
            double frameRate = double.NaN;
            if (hasVideo)
            {
                int width = GetInt(video, "width");
                int height = GetInt(video, "height");
                frameRate = ParseRate(GetString(video, "avg_frame_rate"));
                string fieldOrder = GetString(video, "field_order");
                // Any other value, such as "progressive" or a missing field, counts as not
                // interlaced.
                bool interlaced = fieldOrder == "tt" || fieldOrder == "bb" || fieldOrder == "tb" || fieldOrder == "bt";

                VideoStandards.VideoStandard videoStandard = mediaInfo.VideoStandard;
                // Both sides must be positive; otherwise the existing size is kept.
                if (width > 0 && height > 0)
                {
                    videoStandard.Width = width;
                    videoStandard.Height = height;
                }
                if (!double.IsNaN(frameRate))
                {
                    // Interlaced standards carry the field rate, as in VideoStandards (1080i50).
                    double rate = interlaced ? frameRate * 2 : frameRate;
                    videoStandard.Framerate = (float)Math.Round(rate, 2);
                }
                // Interlacing is set even when the frame rate could not be read.
                videoStandard.Interlaced = interlaced;

                // Only the video stream's tags are searched for a timecode.
                timecode = GetTag(video, "timecode");
            }

            // Start timecode of the video stream.
            if (timecode != null)
            {
                // The unrounded frame rate, not the doubled field rate, is used when known;
                // otherwise the standard's current Framerate is used.
                float timecodeRate = double.IsNaN(frameRate) ? mediaInfo.VideoStandard.Framerate : (float)frameRate;
                string startTimecode = Timecode.FormatTimecode(timecode, timecodeRate);
                // An empty formatted timecode leaves StartTime as it was.
                if (startTimecode != string.Empty)
                {
                    mediaInfo.StartTime = Timecode.TimecodeToSeconds(startTimecode, timecodeRate);
                }
            }
        }

        /// <summary>
        /// Matches the tag name ignoring case, returns the first string-valued match, and gives
        /// null when there is no tags object or no match.
        /// </summary>
        private static string GetTag(JsonElement element, string name)
        {
            if (element.TryGetProperty("tags", out JsonElement tags) && tags.ValueKind == JsonValueKind.Object)
            {
                foreach (JsonProperty tag in tags.EnumerateObject())
                {
                    if (string.Equals(tag.Name, name, StringComparison.OrdinalIgnoreCase) && tag.Value.ValueKind == JsonValueKind.String)
                    {
                        return tag.Value.GetString();
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Numbers come back as their raw JSON text, so GetDouble and GetInt parse ffprobe's string
        /// fields ("12.48") and numeric fields (1920) the same way; other kinds give null.
        /// </summary>
        private static string GetString(JsonElement element, string name)
        {
            if (element.TryGetProperty(name, out JsonElement value))
            {
                if (value.ValueKind == JsonValueKind.String)
                {
                    return value.GetString();
                }
                if (value.ValueKind == JsonValueKind.Number)
                {
                    return value.GetRawText();
                }
            }
            return null;
        }

        private static double GetDouble(JsonElement element, string name)
        {
            string text = GetString(element, name);
            // Invariant culture keeps the dot as the decimal separator whatever the system locale.
            if (text != null && double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out double result))
            {
                return result;
            }
            return double.NaN;
        }

        private static int GetInt(JsonElement element, string name)
        {
            string text = GetString(element, name);
            // Integer style rejects a decimal such as "1920.5", which gives 0 and so keeps the
            // default size.
            if (text != null && int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out int result))
            {
                return result;
            }
            return 0;
        }

        // "25/1", "30000/1001"; NaN for "0/0" or anything unreadable.
        private static double ParseRate(string rate)
        {
            if (string.IsNullOrEmpty(rate))
            {
                return double.NaN;
            }
            string[] parts = rate.Split('/');
            // A value without exactly one slash, such as "25", or with a zero or negative part,
            // such as "0/0", falls through to NaN.
            if (parts.Length == 2
                && double.TryParse(parts[0], NumberStyles.Float, CultureInfo.InvariantCulture, out double numerator)
                && double.TryParse(parts[1], NumberStyles.Float, CultureInfo.InvariantCulture, out double denominator)
                && numerator > 0 && denominator > 0)
            {
                // E.g. "30000/1001" gives 29.97002997.
                return numerator / denominator;
            }
            return double.NaN;
        }
    }
}

// Stand-in helper shared by the AVPro Video and LibVLCSharp stand-ins, written for this project:
// turns a path or file:// URL into a local path, reads a file's duration, frame rate and size
// with ffprobe and, for the AVPro Video stand-in, decodes its audio with ffmpeg (Debian's ffmpeg
// package). No picture is decoded.
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Text.Json;

namespace StandIns
{
    /// <summary>
    /// Unlike AVPro Video, which opens media inside the player through the platform's APIs, every
    /// call here starts a separate ffprobe or ffmpeg process. Probe gives up after twenty seconds.
    /// DecodeAudio waits for ffmpeg with no time limit and holds the whole soundtrack in one array,
    /// resampled to 48 kHz stereo whatever the source has, rather than streaming it during
    /// playback.
    /// </summary>
    internal sealed class MediaProbeResult
    {
        public bool Ok;
        public string Error;
        public double Duration;
        public float FrameRate;
        public int Width;
        public int Height;
        public bool HasVideo;
        public bool HasAudio;
    }

    internal static class MediaProbe
    {
        private const int TimeoutMilliseconds = 20000;

        // Decoded audio: interleaved stereo floats at this rate.
        public const int AudioRate = 48000;

        // Returns the local file a path or file:// URL names, or null for any other URL
        // (http://, rtsp://, ...), which the stand-ins cannot open.
        public static string ToLocalPath(string pathOrUrl)
        {
            if (string.IsNullOrWhiteSpace(pathOrUrl))
            {
                return null;
            }
            string text = pathOrUrl.Trim();
            if (text.StartsWith("file:", StringComparison.OrdinalIgnoreCase))
            {
                string rest = text.Substring(5).Replace('\\', '/');
                string decoded = Uri.UnescapeDataString(rest);
                string local = FromUrlPath(decoded);
                if (!File.Exists(local))
                {
                    string raw = FromUrlPath(rest);
                    if (File.Exists(raw))
                    {
                        return raw;
                    }
                }
                return local;
            }
            int scheme = text.IndexOf("://", StringComparison.Ordinal);
            if (scheme > 1)
            {
                return null;
            }
            return text;
        }

        private static string FromUrlPath(string urlPath)
        {
            string trimmed = urlPath.TrimStart('/');
            // file:///C:/dir/a.mp4 on Windows, file:///home/a.mp4 (or file:////home/a.mp4) elsewhere.
            if (trimmed.Length >= 2 && char.IsLetter(trimmed[0]) && trimmed[1] == ':')
            {
                return trimmed;
            }
            return "/" + trimmed;
        }

        public static MediaProbeResult Probe(string localPath)
        {
            var result = new MediaProbeResult();
            if (string.IsNullOrEmpty(localPath) || !File.Exists(localPath))
            {
                result.Error = "File not found: " + localPath;
                return result;
            }

            string json;
            try
            {
                var startInfo = new ProcessStartInfo("ffprobe")
                {
                    RedirectStandardOutput = true,
                    RedirectStandardError = true,
                    UseShellExecute = false,
                    CreateNoWindow = true
                };
                foreach (string argument in new[] { "-v", "error", "-print_format", "json", "-show_format", "-show_streams", localPath })
                {
                    startInfo.ArgumentList.Add(argument);
                }
                using (Process process = Process.Start(startInfo))
                {
                    var output = process.StandardOutput.ReadToEndAsync();
                    var errors = process.StandardError.ReadToEndAsync();
                    if (!process.WaitForExit(TimeoutMilliseconds))
                    {
                        try
                        {
                            process.Kill();
                        }
                        catch (InvalidOperationException)
                        {
                        }
                        result.Error = "ffprobe timed out on " + localPath;
                        return result;
                    }
                    json = output.Result;
                    if (process.ExitCode != 0)
                    {
                        result.Error = "ffprobe failed on " + localPath + ": " + errors.Result.Trim();
                        return result;
                    }
                }
            }
            catch (Exception e)
            {
                result.Error = "ffprobe could not run (install Debian's ffmpeg package): " + e.Message;
                return result;
            }

            try
            {
                Parse(json, result);
            }
            catch (Exception e)
            {
                result.Error = "Unreadable ffprobe output for " + localPath + ": " + e.Message;
                return result;
            }

            if (!result.HasVideo && !result.HasAudio)
            {
                result.Error = "No audio or video stream in " + localPath;
                return result;
            }
            result.Ok = true;
            return result;
        }

        // The file's audio as interleaved stereo samples, or null when it has none (ffmpeg fails).
        public static float[] DecodeAudio(string localPath)
        {
            var startInfo = new ProcessStartInfo("ffmpeg") { RedirectStandardOutput = true, UseShellExecute = false };
            foreach (string argument in new[] { "-nostdin", "-v", "quiet", "-i", localPath, "-vn", "-ac", "2", "-ar", AudioRate.ToString(CultureInfo.InvariantCulture), "-f", "f32le", "-" })
            {
                startInfo.ArgumentList.Add(argument);
            }
            using (Process process = Process.Start(startInfo))
            using (var bytes = new MemoryStream())
            {
                process.StandardOutput.BaseStream.CopyTo(bytes);
                process.WaitForExit();
                if (process.ExitCode != 0)
                {
                    return null;
                }
                var samples = new float[bytes.Length / sizeof(float)];
                Buffer.BlockCopy(bytes.GetBuffer(), 0, samples, 0, samples.Length * sizeof(float));
                return samples;
            }
        }

        private static void Parse(string json, MediaProbeResult result)
        {
            using (JsonDocument document = JsonDocument.Parse(json))
            {
                JsonElement root = document.RootElement;
                double streamDuration = 0;
                if (root.TryGetProperty("streams", out JsonElement streams) && streams.ValueKind == JsonValueKind.Array)
                {
                    foreach (JsonElement stream in streams.EnumerateArray())
                    {
                        string type = GetString(stream, "codec_type");
                        if (type == "video" && !result.HasVideo && !IsAttachedPicture(stream))
                        {
                            result.HasVideo = true;
                            result.Width = GetInt(stream, "width");
                            result.Height = GetInt(stream, "height");
                            result.FrameRate = ParseRate(GetString(stream, "avg_frame_rate"));
                            if (result.FrameRate <= 0)
                            {
                                result.FrameRate = ParseRate(GetString(stream, "r_frame_rate"));
                            }
                            streamDuration = Math.Max(streamDuration, ParseDouble(GetString(stream, "duration")));
                        }
                        else if (type == "audio")
                        {
                            result.HasAudio = true;
                            streamDuration = Math.Max(streamDuration, ParseDouble(GetString(stream, "duration")));
                        }
                    }
                }
                if (root.TryGetProperty("format", out JsonElement format))
                {
                    result.Duration = ParseDouble(GetString(format, "duration"));
                }
                if (result.Duration <= 0)
                {
                    result.Duration = streamDuration;
                }
            }
        }

        private static bool IsAttachedPicture(JsonElement stream)
        {
            return stream.TryGetProperty("disposition", out JsonElement disposition)
                && disposition.TryGetProperty("attached_pic", out JsonElement attached)
                && attached.ValueKind == JsonValueKind.Number
                && attached.GetInt32() == 1;
        }

        private static string GetString(JsonElement element, string name)
        {
            if (!element.TryGetProperty(name, out JsonElement value))
            {
                return null;
            }
            return value.ValueKind == JsonValueKind.String ? value.GetString() : value.ToString();
        }

        private static int GetInt(JsonElement element, string name)
        {
            if (element.TryGetProperty(name, out JsonElement value) && value.ValueKind == JsonValueKind.Number && value.TryGetInt32(out int number))
            {
                return number;
            }
            return 0;
        }

        private static double ParseDouble(string text)
        {
            if (double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out double value) && value > 0)
            {
                return value;
            }
            return 0;
        }

        // "25/1", "30000/1001"; "0/0" when unknown.
        private static float ParseRate(string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return 0f;
            }
            string[] parts = text.Split('/');
            double numerator = ParseDouble(parts[0]);
            double denominator = parts.Length > 1 ? ParseDouble(parts[1]) : 1;
            if (numerator <= 0 || denominator <= 0)
            {
                return 0f;
            }
            return (float)(numerator / denominator);
        }
    }
}

// Stand-in for the AVPro Movie Capture plug-in's CaptureBase component and CaptureStats, written
// for this project: StartCapture creates the file OutputFolderPath/FilenamePrefix.FilenameExtension
// (creating the folder), each Update counts the frames that are due (real time at FrameRate, or one
// a frame when not real time) and StopCapture closes the file. The file is a short text file
// saying it is a stand-in capture, with its settings and frame count; no picture is encoded.
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using UnityEngine;

namespace RenderHeads.Media.AVProMovieCapture
{
    public class CaptureStats
    {
        public float FPS { get; internal set; }

        public int NumDroppedFrames { get; internal set; }

        public int FramesTotal { get; internal set; }
    }

    public class CaptureBase : MonoBehaviour
    {
        public enum DownScale
        {
            Original,
            Custom
        }

        private readonly EncoderHints _encoderHints = new EncoderHints();
        private readonly Stopwatch _watch = new Stopwatch();
        private CaptureStats _stats = new CaptureStats();
        private StreamWriter _writer;
        private string _filePath;
        private int _recordingWidth;
        private int _recordingHeight;
        private float _recordingFrameRate;

        public bool IsRealTime { get; set; } = true;

        public bool AllowOfflineVSyncDisable { get; set; }

        public string OutputFolderPath { get; set; } = "Captures";

        public string FilenamePrefix { get; set; } = "MovieCapture";

        public bool AppendFilenameTimestamp { get; set; } = true;

        public string FilenameExtension
        {
            get { return CurrentVideoCodec().FileExtension; }
        }

        public float FrameRate { get; set; } = 30f;

        public DownScale ResolutionDownScale { get; set; } = DownScale.Original;

        public Vector2 ResolutionDownscaleCustom { get; set; }

        public int NativeForceVideoCodecIndex { get; set; } = -1;

        public int NativeForceAudioCodecIndex { get; set; } = -1;

        public int ForceAudioInputDeviceIndex { get; set; } = -1;

        public AudioCaptureSource AudioCaptureSource { get; set; } = AudioCaptureSource.None;

        public UnityAudioCapture UnityAudioCapture { get; set; }

        public CaptureStats CaptureStats
        {
            get { return _stats; }
        }

        public EncoderHints GetEncoderHints()
        {
            return _encoderHints;
        }

        public bool IsCapturing()
        {
            return _writer != null;
        }

        public Codec SelectVideoCodec(bool logSelection = true)
        {
            Codec codec = CurrentVideoCodec();
            if (logSelection)
            {
                UnityEngine.Debug.Log("[Movie Capture] video codec " + codec.Name);
            }
            return codec;
        }

        public Codec SelectAudioCodec()
        {
            var codecs = CodecManager.AudioCodecList;
            int index = NativeForceAudioCodecIndex;
            return index >= 0 && index < codecs.Count ? codecs[index] : codecs[0];
        }

        public Device SelectAudioInputDevice()
        {
            var devices = CodecManager.AudioInputDeviceList;
            int index = ForceAudioInputDeviceIndex;
            return index >= 0 && index < devices.Count ? devices[index] : devices[0];
        }

        public int GetRecordingWidth()
        {
            return IsCapturing() ? _recordingWidth : TargetSize().width;
        }

        public int GetRecordingHeight()
        {
            return IsCapturing() ? _recordingHeight : TargetSize().height;
        }

        public bool StartCapture()
        {
            if (IsCapturing())
            {
                UnityEngine.Debug.LogWarning("[Movie Capture] already capturing to " + _filePath);
                return false;
            }
            var size = TargetSize();
            if (size.width <= 0 || size.height <= 0)
            {
                UnityEngine.Debug.LogError("[Movie Capture] nothing to capture: no source texture");
                return false;
            }
            float frameRate = FrameRate > 0 ? FrameRate : 30f;

            string folder = string.IsNullOrEmpty(OutputFolderPath) ? "." : OutputFolderPath;
            string name = FilenamePrefix ?? string.Empty;
            if (AppendFilenameTimestamp)
            {
                name += "-" + DateTime.Now.ToString("yyyy-MM-dd_HH-mm-ss", CultureInfo.InvariantCulture);
            }
            string path = Path.Combine(folder, name + "." + FilenameExtension);
            try
            {
                Directory.CreateDirectory(folder);
                _writer = new StreamWriter(new FileStream(path, FileMode.Create, FileAccess.Write, FileShare.Read));
            }
            catch (Exception e)
            {
                UnityEngine.Debug.LogError("[Movie Capture] cannot create " + path + ": " + e.Message);
                _writer = null;
                return false;
            }

            _filePath = path;
            _recordingWidth = size.width;
            _recordingHeight = size.height;
            _recordingFrameRate = frameRate;
            _stats = new CaptureStats();
            WriteHeader();
            _watch.Restart();
            return true;
        }

        /// <summary>
        /// The skipPendingFrames and ignorePendingFileWrites arguments are ignored in this stub,
        /// since it queues no frames or writes. In AVPro Movie Capture they decide whether frames
        /// and file writes still pending are finished before the file closes.
        /// </summary>
        public void StopCapture(bool skipPendingFrames = false, bool ignorePendingFileWrites = false, bool discardFile = false)
        {
            if (!IsCapturing())
            {
                return;
            }
            _watch.Stop();
            UpdateFps();
            try
            {
                _writer.WriteLine("duration: " + _watch.Elapsed.TotalSeconds.ToString("0.000", CultureInfo.InvariantCulture) + " s");
                _writer.WriteLine("frames: " + _stats.FramesTotal);
                _writer.WriteLine("dropped frames: " + _stats.NumDroppedFrames);
                _writer.Dispose();
            }
            catch (IOException e)
            {
                UnityEngine.Debug.LogError("[Movie Capture] error while closing " + _filePath + ": " + e.Message);
            }
            _writer = null;
            if (discardFile)
            {
                File.Delete(_filePath);
            }
        }

        /// <summary>
        /// This has an empty body in this stub. In AVPro Movie Capture it releases what
        /// PrepareCapture set up.
        /// </summary>
        public void UnprepareCapture()
        {
        }

        private void Update()
        {
            if (!IsCapturing())
            {
                return;
            }
            if (IsRealTime)
            {
                // Frames whose time has come since the start; those not taken in time are dropped.
                long due = (long)Math.Floor(_watch.Elapsed.TotalSeconds * _recordingFrameRate) + 1;
                long accounted = (long)_stats.FramesTotal + _stats.NumDroppedFrames;
                if (due > accounted)
                {
                    CaptureFrame();
                    _stats.NumDroppedFrames += (int)(due - accounted - 1);
                }
            }
            else
            {
                CaptureFrame();
            }
            UpdateFps();
        }

        private void OnDestroy()
        {
            StopCapture();
        }

        private void CaptureFrame()
        {
            if (HasSource())
            {
                _stats.FramesTotal++;
            }
            else
            {
                _stats.NumDroppedFrames++;
            }
        }

        private void UpdateFps()
        {
            double seconds = _watch.Elapsed.TotalSeconds;
            _stats.FPS = seconds > 0 ? (float)(_stats.FramesTotal / seconds) : 0f;
        }

        private void WriteHeader()
        {
            VideoEncoderHints hints = _encoderHints.videoHints;
            _writer.WriteLine("AVPro Movie Capture stand-in capture: no picture or sound is encoded.");
            _writer.WriteLine("started: " + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture));
            _writer.WriteLine("size: " + _recordingWidth + "x" + _recordingHeight);
            _writer.WriteLine("frame rate: " + _recordingFrameRate.ToString(CultureInfo.InvariantCulture) + (IsRealTime ? " (real time)" : " (offline)"));
            _writer.WriteLine("video codec: " + CurrentVideoCodec().Name
                + ", average bitrate " + hints.averageBitrate
                + ", maximum bitrate " + hints.maximumBitrate
                + ", quality " + hints.quality.ToString(CultureInfo.InvariantCulture)
                + ", keyframe interval " + hints.keyframeInterval
                + ", hardware encoding " + hints.useHardwareEncoding);
            _writer.WriteLine("audio: " + (AudioCaptureSource == AudioCaptureSource.Unity ? "Unity, " + SelectAudioCodec().Name : "none"));
            _writer.Flush();
        }

        private Codec CurrentVideoCodec()
        {
            var codecs = CodecManager.VideoCodecList;
            int index = NativeForceVideoCodecIndex;
            return index >= 0 && index < codecs.Count ? codecs[index] : codecs[0];
        }

        private (int width, int height) TargetSize()
        {
            if (ResolutionDownScale == DownScale.Custom)
            {
                return ((int)ResolutionDownscaleCustom.x, (int)ResolutionDownscaleCustom.y);
            }
            return SourceSize();
        }

        internal virtual bool HasSource()
        {
            return false;
        }

        internal virtual (int width, int height) SourceSize()
        {
            return (0, 0);
        }
    }
}

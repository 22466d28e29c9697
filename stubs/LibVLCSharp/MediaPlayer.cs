// Stand-in for LibVLCSharp's MediaPlayer, written for this project: Play(Media) probes the local
// file with ffprobe on a worker thread (Opening, then Playing), a clock follows real time while
// playing, and a timer thread raises EndReached at the end of the media, as libvlc raises its
// events from its own threads. The texture is a blank BGRA buffer of the video size.
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using StandIns;

namespace LibVLCSharp
{
    public class MediaPlayer : IDisposable
    {
        private const int TickMilliseconds = 10;

        private readonly object _lock = new object();
        private readonly MediaClock _clock = new MediaClock();
        private readonly Dictionary<VideoAdjustOption, float> _adjustFloat = new Dictionary<VideoAdjustOption, float>();
        private readonly Timer _timer;
        private Media _media;
        private MediaProbeResult _info;
        private VLCState _state = VLCState.NothingSpecial;
        private bool _pausePending;
        private int _openGeneration;
        private byte[] _frame;
        private GCHandle _frameHandle;
        private long _lastFrameIndex = -1;
        private int _volume = 100;
        private bool _disposed;

        public event EventHandler<EventArgs> EndReached;

        public MediaPlayer(LibVLC libVLC)
        {
            // The LibVLC argument is ignored here, whereas LibVLCSharp makes the native player
            // from that instance.
            _timer = new Timer(OnTick, null, Timeout.Infinite, Timeout.Infinite);
        }

        public bool EnableHardwareDecoding { get; set; }

        public int Volume
        {
            get
            {
                lock (_lock)
                {
                    return _volume;
                }
            }
            set
            {
                lock (_lock)
                {
                    // Only stored: this stub outputs no sound, unlike libvlc, which applies the
                    // volume to its audio output.
                    _volume = Math.Max(0, value);
                }
            }
        }

        public VLCState State
        {
            get
            {
                lock (_lock)
                {
                    return _state;
                }
            }
        }

        public bool IsPlaying
        {
            get
            {
                lock (_lock)
                {
                    return _state == VLCState.Playing;
                }
            }
        }

        public bool IsSeekable
        {
            get
            {
                lock (_lock)
                {
                    return (_state == VLCState.Playing || _state == VLCState.Paused) && _info != null && _info.Duration > 0;
                }
            }
        }

        // Milliseconds from the start of the media.
        public long Time
        {
            get
            {
                lock (_lock)
                {
                    switch (_state)
                    {
                        case VLCState.Playing:
                        case VLCState.Paused:
                        case VLCState.Ended:
                            return (long)(_clock.Position * 1000);
                        default:
                            return 0;
                    }
                }
            }
        }

        // Milliseconds; 0 until the media has been opened.
        public long Length
        {
            get
            {
                lock (_lock)
                {
                    return _info != null ? (long)(_info.Duration * 1000) : 0;
                }
            }
        }

        public float Rate
        {
            get
            {
                lock (_lock)
                {
                    return _clock.Rate;
                }
            }
        }

        public bool Play(Media media)
        {
            if (media == null)
            {
                throw new ArgumentNullException(nameof(media));
            }
            lock (_lock)
            {
                ThrowIfDisposed();
                _media = media;
                if (!StartOpening())
                {
                    // The stub throws for a missing or non-local file, whereas libvlc opens media
                    // asynchronously and reports a failure through the player's state.
                    throw new FileNotFoundException("Cannot open " + media.Mrl, media.LocalPath);
                }
                return true;
            }
        }

        public bool Play()
        {
            lock (_lock)
            {
                ThrowIfDisposed();
                switch (_state)
                {
                    case VLCState.Playing:
                        return true;
                    case VLCState.Paused:
                        Resume();
                        return true;
                    case VLCState.Opening:
                        _pausePending = false;
                        return true;
                    default:
                        return _media != null && StartOpening();
                }
            }
        }

        // libvlc's pause toggles between playing and paused.
        public void Pause()
        {
            lock (_lock)
            {
                switch (_state)
                {
                    case VLCState.Playing:
                        _clock.Stop();
                        _state = VLCState.Paused;
                        Disarm();
                        break;
                    case VLCState.Paused:
                        Resume();
                        break;
                    case VLCState.Opening:
                        _pausePending = !_pausePending;
                        break;
                }
            }
        }

        public void Stop()
        {
            lock (_lock)
            {
                _openGeneration++;
                _pausePending = false;
                _clock.Stop();
                _clock.Seek(0);
                Disarm();
                if (_media != null && _state != VLCState.Error)
                {
                    _state = VLCState.Stopped;
                }
            }
        }

        public bool SetTime(long time, bool fast)
        {
            lock (_lock)
            {
                if (_state != VLCState.Playing && _state != VLCState.Paused)
                {
                    return false;
                }
                // The fast flag is ignored here, whereas libvlc uses it to choose a quicker, less
                // precise seek.
                _clock.Seek(time / 1000.0);
                _lastFrameIndex = -1;
                return true;
            }
        }

        public bool SetRate(float rate)
        {
            if (rate <= 0 || float.IsNaN(rate) || float.IsInfinity(rate))
            {
                return false;
            }
            lock (_lock)
            {
                _clock.Rate = rate;
                return true;
            }
        }

        public bool SetAdjustFloat(VideoAdjustOption option, float value)
        {
            lock (_lock)
            {
                // Only stored and read back by AdjustFloat: the frame buffer stays blank here,
                // whereas libvlc applies these values to the picture through its video adjust
                // filter.
                _adjustFloat[option] = value;
                return true;
            }
        }

        public float AdjustFloat(VideoAdjustOption option)
        {
            lock (_lock)
            {
                if (_adjustFloat.TryGetValue(option, out float value))
                {
                    return value;
                }
                return option == VideoAdjustOption.Hue || option == VideoAdjustOption.Enable ? 0f : 1f;
            }
        }

        // Size of video track num, once the media is open.
        public bool Size(uint num, ref uint px, ref uint py)
        {
            lock (_lock)
            {
                if (num != 0 || _info == null || !_info.HasVideo || _info.Width <= 0 || _info.Height <= 0 || !HasOpened())
                {
                    return false;
                }
                px = (uint)_info.Width;
                py = (uint)_info.Height;
                return true;
            }
        }

        // A blank BGRA frame buffer of the video size; updated is true when the clock has moved to
        // another frame since the last call.
        public IntPtr GetTexture(out bool updated)
        {
            lock (_lock)
            {
                updated = false;
                if (_disposed || _info == null || !_info.HasVideo || _info.Width <= 0 || _info.Height <= 0 || !HasOpened())
                {
                    return IntPtr.Zero;
                }
                int size = _info.Width * _info.Height * 4;
                if (_frame == null || _frame.Length != size)
                {
                    FreeFrame();
                    _frame = new byte[size];
                    _frameHandle = GCHandle.Alloc(_frame, GCHandleType.Pinned);
                    _lastFrameIndex = -1;
                }
                float frameRate = _info.FrameRate > 0 ? _info.FrameRate : 25f;
                long frameIndex = (long)Math.Floor(_clock.Position * frameRate);
                updated = frameIndex != _lastFrameIndex;
                _lastFrameIndex = frameIndex;
                return _frameHandle.AddrOfPinnedObject();
            }
        }

        public void Dispose()
        {
            lock (_lock)
            {
                if (_disposed)
                {
                    return;
                }
                _disposed = true;
                _openGeneration++;
                _clock.Stop();
                _state = VLCState.NothingSpecial;
                _timer.Dispose();
                FreeFrame();
            }
        }

        // Called with the lock held.
        private bool StartOpening()
        {
            _openGeneration++;
            _clock.Reset(0);
            Disarm();
            _info = null;
            _pausePending = false;
            _lastFrameIndex = -1;
            string localPath = _media.LocalPath;
            if (localPath == null || !File.Exists(localPath))
            {
                _state = VLCState.Error;
                UnityEngine.Debug.LogWarning("[LibVLC] cannot open " + _media.Mrl + (localPath == null ? " (only local files play here)" : " (file not found)"));
                return false;
            }
            _state = VLCState.Opening;
            int generation = _openGeneration;
            Task.Run(() => OnProbed(generation, MediaProbe.Probe(localPath)));
            return true;
        }

        private void OnProbed(int generation, MediaProbeResult result)
        {
            lock (_lock)
            {
                if (_disposed || generation != _openGeneration)
                {
                    return;
                }
                if (!result.Ok)
                {
                    _state = VLCState.Error;
                    UnityEngine.Debug.LogWarning("[LibVLC] " + result.Error);
                    return;
                }
                _info = result;
                _clock.Reset(result.Duration);
                if (_pausePending)
                {
                    _pausePending = false;
                    _state = VLCState.Paused;
                }
                else
                {
                    Resume();
                }
            }
        }

        // Called with the lock held.
        private void Resume()
        {
            _clock.Start();
            _state = VLCState.Playing;
            _timer.Change(TickMilliseconds, TickMilliseconds);
        }

        private void Disarm()
        {
            if (!_disposed)
            {
                _timer.Change(Timeout.Infinite, Timeout.Infinite);
            }
        }

        private bool HasOpened()
        {
            return _state == VLCState.Playing || _state == VLCState.Paused || _state == VLCState.Ended;
        }

        private void OnTick(object state)
        {
            EventHandler<EventArgs> endReached = null;
            lock (_lock)
            {
                if (_disposed || _state != VLCState.Playing || !_clock.AtEnd)
                {
                    return;
                }
                _clock.Stop();
                _state = VLCState.Ended;
                Disarm();
                endReached = EndReached;
            }
            endReached?.Invoke(this, EventArgs.Empty);
        }

        private void FreeFrame()
        {
            if (_frameHandle.IsAllocated)
            {
                _frameHandle.Free();
            }
            _frame = null;
        }

        private void ThrowIfDisposed()
        {
            if (_disposed)
            {
                throw new ObjectDisposedException(nameof(MediaPlayer));
            }
        }
    }
}

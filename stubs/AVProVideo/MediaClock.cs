// Stand-in helper shared by the AVPro Video and LibVLCSharp stand-ins, written for this project:
// a playback clock that follows real time (Stopwatch) while running, at a given rate, kept
// between 0 and the media duration. Not thread-safe: the owner locks when threads share it.
using System;
using System.Diagnostics;

namespace StandIns
{
    internal sealed class MediaClock
    {
        private readonly Stopwatch _watch = Stopwatch.StartNew();
        private double _anchorPosition;
        private double _anchorSeconds;
        private float _rate = 1f;
        private bool _running;

        public double Duration { get; set; }

        public bool Running
        {
            get { return _running; }
        }

        public float Rate
        {
            get { return _rate; }
            set
            {
                Reanchor();
                _rate = value;
            }
        }

        public double Position
        {
            get
            {
                double position = _anchorPosition;
                if (_running)
                {
                    position += (Now - _anchorSeconds) * _rate;
                }
                return Clamp(position);
            }
        }

        // True when running has taken the position to the end it is moving towards.
        public bool AtEnd
        {
            get
            {
                double position = Position;
                return (_rate > 0 && position >= Duration) || (_rate < 0 && position <= 0);
            }
        }

        public void Start()
        {
            if (!_running)
            {
                _anchorSeconds = Now;
                _running = true;
            }
        }

        public void Stop()
        {
            if (_running)
            {
                _anchorPosition = Position;
                _running = false;
            }
        }

        public void Seek(double position)
        {
            _anchorPosition = Clamp(position);
            _anchorSeconds = Now;
        }

        public void Reset(double duration)
        {
            _running = false;
            Duration = duration;
            _anchorPosition = 0;
            _anchorSeconds = Now;
        }

        private void Reanchor()
        {
            _anchorPosition = Position;
            _anchorSeconds = Now;
        }

        private double Now
        {
            get { return _watch.Elapsed.TotalSeconds; }
        }

        private double Clamp(double position)
        {
            return Math.Max(0, Math.Min(Duration, position));
        }
    }
}

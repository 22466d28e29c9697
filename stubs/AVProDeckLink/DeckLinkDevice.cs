// Stand-in for AVPro DeckLink, written for this project: the one stand-in DeckLink card, with an
// input (blank picture, timecode running from real time) and an output (counts the frames it is fed).
using System;
using UnityEngine;

namespace RenderHeads.Media.AVProDeckLink
{
    public class DeckLinkDevice
    {
        private object _inputOwner;
        private float _inputStartTime;
        private float _inputStopTime;

        private object _outputOwner;
        private int _droppedOutputFrames;
        private int _windowFrames;
        private float _windowStart;

        internal DeckLinkDevice(int deviceIndex, string modelName)
        {
            DeviceIndex = deviceIndex;
            ModelName = modelName;
            Name = modelName + " (" + (deviceIndex + 1) + ")";
            InputModes = DeckLinkMode.CreateModes();
            OutputModes = DeckLinkMode.CreateModes();
        }

        internal int DeviceIndex { get; }

        public string ModelName { get; }

        public string Name { get; }

        public DeckLinkMode[] InputModes { get; }

        public int NumInputModes
        {
            get { return InputModes.Length; }
        }

        public DeckLinkMode[] OutputModes { get; }

        public int NumOutputModes
        {
            get { return OutputModes.Length; }
        }

        // The stand-in card runs the mode it is asked for; it does not detect the incoming format.
        public bool SupportsInputModeAutoDetection
        {
            get { return false; }
        }

        public DeckLinkMode CurrentMode { get; private set; }

        public DeckLinkMode CurrentOutputMode { get; private set; }

        public bool IsStreamingInput { get; private set; }

        // The stand-in source is always plugged in, so a running input has a signal.
        public bool ReceivedSignal
        {
            get { return IsStreamingInput; }
        }

        public float OutputFPS { get; private set; }

        /// <summary>
        /// Here a dropped frame is only an Update with no camera and no default texture, not a
        /// frame the card failed to send as the library reports.
        /// </summary>
        public int GetDroppedOutputFrames()
        {
            return _droppedOutputFrames;
        }

        public void StopInput()
        {
            if (IsStreamingInput)
            {
                IsStreamingInput = false;
                _inputStopTime = Time.time;
            }
            _inputOwner = null;
        }

        public FrameTimeCode GetFrameTimeCode()
        {
            FrameTimeCode timeCode = new FrameTimeCode();
            if (CurrentMode == null)
            {
                return timeCode;
            }

            float end = IsStreamingInput ? Time.time : _inputStopTime;
            double elapsed = Math.Max(0.0, end - _inputStartTime);
            // This stub counts frames from Time.time since StartInput, frozen at StopInput, where
            // the library reads the timecode from the input; e.g. 2.0 seconds in the 29.97 mode
            // gives frame 59 with base 30, so 00:00:01:29.
            long frame = (long)Math.Floor(elapsed * CurrentMode.FrameRate + 1e-6);
            int perSecond = Math.Max(1, CurrentMode.TimecodeBase);
            long totalSeconds = frame / perSecond;
            timeCode.frames = (int)(frame % perSecond);
            timeCode.seconds = (int)(totalSeconds % 60);
            timeCode.minutes = (int)(totalSeconds / 60 % 60);
            timeCode.hours = (int)(totalSeconds / 3600 % 24);
            return timeCode;
        }

        internal void StartInput(object owner, DeckLinkMode mode)
        {
            _inputOwner = owner;
            CurrentMode = mode;
            IsStreamingInput = true;
            _inputStartTime = Time.time;
        }

        internal void ReleaseInput(object owner)
        {
            if (_inputOwner == owner)
            {
                StopInput();
            }
        }

        internal void StartOutput(object owner, DeckLinkMode mode)
        {
            _outputOwner = owner;
            CurrentOutputMode = mode;
            OutputFPS = 0f;
            _droppedOutputFrames = 0;
            _windowFrames = 0;
            _windowStart = Time.time;
        }

        internal void ReleaseOutput(object owner)
        {
            if (_outputOwner == owner)
            {
                _outputOwner = null;
                CurrentOutputMode = null;
                OutputFPS = 0f;
            }
        }

        // One frame of the program loop: the output sends the picture it was given, or drops the
        // frame when it was given none.
        internal void OutputFrame(object owner, bool hasPicture)
        {
            if (_outputOwner != owner)
            {
                return;
            }
            if (hasPicture)
            {
                _windowFrames++;
            }
            else
            {
                _droppedOutputFrames++;
            }
            float span = Time.time - _windowStart;
            if (span >= 1f)
            {
                OutputFPS = (float)Math.Round(_windowFrames / span, 2);
                _windowFrames = 0;
                _windowStart = Time.time;
            }
        }
    }
}

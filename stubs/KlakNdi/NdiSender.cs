// Stand-in for KlakNDI, written for this project: an NDI sender. While enabled it publishes its
// name in this process and sends the texture it is fed, stamped with video and audio timecodes.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Klak.Ndi
{
    public class NdiSender : MonoBehaviour
    {
        public class FrameRates
        {
            public class FrameRateData
            {
                internal FrameRateData(float frameRate, int numerator, int denominator)
                {
                    FrameRate = frameRate;
                    Numerator = numerator;
                    Denominator = denominator;
                }

                public float FrameRate { get; }

                internal int Numerator { get; }

                internal int Denominator { get; }
            }

            // The rates of the program's video standards, with the same float values.
            public static FrameRateData FPS_23_98 = new FrameRateData(23.98f, 24000, 1001);
            public static FrameRateData FPS_24 = new FrameRateData(24f, 24, 1);
            public static FrameRateData FPS_25 = new FrameRateData(25f, 25, 1);
            public static FrameRateData FPS_29_97 = new FrameRateData(29.97f, 30000, 1001);
            public static FrameRateData FPS_30 = new FrameRateData(30f, 30, 1);
            public static FrameRateData FPS_50 = new FrameRateData(50f, 50, 1);
            public static FrameRateData FPS_59_94 = new FrameRateData(59.94f, 60000, 1001);
            public static FrameRateData FPS_60 = new FrameRateData(60f, 60, 1);
        }

        // NDI timecodes count 100 ns ticks; the audio goes out in blocks of 1024 samples at 48 kHz.
        private const long TicksPerSecond = 10000000;
        private const int AudioBlockSamples = 1024;
        private const int AudioSampleRate = 48000;

        private static readonly List<NdiSender> _published = new List<NdiSender>();

        private string _ndiName;
        [NonSerialized] private float _publishTime;

        public string ndiName
        {
            get { return _ndiName; }
            set { _ndiName = value; }
        }

        public CaptureMethod captureMethod { get; set; }

        public Texture sourceTexture { get; set; }

        public FrameRates.FrameRateData FrameRate { get; set; } = FrameRates.FPS_30;

        [field: NonSerialized] internal Texture SentTexture { get; private set; }

        [field: NonSerialized] internal long VideoTimeCode { get; private set; }

        [field: NonSerialized] internal long AudioTimeCode { get; private set; }

        /// <summary>
        /// Empty in this stub: the resources are ignored, whereas KlakNDI uses them for the shaders
        /// that convert the picture before it is sent.
        /// </summary>
        public void SetResources(NdiResources resources)
        {
        }

        internal static IEnumerable<string> PublishedNames()
        {
            List<string> names = new List<string>();
            foreach (NdiSender sender in _published)
            {
                if (sender.IsPublished && !names.Contains(sender._ndiName))
                {
                    names.Add(sender._ndiName);
                }
            }
            return names;
        }

        internal static NdiSender FindPublished(string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                return null;
            }
            foreach (NdiSender sender in _published)
            {
                if (sender.IsPublished && sender._ndiName == name)
                {
                    return sender;
                }
            }
            return null;
        }

        private bool IsPublished
        {
            get { return this != null && isActiveAndEnabled && !string.IsNullOrEmpty(_ndiName); }
        }

        private void OnEnable()
        {
            _published.RemoveAll(s => s == null);
            if (!_published.Contains(this))
            {
                _published.Add(this);
            }
            _publishTime = Time.time;
            Send();
        }

        private void OnDisable()
        {
            _published.Remove(this);
        }

        private void OnDestroy()
        {
            _published.Remove(this);
        }

        private void Update()
        {
            Send();
        }

        private void Send()
        {
            // Only the Texture capture method gives a picture in this stub; KlakNDI can also
            // capture the game view or a camera.
            SentTexture = captureMethod == CaptureMethod.Texture ? sourceTexture : null;
            if (SentTexture == null)
            {
                return;
            }

            double elapsed = Math.Max(0.0, Time.time - _publishTime);
            FrameRates.FrameRateData rate = FrameRate ?? FrameRates.FPS_30;
            long frame = (long)Math.Floor(elapsed * rate.Numerator / rate.Denominator);
            long block = (long)Math.Floor(elapsed * AudioSampleRate / AudioBlockSamples);
            VideoTimeCode = frame * TicksPerSecond * rate.Denominator / rate.Numerator;
            AudioTimeCode = block * TicksPerSecond * AudioBlockSamples / AudioSampleRate;
        }
    }
}

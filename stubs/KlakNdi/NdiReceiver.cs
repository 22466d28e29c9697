// Stand-in for KlakNDI, written for this project: an NDI receiver. While enabled it takes the
// picture, size and timecodes of the sender published under its ndiName; it has an AudioSource.
using System;
using UnityEngine;

namespace Klak.Ndi
{
    public class NdiReceiver : MonoBehaviour
    {
        public int _videoWidth;
        public int _videoHeight;
        public long _v_timeCode;
        public long _a_timeCode;

        private string _ndiName;
        [NonSerialized] private RenderTexture _received;

        public string ndiName
        {
            get { return _ndiName; }
            set
            {
                if (_ndiName == value)
                {
                    return;
                }
                _ndiName = value;
                Disconnect();
                if (isActiveAndEnabled)
                {
                    Receive();
                }
            }
        }

        public RenderTexture targetTexture { get; set; }

        public Texture texture
        {
            get
            {
                if (targetTexture != null)
                {
                    return targetTexture;
                }
                return _received;
            }
        }

        private void Awake()
        {
            if (GetComponent<AudioSource>() == null)
            {
                gameObject.AddComponent<AudioSource>();
            }
        }

        private void OnEnable()
        {
            Receive();
        }

        private void Update()
        {
            Receive();
        }

        private void OnDestroy()
        {
            Disconnect();
        }

        private void Receive()
        {
            // In this stub the picture comes only from an NdiSender enabled in this process and
            // found by name, where KlakNDI receives NDI streams over the network.
            NdiSender sender = NdiSender.FindPublished(_ndiName);
            Texture picture = sender != null ? sender.SentTexture : null;
            if (picture == null)
            {
                return;
            }

            _videoWidth = picture.width;
            _videoHeight = picture.height;
            _v_timeCode = sender.VideoTimeCode;
            _a_timeCode = sender.AudioTimeCode;

            if (targetTexture != null)
            {
                Graphics.Blit(picture, targetTexture);
                return;
            }
            if (_received == null || _received.width != _videoWidth || _received.height != _videoHeight)
            {
                if (_received != null)
                {
                    _received.Release();
                }
                _received = new RenderTexture(_videoWidth, _videoHeight, 0);
            }
            Graphics.Blit(picture, _received);
        }

        private void Disconnect()
        {
            if (_received != null)
            {
                _received.Release();
                _received = null;
            }
            _videoWidth = 0;
            _videoHeight = 0;
            _v_timeCode = 0;
            _a_timeCode = 0;
        }
    }
}

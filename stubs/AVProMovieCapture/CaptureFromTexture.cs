// Stand-in for the AVPro Movie Capture plug-in's CaptureFromTexture component, written for this
// project: a capture whose source is the texture the code sets; its size is the recording size
// when the resolution is Original.
using UnityEngine;

namespace RenderHeads.Media.AVProMovieCapture
{
    public class CaptureFromTexture : CaptureBase
    {
        private Texture _sourceTexture;

        public void SetSourceTexture(Texture texture)
        {
            _sourceTexture = texture;
        }

        // The source's size is read when needed, so there is nothing to refresh.
        public void UpdateSourceTexture()
        {
        }

        internal override bool HasSource()
        {
            return _sourceTexture != null;
        }

        internal override (int width, int height) SourceSize()
        {
            return _sourceTexture != null ? (_sourceTexture.width, _sourceTexture.height) : (0, 0);
        }
    }
}

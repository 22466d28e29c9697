// Stand-in for AVPro Live Camera, written for this project: the native plug-in entry. There is
// no native renderer, so the render event function is a null pointer.
using System;

namespace RenderHeads.Media.AVProLiveCamera
{
    public static class AVProLiveCameraPlugin
    {
        public static IntPtr GetRenderEventFunc()
        {
            return IntPtr.Zero;
        }
    }
}

// Stand-in for the Unity engine, written for this project: textures, materials, cameras and canvases hold sizes, flags and references; no pixels.
using System;

namespace UnityEngine
{
    public enum TextureWrapMode
    {
        Repeat,
        Clamp,
        Mirror,
        MirrorOnce
    }

    public enum TextureFormat
    {
        RGB24 = 3,
        RGBA32 = 4,
        ARGB32 = 5,
        BGRA32 = 14
    }

    public enum RenderTextureFormat
    {
        ARGB32 = 0,
        Depth = 1,
        ARGBHalf = 2,
        Default = 7
    }

    public class Texture : Object
    {
        private int _width;
        private int _height;

        public virtual int width
        {
            get { return _width; }
            set { _width = value; }
        }

        public virtual int height
        {
            get { return _height; }
            set { _height = value; }
        }

        public TextureWrapMode wrapMode { get; set; }
    }

    public class Texture2D : Texture
    {
        public Texture2D(int width, int height)
        {
            this.width = width;
            this.height = height;
        }

        /// <summary>
        /// The format and mip-chain arguments are ignored.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain) : this(width, height)
        {
        }

        public static Texture2D CreateExternalTexture(int width, int height, TextureFormat format, bool mipChain, bool linear, IntPtr nativeTex)
        {
            // The native texture pointer and the linear flag are ignored, so the result is a plain
            // empty texture of the given size.
            return new Texture2D(width, height, format, mipChain);
        }

        public void UpdateExternalTexture(IntPtr nativeTex)
        {
        }

        // No pixels are kept: every pixel reads black.
        public Color GetPixel(int x, int y)
        {
            return Color.black;
        }

        /// <summary>
        /// Copies nothing. Unity reads pixels from the active render target into this texture.
        /// </summary>
        public void ReadPixels(Rect source, int destX, int destY)
        {
        }

        public void Apply()
        {
        }
    }

    public struct RenderTextureDescriptor
    {
        public RenderTextureDescriptor(int width, int height, RenderTextureFormat colorFormat)
        {
            this.width = width;
            this.height = height;
            this.colorFormat = colorFormat;
            sRGB = false;
            useDynamicScale = false;
        }

        public int width { get; set; }

        public int height { get; set; }

        public RenderTextureFormat colorFormat { get; set; }

        public bool sRGB { get; set; }

        public bool useDynamicScale { get; set; }
    }

    public class RenderTexture : Texture
    {
        public RenderTexture(int width, int height, int depth) : this(width, height, depth, RenderTextureFormat.Default)
        {
        }

        public RenderTexture(int width, int height, int depth, RenderTextureFormat format)
        {
            this.width = width;
            this.height = height;
            this.depth = depth;
            this.format = format;
        }

        public RenderTexture(RenderTextureDescriptor desc) : this(desc.width, desc.height, 0, desc.colorFormat)
        {
        }

        public static RenderTexture active { get; set; }

        public int depth { get; set; }

        public RenderTextureFormat format { get; set; }

        public bool enableRandomWrite { get; set; }

        public bool useMipMap { get; set; }

        // Host API: the texture last blitted into this one (Graphics.Blit).
        public Texture BlitSource { get; internal set; }

        // No pixels: nothing to allocate or free.
        public bool Create()
        {
            return true;
        }

        public void Release()
        {
        }

        public static RenderTexture GetTemporary(int width, int height)
        {
            // Returns a new texture on each call, where Unity reuses textures from a pool.
            return new RenderTexture(width, height, 0);
        }

        public static void ReleaseTemporary(RenderTexture temp)
        {
            temp?.Release();
        }
    }

    public class Material : Object
    {
        public Material()
        {
        }

        public void SetVector(string name, Vector4 value)
        {
        }
    }

    public sealed class Sprite : Object
    {
    }

    public static class Graphics
    {
        public static void Blit(Texture source, RenderTexture dest)
        {
            Blit(source, dest, null);
        }

        public static void Blit(Texture source, RenderTexture dest, Material mat)
        {
            // Only records the source. No pixels move and the material is ignored, unlike Unity,
            // which draws the source into dest through the material.
            if (dest is not null)
            {
                dest.BlitSource = source;
                dest.Create();
            }
        }
    }

    public class Camera : Behaviour
    {
        // The camera of the object named "Main Camera", active and enabled.
        public static Camera main
        {
            get
            {
                // Found by the object's name. Unity's Camera.main is the first enabled camera
                // tagged "MainCamera".
                GameObject go = GameObject.Find("Main Camera");
                Camera cam = go is null ? null : go.GetComponent<Camera>();
                return cam is not null && cam.enabled ? cam : null;
            }
        }

        public int targetDisplay { get; set; }

        public int pixelWidth
        {
            get { return Screen.width; }
        }

        public Ray ScreenPointToRay(Vector3 pos)
        {
            // Ignores pos and the camera's rotation, so every ray starts at the camera and points
            // along +z. Unity casts the ray through the given screen point.
            return new Ray(transform.position, new Vector3(0f, 0f, 1f));
        }
    }

    public class LineRenderer : Component
    {
        private Vector3[] _positions = new Vector3[0];

        public int positionCount
        {
            get { return _positions.Length; }
            set { Array.Resize(ref _positions, Math.Max(0, value)); }
        }

        public void SetPosition(int index, Vector3 position)
        {
            _positions[index] = position;
        }
    }

    public sealed class Canvas : Behaviour
    {
        public bool overrideSorting { get; set; }

        public int sortingOrder { get; set; }

        public int targetDisplay { get; set; }

        // The top-most canvas above (or this one).
        public Canvas rootCanvas
        {
            get
            {
                Canvas root = this;
                for (Transform t = transform._parent; t is not null; t = t._parent)
                {
                    Canvas c = t._gameObject.GetComponent<Canvas>();
                    if (c is not null)
                    {
                        root = c;
                    }
                }
                return root;
            }
        }

        public static void ForceUpdateCanvases()
        {
        }
    }

    // Base of data assets; plug-in stand-ins derive from it.
    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject, new()
        {
            return new T();
        }
    }
}

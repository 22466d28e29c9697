// Stand-in for the Unity engine, written for this project: time, input, log, application, screen and resources.
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace UnityEngine
{
    public static class Time
    {
        public static float time { get; private set; }

        public static float deltaTime { get; private set; }

        public static int frameCount { get; private set; }

        internal static void Advance(float delta)
        {
            deltaTime = delta;
            time += delta;
            frameCount++;
        }

        internal static void Reset()
        {
            time = 0f;
            deltaTime = 0f;
            frameCount = 0;
        }
    }

    public static class Debug
    {
        private static readonly object _lock = new object();

        public static void Log(object message)
        {
            Print(Text(message));
        }

        public static void LogWarning(object message)
        {
            Print("Warning: " + Text(message));
        }

        public static void LogError(object message)
        {
            Print("Error: " + Text(message));
        }

        public static void LogException(Exception exception)
        {
            Print("Exception: " + exception);
        }

        private static string Text(object message)
        {
            return message is null ? "Null" : message.ToString();
        }

        // One line at a time on the console, from any thread.
        internal static void Print(string line)
        {
            lock (_lock)
            {
                Console.Out.WriteLine(line);
                Console.Out.Flush();
            }
        }
    }

    public static class Application
    {
        public static bool isPlaying
        {
            get { return true; }
        }

        public static int targetFrameRate { get; set; } = -1;

        public static string dataPath
        {
            // Fixed to a Data folder beside the program. Unity's player reports the build's own
            // data folder instead, which on Windows is named after the executable.
            get { return Path.Combine(AppContext.BaseDirectory, "Data"); }
        }

        public static void Quit()
        {
            Engine.QuitRequested = true;
        }
    }

    public enum FullScreenMode
    {
        ExclusiveFullScreen,
        FullScreenWindow,
        MaximizedWindow,
        Windowed
    }

    public static class Screen
    {
        public static int width { get; private set; } = 1920;

        public static int height { get; private set; } = 1080;

        public static FullScreenMode fullScreenMode { get; set; } = FullScreenMode.FullScreenWindow;

        public static void SetResolution(int width, int height, bool fullscreen)
        {
            // The new size takes effect at once. Unity applies a resolution change only after the
            // current frame ends.
            Screen.width = width;
            Screen.height = height;
            fullScreenMode = fullscreen ? FullScreenMode.FullScreenWindow : FullScreenMode.Windowed;
        }
    }

    public class Display
    {
        /// <summary>
        /// Always two displays, each fixed at 1920 by 1080. Unity reports the monitors that are
        /// actually attached.
        /// </summary>
        public static Display[] displays { get; } = { new Display(), new Display() };

        public static Display main
        {
            get { return displays[0]; }
        }

        internal bool Active { get; private set; }

        public int renderingWidth
        {
            get { return 1920; }
        }

        public int renderingHeight
        {
            get { return 1080; }
        }

        public int systemWidth
        {
            get { return 1920; }
        }

        public int systemHeight
        {
            get { return 1080; }
        }

        public void Activate()
        {
            Active = true;
        }
    }

    public static class QualitySettings
    {
        public static int vSyncCount { get; set; } = 1;
    }

    public static class SystemInfo
    {
        private static string _id;

        // A stable id of this machine: a hash of its machine id, or of its host name.
        public static string deviceUniqueIdentifier
        {
            get
            {
                if (_id is null)
                {
                    string seed = Environment.MachineName;
                    try
                    {
                        if (File.Exists("/etc/machine-id"))
                        {
                            seed = File.ReadAllText("/etc/machine-id").Trim();
                        }
                    }
                    catch (IOException)
                    {
                    }
                    byte[] hash = SHA1.HashData(Encoding.UTF8.GetBytes(seed));
                    _id = Convert.ToHexString(hash).ToLowerInvariant();
                }
                return _id;
            }
        }
    }

    public static class Resources
    {
        private static readonly Dictionary<string, Object> _assets = new Dictionary<string, Object>();

        // Host API: what Load(path) returns. A GameObject registered here is a prefab, out of the scene.
        public static void Register(string path, Object asset)
        {
            if (asset is GameObject go && go._inScene)
            {
                if (go._transform._parent is not null)
                {
                    go._transform.SetParent(null, false);
                }
                Engine.SetInScene(go, false);
            }
            _assets[path] = asset;
        }

        public static Object Load(string path)
        {
            return _assets.TryGetValue(path, out Object asset) && asset ? asset : null;
        }

        public static Object Load(string path, Type systemTypeInstance)
        {
            Object asset = Load(path);
            return asset is not null && systemTypeInstance.IsInstanceOfType(asset) ? asset : null;
        }

        public static T Load<T>(string path) where T : Object
        {
            return Load(path) as T;
        }

        internal static void Clear()
        {
            _assets.Clear();
        }
    }

    public static class GL
    {
        /// <summary>
        /// Does nothing. Unity passes the event to the native plugin callback on the render thread.
        /// </summary>
        public static void IssuePluginEvent(IntPtr callback, int eventID)
        {
        }
    }
}

// Stand-in for the Unity engine, written for this project: keyboard and mouse, driven by Engine.PressKeys.
using System.Collections.Generic;

namespace UnityEngine
{
    // The keys the code reads.
    public enum KeyCode
    {
        None = 0,
        Escape = 27,
        Space = 32,
        S = 115,
        Keypad1 = 257,
        Keypad2,
        Keypad3,
        Keypad4,
        Keypad5,
        Keypad6,
        Keypad7,
        Keypad8,
        Keypad9,
        F1 = 282,
        F2,
        F3,
        F4,
        F8 = 289,
        F9,
        F11 = 292,
        RightControl = 305,
        LeftControl
    }

    public static class Input
    {
        private static readonly HashSet<KeyCode> _queued = new HashSet<KeyCode>();
        private static readonly HashSet<KeyCode> _down = new HashSet<KeyCode>();

        public static bool anyKeyDown
        {
            get { return _down.Count > 0; }
        }

        /// <summary>
        /// A queued key is down for one frame only in this stub, so GetKey reads like a fresh
        /// press, while Unity keeps it true on every frame the key is held.
        /// </summary>
        public static bool GetKey(KeyCode key)
        {
            return _down.Contains(key);
        }

        internal static void Queue(KeyCode[] keys)
        {
            lock (_queued)
            {
                _queued.UnionWith(keys);
            }
        }

        // The queued keys are down for this frame only.
        internal static void BeginFrame()
        {
            _down.Clear();
            lock (_queued)
            {
                _down.UnionWith(_queued);
                _queued.Clear();
            }
        }

        internal static void Reset()
        {
            lock (_queued)
            {
                _queued.Clear();
            }
            _down.Clear();
        }
    }
}

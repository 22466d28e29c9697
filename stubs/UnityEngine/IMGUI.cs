// Stand-in for the Unity engine, written for this project: the immediate-mode GUI (OnGUI), compile level with a minimal record.
using System.Collections.Generic;

namespace UnityEngine
{
    public class GUIStyle
    {
    }

    public sealed class GUILayoutOption
    {
        internal GUILayoutOption()
        {
        }
    }

    public class GUI
    {
        public static Color color { get; set; } = Color.white;

        // What OnGUI drew during the last frame, one line per control.
        internal static readonly List<string> Drawn = new List<string>();

        internal static void BeginFrame()
        {
            Drawn.Clear();
        }
    }

    public class GUILayout
    {
        public static GUILayoutOption MaxWidth(float maxWidth)
        {
            return new GUILayoutOption();
        }

        public static void Label(string text, params GUILayoutOption[] options)
        {
            GUI.Drawn.Add(text);
        }

        public static void Label(string text, GUIStyle style, params GUILayoutOption[] options)
        {
            GUI.Drawn.Add(text);
        }

        public static bool Button(string text, GUIStyle style, params GUILayoutOption[] options)
        {
            GUI.Drawn.Add("[" + text + "]");
            return false;
        }

        public static bool Toggle(bool value, string text, params GUILayoutOption[] options)
        {
            GUI.Drawn.Add((value ? "[x] " : "[ ] ") + text);
            return value;
        }

        public static float HorizontalSlider(float value, float leftValue, float rightValue, params GUILayoutOption[] options)
        {
            return value;
        }

        public static int SelectionGrid(int selected, string[] texts, int xCount, GUIStyle style, params GUILayoutOption[] options)
        {
            return selected;
        }

        public static Vector2 BeginScrollView(Vector2 scrollPosition, GUIStyle style)
        {
            return scrollPosition;
        }

        public static void EndScrollView()
        {
        }

        public static void BeginHorizontal(params GUILayoutOption[] options)
        {
        }

        public static void EndHorizontal()
        {
        }

        public static void Space(float pixels)
        {
        }
    }
}

// Stand-in for the Unity engine, written for this project: the immediate-mode GUI (OnGUI). Each pass records what it
// draws (Engine.GuiControls); an input queued with Engine.GuiInput makes its control return the user's answer on the
// next pass. No layout, styles or pixels.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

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

    /// <summary>
    /// A control that OnGUI drew: its kind ("label", "button", "toggle", "slider", "grid", "scroll"), its text (a
    /// slider takes the label drawn before it, a grid its options joined by " | "), its value (toggle: bool, slider:
    /// float, grid: the selected index), the line it shares with its horizontal group, and its scroll view depth.
    /// </summary>
    public sealed class GuiControl
    {
        internal GuiControl(MonoBehaviour owner, string kind, string text, object value, string[] options, int line, int depth)
        {
            Owner = owner;
            Kind = kind;
            Text = text ?? string.Empty;
            Value = value;
            Options = options ?? new string[0];
            Line = line;
            Depth = depth;
        }

        public MonoBehaviour Owner { get; }

        public string Kind { get; }

        public string Text { get; }

        public object Value { get; }

        public IReadOnlyList<string> Options { get; }

        public int Line { get; }

        public int Depth { get; }

        public override string ToString()
        {
            string text = Text.Replace("\r\n", " | ").Replace("\n", " | ");
            switch (Kind)
            {
                case "label":
                    return "\"" + text + "\"";
                case "button":
                    return "[button] " + text;
                case "toggle":
                    return "[" + ((bool)Value ? "on" : "off") + "] " + text;
                case "slider":
                    return "[slider " + ((float)Value).ToString("0.###", CultureInfo.InvariantCulture) + "]";
                case "grid":
                    return "[grid " + Value + " of " + text + "]";
                default:
                    return "[" + Kind + "]";
            }
        }
    }

    public class GUI
    {
        public static Color color { get; set; } = Color.white;

        // What OnGUI drew during the last frame, and the inputs waiting for the next pass.
        internal static readonly List<GuiControl> Drawn = new List<GuiControl>();
        private static readonly List<(GuiControl Control, object Value)> _inputs = new List<(GuiControl Control, object Value)>();
        private static MonoBehaviour _owner;
        private static string _lastLabel;
        private static int _line;
        private static int _depth;
        private static int _horizontal;

        internal static void BeginFrame()
        {
            Drawn.Clear();
        }

        internal static void BeginPass(MonoBehaviour owner)
        {
            _owner = owner;
            _lastLabel = string.Empty;
            _depth = 0;
            _horizontal = 0;
            color = Color.white;
        }

        // An input lasts one pass: one its control did not take is dropped.
        internal static void EndFrame()
        {
            _owner = null;
            _inputs.Clear();
        }

        internal static void Reset()
        {
            Drawn.Clear();
            EndFrame();
        }

        /// <summary>
        /// Finds the drawn control for that text and queues the value it returns on the next pass. The value's type
        /// says which control takes it: none, a button (a click) or a grid option named by the text; bool, a toggle;
        /// float, a slider; int, the option index of a grid. An exact text wins over a part of one.
        /// </summary>
        internal static void Queue(string text, object value)
        {
            string kind = value switch
            {
                null => null,
                bool => "toggle",
                int => "grid",
                float or double => "slider",
                _ => throw new ArgumentException("no GUI input of type " + value.GetType().Name),
            };
            string wanted = (text ?? string.Empty).Trim();
            Func<string, bool>[] tests =
            {
                s => s.Trim() == wanted,
                s => wanted.Length > 0 && s.IndexOf(wanted, StringComparison.OrdinalIgnoreCase) >= 0,
            };
            foreach (Func<string, bool> test in tests)
            {
                foreach (GuiControl control in Drawn)
                {
                    if (control.Kind == "grid" && (kind == null || kind == "grid"))
                    {
                        int option = control.Options.ToList().FindIndex(o => test(o));
                        if (kind == "grid" && (option >= 0 || test(control.Text)))
                        {
                            _inputs.Add((control, value));
                            return;
                        }
                        if (kind == null && option >= 0)
                        {
                            _inputs.Add((control, option));
                            return;
                        }
                    }
                    else if (control.Kind == (kind ?? "button") && test(control.Text))
                    {
                        _inputs.Add((control, kind == "slider" ? Convert.ToSingle(value, CultureInfo.InvariantCulture) : value));
                        return;
                    }
                }
            }
            throw new ArgumentException("no GUI " + (kind ?? "button or option") + " \"" + wanted + "\"");
        }

        internal static void Add(string kind, string text, object value, string[] options = null)
        {
            if (_horizontal == 0)
            {
                _line++;
            }
            Drawn.Add(new GuiControl(_owner, kind, text, value, options, _line, _depth));
            if (kind == "label")
            {
                _lastLabel = text;
            }
        }

        // The user's input for this control of the script drawing now, if one is waiting.
        internal static bool Answer(string kind, string text, out object value)
        {
            int index = _inputs.FindIndex(i => ReferenceEquals(i.Control.Owner, _owner) && i.Control.Kind == kind && i.Control.Text == text);
            value = index < 0 ? null : _inputs[index].Value;
            if (index >= 0)
            {
                _inputs.RemoveAt(index);
            }
            return index >= 0;
        }

        internal static string LastLabel
        {
            get { return _lastLabel; }
        }

        internal static void BeginGroup(bool scroll)
        {
            if (scroll)
            {
                Add("scroll", string.Empty, null);
                _depth++;
            }
            else if (_horizontal++ == 0)
            {
                _line++;
            }
        }

        internal static void EndGroup(bool scroll)
        {
            if (scroll)
            {
                _depth = Math.Max(0, _depth - 1);
            }
            else
            {
                _horizontal = Math.Max(0, _horizontal - 1);
            }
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
            GUI.Add("label", text, null);
        }

        public static void Label(string text, GUIStyle style, params GUILayoutOption[] options)
        {
            GUI.Add("label", text, null);
        }

        public static bool Button(string text, GUIStyle style, params GUILayoutOption[] options)
        {
            GUI.Add("button", text, null);
            return GUI.Answer("button", text ?? string.Empty, out _);
        }

        public static bool Toggle(bool value, string text, params GUILayoutOption[] options)
        {
            GUI.Add("toggle", text, value);
            return GUI.Answer("toggle", text ?? string.Empty, out object answer) ? (bool)answer : value;
        }

        // The slider is named by the label drawn before it ("Gain: ").
        public static float HorizontalSlider(float value, float leftValue, float rightValue, params GUILayoutOption[] options)
        {
            string text = GUI.LastLabel;
            GUI.Add("slider", text, value);
            return GUI.Answer("slider", text, out object answer) ? Mathf.Clamp((float)answer, Math.Min(leftValue, rightValue), Math.Max(leftValue, rightValue)) : value;
        }

        public static int SelectionGrid(int selected, string[] texts, int xCount, GUIStyle style, params GUILayoutOption[] options)
        {
            string text = string.Join(" | ", texts);
            GUI.Add("grid", text, selected, texts);
            return GUI.Answer("grid", text, out object answer) && (int)answer >= 0 && (int)answer < texts.Length ? (int)answer : selected;
        }

        public static Vector2 BeginScrollView(Vector2 scrollPosition, GUIStyle style)
        {
            GUI.BeginGroup(true);
            return scrollPosition;
        }

        public static void EndScrollView()
        {
            GUI.EndGroup(true);
        }

        public static void BeginHorizontal(params GUILayoutOption[] options)
        {
            GUI.BeginGroup(false);
        }

        public static void EndHorizontal()
        {
            GUI.EndGroup(false);
        }

        public static void Space(float pixels)
        {
        }
    }
}

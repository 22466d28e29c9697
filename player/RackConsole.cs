// The player's console: reads commands from standard input, one a line, drives the widgets and
// prints the texts that changed on screen. Stands in for the user's mouse, keyboard and screen.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Player
{
    /// <summary>
    /// Holds the queue of input lines and the texts changed since the last print; the static
    /// methods act on the scene through Engine and Find.
    /// </summary>
    public class RackConsole
    {
        /// <summary>
        /// The reader thread adds lines; Run and ReadDialogAnswer take them, each line going to
        /// only one of them.
        /// </summary>
        private readonly BlockingCollection<string> _lines = new BlockingCollection<string>();
        /// <summary>
        /// Engine.TextChanged fills this list and PrintChangedTexts drains it, both under a lock on
        /// the list.
        /// </summary>
        private readonly List<(Component Text, string Value)> _changes = new List<(Component Text, string Value)>();

        public RackConsole()
        {
            // ReadLine blocks, so input is read on its own thread while the frame loop runs. When
            // the input ends, CompleteAdding lets the takers see that no more lines will come.
            Thread reader = new Thread(() =>
            {
                string line;
                while ((line = System.Console.ReadLine()) != null)
                {
                    _lines.Add(line);
                }
                _lines.CompleteAdding();
            });
            // As a background thread it does not keep the process alive while it waits in
            // ReadLine.
            reader.IsBackground = true;
            reader.Start();
            // A dialog that asks for an answer blocks on the next input line, so a "pick" or
            // "cancel" line can answer it in order.
            Engine.DialogSource = ReadDialogAnswer;
            Engine.TextChanged = (text, value) =>
            {
                lock (_changes)
                {
                    // A null value is stored as an empty string, so printing can call Replace on
                    // every value.
                    _changes.Add((text, value ?? string.Empty));
                }
            };
        }

        /// <summary>
        /// Runs frames and commands until quit, the end of the input or Application.Quit.
        /// </summary>
        public void Run()
        {
            // The engine runs for 0.5 before the first command, and the texts written at startup
            // are printed.
            Engine.Run(0.5f);
            PrintChangedTexts();
            while (!Engine.QuitRequested)
            {
                // Waits up to 16 ms for a line. With none, the engine still gets a frame, so time
                // moves on while input is idle.
                if (_lines.TryTake(out string line, 16))
                {
                    System.Console.WriteLine("> " + line);
                    // Execute returns false only for "quit".
                    if (!Execute(line.Trim()))
                    {
                        break;
                    }
                    // After each command the engine runs for 0.1 so the command's effects show
                    // before the changed texts are printed.
                    Engine.Run(0.1f);
                    PrintChangedTexts();
                }
                else if (_lines.IsCompleted)
                {
                    break;
                }
                else
                {
                    Engine.Frame();
                }
            }
        }

        public static bool Execute(string line)
        {
            // The line splits at most once: the command word, then the rest as a single argument
            // that may hold spaces.
            string[] words = line.Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
            // Blank lines and lines whose first word starts with "#" are skipped and keep the loop
            // going.
            if (words.Length == 0 || words[0].StartsWith("#"))
            {
                return true;
            }
            string argument = words.Length > 1 ? words[1].Trim() : string.Empty;
            try
            {
                switch (words[0])
                {
                    case "quit":
                        return false;
                    case "wait":
                        // The number uses the invariant culture, so "wait 1.5" runs the engine for
                        // 1.5 whatever the system locale.
                        Engine.Run(float.Parse(argument, CultureInfo.InvariantCulture));
                        break;
                    case "show":
                        Show(argument);
                        break;
                    case "key":
                        // For example "key LeftControl S" presses two keys together. An unknown
                        // key name makes Enum.Parse throw an ArgumentException, which is reported
                        // below with "?".
                        Engine.PressKeys(argument.Split(' ', StringSplitOptions.RemoveEmptyEntries).Select(Enum.Parse<KeyCode>).ToArray());
                        break;
                    case "pick":
                    case "cancel":
                        // The answer is queued before the dialog opens; DialogAnswer reads it from
                        // the whole line.
                        Engine.DialogAnswers.Enqueue(DialogAnswer(line));
                        break;
                    case "click":
                        // An OnGUI control is tried first, but GuiCommand declines when an object
                        // has that path, and then the object is clicked.
                        if (!GuiCommand(words[0], argument))
                        {
                            Click(argument);
                        }
                        break;
                    default:
                        if (!GuiCommand(words[0], argument))
                        {
                            ExecuteOnWidget(words[0], argument);
                        }
                        break;
                }
            }
            catch (Exception e) when (e is FormatException || e is ArgumentException || e is InvalidOperationException)
            {
                System.Console.WriteLine("? " + e.Message);
            }
            catch (Exception e)
            {
                // As the engine does for an exception in a UI event: logged, and the program goes on.
                Debug.LogException(e);
            }
            return true;
        }

        private static void ExecuteOnWidget(string command, string argument)
        {
            if (command == "drag")
            {
                // drag path dx dy: the path may hold spaces, the last two words are the move.
                string[] parts = argument.Split(' ');
                // For example "drag Canvas/Play Marker 30 -5" drags "Canvas/Play Marker" by 30 in
                // x and -5 in y.
                Drag(Find(string.Join(' ', parts.Take(parts.Length - 2)), true),
                    float.Parse(parts[^2], CultureInfo.InvariantCulture), float.Parse(parts[^1], CultureInfo.InvariantCulture));
                return;
            }
            // By default the last word is the value and the rest is the path, as in "toggle
            // Canvas/Loop on".
            int space = argument.LastIndexOf(' ');
            string path = space < 0 ? argument : argument.Substring(0, space);
            string value = space < 0 ? string.Empty : argument.Substring(space + 1);
            if (command == "type")
            {
                // The text may hold spaces: the path is the longest prefix that names an object.
                int cut = argument.IndexOf(' ');
                // For "type Canvas/Name Field my text", the cut at "Canvas/Name" finds no object,
                // so it moves to "Canvas/Name Field", which does; the value is then "my text". If
                // no prefix matches, cut ends at -1 and the whole argument becomes the path.
                while (cut > 0 && Find(argument.Substring(0, cut), false) == null)
                {
                    cut = argument.IndexOf(' ', cut + 1);
                }
                path = cut < 0 ? argument : argument.Substring(0, cut);
                value = cut < 0 ? string.Empty : argument.Substring(cut + 1);
            }
            GameObject target = Find(path, true);
            // A control that is not interactable is refused, as a greyed-out control would ignore
            // the user.
            if (target.GetComponent<Selectable>() is Selectable selectable && !selectable.interactable)
            {
                throw new InvalidOperationException(path + " is locked");
            }
            switch (command)
            {
                case "toggle":
                    // Any value other than "on" turns the toggle off.
                    target.GetComponent<Toggle>().isOn = value == "on";
                    break;
                case "type":
                    TMP_InputField field = target.GetComponent<TMP_InputField>();
                    field.text = value;
                    // Setting text alone does not raise onEndEdit or onSubmit, so both are raised
                    // with the value, as when the user presses Enter.
                    field.onEndEdit.Invoke(value);
                    field.onSubmit.Invoke(value);
                    break;
                case "choose":
                    // The value is the 0-based option index, as shown by "show".
                    target.GetComponent<TMP_Dropdown>().value = int.Parse(value, CultureInfo.InvariantCulture);
                    break;
                case "slide":
                    float number = float.Parse(value, CultureInfo.InvariantCulture);
                    // The user presses the handle, moves it and lets go: the pointer handlers hear it.
                    PointerEventData press = new PointerEventData();
                    // The raycast names the target, so handlers that read pointerCurrentRaycast
                    // see the pressed object.
                    press.pointerCurrentRaycast = new RaycastResult { gameObject = target };
                    foreach (IPointerDownHandler handler in target.GetComponents<IPointerDownHandler>())
                    {
                        handler.OnPointerDown(press);
                    }
                    Slider slider = target.GetComponent<Slider>();
                    if (slider != null)
                    {
                        slider.value = number;
                    }
                    else
                    {
                        // Any target without a Slider is handled as a Scrollbar.
                        target.GetComponent<Scrollbar>().value = number;
                    }
                    foreach (IPointerUpHandler handler in target.GetComponents<IPointerUpHandler>())
                    {
                        handler.OnPointerUp(press);
                    }
                    break;
                default:
                    throw new FormatException("unknown command " + command);
            }
        }

        /// <summary>
        /// click, toggle, choose or slide aimed at a control that OnGUI drew, by its text, when no
        /// object has that path. The value is the last word: on|off, a number, or a grid's index (a
        /// grid option may also be chosen by its text).
        /// </summary>
        private static bool GuiCommand(string command, string argument)
        {
            int space = argument.LastIndexOf(' ');
            string text = space < 0 ? argument : argument.Substring(0, space);
            string value = space < 0 ? string.Empty : argument.Substring(space + 1);
            // Declines unless the command is one of the four, some OnGUI control exists, and
            // neither the whole argument nor the argument without its last word names an object,
            // so objects always win over OnGUI controls of the same text.
            if (!new[] { "click", "toggle", "choose", "slide" }.Contains(command) || Engine.GuiControls.Count == 0
                || Find(argument, false) != null || Find(text, false) != null)
            {
                return false;
            }
            switch (command)
            {
                case "click":
                    Engine.GuiInput(argument);
                    break;
                case "toggle":
                    // Only "on" or "off" is accepted; anything else throws a FormatException,
                    // which is printed as "?".
                    Engine.GuiInput(text, value == "on" ? true : value == "off" ? false : throw new FormatException("toggle <text> on|off"));
                    break;
                case "slide":
                    Engine.GuiInput(text, float.Parse(value, CultureInfo.InvariantCulture));
                    break;
                default:
                    // NumberStyles.None takes plain digits only. "choose Quality 2" picks index 2,
                    // while "choose Quality High" passes the whole argument, so the option is
                    // matched by its text.
                    if (int.TryParse(value, NumberStyles.None, CultureInfo.InvariantCulture, out int index))
                    {
                        Engine.GuiInput(text, index);
                    }
                    else
                    {
                        Engine.GuiInput(argument);
                    }
                    break;
            }
            return true;
        }

        /// <summary>
        /// click path [n] [at x y]: n clicks (a double click is 2) at that screen point, by default
        /// at the object's own place (its pivot; the root canvas is the screen, in pixels).
        /// </summary>
        private static void Click(string argument)
        {
            int clicks = 1;
            Vector2? point = null;
            string[] parts = argument.Split(' ');
            // "at x y" is taken off only when the whole argument is not itself an object's path.
            // For example "click Canvas/Play 2 at 100 200" clicks twice at (100, 200).
            if (parts.Length > 3 && parts[^3] == "at" && Find(argument, false) == null)
            {
                point = new Vector2(float.Parse(parts[^2], CultureInfo.InvariantCulture), float.Parse(parts[^1], CultureInfo.InvariantCulture));
                parts = parts.Take(parts.Length - 3).ToArray();
                argument = string.Join(' ', parts);
            }
            // A trailing integer is taken as the click count only when the path without it names
            // no object, so a name that ends in a number stays whole.
            if (parts.Length > 1 && int.TryParse(parts[^1], out int count) && Find(argument, false) == null)
            {
                clicks = count;
                argument = string.Join(' ', parts.Take(parts.Length - 1));
            }
            GameObject target = Find(argument, true);
            Vector3 place = target.transform.position;
            // Without "at", the point is the object's world position, in pixels since the root
            // canvas is the screen.
            PointerEventData data = new PointerEventData { clickCount = clicks, position = point ?? new Vector2(place.x, place.y) };
            data.pointerCurrentRaycast = new RaycastResult { gameObject = target };
            // Down, up, then click, the order of a real press, each sent to every matching handler
            // on the target.
            foreach (IPointerDownHandler handler in target.GetComponents<IPointerDownHandler>())
            {
                handler.OnPointerDown(data);
            }
            foreach (IPointerUpHandler handler in target.GetComponents<IPointerUpHandler>())
            {
                handler.OnPointerUp(data);
            }
            foreach (IPointerClickHandler handler in target.GetComponents<IPointerClickHandler>())
            {
                handler.OnPointerClick(data);
            }
        }

        private static void Drag(GameObject target, float dx, float dy)
        {
            // As a mouse does: begin, then a move of about 10 px a frame, then end.
            int steps = Math.Max(1, (int)Math.Ceiling(Math.Max(Math.Abs(dx), Math.Abs(dy)) / 10f));
            PointerEventData data = new PointerEventData { delta = new Vector2(dx / steps, dy / steps) };
            data.pointerCurrentRaycast = new RaycastResult { gameObject = target };
            foreach (IBeginDragHandler handler in target.GetComponents<IBeginDragHandler>())
            {
                handler.OnBeginDrag(data);
            }
            for (int step = 0; step < steps; step++)
            {
                // Each step runs a frame before the drag event, so the drag spans that many
                // frames.
                Engine.Frame();
                foreach (IDragHandler handler in target.GetComponents<IDragHandler>())
                {
                    handler.OnDrag(data);
                }
            }
            foreach (IEndDragHandler handler in target.GetComponents<IEndDragHandler>())
            {
                handler.OnEndDrag(data);
            }
        }

        private static string[] DialogAnswer(string line)
        {
            // "cancel" answers a dialog with null.
            if (line.StartsWith("cancel"))
            {
                return null;
            }
            // Substring(4) removes "pick", so "pick a.mp4|b.mp4" gives ["a.mp4", "b.mp4"], with
            // empty pieces dropped.
            return line.Substring(4).Trim().Split('|', StringSplitOptions.RemoveEmptyEntries);
        }

        private string[] ReadDialogAnswer()
        {
            // Waits with no time limit for a line; returns null, as a cancel would, once the input
            // has ended and no line is left.
            if (!_lines.TryTake(out string line, Timeout.Infinite))
            {
                return null;
            }
            // The line taken here is echoed as Run echoes the lines it takes.
            System.Console.WriteLine("> " + line);
            return DialogAnswer(line.Trim());
        }

        /// <summary>
        /// The active object at that path of names from a root.
        /// </summary>
        public static GameObject Find(string path, bool required)
        {
            // Only active, non-null roots are searched, and at each level only children whose own
            // activeSelf is set.
            IEnumerable<Transform> level = Engine.RootObjects.Where(root => root != null && root.activeSelf).Select(root => root.transform);
            Transform found = null;
            foreach (string name in path.Split('/'))
            {
                // "name#n" is the n-th active object of that name, for rows that share one.
                int mark = name.LastIndexOf('#');
                int nth = 1;
                string baseName = name;
                if (mark > 0 && int.TryParse(name.Substring(mark + 1), out int n))
                {
                    baseName = name.Substring(0, mark);
                    nth = n;
                }
                found = level.Where(child => child.name == baseName && child.gameObject.activeSelf).Skip(nth - 1).FirstOrDefault();
                if (found == null)
                {
                    if (required)
                    {
                        throw new ArgumentException("no active object " + path);
                    }
                    return null;
                }
                // Enumerating a Transform yields its children, so the next name is looked up one
                // level down.
                level = found.Cast<Transform>();
            }
            return found.gameObject;
        }

        public static string PathOf(Transform transform)
        {
            // Joins names from the root down with "/", the format Find reads, but without "#n", so
            // rows that share a name print the same path.
            return transform.parent == null ? transform.name : PathOf(transform.parent) + "/" + transform.name;
        }

        /// <summary>
        /// With no path, every active root is printed.
        /// </summary>
        private static void Show(string path)
        {
            IEnumerable<GameObject> roots = path == string.Empty
                ? Engine.RootObjects.Where(root => root != null && root.activeSelf)
                : new[] { Find(path, true) };
            foreach (GameObject root in roots)
            {
                ShowObject(root.transform, 0);
            }
        }

        private static void ShowObject(Transform transform, int depth)
        {
            // Only components with a description are shown, joined on the object's line after its
            // name.
            string state = string.Join("  ", transform.gameObject.GetComponents<Component>().Select(Describe).Where(text => text != null));
            System.Console.WriteLine(new string(' ', depth * 2) + transform.name + (state.Length > 0 ? "  " + state : string.Empty));
            // OnGUI controls owned by this object are printed one line per Line value, indented by
            // the object's depth plus one plus the first control's own Depth.
            foreach (IGrouping<int, GuiControl> line in Engine.GuiControls.Where(control => control.Owner != null && control.Owner.gameObject == transform.gameObject).GroupBy(control => control.Line))
            {
                System.Console.WriteLine(new string(' ', (depth + 1 + line.First().Depth) * 2) + string.Join("  ", line));
            }
            foreach (Transform child in transform)
            {
                // Inactive children are left out together with everything below them.
                if (child.gameObject.activeSelf)
                {
                    ShowObject(child, depth + 1);
                }
            }
        }

        private static string Describe(Component component)
        {
            // Selectables that are not interactable carry " (locked)".
            string interactable = component is Selectable selectable && !selectable.interactable ? " (locked)" : string.Empty;
            switch (component)
            {
                case TMP_Text text:
                    // A disabled text is left out entirely.
                    return text.enabled ? "\"" + text.text + "\"" : null;
                case Button:
                    return "[button]" + interactable;
                case Toggle toggle:
                    return "[" + (toggle.isOn ? "on" : "off") + "]" + interactable;
                case Slider slider:
                    // Values show up to three decimals: 0.5 prints as "0.5" and 1.23456 as
                    // "1.235".
                    return "[slider " + slider.value.ToString("0.###", CultureInfo.InvariantCulture) + "]" + interactable;
                case Scrollbar scrollbar:
                    return "[scrollbar " + scrollbar.value.ToString("0.###", CultureInfo.InvariantCulture) + "]" + interactable;
                case TMP_InputField field:
                    return "[field \"" + field.text + "\"]" + interactable;
                case TMP_Dropdown dropdown:
                    return "[dropdown " + dropdown.value + " of " + string.Join(" | ", dropdown.options.Select(option => option.text)) + "]" + interactable;
                case Canvas canvas:
                    // An enabled canvas shows nothing; only a disabled one shows "[hidden]".
                    return canvas.enabled ? null : "[hidden]";
                case AudioSource source:
                    // Shows the mixer group the source outputs to, or "-" for none, and its
                    // volume.
                    return "[audio " + (source.outputAudioMixerGroup == null ? "-" : source.outputAudioMixerGroup.name) + " volume " + source.volume.ToString("0.###", CultureInfo.InvariantCulture) + "]";
                case RawImage image:
                    return image.texture == null ? null : "[image " + image.texture.width + "x" + image.texture.height + "]";
                default:
                    return null;
            }
        }

        /// <summary>
        /// Prints the texts on screen that changed since the last call, in order; a text that
        /// changed many times (a running clock) shows its last value only.
        /// </summary>
        public void PrintChangedTexts()
        {
            List<(Component Text, string Value)> changes;
            lock (_changes)
            {
                // The list is copied and cleared under the lock, so changes that arrive while
                // printing wait for the next call.
                changes = _changes.ToList();
                _changes.Clear();
            }
            foreach (var change in changes)
            {
                // Gathers every value this same text took in the batch, in order.
                List<string> values = changes.Where(other => other.Text == change.Text).Select(other => other.Value).ToList();
                // A text that is null or not active in the hierarchy is skipped. A text changed up
                // to 8 times prints every value in order; one changed 20 times prints only the
                // entry whose value is the same string instance as its last value.
                if (change.Text != null && change.Text.gameObject.activeInHierarchy && (values.Count <= 8 || ReferenceEquals(values.Last(), change.Value)))
                {
                    // Line breaks in the value are printed as " | ", so each change stays on one
                    // line.
                    System.Console.WriteLine("  " + PathOf(change.Text.transform) + ": " + change.Value.Replace("\n", " | "));
                }
            }
        }
    }
}

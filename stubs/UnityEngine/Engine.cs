// Stand-in for the Unity engine, written for this project: the player loop and the host API used by the start and the tests.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;

namespace UnityEngine
{
    public static class Engine
    {
        private static readonly List<GameObject> _roots = new List<GameObject>();
        private static readonly List<MonoBehaviour> _behaviours = new List<MonoBehaviour>();
        private static readonly List<Object> _pendingDestroy = new List<Object>();
        private static readonly Stopwatch _clock = new Stopwatch();
        private static double _lastFrameSeconds;

        public static bool QuitRequested { get; internal set; }

        public static Queue<string[]> DialogAnswers { get; } = new Queue<string[]>();

        public static Func<string[]> DialogSource { get; set; }

        // Raised when a text on screen changes (the console prints what changed).
        public static Action<Component, string> TextChanged { get; set; }

        // The scene's root objects, in order (a copy).
        public static IReadOnlyList<GameObject> RootObjects
        {
            get { return _roots.ToArray(); }
        }

        // The controls that OnGUI drew in the last frame, in order, each with the script that drew it.
        public static IReadOnlyList<GuiControl> GuiControls
        {
            get { return GUI.Drawn.ToArray(); }
        }

        // The user's input for a drawn control, taken on the next OnGUI pass: no value clicks the button (or chooses
        // the grid option) with that text; a bool sets a toggle, a float a slider, an int a grid's index.
        public static void GuiInput(string text, object value = null)
        {
            GUI.Queue(text, value);
        }

        public static void PressKeys(params KeyCode[] keys)
        {
            Input.Queue(keys);
        }

        // A file or folder dialog: prints its title, then answers from the queue, the console, or cancels (null).
        public static string[] Dialog(string title)
        {
            Debug.Print("[dialog] " + title);
            if (DialogAnswers.Count > 0)
            {
                return DialogAnswers.Dequeue();
            }
            return DialogSource?.Invoke();
        }

        public static void Frame()
        {
            if (!_clock.IsRunning)
            {
                _clock.Start();
            }
            double now = _clock.Elapsed.TotalSeconds;
            float delta = (float)(now - _lastFrameSeconds);
            _lastFrameSeconds = now;
            Time.Advance(Time.frameCount == 0 ? 0.02f : delta);
            Input.BeginFrame();

            RunStarts();
            foreach (MonoBehaviour b in _behaviours.ToArray())
            {
                if (b._started && b.isActiveAndEnabled)
                {
                    Messages.Send(b, Message.Update);
                }
            }
            Coroutines.StepInvokes();
            Coroutines.Step();
            foreach (MonoBehaviour b in _behaviours.ToArray())
            {
                if (b._started && b.isActiveAndEnabled)
                {
                    Messages.Send(b, Message.LateUpdate);
                }
            }
            foreach (MonoBehaviour b in _behaviours.ToArray())
            {
                if (b._started && b.isActiveAndEnabled)
                {
                    // This stub calls OnRenderObject once per frame whether or not cameras exist,
                    // while Unity calls it after each camera has rendered.
                    Messages.Send(b, Message.OnRenderObject);
                }
            }
            GUI.BeginFrame();
            foreach (MonoBehaviour b in _behaviours.ToArray())
            {
                if (b._started && b.isActiveAndEnabled)
                {
                    GUI.BeginPass(b);
                    // This stub calls OnGUI once per script per frame. Unity calls it several
                    // times a frame, at least a layout pass and a repaint pass, plus one for each
                    // input event.
                    Messages.Send(b, Message.OnGUI);
                }
            }
            GUI.EndFrame();
            Coroutines.StepEndOfFrame();
            // Destroy requests from the whole frame take effect only here, after those objects
            // have already received LateUpdate, OnRenderObject and OnGUI. Unity carries out
            // destruction after the Update loop and always before rendering.
            ProcessDestroys();
        }

        // Start runs once, before the first Update of each enabled script.
        private static void RunStarts()
        {
            bool any = true;
            while (any)
            {
                any = false;
                foreach (MonoBehaviour b in _behaviours.ToArray())
                {
                    if (!b._started && b.isActiveAndEnabled)
                    {
                        b._started = true;
                        any = true;
                        Messages.Send(b, Message.Start);
                    }
                }
            }
        }

        public static void Run(float seconds)
        {
            var watch = Stopwatch.StartNew();
            int frames = 0;
            while (watch.Elapsed.TotalSeconds < seconds)
            {
                Frame();
                frames++;
                Pace(watch, frames);
            }
        }

        public static bool RunUntil(Func<bool> done, float timeoutSeconds)
        {
            var watch = Stopwatch.StartNew();
            int frames = 0;
            while (!done())
            {
                if (watch.Elapsed.TotalSeconds >= timeoutSeconds)
                {
                    return false;
                }
                Frame();
                frames++;
                Pace(watch, frames);
            }
            return true;
        }

        // About 60 frames a second.
        private static void Pace(Stopwatch watch, int frames)
        {
            double wait = frames / 60.0 - watch.Elapsed.TotalSeconds;
            if (wait > 0)
            {
                Thread.Sleep(TimeSpan.FromSeconds(wait));
            }
        }

        public static void Reset()
        {
            // OnDestroy may make new objects; those go too.
            for (int pass = 0; pass < 10 && _roots.Count > 0; pass++)
            {
                foreach (GameObject go in _roots.ToArray())
                {
                    DestroyNow(go);
                }
            }
            _roots.Clear();
            _behaviours.Clear();
            _pendingDestroy.Clear();
            Coroutines.Clear();
            Resources.Clear();
            Input.Reset();
            Time.Reset();
            _clock.Reset();
            _lastFrameSeconds = 0;
            QuitRequested = false;
            DialogAnswers.Clear();
            GUI.Reset();
            Application.targetFrameRate = -1;
            QualitySettings.vSyncCount = 1;
            RenderTexture.active = null;
        }

        internal static void AddRoot(GameObject go)
        {
            if (!_roots.Contains(go))
            {
                _roots.Add(go);
            }
        }

        internal static void RemoveRoot(GameObject go)
        {
            _roots.Remove(go);
        }

        internal static int RootIndex(GameObject go)
        {
            return _roots.IndexOf(go);
        }

        internal static void SetRootIndex(GameObject go, int index)
        {
            if (_roots.Remove(go))
            {
                _roots.Insert(Math.Clamp(index, 0, _roots.Count), go);
            }
        }

        // Moves an object tree into the scene (a clone) or out of it (a prefab asset).
        internal static void SetInScene(GameObject go, bool inScene)
        {
            foreach (GameObject o in Tree(go))
            {
                o._inScene = inScene;
            }
            if (go._transform._parent is null)
            {
                if (inScene)
                {
                    AddRoot(go);
                }
                else
                {
                    RemoveRoot(go);
                }
            }
            RefreshTree(go);
        }

        internal static List<GameObject> Tree(GameObject go)
        {
            var list = new List<GameObject>();
            var stack = new Stack<GameObject>();
            stack.Push(go);
            while (stack.Count > 0)
            {
                GameObject o = stack.Pop();
                list.Add(o);
                for (int i = o._transform._children.Count - 1; i >= 0; i--)
                {
                    stack.Push(o._transform._children[i]._gameObject);
                }
            }
            return list;
        }

        internal static void RefreshTree(GameObject go)
        {
            foreach (GameObject o in Tree(go))
            {
                foreach (Component c in o._components.ToArray())
                {
                    RefreshComponent(c);
                }
            }
        }

        // Brings a script's state in line with its object: Awake once, then OnEnable / OnDisable.
        internal static void RefreshComponent(Component c)
        {
            if (c is not MonoBehaviour b || b._destroyed)
            {
                return;
            }
            GameObject go = b._gameObject;
            if (go is null)
            {
                return;
            }
            if (go.IsLive && !b._awoken)
            {
                b._awoken = true;
                _behaviours.Add(b);
                Messages.Send(b, Message.Awake);
            }
            bool shouldRun = !b._destroyed && b.enabled && go.IsLive;
            if (shouldRun && !b._enabledState)
            {
                b._enabledState = true;
                Messages.Send(b, Message.OnEnable);
            }
            else if (!shouldRun && b._enabledState)
            {
                b._enabledState = false;
                if (!go.IsLive)
                {
                    Coroutines.EndAll(b);
                }
                Messages.Send(b, Message.OnDisable);
            }
        }

        internal static void DestroyLater(Object obj)
        {
            if (obj is null || obj._destroyed)
            {
                return;
            }
            if (obj is Transform)
            {
                Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead.");
                return;
            }
            if (!_pendingDestroy.Contains(obj))
            {
                _pendingDestroy.Add(obj);
            }
        }

        private static void ProcessDestroys()
        {
            while (_pendingDestroy.Count > 0)
            {
                Object[] batch = _pendingDestroy.ToArray();
                _pendingDestroy.Clear();
                foreach (Object obj in batch)
                {
                    DestroyNow(obj);
                }
            }
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj is null || obj._destroyed)
            {
                return;
            }
            if (obj is GameObject go)
            {
                List<GameObject> tree = Tree(go);
                var scripts = new List<MonoBehaviour>();
                foreach (GameObject o in tree)
                {
                    foreach (Component c in o._components)
                    {
                        if (c is MonoBehaviour b && !b._destroyed)
                        {
                            scripts.Add(b);
                        }
                    }
                }
                foreach (MonoBehaviour b in scripts)
                {
                    EndScript(b, false);
                }
                foreach (MonoBehaviour b in scripts)
                {
                    EndScript(b, true);
                }
                Transform parent = go._transform._parent;
                if (parent is null)
                {
                    RemoveRoot(go);
                }
                else
                {
                    parent._children.Remove(go._transform);
                    go._transform._parent = null;
                }
                foreach (GameObject o in tree)
                {
                    o._destroyed = true;
                    foreach (Component c in o._components)
                    {
                        c._destroyed = true;
                    }
                }
                return;
            }
            if (obj is Component component)
            {
                if (component is MonoBehaviour b)
                {
                    EndScript(b, false);
                    EndScript(b, true);
                }
                component._gameObject?._components.Remove(component);
                component._destroyed = true;
                return;
            }
            if (obj is RenderTexture rt)
            {
                rt.Release();
            }
            obj._destroyed = true;
        }

        // First pass: OnDisable and stop its coroutines; second pass: OnDestroy and forget the script.
        private static void EndScript(MonoBehaviour b, bool destroy)
        {
            if (!destroy)
            {
                Coroutines.EndAll(b);
                if (b._enabledState)
                {
                    b._enabledState = false;
                    Messages.Send(b, Message.OnDisable);
                }
                return;
            }
            if (b._awoken)
            {
                Messages.Send(b, Message.OnDestroy);
            }
            Coroutines.EndAll(b);
            _behaviours.Remove(b);
        }

        internal static GameObject FindObject(string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                return null;
            }
            bool fromRoot = name.StartsWith("/");
            string[] parts = name.Trim('/').Split('/');
            foreach (GameObject root in _roots.ToArray())
            {
                foreach (GameObject o in Tree(root))
                {
                    if (fromRoot && !ReferenceEquals(o, root))
                    {
                        break;
                    }
                    if (!o.activeInHierarchy || o.name != parts[0])
                    {
                        continue;
                    }
                    Transform t = parts.Length == 1 ? o._transform : o._transform.Find(string.Join("/", parts, 1, parts.Length - 1));
                    if (t is not null && t._gameObject.activeInHierarchy)
                    {
                        return t._gameObject;
                    }
                }
            }
            return null;
        }

        internal static T FindFirst<T>() where T : Object
        {
            foreach (GameObject root in _roots.ToArray())
            {
                foreach (GameObject o in Tree(root))
                {
                    if (!o.activeInHierarchy)
                    {
                        continue;
                    }
                    if (o is T self)
                    {
                        return self;
                    }
                    T found = o.GetComponent<T>();
                    if (found is not null)
                    {
                        return found;
                    }
                }
            }
            return null;
        }
    }
}

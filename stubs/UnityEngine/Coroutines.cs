// Stand-in for the Unity engine, written for this project: coroutine runner, yield instructions and Invoke.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public class YieldInstruction
    {
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float Seconds;

        public WaitForSeconds(float seconds)
        {
            Seconds = seconds;
        }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction
    {
    }

    public sealed class WaitUntil : YieldInstruction
    {
        internal readonly Func<bool> Predicate;

        public WaitUntil(Func<bool> predicate)
        {
            Predicate = predicate;
        }
    }

    public sealed class WaitWhile : YieldInstruction
    {
        internal readonly Func<bool> Predicate;

        public WaitWhile(Func<bool> predicate)
        {
            Predicate = predicate;
        }
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour Owner;
        internal IEnumerator Routine;
        internal string MethodName;
        internal readonly Stack<IEnumerator> Stack = new Stack<IEnumerator>();
        internal bool Done;
        internal int ResumeFrame;
        internal float ResumeTime;
        internal Func<bool> Condition;
        internal Coroutine WaitingFor;
        internal bool EndOfFrame;
        internal readonly List<Coroutine> Waiters = new List<Coroutine>();

        internal Coroutine()
        {
        }
    }

    internal static class Coroutines
    {
        private sealed class Invocation
        {
            public MonoBehaviour Owner;
            public string Name;
            public float Time;
            public float Repeat;
            public bool Cancelled;
        }

        private static readonly List<Coroutine> _running = new List<Coroutine>();
        private static readonly List<Invocation> _invokes = new List<Invocation>();

        public static Coroutine Start(MonoBehaviour owner, IEnumerator routine, string methodName)
        {
            if (!owner.IsAlive || !owner._gameObject.IsLive)
            {
                Debug.LogError("Coroutine couldn't be started because the game object '" + owner.name + "' is inactive!");
                return null;
            }
            var co = new Coroutine { Owner = owner, Routine = routine, MethodName = methodName };
            co.Stack.Push(routine);
            _running.Add(co);
            Advance(co);
            return co;
        }

        // Runs the coroutine until its next yield, and records what it waits for.
        private static void Advance(Coroutine co)
        {
            co.Condition = null;
            co.WaitingFor = null;
            co.EndOfFrame = false;
            co.ResumeTime = 0f;
            co.ResumeFrame = Time.frameCount + 1;
            while (!co.Done)
            {
                IEnumerator top = co.Stack.Peek();
                bool moved;
                try
                {
                    moved = top.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    Finish(co);
                    return;
                }
                if (co.Done)
                {
                    return;
                }
                if (!moved)
                {
                    co.Stack.Pop();
                    if (co.Stack.Count == 0)
                    {
                        Finish(co);
                        return;
                    }
                    continue;
                }
                switch (top.Current)
                {
                    case WaitForSeconds w:
                        co.ResumeTime = Time.time + w.Seconds;
                        return;
                    case WaitForEndOfFrame:
                        co.EndOfFrame = true;
                        return;
                    case WaitUntil u:
                        co.Condition = u.Predicate;
                        return;
                    case WaitWhile w:
                        co.Condition = () => !w.Predicate();
                        return;
                    case Coroutine other:
                        if (other.Done)
                        {
                            continue;
                        }
                        co.WaitingFor = other;
                        other.Waiters.Add(co);
                        return;
                    case IEnumerator nested:
                        co.Stack.Push(nested);
                        continue;
                    default:
                        return;
                }
            }
        }

        private static void Finish(Coroutine co)
        {
            if (co.Done)
            {
                return;
            }
            co.Done = true;
            _running.Remove(co);
            Coroutine[] waiters = co.Waiters.ToArray();
            co.Waiters.Clear();
            foreach (Coroutine waiter in waiters)
            {
                if (!waiter.Done && ReferenceEquals(waiter.WaitingFor, co))
                {
                    Advance(waiter);
                }
            }
        }

        private static bool Ready(Coroutine co)
        {
            if (co.Done || co.EndOfFrame || co.WaitingFor is not null || Time.frameCount < co.ResumeFrame)
            {
                return false;
            }
            if (Time.time < co.ResumeTime)
            {
                return false;
            }
            if (co.Condition is not null)
            {
                try
                {
                    return co.Condition();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    Finish(co);
                    return false;
                }
            }
            return true;
        }

        // Called once a frame after Update.
        public static void Step()
        {
            foreach (Coroutine co in _running.ToArray())
            {
                if (Ready(co))
                {
                    Advance(co);
                }
            }
        }

        public static void StepEndOfFrame()
        {
            foreach (Coroutine co in _running.ToArray())
            {
                if (!co.Done && co.EndOfFrame)
                {
                    Advance(co);
                }
            }
        }

        public static void Stop(MonoBehaviour owner, Coroutine routine)
        {
            if (routine is not null && ReferenceEquals(routine.Owner, owner))
            {
                Finish(routine);
            }
        }

        public static void Stop(MonoBehaviour owner, IEnumerator routine)
        {
            foreach (Coroutine co in _running.ToArray())
            {
                if (ReferenceEquals(co.Owner, owner) && ReferenceEquals(co.Routine, routine))
                {
                    Finish(co);
                }
            }
        }

        public static void Stop(MonoBehaviour owner, string methodName)
        {
            foreach (Coroutine co in _running.ToArray())
            {
                if (ReferenceEquals(co.Owner, owner) && co.MethodName == methodName)
                {
                    Finish(co);
                }
            }
        }

        public static void StopAll(MonoBehaviour owner)
        {
            foreach (Coroutine co in _running.ToArray())
            {
                if (ReferenceEquals(co.Owner, owner))
                {
                    Finish(co);
                }
            }
        }

        public static void AddInvoke(MonoBehaviour owner, string methodName, float delay, float repeat)
        {
            _invokes.Add(new Invocation { Owner = owner, Name = methodName, Time = Time.time + delay, Repeat = repeat });
        }

        public static void CancelInvoke(MonoBehaviour owner, string methodName)
        {
            foreach (Invocation inv in _invokes)
            {
                if (ReferenceEquals(inv.Owner, owner) && (methodName is null || inv.Name == methodName))
                {
                    inv.Cancelled = true;
                }
            }
            _invokes.RemoveAll(i => i.Cancelled);
        }

        // Called once a frame after Update.
        public static void StepInvokes()
        {
            foreach (Invocation inv in _invokes.ToArray())
            {
                if (inv.Cancelled || Time.time < inv.Time)
                {
                    continue;
                }
                if (inv.Repeat > 0f)
                {
                    inv.Time += inv.Repeat;
                }
                else
                {
                    inv.Cancelled = true;
                    _invokes.Remove(inv);
                }
                if (!inv.Owner.IsAlive)
                {
                    continue;
                }
                MethodInfo method = Messages.FindMethod(inv.Owner.GetType(), inv.Name, 0);
                if (method is null)
                {
                    Debug.LogError("Trying to Invoke method: " + inv.Owner.GetType().Name + "." + inv.Name + " couldn't be called.");
                    continue;
                }
                Messages.Call(inv.Owner, method);
            }
        }

        // Coroutines and invokes end with their object (destroyed or deactivated).
        public static void EndAll(MonoBehaviour owner)
        {
            StopAll(owner);
            CancelInvoke(owner, null);
        }

        public static void Clear()
        {
            foreach (Coroutine co in _running)
            {
                co.Done = true;
            }
            _running.Clear();
            _invokes.Clear();
        }
    }

    internal enum Message
    {
        Awake,
        OnEnable,
        Start,
        Update,
        LateUpdate,
        OnRenderObject,
        OnGUI,
        OnDisable,
        OnDestroy
    }

    // Finds and calls the message methods (Awake, Start, Update, ...) by name, private and inherited ones too.
    internal static class Messages
    {
        private static readonly Dictionary<(Type, string, int), MethodInfo> _cache = new Dictionary<(Type, string, int), MethodInfo>();

        public static MethodInfo FindMethod(Type type, string name, int parameterCount)
        {
            var key = (type, name, parameterCount);
            lock (_cache)
            {
                if (_cache.TryGetValue(key, out MethodInfo cached))
                {
                    return cached;
                }
            }
            MethodInfo found = null;
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            for (Type t = type; t is not null && t != typeof(MonoBehaviour) && found is null; t = t.BaseType)
            {
                foreach (MethodInfo m in t.GetMethods(flags))
                {
                    if (m.Name == name && m.GetParameters().Length == parameterCount && !m.ContainsGenericParameters)
                    {
                        found = m;
                        break;
                    }
                }
            }
            lock (_cache)
            {
                _cache[key] = found;
            }
            return found;
        }

        private static readonly string[] _names = Enum.GetNames(typeof(Message));
        private static readonly Dictionary<Type, MethodInfo[]> _tables = new Dictionary<Type, MethodInfo[]>();

        // Calls a message if the script has it; an IEnumerator result runs as a coroutine. Exceptions are logged.
        public static void Send(MonoBehaviour target, Message message)
        {
            Type type = target.GetType();
            if (!_tables.TryGetValue(type, out MethodInfo[] table))
            {
                table = new MethodInfo[_names.Length];
                for (int i = 0; i < _names.Length; i++)
                {
                    table[i] = FindMethod(type, _names[i], 0);
                }
                _tables[type] = table;
            }
            MethodInfo method = table[(int)message];
            if (method is not null)
            {
                Call(target, method);
            }
        }

        public static void Call(MonoBehaviour target, MethodInfo method)
        {
            try
            {
                object result = method.Invoke(target, BindingFlags.DoNotWrapExceptions, null, null, null);
                // Any message or invoked method that returns an IEnumerator starts a coroutine in
                // this stub, Update and OnGUI included. Unity refuses Update and OnGUI as
                // coroutines and logs a script error instead.
                if (result is IEnumerator routine)
                {
                    Coroutines.Start(target, routine, method.Name);
                }
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }
    }
}

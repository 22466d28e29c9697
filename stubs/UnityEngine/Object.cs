// Stand-in for the Unity engine, written for this project: base of every engine object.
using System;

namespace UnityEngine
{
    public class Object
    {
        [NonSerialized] private string _name = "";
        [NonSerialized] internal bool _destroyed;

        public string name
        {
            get { return GetName(); }
            set { SetName(value); }
        }

        internal virtual string GetName()
        {
            return _name;
        }

        internal virtual void SetName(string value)
        {
            _name = value ?? "";
        }

        // Fake null: a destroyed object, or a component that was never added, is "null".
        internal virtual bool IsAlive
        {
            get { return !_destroyed; }
        }

        public static implicit operator bool(Object obj)
        {
            return obj is not null && obj.IsAlive;
        }

        public static bool operator ==(Object a, Object b)
        {
            bool aNull = a is null || !a.IsAlive;
            bool bNull = b is null || !b.IsAlive;
            if (aNull || bNull)
            {
                return aNull && bNull;
            }
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b)
        {
            return !(a == b);
        }

        public override bool Equals(object other)
        {
            if (other is null)
            {
                return !IsAlive;
            }
            return ReferenceEquals(this, other);
        }

        public override int GetHashCode()
        {
            return System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(this);
        }

        public override string ToString()
        {
            return name + " (" + GetType().FullName + ")";
        }

        public static Object Instantiate(Object original)
        {
            return Cloner.Instantiate(original, null);
        }

        public static Object Instantiate(Object original, Transform parent)
        {
            return Cloner.Instantiate(original, parent);
        }

        public static T Instantiate<T>(T original) where T : Object
        {
            return (T)Cloner.Instantiate(original, null);
        }

        public static T Instantiate<T>(T original, Transform parent) where T : Object
        {
            return (T)Cloner.Instantiate(original, parent);
        }

        public static void Destroy(Object obj)
        {
            Engine.DestroyLater(obj);
        }

        public static T FindFirstObjectByType<T>() where T : Object
        {
            return Engine.FindFirst<T>();
        }

        // Used by Instantiate for objects that are neither GameObjects nor components.
        internal Object ShallowClone()
        {
            // MemberwiseClone copies fields one level deep, so a list or array field is shared by
            // the original and the clone. Unity's Instantiate copies serialized data, so the copy
            // gets its own arrays.
            return (Object)MemberwiseClone();
        }
    }
}

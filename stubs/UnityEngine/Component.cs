// Stand-in for the Unity engine, written for this project: components and behaviours.
using System;

namespace UnityEngine
{
    public class Component : Object
    {
        [NonSerialized] internal GameObject _gameObject;

        public GameObject gameObject
        {
            get { return _gameObject; }
        }

        public Transform transform
        {
            get { return _gameObject?._transform; }
        }

        internal override bool IsAlive
        {
            get { return !_destroyed && _gameObject is not null; }
        }

        internal override string GetName()
        {
            return _gameObject is null ? base.GetName() : _gameObject.name;
        }

        internal override void SetName(string value)
        {
            if (_gameObject is null)
            {
                base.SetName(value);
            }
            else
            {
                _gameObject.name = value;
            }
        }

        public T GetComponent<T>()
        {
            return _gameObject.GetComponent<T>();
        }

        public bool TryGetComponent<T>(out T component)
        {
            return _gameObject.TryGetComponent(out component);
        }

        public T[] GetComponents<T>()
        {
            return _gameObject.GetComponents<T>();
        }

        public T GetComponentInChildren<T>()
        {
            return _gameObject.GetComponentInChildren<T>();
        }

        public T GetComponentInChildren<T>(bool includeInactive)
        {
            return _gameObject.GetComponentInChildren<T>(includeInactive);
        }

        public T[] GetComponentsInChildren<T>()
        {
            return _gameObject.GetComponentsInChildren<T>();
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            return _gameObject.GetComponentsInChildren<T>(includeInactive);
        }

        public T GetComponentInParent<T>()
        {
            return _gameObject.GetComponentInParent<T>();
        }
    }

    public class Behaviour : Component
    {
        private bool _enabled = true;

        public bool enabled
        {
            get { return _enabled; }
            set
            {
                if (_enabled == value)
                {
                    return;
                }
                _enabled = value;
                if (IsAlive)
                {
                    Engine.RefreshComponent(this);
                }
            }
        }

        public bool isActiveAndEnabled
        {
            get { return _enabled && IsAlive && _gameObject.IsLive; }
        }
    }

    // Only marks behaviours that run in edit mode; nothing to do here.
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ExecuteInEditMode : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class RequireComponent : Attribute
    {
        /// <summary>
        /// Only the one-type constructor exists in this stub; Unity's RequireComponent also takes
        /// two or three types.
        /// </summary>
        public RequireComponent(Type requiredComponent)
        {
            RequiredType = requiredComponent;
        }

        internal Type RequiredType { get; }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute
    {
    }

    public sealed class HideInInspector : Attribute
    {
    }

    /// <summary>
    /// This derives straight from Attribute; Unity's HeaderAttribute derives from
    /// PropertyAttribute.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public class HeaderAttribute : Attribute
    {
        public readonly string header;

        public HeaderAttribute(string header)
        {
            this.header = header;
        }
    }
}

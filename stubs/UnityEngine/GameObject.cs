// Stand-in for the Unity engine, written for this project: scene objects holding components.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum PrimitiveType
    {
        Sphere,
        Capsule,
        Cylinder,
        Cube,
        Plane,
        Quad
    }

    public sealed class GameObject : Object
    {
        [NonSerialized] internal readonly List<Component> _components = new List<Component>();
        [NonSerialized] internal Transform _transform;
        [NonSerialized] internal bool _activeSelf = true;
        [NonSerialized] internal bool _inScene;

        public GameObject() : this("New Game Object")
        {
        }

        public GameObject(string name) : this(name, true)
        {
        }

        internal GameObject(string name, bool inScene)
        {
            this.name = name;
            _transform = new Transform();
            _transform._gameObject = this;
            _components.Add(_transform);
            _inScene = inScene;
            if (inScene)
            {
                Engine.AddRoot(this);
            }
        }

        public GameObject gameObject
        {
            get { return this; }
        }

        public Transform transform
        {
            get { return _transform; }
        }

        public bool activeSelf
        {
            get { return _activeSelf; }
        }

        public bool activeInHierarchy
        {
            get
            {
                Transform parent = _transform._parent;
                return _activeSelf && (parent is null || parent._gameObject.activeInHierarchy);
            }
        }

        // In the scene and active in the hierarchy: only such objects receive messages.
        internal bool IsLive
        {
            get { return _inScene && !_destroyed && activeInHierarchy; }
        }

        public void SetActive(bool value)
        {
            if (_activeSelf == value)
            {
                return;
            }
            _activeSelf = value;
            Engine.RefreshTree(this);
        }

        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponent(typeof(T));
        }

        internal Component AddComponent(Type type)
        {
            if (type == typeof(Transform))
            {
                return _transform;
            }
            if (type == typeof(RectTransform) || NeedsRectTransform(type))
            {
                EnsureRectTransform();
                if (type == typeof(RectTransform))
                {
                    return _transform;
                }
            }
            foreach (RequireComponent require in type.GetCustomAttributes(typeof(RequireComponent), true))
            {
                if (require.RequiredType is not null && GetComponent(require.RequiredType) is null)
                {
                    AddComponent(require.RequiredType);
                }
            }
            var component = (Component)Activator.CreateInstance(type, true);
            component._gameObject = this;
            _components.Add(component);
            Engine.RefreshComponent(component);
            return component;
        }

        /// <summary>
        /// Any UIBehaviour or Canvas type triggers the swap to a RectTransform in this stub, while
        /// Unity adds one only through a component's RequireComponent, so a UIBehaviour that asks
        /// for none, such as an EventSystem, keeps a plain Transform there.
        /// </summary>
        internal static bool NeedsRectTransform(Type type)
        {
            return typeof(EventSystems.UIBehaviour).IsAssignableFrom(type) || typeof(Canvas).IsAssignableFrom(type);
        }

        // UI widgets live on a RectTransform: the plain Transform is swapped, keeping its place and values.
        internal void EnsureRectTransform()
        {
            if (_transform is RectTransform)
            {
                return;
            }
            Transform old = _transform;
            var rect = new RectTransform();
            rect.CopyFrom(old);
            rect._gameObject = this;
            rect._parent = old._parent;
            rect._children.AddRange(old._children);
            foreach (Transform child in old._children)
            {
                child._parent = rect;
            }
            if (old._parent is not null)
            {
                int index = old._parent._children.IndexOf(old);
                old._parent._children[index] = rect;
            }
            _components[_components.IndexOf(old)] = rect;
            _transform = rect;
            old._gameObject = null;
        }

        public T GetComponent<T>()
        {
            foreach (Component c in _components)
            {
                if (c is T t && c.IsAlive)
                {
                    return t;
                }
            }
            return default;
        }

        internal Component GetComponent(Type type)
        {
            foreach (Component c in _components)
            {
                if (type.IsInstanceOfType(c) && c.IsAlive)
                {
                    return c;
                }
            }
            return null;
        }

        public bool TryGetComponent<T>(out T component)
        {
            component = GetComponent<T>();
            return component is not null;
        }

        public T[] GetComponents<T>()
        {
            var list = new List<T>();
            foreach (Component c in _components)
            {
                if (c is T t && c.IsAlive)
                {
                    list.Add(t);
                }
            }
            return list.ToArray();
        }

        public T GetComponentInChildren<T>()
        {
            return GetComponentInChildren<T>(false);
        }

        public T GetComponentInChildren<T>(bool includeInactive)
        {
            if (!includeInactive && !activeInHierarchy)
            {
                return default;
            }
            T found = GetComponent<T>();
            if (found is not null)
            {
                return found;
            }
            foreach (Transform child in _transform._children)
            {
                found = child._gameObject.GetComponentInChildren<T>(includeInactive);
                if (found is not null)
                {
                    return found;
                }
            }
            return default;
        }

        public T[] GetComponentsInChildren<T>()
        {
            return GetComponentsInChildren<T>(false);
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            var list = new List<T>();
            CollectInChildren(list, includeInactive);
            return list.ToArray();
        }

        private void CollectInChildren<T>(List<T> list, bool includeInactive)
        {
            if (!includeInactive && !activeInHierarchy)
            {
                return;
            }
            list.AddRange(GetComponents<T>());
            foreach (Transform child in _transform._children)
            {
                child._gameObject.CollectInChildren(list, includeInactive);
            }
        }

        public T GetComponentInParent<T>()
        {
            for (Transform t = _transform; t is not null; t = t._parent)
            {
                if (!t._gameObject.activeInHierarchy)
                {
                    continue;
                }
                T found = t._gameObject.GetComponent<T>();
                if (found is not null)
                {
                    return found;
                }
            }
            return default;
        }

        // A name, or a path "a/b/c" from a root; only active scene objects are found.
        public static GameObject Find(string name)
        {
            return Engine.FindObject(name);
        }

        /// <summary>
        /// Only a named, empty object is made in this stub, while Unity also gives a primitive a
        /// mesh filter, a renderer and a matching collider.
        /// </summary>
        public static GameObject CreatePrimitive(PrimitiveType type)
        {
            return new GameObject(type.ToString());
        }
    }
}

// Stand-in for the Unity engine, written for this project: Instantiate, a copy of an object tree with its components and fields.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

#pragma warning disable SYSLIB0050

namespace UnityEngine
{
    internal static class Cloner
    {
        private static readonly object Keep = new object();

        public static Object Instantiate(Object original, Transform parent)
        {
            if (original is null || !original.IsAlive)
            {
                throw new ArgumentException("The Object you want to instantiate is null.");
            }
            GameObject source = original as GameObject ?? (original as Component)?._gameObject;
            if (source is null)
            {
                Object copy = original.ShallowClone();
                copy._destroyed = false;
                copy.name = original.name + "(Clone)";
                return copy;
            }

            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            var pairs = new List<(Component, Component)>();
            GameObject root = CloneTree(source, map, pairs);
            foreach ((Component from, Component to) in pairs)
            {
                CopyFields(from, to, from.GetType(), map);
            }
            root.name = source.name + "(Clone)";
            // A prefab asset gives an active clone; a scene object keeps its own state.
            root._activeSelf = !source._inScene || source._activeSelf;
            if (parent is null)
            {
                Engine.SetInScene(root, true);
            }
            else
            {
                root._transform._parent = parent;
                parent._children.Add(root._transform);
                Engine.SetInScene(root, parent._gameObject._inScene);
            }
            return (Object)map[original];
        }

        private static GameObject CloneTree(GameObject source, Dictionary<object, object> map, List<(Component, Component)> pairs)
        {
            var go = new GameObject(source.name, false);
            go._activeSelf = source._activeSelf;
            map[source] = go;
            if (source._transform is RectTransform)
            {
                go.EnsureRectTransform();
            }
            go._transform.CopyFrom(source._transform);
            map[source._transform] = go._transform;
            foreach (Component c in source._components)
            {
                if (c is Transform || c._destroyed)
                {
                    continue;
                }
                Component copy = (Component)Create(c.GetType());
                copy._gameObject = go;
                go._components.Add(copy);
                map[c] = copy;
                pairs.Add((c, copy));
            }
            foreach (Transform child in source._transform._children)
            {
                GameObject childCopy = CloneTree(child._gameObject, map, pairs);
                childCopy._transform._parent = go._transform;
                go._transform._children.Add(childCopy._transform);
            }
            return go;
        }

        private static object Create(Type type)
        {
            try
            {
                return Activator.CreateInstance(type, true);
            }
            catch (MissingMethodException)
            {
                return RuntimeHelpers.GetUninitializedObject(type);
            }
        }

        private static void CopyFields(object from, object to, Type type, Dictionary<object, object> map)
        {
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            for (Type t = type; t is not null && t != typeof(Object) && t != typeof(object); t = t.BaseType)
            {
                foreach (FieldInfo field in t.GetFields(flags))
                {
                    // This stub copies every instance field except NonSerialized, readonly and
                    // delegate fields, including private fields without SerializeField. Unity's
                    // Instantiate copies only serialized fields, so such private fields keep their
                    // initializer values in a Unity clone.
                    if (field.IsNotSerialized || field.IsInitOnly || typeof(Delegate).IsAssignableFrom(field.FieldType))
                    {
                        continue;
                    }
                    object value = CopyValue(field.GetValue(from), map);
                    if (!ReferenceEquals(value, Keep))
                    {
                        field.SetValue(to, value);
                    }
                }
            }
        }

        private static bool IsSystemType(Type t)
        {
            return t.Namespace is not null && (t.Namespace == "System" || t.Namespace.StartsWith("System.") || t.Namespace.StartsWith("Microsoft."));
        }

        private static bool IsPlain(Type t)
        {
            return t.IsPrimitive || t.IsEnum || t == typeof(string) || t == typeof(decimal);
        }

        // What a field of the clone gets: engine objects mapped into the clone, lists and arrays rebuilt,
        // serializable classes deep-copied, events fresh but for the persistent calls (pointed into the clone),
        // anything else left as the constructor made it.
        private static object CopyValue(object value, Dictionary<object, object> map)
        {
            if (value is null)
            {
                return null;
            }
            Type t = value.GetType();
            if (IsPlain(t))
            {
                return value;
            }
            if (value is Delegate)
            {
                return Keep;
            }
            if (value is Object obj)
            {
                return map.TryGetValue(obj, out object mapped) ? mapped : obj;
            }
            if (value is Events.UnityEventBase events)
            {
                var fresh = (Events.UnityEventBase)Create(t);
                foreach (Delegate call in events._persistentCalls)
                {
                    fresh._persistentCalls.Add(call.Target is Object target && map.TryGetValue(target, out object mapped) ? Delegate.CreateDelegate(call.GetType(), mapped, call.Method) : call);
                }
                return fresh;
            }
            if (t.IsValueType)
            {
                return value;
            }
            // In this stub, a serializable object, list or array reached twice is copied once and
            // shared in the clone, and a null one stays null. Unity's serializer, without
            // SerializeReference, gives each field its own copy and fills a null
            // serializable-class field with a new instance.
            if (map.TryGetValue(value, out object done))
            {
                return done;
            }
            if (value is Array array)
            {
                var copy = Array.CreateInstance(t.GetElementType(), array.Length);
                map[value] = copy;
                for (int i = 0; i < array.Length; i++)
                {
                    object element = CopyValue(array.GetValue(i), map);
                    copy.SetValue(ReferenceEquals(element, Keep) ? array.GetValue(i) : element, i);
                }
                return copy;
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                var list = (IList)Create(t);
                map[value] = list;
                foreach (object item in (IList)value)
                {
                    object element = CopyValue(item, map);
                    list.Add(ReferenceEquals(element, Keep) ? item : element);
                }
                return list;
            }
            if ((t.Attributes & TypeAttributes.Serializable) != 0 && !IsSystemType(t))
            {
                object copy = Create(t);
                map[value] = copy;
                CopyFields(value, copy, t, map);
                return copy;
            }
            return Keep;
        }
    }
}

// Stand-in for the Unity engine, written for this project: the object hierarchy, positions as plain values.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Transform : Component, IEnumerable
    {
        [NonSerialized] internal Transform _parent;
        [NonSerialized] internal readonly List<Transform> _children = new List<Transform>();

        private Vector3 _localPosition;
        private Vector3 _localScale = new Vector3(1f, 1f, 1f);
        private Quaternion _localRotation = Quaternion.identity;

        internal Transform()
        {
        }

        internal virtual void CopyFrom(Transform other)
        {
            _localPosition = other._localPosition;
            _localScale = other._localScale;
            _localRotation = other._localRotation;
        }

        public Transform parent
        {
            get { return _parent; }
            set { SetParent(value, true); }
        }

        public Transform root
        {
            get
            {
                Transform t = this;
                while (t._parent is not null)
                {
                    t = t._parent;
                }
                return t;
            }
        }

        public int childCount
        {
            get { return _children.Count; }
        }

        public Vector3 localPosition
        {
            get { return _localPosition; }
            set { _localPosition = value; }
        }

        // World position: the local positions added up the hierarchy (no rotation or scale).
        public Vector3 position
        {
            get { return _parent is null ? _localPosition : _parent.position + _localPosition; }
            set { _localPosition = _parent is null ? value : value - _parent.position; }
        }

        public Vector3 localScale
        {
            get { return _localScale; }
            set { _localScale = value; }
        }

        public Quaternion rotation
        {
            // Returns the local rotation as it is. Unity's rotation is the world rotation, which
            // combines the rotations of all parents.
            get { return _localRotation; }
            set { _localRotation = value; }
        }

        public void SetParent(Transform parent)
        {
            SetParent(parent, true);
        }

        public void SetParent(Transform parent, bool worldPositionStays)
        {
            if (ReferenceEquals(parent, _parent))
            {
                return;
            }
            for (Transform t = parent; t is not null; t = t._parent)
            {
                if (ReferenceEquals(t, this))
                {
                    throw new InvalidOperationException("A transform cannot be its own ancestor.");
                }
            }
            Vector3 world = position;
            GameObject go = _gameObject;
            if (_parent is null)
            {
                Engine.RemoveRoot(go);
            }
            else
            {
                _parent._children.Remove(this);
            }
            _parent = parent;
            if (parent is null)
            {
                if (go._inScene)
                {
                    Engine.AddRoot(go);
                }
            }
            else
            {
                parent._children.Add(this);
                if (parent._gameObject._inScene != go._inScene)
                {
                    Engine.SetInScene(go, parent._gameObject._inScene);
                }
            }
            if (worldPositionStays)
            {
                // Only the world position is restored. Rotation and scale keep their local values,
                // where Unity would also adjust them to hold the world rotation and scale.
                position = world;
            }
            Engine.RefreshTree(go);
        }

        public Transform GetChild(int index)
        {
            if (index < 0 || index >= _children.Count)
            {
                // Unity throws a UnityException with this message, not an
                // IndexOutOfRangeException.
                throw new IndexOutOfRangeException("Transform child out of bounds");
            }
            return _children[index];
        }

        // A child by name, or a path "a/b" below this transform.
        public Transform Find(string path)
        {
            Transform current = this;
            foreach (string part in path.Split('/'))
            {
                Transform next = null;
                foreach (Transform child in current._children)
                {
                    if (child._gameObject.name == part)
                    {
                        next = child;
                        break;
                    }
                }
                if (next is null)
                {
                    return null;
                }
                current = next;
            }
            return current;
        }

        public int GetSiblingIndex()
        {
            return _parent is null ? Engine.RootIndex(_gameObject) : _parent._children.IndexOf(this);
        }

        public void SetSiblingIndex(int index)
        {
            if (_parent is null)
            {
                Engine.SetRootIndex(_gameObject, index);
                return;
            }
            List<Transform> list = _parent._children;
            list.Remove(this);
            list.Insert(Math.Clamp(index, 0, list.Count), this);
        }

        public void SetAsLastSibling()
        {
            SetSiblingIndex(int.MaxValue);
        }

        public IEnumerator GetEnumerator()
        {
            // A copy, so children may be moved while the caller loops.
            return new List<Transform>(_children).GetEnumerator();
        }
    }

    public class RectTransform : Transform
    {
        public enum Axis
        {
            Horizontal,
            Vertical
        }

        private Vector2 _sizeDelta = new Vector2(100f, 100f);
        private Vector2 _anchorMin = new Vector2(0.5f, 0.5f);
        private Vector2 _anchorMax = new Vector2(0.5f, 0.5f);
        private Vector2 _pivot = new Vector2(0.5f, 0.5f);
        private Vector2 _offsetMin;
        private Vector2 _offsetMax;

        internal override void CopyFrom(Transform other)
        {
            base.CopyFrom(other);
            if (other is RectTransform r)
            {
                _sizeDelta = r._sizeDelta;
                _anchorMin = r._anchorMin;
                _anchorMax = r._anchorMax;
                _pivot = r._pivot;
                _offsetMin = r._offsetMin;
                _offsetMax = r._offsetMax;
            }
        }

        // The anchored position is the pivot's place from the anchor reference point in the parent's
        // rectangle (the parent's centre for the default anchors and pivot).
        public Vector2 anchoredPosition
        {
            get
            {
                Vector2 reference = AnchorReference();
                return new Vector2(localPosition.x - reference.x, localPosition.y - reference.y);
            }
            set
            {
                Vector2 reference = AnchorReference();
                localPosition = new Vector3(reference.x + value.x, reference.y + value.y, localPosition.z);
            }
        }

        private Vector2 AnchorReference()
        {
            if (!(_parent is RectTransform parent))
            {
                return new Vector2(0f, 0f);
            }
            Rect area = parent.rect;
            return new Vector2(area.x + area.width * Mathf.Lerp(_anchorMin.x, _anchorMax.x, _pivot.x),
                area.y + area.height * Mathf.Lerp(_anchorMin.y, _anchorMax.y, _pivot.y));
        }

        // A change of size or pivot keeps the children's anchored positions.
        private void Reshape(Action change)
        {
            List<(RectTransform Child, Vector2 Anchored)> kept = new List<(RectTransform Child, Vector2 Anchored)>();
            foreach (Transform child in _children)
            {
                if (child is RectTransform rect)
                {
                    kept.Add((rect, rect.anchoredPosition));
                }
            }
            change();
            foreach ((RectTransform child, Vector2 anchored) in kept)
            {
                child.anchoredPosition = anchored;
            }
        }

        // A change of its own anchors or pivot keeps the anchored position.
        private void Keep(Action change)
        {
            Vector2 anchored = anchoredPosition;
            change();
            anchoredPosition = anchored;
        }

        public Vector2 sizeDelta
        {
            get { return _sizeDelta; }
            set { Reshape(() => _sizeDelta = value); }
        }

        public Vector2 pivot
        {
            get { return _pivot; }
            set { Keep(() => Reshape(() => _pivot = value)); }
        }

        public Vector2 anchorMin
        {
            get { return _anchorMin; }
            set { Keep(() => _anchorMin = value); }
        }

        public Vector2 anchorMax
        {
            get { return _anchorMax; }
            set { Keep(() => _anchorMax = value); }
        }

        public Vector2 offsetMin
        {
            get { return _offsetMin; }
            // Stored on their own, so they do not touch sizeDelta or the position. In Unity the
            // offsets are derived from anchoredPosition, sizeDelta and pivot, and setting one
            // changes those values.
            set { _offsetMin = value; }
        }

        public Vector2 offsetMax
        {
            get { return _offsetMax; }
            set { _offsetMax = value; }
        }

        public Rect rect
        {
            // Built from sizeDelta alone. In Unity, stretched anchors also add the parent's size
            // times (anchorMax - anchorMin), so here a stretched child's rect omits the part its
            // parent gives it.
            get { return new Rect(-_pivot.x * _sizeDelta.x, -_pivot.y * _sizeDelta.y, _sizeDelta.x, _sizeDelta.y); }
        }

        public void SetSizeWithCurrentAnchors(Axis axis, float size)
        {
            // Sets sizeDelta to the size directly, whatever the anchors are. This matches Unity
            // only for anchors that do not stretch.
            Reshape(() =>
            {
                if (axis == Axis.Horizontal)
                {
                    _sizeDelta.x = size;
                }
                else
                {
                    _sizeDelta.y = size;
                }
            });
        }
    }

    public static class RectTransformUtility
    {
        // Screen point to a point in the rectangle: screen space offset from the rectangle's world position.
        public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
        {
            Vector3 p = rect.position;
            localPoint = new Vector2(screenPoint.x - p.x, screenPoint.y - p.y);
            // Always returns true and ignores cam and any rotation. Unity returns false when the
            // ray through the point misses the rectangle's plane.
            return true;
        }
    }
}

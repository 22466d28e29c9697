// Stand-in for the Unity engine, written for this project: the uGUI widgets and their notify / without-notify setters.
using System;
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public abstract class Graphic : UIBehaviour
    {
        public Color color { get; set; } = Color.white;

        public RectTransform rectTransform
        {
            get { return transform as RectTransform; }
        }
    }

    public class Image : Graphic
    {
        public Sprite sprite { get; set; }
    }

    public class RawImage : Graphic
    {
        public Texture texture { get; set; }
    }

    public class Text : Graphic
    {
    }

    public class Selectable : UIBehaviour
    {
        public bool interactable { get; set; } = true;

        internal bool CanPress()
        {
            return IsActive() && interactable;
        }
    }

    public class Button : Selectable, IPointerClickHandler
    {
        public UnityEvent onClick { get; set; } = new UnityEvent();

        // A click: onClick runs when the button is active and interactable.
        public virtual void OnPointerClick(PointerEventData eventData)
        {
            // The stub ignores eventData, so any pointer button presses it; Unity's Button reacts
            // only to the left button.
            if (CanPress())
            {
                onClick.Invoke();
            }
        }
    }

    public class Toggle : Selectable, IPointerClickHandler
    {
        private bool _isOn;
        private ToggleGroup _group;

        public UnityEvent<bool> onValueChanged { get; set; } = new UnityEvent<bool>();

        public bool isOn
        {
            get { return _isOn; }
            set { Set(value, true); }
        }

        public ToggleGroup group
        {
            get { return _group; }
            set
            {
                if (ReferenceEquals(_group, value))
                {
                    return;
                }
                _group?.Unregister(this);
                _group = value;
                if (_group is not null && IsActive())
                {
                    _group.Register(this);
                    if (_isOn)
                    {
                        _group.TurnOthersOff(this, true);
                    }
                }
            }
        }

        public void SetIsOnWithoutNotify(bool value)
        {
            Set(value, false);
        }

        private void Set(bool value, bool notify)
        {
            if (_isOn == value)
            {
                return;
            }
            bool inGroup = _group is not null && _group.IsActive() && IsActive();
            if (inGroup && !value && !_group.allowSwitchOff && !_group.AnyOtherOn(this))
            {
                return;
            }
            _isOn = value;
            if (inGroup && value)
            {
                _group.TurnOthersOff(this, notify);
            }
            if (notify)
            {
                onValueChanged.Invoke(value);
            }
        }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            // As in Button, eventData is ignored here, while Unity's Toggle flips only on a
            // left-button click.
            if (CanPress())
            {
                isOn = !isOn;
            }
        }

        private void OnEnable()
        {
            _group?.Register(this);
        }

        private void OnDisable()
        {
            _group?.Unregister(this);
        }
    }

    // One toggle of the group on at a time; the last one can be turned off only with allowSwitchOff.
    public class ToggleGroup : UIBehaviour
    {
        [NonSerialized] private readonly List<Toggle> _toggles = new List<Toggle>();

        public bool allowSwitchOff { get; set; }

        internal void Register(Toggle toggle)
        {
            if (!_toggles.Contains(toggle))
            {
                _toggles.Add(toggle);
            }
        }

        internal void Unregister(Toggle toggle)
        {
            _toggles.Remove(toggle);
        }

        internal bool AnyOtherOn(Toggle toggle)
        {
            foreach (Toggle t in _toggles)
            {
                if (!ReferenceEquals(t, toggle) && t && t.isOn)
                {
                    return true;
                }
            }
            return false;
        }

        internal void TurnOthersOff(Toggle toggle, bool notify)
        {
            foreach (Toggle t in _toggles.ToArray())
            {
                if (ReferenceEquals(t, toggle) || !t || !t.isOn)
                {
                    continue;
                }
                if (notify)
                {
                    t.isOn = false;
                }
                else
                {
                    t.SetIsOnWithoutNotify(false);
                }
            }
        }
    }

    public class Slider : Selectable
    {
        private float _value;
        private float _minValue;
        private float _maxValue = 1f;
        private bool _wholeNumbers;

        public UnityEvent<float> onValueChanged { get; set; } = new UnityEvent<float>();

        public float minValue
        {
            get { return _minValue; }
            set
            {
                _minValue = value;
                Set(_value, true);
            }
        }

        public float maxValue
        {
            get { return _maxValue; }
            set
            {
                _maxValue = value;
                Set(_value, true);
            }
        }

        public bool wholeNumbers
        {
            get { return _wholeNumbers; }
            set
            {
                _wholeNumbers = value;
                Set(_value, true);
            }
        }

        public float value
        {
            get { return _value; }
            set { Set(value, true); }
        }

        public void SetValueWithoutNotify(float input)
        {
            Set(input, false);
        }

        private void Set(float input, bool notify)
        {
            float v = Math.Clamp(input, Math.Min(_minValue, _maxValue), Math.Max(_minValue, _maxValue));
            if (_wholeNumbers)
            {
                v = MathF.Round(v);
            }
            if (v == _value)
            {
                return;
            }
            _value = v;
            if (notify)
            {
                onValueChanged.Invoke(v);
            }
        }
    }

    public class Scrollbar : Selectable
    {
        private float _value;

        public UnityEvent<float> onValueChanged { get; set; } = new UnityEvent<float>();

        public float value
        {
            get { return _value; }
            set { Set(value, true); }
        }

        public void SetValueWithoutNotify(float input)
        {
            Set(input, false);
        }

        private void Set(float input, bool notify)
        {
            float v = Math.Clamp(input, 0f, 1f);
            if (v == _value)
            {
                return;
            }
            _value = v;
            if (notify)
            {
                onValueChanged.Invoke(v);
            }
        }
    }

    /// <summary>
    /// The stub only holds these references and does no scrolling; Unity's ScrollRect moves the
    /// content and keeps the scrollbar in step with it.
    /// </summary>
    public class ScrollRect : UIBehaviour
    {
        public RectTransform content { get; set; }

        public RectTransform viewport { get; set; }

        public Scrollbar verticalScrollbar { get; set; }
    }

    // Places the active children side by side from the group's left edge, each frame and on a
    // forced rebuild.
    public abstract class LayoutGroup : UIBehaviour
    {
        /// <summary>
        /// Children go left to right with no padding, spacing or child alignment and keep their own
        /// y; Unity's layout groups apply padding, spacing and alignment, and lay out through the
        /// canvas rebuild rather than on every LateUpdate.
        /// </summary>
        internal void Layout()
        {
            RectTransform group = (RectTransform)transform;
            float x = group.rect.x;
            foreach (Transform child in group)
            {
                if (child is RectTransform rect && child.gameObject.activeSelf)
                {
                    Place(rect);
                    rect.localPosition = new Vector3(x + rect.sizeDelta.x * rect.pivot.x, rect.localPosition.y, rect.localPosition.z);
                    x += rect.sizeDelta.x;
                }
            }
        }

        protected virtual void Place(RectTransform child)
        {
        }

        private void LateUpdate()
        {
            Layout();
        }
    }

    // A single row of cells of cellSize.
    public class GridLayoutGroup : LayoutGroup
    {
        public Vector2 cellSize { get; set; } = new Vector2(100f, 100f);

        protected override void Place(RectTransform child)
        {
            child.sizeDelta = cellSize;
        }
    }

    // The children keep their own widths.
    public class HorizontalLayoutGroup : LayoutGroup
    {
    }

    public static class LayoutRebuilder
    {
        public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot)
        {
            // Only a LayoutGroup on layoutRoot itself is laid out, and nothing happens without
            // one; Unity's rebuild also lays out the nested layout groups and fitters below the
            // root.
            layoutRoot.GetComponent<LayoutGroup>()?.Layout();
        }
    }

    public class GraphicRaycaster : UIBehaviour
    {
    }
}

// Stand-in for TextMeshPro, written for this project: texts, input fields and dropdowns.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace TMPro
{
    public class TMP_Text : Graphic
    {
        private string _text = "";

        public string text
        {
            get { return _text; }
            set
            {
                if (_text != value)
                {
                    _text = value;
                    Engine.TextChanged?.Invoke(this, value);
                }
            }
        }

        public void SetText(string sourceText)
        {
            text = sourceText;
        }

        // No font is measured: a fixed size per character and per line.
        public Vector2 GetPreferredValues(string text)
        {
            string[] lines = (text ?? "").Split('\n');
            int longest = 0;
            foreach (string line in lines)
            {
                longest = Math.Max(longest, line.Length);
            }
            return new Vector2(longest * 10f, lines.Length * 20f);
        }
    }

    public class TextMeshProUGUI : TMP_Text
    {
    }

    public class TMP_InputField : Selectable
    {
        private string _text = "";

        public UnityEvent<string> onValueChanged { get; set; } = new UnityEvent<string>();

        public UnityEvent<string> onEndEdit { get; set; } = new UnityEvent<string>();

        public UnityEvent<string> onSubmit { get; set; } = new UnityEvent<string>();

        public UnityEvent<string> onSelect { get; set; } = new UnityEvent<string>();

        public string text
        {
            get { return _text; }
            set { Set(value, true); }
        }

        public void SetTextWithoutNotify(string input)
        {
            Set(input, false);
        }

        private void Set(string input, bool notify)
        {
            input ??= "";
            if (input == _text)
            {
                return;
            }
            _text = input;
            if (notify)
            {
                // Only this event is raised in this stub; onEndEdit, onSubmit and onSelect are
                // never invoked, whereas TextMeshPro raises them as the user edits, submits and
                // selects the field.
                onValueChanged.Invoke(input);
            }
        }
    }

    public class TMP_Dropdown : Selectable
    {
        [Serializable]
        public class OptionData
        {
            public OptionData()
            {
            }

            public OptionData(string text)
            {
                this.text = text;
            }

            public string text { get; set; }
        }

        private int _value;

        public List<OptionData> options { get; set; } = new List<OptionData>();

        public UnityEvent<int> onValueChanged { get; set; } = new UnityEvent<int>();

        // The label showing the chosen option, if the dropdown has one.
        public TMP_Text captionText { get; set; }

        public int value
        {
            get { return _value; }
            set { Set(value, true); }
        }

        public void SetValueWithoutNotify(int input)
        {
            Set(input, false);
        }

        private void Set(int input, bool notify)
        {
            if (options.Count == 0 || input == _value)
            {
                return;
            }
            _value = Math.Clamp(input, 0, options.Count - 1);
            RefreshShownValue();
            if (notify)
            {
                onValueChanged.Invoke(_value);
            }
        }

        public void AddOptions(List<string> options)
        {
            foreach (string option in options)
            {
                this.options.Add(new OptionData(option));
            }
            RefreshShownValue();
        }

        public void AddOptions(List<OptionData> options)
        {
            this.options.AddRange(options);
            RefreshShownValue();
        }

        public void ClearOptions()
        {
            options.Clear();
            _value = 0;
            RefreshShownValue();
        }

        public void RefreshShownValue()
        {
            if (captionText is not null)
            {
                captionText.text = _value >= 0 && _value < options.Count ? options[_value].text ?? "" : "";
            }
        }
    }
}

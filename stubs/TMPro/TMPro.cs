// Stand-in for TMPro: text components that hold their text (preferred size estimated from character counts), an input field holding its text, and a dropdown holding its options and value (raising onValueChanged); nothing is drawn.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace TMPro
{
    public abstract class TMP_Text : MaskableGraphic
    {
        [SerializeField] private string m_text = "";
        public float fontSize = 36f;

        public virtual string text
        {
            get => m_text;
            set => m_text = value;
        }

        /// <summary>
        /// Each character counts as half the font size wide and each line as 1.2 font sizes tall,
        /// where TextMesh Pro measures the font's glyphs. For example, fontSize 36 and width 180
        /// allow 10 characters per line.
        /// </summary>
        public Vector2 GetPreferredValues(string text, float width, float height)
        {
            var charWidth = fontSize * 0.5f;
            var perLine = width > 0 ? Math.Max(1, (int)(width / charWidth)) : int.MaxValue;
            int lines = 0, longest = 0;
            foreach (var line in (text ?? "").Split('\n'))
            {
                lines += Math.Max(1, (line.Length + perLine - 1) / perLine);
                longest = Math.Max(longest, Math.Min(line.Length, perLine));
            }
            return new Vector2(longest * charWidth, lines * fontSize * 1.2f);
        }
    }

    public class TextMeshProUGUI : TMP_Text { }

    public class TMP_InputField : Selectable
    {
        [SerializeField] private string m_Text = "";

        public string text
        {
            get => m_Text;
            set => m_Text = value ?? "";
        }
    }

    public class TMP_Dropdown : Selectable
    {
        [Serializable]
        public class OptionData
        {
            public string text;

            public OptionData(string text) => this.text = text;
        }

        [Serializable]
        public class DropdownEvent : UnityEvent<int> { }

        public TMP_Text captionText;
        public List<OptionData> options = new List<OptionData>();
        [SerializeField] private int m_Value;
        public DropdownEvent onValueChanged = new DropdownEvent();

        public int value
        {
            get => m_Value;
            set => Set(value, true);
        }

        public void SetValueWithoutNotify(int input) => Set(input, false);

        public void AddOptions(List<string> options)
        {
            foreach (var option in options) this.options.Add(new OptionData(option));
            RefreshShownValue();
        }

        public void ClearOptions()
        {
            options.Clear();
            m_Value = 0;
            RefreshShownValue();
        }

        public void RefreshShownValue()
        {
            if (captionText != null) captionText.text = m_Value >= 0 && m_Value < options.Count ? options[m_Value].text : "";
        }

        private void Set(int input, bool notify)
        {
            if (options.Count == 0) return;
            input = Mathf.Clamp(input, 0, options.Count - 1);
            if (m_Value == input) return;
            m_Value = input;
            RefreshShownValue();
            if (notify) onValueChanged.Invoke(m_Value);
        }
    }
}

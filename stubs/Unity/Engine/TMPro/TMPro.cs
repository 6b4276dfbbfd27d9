// Stand-in for TextMesh Pro (TMP_Text, TextMeshProUGUI, TextMeshPro, TMP_InputField, TMP_Dropdown, TMP_FontAsset): text and values with their events; lines come from hard breaks, sizes are estimates, nothing drawn.
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace TMPro
{
    public enum TextAlignmentOptions { TopLeft = 257, Center = 514, MidlineLeft = 4097, Midline = 4098 }
    [Flags] public enum FontStyles { }
    public enum TextOverflowModes { Ellipsis = 1 }
    public enum TextWrappingModes { NoWrap = 0, Normal = 1 }

    public class TMP_FontAsset : ScriptableObject { }

    public struct TMP_LineInfo { public int lastCharacterIndex; }

    public class TMP_TextInfo
    {
        public int lineCount;
        public TMP_LineInfo[] lineInfo = Array.Empty<TMP_LineInfo>();
    }

    public abstract class TMP_Text : MaskableGraphic
    {
        string m_Text = "";
        public virtual string text { get => m_Text; set => m_Text = value ?? ""; }
        public void SetText(string sourceText) => text = sourceText;
        public TMP_FontAsset font { get; set; }
        public Material fontSharedMaterial { get; set; }
        public float fontSize { get; set; } = 36f;
        public float fontSizeMin { get; set; } = 18f;
        public float fontSizeMax { get; set; } = 72f;
        public bool enableAutoSizing { get; set; }
        public FontStyles fontStyle { get; set; }
        public TextAlignmentOptions alignment { get; set; } = TextAlignmentOptions.TopLeft;
        public TextOverflowModes overflowMode { get; set; }
        public TextWrappingModes textWrappingMode { get; set; } = TextWrappingModes.Normal;
        public Vector4 margin { get; set; }
        public TMP_TextInfo textInfo { get; } = new TMP_TextInfo();

        /// <summary>
        /// Lines break only at '\n' in this stub, with no word wrapping, while TextMesh Pro also
        /// wraps lines at the rect width when wrapping is on.
        /// </summary>
        public void ForceMeshUpdate()
        {
            var lines = new List<TMP_LineInfo>();
            int start = 0;
            for (int i = 0; i <= m_Text.Length; i++)
                if (i == m_Text.Length || m_Text[i] == '\n') { lines.Add(new TMP_LineInfo { lastCharacterIndex = Math.Max(start, i - 1) }); start = i + 1; }
            textInfo.lineCount = m_Text.Length == 0 ? 0 : lines.Count;
            textInfo.lineInfo = lines.ToArray();
        }

        /// <summary>
        /// This stub ignores width and height and only estimates the size: half of fontSize per
        /// character of the longest line, and 1.2 times fontSize per line, plus the margins.
        /// TextMesh Pro measures the real glyphs of the font asset.
        /// </summary>
        public Vector2 GetPreferredValues(string text, float width, float height)
        {
            var lines = (text ?? "").Split('\n');
            int longest = 0;
            foreach (var l in lines) longest = Math.Max(longest, l.Length);
            return new Vector2(longest * fontSize * 0.5f + margin.x + margin.z, lines.Length * fontSize * 1.2f + margin.y + margin.w);
        }
        public float preferredHeight => GetPreferredValues(m_Text, 0f, 0f).y;
    }

    public class TextMeshProUGUI : TMP_Text { }

    public class TextMeshPro : TMP_Text
    {
        public float outlineWidth { get; set; }
    }

    public class TMP_InputField : Selectable
    {
        public enum ContentType { IntegerNumber = 2, DecimalNumber }
        public delegate char OnValidateInput(string text, int charIndex, char addedChar);
        [Serializable] public class OnChangeEvent : UnityEvent<string> { }
        [Serializable] public class SubmitEvent : UnityEvent<string> { }
        [Serializable] public class SelectionEvent : UnityEvent<string> { }

        string m_Text = "";
        public OnChangeEvent onValueChanged { get; set; } = new OnChangeEvent();
        public SubmitEvent onEndEdit { get; set; } = new SubmitEvent();
        public SubmitEvent onSubmit { get; set; } = new SubmitEvent();
        public SelectionEvent onSelect { get; set; } = new SelectionEvent();
        public OnValidateInput onValidateInput { get; set; }
        public ContentType contentType { get; set; }
        public bool isFocused { get; private set; }

        public string text { get => m_Text; set => SetText(value, true); }
        public void SetTextWithoutNotify(string input) => SetText(input, false);
        void SetText(string value, bool notify)
        {
            value ??= "";
            if (onValidateInput != null || contentType == ContentType.IntegerNumber || contentType == ContentType.DecimalNumber)
            {
                var sb = new StringBuilder();
                foreach (char ch in value)
                {
                    char c = onValidateInput != null ? onValidateInput(sb.ToString(), sb.Length, ch) : Validate(sb, ch);
                    if (c != '\0') sb.Append(c);
                }
                value = sb.ToString();
            }
            if (m_Text == value) return;
            m_Text = value;
            if (notify) onValueChanged.Invoke(m_Text);
        }
        char Validate(StringBuilder s, char ch)
        {
            if (ch >= '0' && ch <= '9') return ch;
            if (ch == '-' && s.Length == 0) return ch;
            if ((ch == '.' || ch == ',') && contentType == ContentType.DecimalNumber && s.ToString().IndexOfAny(new[] { '.', ',' }) < 0) return ch;
            return '\0';
        }

        public override void Select() { base.Select(); ActivateInputField(); }
        /// <summary>
        /// In this stub, focus and onSelect take effect at once, while TextMesh Pro's input field
        /// waits until its next update to activate.
        /// </summary>
        public void ActivateInputField()
        {
            if (isFocused || !IsActive() || !IsInteractable()) return;
            isFocused = true;
            onSelect.Invoke(m_Text);
        }
        /// <summary>
        /// clearSelection is ignored in this stub.
        /// </summary>
        public void DeactivateInputField(bool clearSelection = false)
        {
            if (!isFocused) return;
            isFocused = false;
            onEndEdit.Invoke(m_Text);
        }
    }

    public class TMP_Dropdown : Selectable
    {
        [Serializable]
        public class OptionData
        {
            public string text;
            public OptionData(string text) { this.text = text; }
        }
        [Serializable] public class DropdownEvent : UnityEvent<int> { }

        int m_Value;
        public List<OptionData> options { get; set; } = new List<OptionData>();
        public TMP_Text captionText { get; set; }
        public DropdownEvent onValueChanged { get; set; } = new DropdownEvent();
        public int value { get => m_Value; set => SetValue(value, true); }
        public void SetValueWithoutNotify(int input) => SetValue(input, false);
        void SetValue(int v, bool notify)
        {
            if (v == m_Value || options.Count == 0) return;
            m_Value = Mathf.Clamp(v, 0, options.Count - 1);
            RefreshShownValue();
            if (notify) onValueChanged.Invoke(m_Value);
        }
        public void RefreshShownValue()
        {
            if (captionText != null) captionText.text = options.Count > 0 && m_Value >= 0 && m_Value < options.Count ? options[m_Value].text ?? "" : "";
        }
        public void AddOptions(List<string> optionList) { foreach (var s in optionList) options.Add(new OptionData(s)); RefreshShownValue(); }
        public void ClearOptions() { options.Clear(); m_Value = 0; RefreshShownValue(); }
        /// <summary>
        /// Does nothing in this stub, while TextMesh Pro's Hide closes the open option list.
        /// </summary>
        public void Hide() { }
    }
}

// Stand-in for TextMeshPro (TMPro), written from the project's calls: text components and the
// TMP input field hold their values and raise their events; nothing is drawn.
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace TMPro
{
    public enum TextAlignmentOptions
    {
        TopLeft = 257,
        Top = 258,
        TopRight = 260,
        TopJustified = 264,
        Left = 513,
        Center = 514,
        Right = 516,
        Justified = 520,
        BottomLeft = 1025,
        Bottom = 1026,
        BottomRight = 1028,
        BaselineLeft = 2049,
        Baseline = 2050,
        MidlineLeft = 4097,
        Midline = 4098,
        CaplineLeft = 8193,
        Capline = 8194
    }

    [Flags]
    public enum FontStyles
    {
        Normal = 0,
        Bold = 1,
        Italic = 2,
        Underline = 4,
        LowerCase = 8,
        UpperCase = 16,
        SmallCaps = 32,
        Strikethrough = 64,
        Superscript = 128,
        Subscript = 256,
        Highlight = 512
    }

    public enum TextOverflowModes
    {
        Overflow,
        Ellipsis,
        Masking,
        Truncate,
        ScrollRect,
        Page,
        Linked
    }

    public class TMP_FontAsset : ScriptableObject
    {
    }

    public struct TMP_LinkInfo
    {
        internal string linkId;
        internal string linkText;

        public int linkIdFirstCharacterIndex;
        public int linkIdLength;
        public int linkTextfirstCharacterIndex;
        public int linkTextLength;

        public string GetLinkID() => linkId ?? "";

        public string GetLinkText() => linkText ?? "";
    }

    public class TMP_TextInfo
    {
        public int characterCount;
        public int wordCount;
        public int lineCount;
        public int linkCount;
        public TMP_LinkInfo[] linkInfo = new TMP_LinkInfo[0];
    }

    public abstract class TMP_Text : MaskableGraphic
    {
        string textValue = "";

        public virtual string text
        {
            get => textValue;
            set => textValue = value ?? "";
        }

        public void SetText(string sourceText) => text = sourceText;

        public void SetText(string sourceText, float arg0) => text = string.Format(sourceText.Replace("{0}", "{0:0.##}"), arg0);

        public TMP_FontAsset font { get; set; }

        public Material fontSharedMaterial { get; set; }

        public Material fontMaterial { get; set; }

        public float fontSize { get; set; } = 36f;

        public float fontSizeMin { get; set; } = 18f;

        public float fontSizeMax { get; set; } = 72f;

        public bool enableAutoSizing { get; set; }

        public FontStyles fontStyle { get; set; }

        public TextAlignmentOptions alignment { get; set; } = TextAlignmentOptions.TopLeft;

        public bool richText { get; set; } = true;

        public bool enableWordWrapping { get; set; } = true;

        public TextOverflowModes overflowMode { get; set; }

        public float characterSpacing { get; set; }

        public float lineSpacing { get; set; }

        public int maxVisibleCharacters { get; set; } = 99999;

        public Vector4 margin { get; set; }

        public Color faceColor { get; set; } = Color.white;

        public bool isTextOverflowing => false;

        // Nothing is laid out: links are read from the <link="id">text</link> tags of the text.
        public TMP_TextInfo textInfo
        {
            get
            {
                var info = new TMP_TextInfo { characterCount = textValue.Length };
                var links = new System.Collections.Generic.List<TMP_LinkInfo>();
                int i = 0;
                while ((i = textValue.IndexOf("<link=", i, StringComparison.Ordinal)) >= 0)
                {
                    int close = textValue.IndexOf('>', i);
                    if (close < 0)
                    {
                        break;
                    }
                    string id = textValue.Substring(i + 6, close - i - 6).Trim('"', '\'');
                    int end = textValue.IndexOf("</link>", close, StringComparison.Ordinal);
                    string body = end < 0 ? textValue.Substring(close + 1) : textValue.Substring(close + 1, end - close - 1);
                    links.Add(new TMP_LinkInfo { linkId = id, linkText = body, linkIdLength = id.Length, linkTextLength = body.Length });
                    i = close;
                }
                info.linkInfo = links.ToArray();
                info.linkCount = links.Count;
                info.lineCount = 1 + textValue.Split('\n').Length - 1;
                return info;
            }
        }

        public float preferredWidth => GetPreferredValues(textValue).x;

        public float preferredHeight => GetPreferredValues(textValue).y;

        public Vector2 GetPreferredValues() => GetPreferredValues(textValue);

        public Vector2 GetPreferredValues(string text) => GetPreferredValues(text, float.PositiveInfinity, float.PositiveInfinity);

        // An estimate from the length of the text: half a font size per character, wrapped at width.
        public Vector2 GetPreferredValues(string text, float width, float height)
        {
            text ??= "";
            float charWidth = fontSize * 0.5f;
            float lineHeight = fontSize * 1.2f;
            int lines = 0;
            float longest = 0f;
            foreach (string line in text.Split('\n'))
            {
                float w = line.Length * charWidth;
                int wrapped = width > 0f && !float.IsInfinity(width) && enableWordWrapping ? Math.Max(1, (int)Math.Ceiling(w / width)) : 1;
                lines += wrapped;
                longest = Math.Max(longest, wrapped > 1 ? width : w);
            }
            return new Vector2(longest, lines * lineHeight);
        }

        public void ForceMeshUpdate()
        {
        }
    }

    public class TextMeshProUGUI : TMP_Text
    {
    }

    public class TextMeshPro : TMP_Text
    {
        public int sortingOrder { get; set; }
    }

    public static class TMP_TextUtilities
    {
        // Nothing is drawn, so no point is over a link.
        public static int FindIntersectingLink(TMP_Text text, Vector3 position, Camera camera) => -1;

        public static int FindIntersectingWord(TMP_Text text, Vector3 position, Camera camera) => -1;
    }

    public class TMP_InputField : Selectable
    {
        public enum ContentType
        {
            Standard,
            Autocorrected,
            IntegerNumber,
            DecimalNumber,
            Alphanumeric,
            Name,
            EmailAddress,
            Password,
            Pin,
            Custom
        }

        public enum LineType
        {
            SingleLine,
            MultiLineSubmit,
            MultiLineNewline
        }

        public enum CharacterValidation
        {
            None,
            Digit,
            Integer,
            Decimal,
            Alphanumeric,
            Name,
            Regex,
            EmailAddress,
            CustomValidator
        }

        public delegate char OnValidateInput(string text, int charIndex, char addedChar);

        [Serializable]
        public class OnChangeEvent : UnityEvent<string>
        {
        }

        [Serializable]
        public class SubmitEvent : UnityEvent<string>
        {
        }

        [Serializable]
        public class SelectionEvent : UnityEvent<string>
        {
        }

        string textValue = "";

        public OnChangeEvent onValueChanged { get; set; } = new OnChangeEvent();

        public SubmitEvent onEndEdit { get; set; } = new SubmitEvent();

        public SubmitEvent onSubmit { get; set; } = new SubmitEvent();

        public SelectionEvent onSelect { get; set; } = new SelectionEvent();

        public SelectionEvent onDeselect { get; set; } = new SelectionEvent();

        public OnValidateInput onValidateInput { get; set; }

        public TMP_Text textComponent { get; set; }

        public Graphic placeholder { get; set; }

        public RectTransform textViewport { get; set; }

        public ContentType contentType { get; set; }

        public LineType lineType { get; set; }

        public CharacterValidation characterValidation { get; set; }

        public int characterLimit { get; set; }

        public bool readOnly { get; set; }

        public bool richText { get; set; } = true;

        public float pointSize { get; set; } = 14f;

        public char asteriskChar { get; set; } = '*';

        public bool isFocused { get; private set; }

        public int caretPosition { get; set; }

        public int stringPosition { get; set; }

        public string text
        {
            get => textValue;
            set => SetText(value, true);
        }

        public void SetTextWithoutNotify(string value) => SetText(value, false);

        void SetText(string value, bool notify)
        {
            value ??= "";
            if (characterLimit > 0 && value.Length > characterLimit)
            {
                value = value.Substring(0, characterLimit);
            }
            if (value == textValue)
            {
                return;
            }
            textValue = value;
            if (textComponent != null)
            {
                textComponent.text = contentType == ContentType.Password ? new string(asteriskChar, value.Length) : value;
            }
            if (notify)
            {
                onValueChanged.Invoke(value);
            }
        }

        public void ActivateInputField()
        {
            if (!isFocused)
            {
                isFocused = true;
                onSelect.Invoke(textValue);
            }
        }

        public void DeactivateInputField()
        {
            if (isFocused)
            {
                isFocused = false;
                onEndEdit.Invoke(textValue);
                onDeselect.Invoke(textValue);
            }
        }

        // The engine's input field makes a caret child named after itself when enabled.
        internal override void EngineOnEnable()
        {
            string caretName = name + " Input Caret";
            Transform parent = textComponent != null && textComponent.transform.parent != null ? textComponent.transform.parent : transform;
            if (parent.Find(caretName) == null)
            {
                var caret = new GameObject(caretName, typeof(RectTransform), typeof(CanvasRenderer), typeof(LayoutElement));
                caret.GetComponent<LayoutElement>().ignoreLayout = true;
                caret.transform.SetParent(parent, false);
                caret.transform.SetAsFirstSibling();
            }
        }
    }
}

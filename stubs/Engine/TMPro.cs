// Stand-in for TextMeshPro (TMPro), written from the project's calls: text components and the
// TMP input field hold their values and raise their events; nothing is drawn.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace TMPro
{
    public struct TMP_LinkInfo
    {
        internal string linkId;

        public string GetLinkID() => linkId ?? "";
    }

    public class TMP_TextInfo
    {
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

        public float fontSize { get; set; } = 36f;

        // Nothing is laid out: the links are read from the <link="id">...</link> tags of the text.
        public TMP_TextInfo textInfo
        {
            get
            {
                var links = new List<TMP_LinkInfo>();
                int i = 0;
                while ((i = textValue.IndexOf("<link=", i, StringComparison.Ordinal)) >= 0)
                {
                    int close = textValue.IndexOf('>', i);
                    if (close < 0)
                    {
                        break;
                    }
                    links.Add(new TMP_LinkInfo { linkId = textValue.Substring(i + 6, close - i - 6).Trim('"', '\'') });
                    i = close;
                }
                return new TMP_TextInfo { linkInfo = links.ToArray() };
            }
        }

        // An estimate from the length of the text: half a font size per character, wrapped at width
        // (when width is positive), 1.2 font sizes per line.
        public Vector2 GetPreferredValues(string text, float width, float height)
        {
            text ??= "";
            float charWidth = fontSize * 0.5f;
            int lines = 0;
            float longest = 0f;
            foreach (string line in text.Split('\n'))
            {
                float w = line.Length * charWidth;
                int wrapped = width > 0f && !float.IsInfinity(width) ? Math.Max(1, (int)Math.Ceiling(w / width)) : 1;
                lines += wrapped;
                longest = Math.Max(longest, wrapped > 1 ? width : w);
            }
            return new Vector2(longest, lines * fontSize * 1.2f);
        }
    }

    public class TextMeshProUGUI : TMP_Text
    {
    }

    public class TextMeshPro : TMP_Text
    {
    }

    public static class TMP_TextUtilities
    {
        // Nothing is drawn, so no point is over a link.
        public static int FindIntersectingLink(TMP_Text text, Vector3 position, Camera camera) => -1;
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

        public delegate char OnValidateInput(string text, int charIndex, char addedChar);

        [Serializable]
        public class OnChangeEvent : UnityEvent<string>
        {
        }

        [Serializable]
        public class SubmitEvent : UnityEvent<string>
        {
        }

        string textValue = "";

        public OnChangeEvent onValueChanged { get; set; } = new OnChangeEvent();

        public SubmitEvent onEndEdit { get; set; } = new SubmitEvent();

        public SubmitEvent onSubmit { get; set; } = new SubmitEvent();

        public OnValidateInput onValidateInput { get; set; }

        public TMP_Text textComponent { get; set; }

        public ContentType contentType { get; set; }

        public int characterLimit { get; set; }

        // Setting a new text (cut to characterLimit) shows it in textComponent (starred for passwords)
        // and runs onValueChanged.
        public string text
        {
            get => textValue;
            set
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
                    textComponent.text = contentType == ContentType.Password ? new string('*', value.Length) : value;
                }
                onValueChanged.Invoke(value);
            }
        }

        // No keyboard here: focusing selects the field.
        public void ActivateInputField() => Select();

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

// Stand-in for the Unity engine, written from the project's calls: the UI (UnityEngine.UI and the
// canvas types of UnityEngine). Values are held and events invoked; nothing is drawn or laid out.
using System;
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine
{
    [RequireComponent(typeof(RectTransform))]
    public sealed class Canvas : Behaviour
    {
    }

    public sealed class CanvasGroup : Behaviour
    {
        public float alpha { get; set; } = 1f;

        public bool interactable { get; set; } = true;

        public bool blocksRaycasts { get; set; } = true;
    }

    public sealed class CanvasRenderer : Component
    {
        float alphaValue = 1f;
        Material materialValue;
        Texture textureValue;

        public void SetMaterial(Material material, Texture texture)
        {
            materialValue = material;
            textureValue = texture;
        }

        public void SetAlpha(float alpha) => alphaValue = alpha;

        public float GetAlpha() => alphaValue;
    }

    // Screen points are taken as points of an overlay canvas's space (screen space = world space, no camera).
    public static class RectTransformUtility
    {
        public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
        {
            localPoint = rect.InverseTransformPoint(new Vector3(screenPoint.x, screenPoint.y, rect.position.z));
            return true;
        }

        public static bool ScreenPointToWorldPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector3 worldPoint)
        {
            worldPoint = new Vector3(screenPoint.x, screenPoint.y, rect.position.z);
            return true;
        }
    }
}

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    [RequireComponent(typeof(CanvasRenderer))]
    public abstract class Graphic : UIBehaviour
    {
        static Material defaultMaterial;
        Material materialValue;

        public static Material defaultGraphicMaterial => defaultMaterial ??= new Material { name = "Default UI Material" };

        public virtual Color color { get; set; } = Color.white;

        public virtual bool raycastTarget { get; set; } = true;

        public virtual Material material
        {
            get => materialValue ?? defaultGraphicMaterial;
            set => materialValue = value;
        }

        public RectTransform rectTransform => transform as RectTransform;

        public CanvasRenderer canvasRenderer => GetComponent<CanvasRenderer>();

        // No time passes for fades: the end value is set at once.
        public virtual void CrossFadeAlpha(float alpha, float duration, bool ignoreTimeScale) => canvasRenderer?.SetAlpha(alpha);
    }

    public abstract class MaskableGraphic : Graphic
    {
    }

    public class Image : MaskableGraphic
    {
        public enum Type
        {
            Simple,
            Sliced,
            Tiled,
            Filled
        }

        float fill = 1f;

        public Sprite sprite { get; set; }

        public Type type { get; set; }

        public float fillAmount
        {
            get => fill;
            set => fill = Mathf.Clamp01(value);
        }

        public bool preserveAspect { get; set; }
    }

    public class RawImage : MaskableGraphic
    {
        public Texture texture { get; set; }

        public Rect uvRect { get; set; } = new Rect(0f, 0f, 1f, 1f);
    }

    public class Text : MaskableGraphic
    {
        string textValue = "";

        public virtual string text
        {
            get => textValue;
            set => textValue = value ?? "";
        }

        public Font font { get; set; }

        public int fontSize { get; set; } = 14;
    }

    [Serializable]
    public struct ColorBlock
    {
        public Color normalColor { get; set; }

        public Color highlightedColor { get; set; }

        public Color pressedColor { get; set; }

        public Color selectedColor { get; set; }

        public Color disabledColor { get; set; }

        public float colorMultiplier { get; set; }

        public float fadeDuration { get; set; }

        public static ColorBlock defaultColorBlock => new ColorBlock
        {
            normalColor = new Color32(255, 255, 255, 255),
            highlightedColor = new Color32(245, 245, 245, 255),
            pressedColor = new Color32(200, 200, 200, 255),
            selectedColor = new Color32(245, 245, 245, 255),
            disabledColor = new Color32(200, 200, 200, 128),
            colorMultiplier = 1f,
            fadeDuration = 0.1f
        };
    }

    public class Selectable : UIBehaviour
    {
        public bool interactable { get; set; } = true;

        public ColorBlock colors { get; set; } = ColorBlock.defaultColorBlock;

        public Graphic targetGraphic { get; set; }

        public Image image
        {
            get => targetGraphic as Image;
            set => targetGraphic = value;
        }

        // As in the engine, an enabled CanvasGroup above with interactable off makes this not interactable.
        public virtual bool IsInteractable()
        {
            if (!interactable)
            {
                return false;
            }
            // Every enabled CanvasGroup up to the root counts here, because this stub's
            // CanvasGroup has no ignoreParentGroups; in Unity a group with that flag set ends the
            // search at that group.
            for (Transform t = transform; t != null; t = t.parent)
            {
                foreach (CanvasGroup g in t.GetComponents<CanvasGroup>())
                {
                    if (g.enabled && !g.interactable)
                    {
                        return false;
                    }
                }
            }
            return true;
        }

        public virtual void Select()
        {
            if (EventSystem.current != null)
            {
                EventSystem.current.SetSelectedGameObject(gameObject);
            }
        }

        // Automatic navigation: the nearest interactable selectable in that direction, scored as the engine does.
        public Selectable FindSelectableOnDown() => FindSelectable(Vector3.down);

        Selectable FindSelectable(Vector3 direction)
        {
            // Distances are taken from pivot to pivot, and the direction is not turned by this
            // object's rotation. Unity instead measures from the edge of this rect that faces the
            // direction to the other selectables' rect centres, and it skips selectables whose
            // navigation mode is None.
            Vector3 from = transform.position;
            float best = 0f;
            Selectable found = null;
            foreach (Object o in EngineLoop.FindObjects(typeof(Selectable)))
            {
                var s = (Selectable)o;
                if (s == this || !s.IsInteractable() || !s.isActiveAndEnabled)
                {
                    continue;
                }
                Vector3 d = s.transform.position - from;
                float dot = Vector3.Dot(direction, d);
                if (dot <= 0f)
                {
                    continue;
                }
                float score = dot / d.sqrMagnitude;
                if (score > best)
                {
                    best = score;
                    found = s;
                }
            }
            return found;
        }

        internal override void EngineAwake()
        {
            if (targetGraphic == null)
            {
                targetGraphic = GetComponent<Graphic>();
            }
        }
    }

    public class Button : Selectable
    {
        [Serializable]
        public class ButtonClickedEvent : UnityEvent
        {
        }

        public ButtonClickedEvent onClick { get; set; } = new ButtonClickedEvent();
    }

    public class Toggle : Selectable
    {
        [Serializable]
        public class ToggleEvent : UnityEvent<bool>
        {
        }

        bool isOnValue;
        ToggleGroup groupValue;

        public ToggleEvent onValueChanged { get; set; } = new ToggleEvent();

        public ToggleGroup group
        {
            get => groupValue;
            set
            {
                groupValue?.UnregisterToggle(this);
                groupValue = value;
                if (value != null)
                {
                    value.RegisterToggle(this);
                    if (isOnValue)
                    {
                        value.NotifyToggleOn(this);
                    }
                }
            }
        }

        // Setting a new value runs onValueChanged; in a group, turning one on turns the others off.
        public bool isOn
        {
            get => isOnValue;
            set => Set(value, true);
        }

        internal void Set(bool value, bool notify)
        {
            if (isOnValue == value)
            {
                return;
            }
            if (!value && groupValue != null && !groupValue.allowSwitchOff && groupValue.OnlyOneOn(this) && isActiveAndEnabled)
            {
                return;
            }
            isOnValue = value;
            if (value && groupValue != null)
            {
                groupValue.NotifyToggleOn(this);
            }
            if (notify)
            {
                onValueChanged.Invoke(value);
            }
        }

        internal override void EngineOnDestroy() => groupValue?.UnregisterToggle(this);
    }

    public class ToggleGroup : UIBehaviour
    {
        readonly List<Toggle> toggles = new List<Toggle>();

        public bool allowSwitchOff { get; set; }

        internal void RegisterToggle(Toggle t)
        {
            if (!toggles.Contains(t))
            {
                toggles.Add(t);
            }
        }

        internal void UnregisterToggle(Toggle t) => toggles.Remove(t);

        internal bool OnlyOneOn(Toggle t) => t.isOn && ActiveToggles().Count == 1;

        /// <summary>
        /// This stub accepts a toggle that was never registered with the group, unlike Unity, which
        /// throws an ArgumentException when the toggle is not part of the group.
        /// </summary>
        public void NotifyToggleOn(Toggle toggle)
        {
            foreach (Toggle t in toggles.ToArray())
            {
                if (t != toggle && t.isOn)
                {
                    bool allow = allowSwitchOff;
                    allowSwitchOff = true;
                    t.isOn = false;
                    allowSwitchOff = allow;
                }
            }
        }

        public bool AnyTogglesOn() => ActiveToggles().Count > 0;

        public List<Toggle> ActiveToggles() => toggles.FindAll(t => t != null && t.isOn);

        public void SetAllTogglesOff()
        {
            bool allow = allowSwitchOff;
            allowSwitchOff = true;
            foreach (Toggle t in toggles.ToArray())
            {
                t.isOn = false;
            }
            allowSwitchOff = allow;
        }
    }

    public class InputField : Selectable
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

        public Text textComponent { get; set; }

        public ContentType contentType { get; set; }

        public int characterLimit { get; set; }

        // Setting a new text (cut to characterLimit) shows it in textComponent and runs onValueChanged.
        public string text
        {
            get => textValue;
            // The text is not checked against contentType and reaches textComponent unchanged,
            // even for Password. Unity's InputField drops characters the content type rejects and
            // shows a password as asterisks.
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
                    textComponent.text = value;
                }
                onValueChanged.Invoke(value);
            }
        }
    }

    public class ScrollRect : UIBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler
    {
        public RectTransform content { get; set; }

        public bool horizontal { get; set; } = true;

        public bool vertical { get; set; } = true;

        public Vector2 velocity { get; set; }

        /// <summary>
        /// Here normalizedPosition is only a stored value: setting it does not move content, and
        /// dragging does not update it. In Unity it is computed from where content sits, and
        /// setting it moves content.
        /// </summary>
        public Vector2 normalizedPosition { get; set; } = new Vector2(0f, 1f);

        public float horizontalNormalizedPosition
        {
            get => normalizedPosition.x;
            set => normalizedPosition = new Vector2(value, normalizedPosition.y);
        }

        public float verticalNormalizedPosition
        {
            get => normalizedPosition.y;
            set => normalizedPosition = new Vector2(normalizedPosition.x, value);
        }

        public virtual void OnBeginDrag(PointerEventData eventData)
        {
        }

        // Dragging moves the content by the pointer's delta along the allowed axes.
        public virtual void OnDrag(PointerEventData eventData)
        {
            if (content != null)
            {
                Vector2 d = eventData.delta;
                content.anchoredPosition += new Vector2(horizontal ? d.x : 0f, vertical ? d.y : 0f);
            }
        }

        public virtual void OnEndDrag(PointerEventData eventData)
        {
        }
    }

    public class Dropdown : Selectable
    {
        [Serializable]
        public class OptionData
        {
            public OptionData(string text)
            {
                this.text = text;
            }

            public string text { get; set; }
        }

        [Serializable]
        public class DropdownEvent : UnityEvent<int>
        {
        }

        int valueIndex;

        public List<OptionData> options { get; set; } = new List<OptionData>();

        public DropdownEvent onValueChanged { get; set; } = new DropdownEvent();

        // Clamped to the options; a new value runs onValueChanged.
        public int value
        {
            get => valueIndex;
            set
            {
                if (options.Count == 0)
                {
                    return;
                }
                value = Mathf.Clamp(value, 0, options.Count - 1);
                if (value != valueIndex)
                {
                    valueIndex = value;
                    onValueChanged.Invoke(value);
                }
            }
        }
    }

    public class LayoutElement : UIBehaviour
    {
        public bool ignoreLayout { get; set; }

        public float minWidth { get; set; } = -1f;

        public float preferredHeight { get; set; } = -1f;
    }

    public abstract class LayoutGroup : UIBehaviour
    {
    }

    public abstract class HorizontalOrVerticalLayoutGroup : LayoutGroup
    {
        public float spacing { get; set; }
    }

    public class VerticalLayoutGroup : HorizontalOrVerticalLayoutGroup
    {
    }

    public class GridLayoutGroup : LayoutGroup
    {
        public Vector2 cellSize { get; set; } = new Vector2(100f, 100f);

        public Vector2 spacing { get; set; }

        public int constraintCount { get; set; } = 2;
    }

    public class ContentSizeFitter : UIBehaviour
    {
    }

    // Nothing is laid out here: rebuilding does nothing.
    public static class LayoutRebuilder
    {
        public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot)
        {
        }
    }
}

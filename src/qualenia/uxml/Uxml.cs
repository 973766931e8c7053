namespace qualenia.uxml {
using System;
using System.Linq;
using System.Xml;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Builds UI objects from a page's markup. Each element becomes a child object of its parent's:
/// a copy of the context's prefab named like the element if there is one, otherwise by its name a
/// text, button, input, image or toggle, and an empty panel for any other name. Attributes: name
/// (the object's name, which is also a form field's name), text (or the element's own text), image
/// (a sprite of the context or of Resources, or an http address of a cached image) and click (the
/// link handed to the context's ClickHandler when the object's button is clicked).
/// </summary>
public static class Uxml {

	/// <summary>
	/// The root element stands for target; its children are built under it.
	/// </summary>
	public static void Generate(UxmlContext ctx, XmlElement root, GameObject target) {
		foreach (var child in root.ChildNodes.OfType<XmlElement>())
			GenerateElement(ctx, child, target);
	}

	public static String GetAttr(XmlElement el, String name, String defaultValue) {
		return el.HasAttribute(name) ? el.GetAttribute(name) : defaultValue;
	}

	/// <summary>
	/// Runs action with go's component of type T, when it has one.
	/// </summary>
	public static void WithComponent<T>(GameObject go, Action<T> action) {
		var component = go.GetComponent<T>();
		if (component != null)
			action(component);
	}

	static void GenerateElement(UxmlContext ctx, XmlElement el, GameObject parent) {
		var prefab = ctx.Prefabs.FirstOrDefault(p => String.Equals(p.Name, el.Name, StringComparison.OrdinalIgnoreCase));
		GameObject go;
		if (prefab != null) {
			go = UnityEngine.Object.Instantiate(prefab.Prefab, parent.transform, false);
			go.SetActive(true);
		} else {
			go = Build(el.Name.ToLowerInvariant());
			go.transform.SetParent(parent.transform, false);
		}
		go.name = GetAttr(el, "name", el.Name);

		var text = GetAttr(el, "text", String.Concat(el.ChildNodes.OfType<XmlText>().Select(t => t.Value)).Trim());
		if (!String.IsNullOrEmpty(text))
			SetText(go, text);

		var image = GetAttr(el, "image", null);
		if (!String.IsNullOrEmpty(image))
			SetImage(ctx, go, image);

		var click = GetAttr(el, "click", null);
		if (!String.IsNullOrEmpty(click))
			WithComponent<Button>(go, button => button.onClick.AddListener(() => ctx.ClickHandler(click)));

		foreach (var custom in ctx.Decorators)
			custom.ProcessElement(ctx, go, el);
		foreach (var child in el.ChildNodes.OfType<XmlElement>())
			GenerateElement(ctx, child, go);
		foreach (var custom in ctx.Decorators)
			custom.PostProcessElement(ctx, go, el);
	}

	static GameObject Build(String kind) {
		var go = new GameObject(kind, typeof(RectTransform));
		switch (kind) {
			case "text":
				go.AddComponent<Text>();
				break;
			case "button":
				go.AddComponent<Image>();
				go.AddComponent<Button>();
				AddLabel(go);
				break;
			case "input":
				go.AddComponent<Image>();
				go.AddComponent<InputField>().textComponent = AddLabel(go);
				break;
			case "image":
				go.AddComponent<Image>();
				break;
			case "toggle":
				go.AddComponent<Toggle>();
				AddLabel(go);
				break;
		}
		return go;
	}

	static Text AddLabel(GameObject parent) {
		var label = new GameObject("Text", typeof(RectTransform));
		label.transform.SetParent(parent.transform, false);
		return label.AddComponent<Text>();
	}

	static void SetText(GameObject go, String text) {
		var input = go.GetComponent<InputField>();
		if (input != null) {
			input.text = text;
			return;
		}
		var uiText = go.GetComponentInChildren<Text>(true);
		if (uiText != null) {
			uiText.text = text;
			return;
		}
		var tmpText = go.GetComponentInChildren<TextMeshProUGUI>(true);
		if (tmpText != null)
			tmpText.text = text;
	}

	static void SetImage(UxmlContext ctx, GameObject go, String image) {
		var target = go.GetComponentInChildren<Image>(true);
		if (target == null)
			return;
		if (image.StartsWith("http://") || image.StartsWith("https://")) {
			var bytes = ctx.LoadCachedImage(image);
			if (bytes != null) {
				var texture = new Texture2D(2, 2);
				texture.LoadImage(bytes);
				target.sprite = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f));
				return;
			}
		} else {
			var sprite = ctx.Sprites.FirstOrDefault(s => s != null && s.name == image) ?? Resources.Load<Sprite>(image);
			if (sprite != null) {
				target.sprite = sprite;
				return;
			}
		}
		target.sprite = ctx.DefaultSprite;
	}
}
}

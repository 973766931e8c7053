using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using qualenia.cardsystem;
using UnityEngine.UI;

namespace Host
{
    /// <summary>
    /// Builds the board scenes' deep object trees: the scene's shared components (one of a type,
    /// which every reference of that type points at) and Fill, which completes a component as a
    /// saved scene holds it: serialized lists and arrays are never null, [Serializable] classes and
    /// events exist, and each still-empty reference is the scene's shared component of that type or
    /// else a new child object named after the field (filled the same way, to a depth).
    /// </summary>
    public sealed class BoardKit
    {
        private readonly List<Component> _shared = new List<Component>();
        private readonly Dictionary<Component, string[]> _unset = new Dictionary<Component, string[]>();

        /// <summary>
        /// Fields of a shared component that the scene leaves unset (FillAll keeps them empty).
        /// </summary>
        public void LeaveUnset(Component component, params string[] fields)
        {
            _unset[component] = fields;
        }

        public T Shared<T>(T component) where T : Component
        {
            _shared.Add(component);
            return component;
        }

        public T Shared<T>(string name, Transform parent = null) where T : Component
        {
            return Shared(SceneKit.Add<T>(name, parent));
        }

        /// <summary>
        /// A board scene's event system, main camera and root object with its (shared) Nav2Screen.
        /// </summary>
        public Nav2Screen Screen(string name, Nav2ScreenType type)
        {
            SceneKit.Add<EventSystem>("EventSystem");
            SceneKit.Add<Camera>("Main Camera").gameObject.tag = "MainCamera";
            var screen = Shared<Nav2Screen>(name);
            screen.NavManager = Assets.Nav;
            screen.ScreenType = type;
            return screen;
        }

        /// <summary>
        /// A popup or panel of the scene (shared): the component with its CanvasGroup on the same
        /// object.
        /// </summary>
        public T Popup<T>(string name, Transform parent) where T : UIBase
        {
            var popup = Shared<T>(name, parent);
            popup.canvasGroup = popup.gameObject.AddComponent<CanvasGroup>();
            return popup;
        }

        /// <summary>
        /// A shown value (health, cost, attack) with its caption; hiding the value hides both.
        /// </summary>
        public static TextMeshValueManagerUI Value(string name, Transform parent, string caption = null, bool hideOnStart = false)
        {
            var value = SceneKit.Add<TextMeshValueManagerUI>(name, parent);
            if (caption != null)
            {
                SceneKit.Text(name + "Caption", value.transform, caption);
            }
            value.textValue = SceneKit.Text(name + "Text", value.transform);
            value.hideOnStart = hideOnStart;
            return value;
        }

        public static ButtonWithTextMesh TextButton(string name, Transform parent, UnityAction onClick, string label = null)
        {
            var button = SceneKit.Add<ButtonWithTextMesh>(name, parent);
            button.textMesh = SceneKit.Text(name + "Label", button.transform, label ?? name);
            if (onClick != null)
            {
                button.onClick.AddPersistentListener(onClick);
            }
            return button;
        }

        public static T Child<T>(string name, Component parent) where T : Component
        {
            return SceneKit.Add<T>(name, parent.transform);
        }

        public void FillAll(int depth = 4)
        {
            foreach (var c in _shared.ToList())
            {
                Fill(c, depth, _unset.TryGetValue(c, out var unset) ? unset : new string[0]);
            }
        }

        /// <summary>
        /// Fills the component's empty serialized fields; the fields named in skip stay empty (the
        /// scene leaves them unset).
        /// </summary>
        public T Fill<T>(T component, int depth = 4, params string[] skip) where T : Component
        {
            foreach (var field in SceneKit.SerializedFields(component.GetType()).Where(f => !skip.Contains(f.Name)))
            {
                var value = field.GetValue(component);
                if (value is UnityEngine.Object o ? o != null : value != null)
                {
                    continue;
                }
                var made = Make(component, field, depth);
                if (made != null)
                {
                    field.SetValue(component, made);
                }
            }
            return component;
        }

        /// <summary>
        /// What the engine's loading of a saved scene or prefab guarantees for every script in the
        /// trees: serialized lists, arrays and events are never null.
        /// </summary>
        public static void Complete(params GameObject[] roots)
        {
            foreach (var root in roots)
            {
                foreach (var component in root.GetComponentsInChildren<MonoBehaviour>(true))
                {
                    foreach (var field in SceneKit.SerializedFields(component.GetType()).Where(f => f.GetValue(component) == null))
                    {
                        var fieldType = field.FieldType;
                        if (fieldType.IsArray)
                        {
                            field.SetValue(component, Array.CreateInstance(fieldType.GetElementType(), 0));
                        }
                        else if ((fieldType.IsGenericType && fieldType.GetGenericTypeDefinition() == typeof(List<>))
                            || (typeof(UnityEventBase).IsAssignableFrom(fieldType) && !fieldType.IsAbstract))
                        {
                            field.SetValue(component, Activator.CreateInstance(fieldType));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Complete for the whole trees of the shared components and of the other given objects.
        /// </summary>
        public void CompleteAll(params GameObject[] others)
        {
            Complete(_shared.Select(c => c.transform.root.gameObject).Concat(others.Select(o => o.transform.root.gameObject)).Distinct().ToArray());
        }

        private object Make(Component owner, FieldInfo field, int depth)
        {
            var type = field.FieldType;
            if (typeof(UnityEventBase).IsAssignableFrom(type))
            {
                return type.IsAbstract ? null : Activator.CreateInstance(type);
            }
            if (type.IsArray)
            {
                return Array.CreateInstance(type.GetElementType(), 0);
            }
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                return Activator.CreateInstance(type);
            }
            if (type == typeof(GameObject) && !field.IsDefined(typeof(HideInInspector)))
            {
                return Child(owner, field).gameObject;
            }
            if (type == typeof(Transform))
            {
                return Child(owner, field);
            }
            if (type.IsClass && !typeof(UnityEngine.Object).IsAssignableFrom(type) && type != typeof(string)
                && type.IsDefined(typeof(SerializableAttribute), false) && type.GetConstructor(Type.EmptyTypes) != null)
            {
                return Activator.CreateInstance(type);
            }
            // A reference hidden from the inspector is never set in a saved scene.
            if (!typeof(Component).IsAssignableFrom(type) || field.IsDefined(typeof(HideInInspector)))
            {
                return null;
            }
            var shared = _shared.FirstOrDefault(s => s != owner && type.IsInstanceOfType(s));
            if (shared != null)
            {
                return shared;
            }
            if (depth <= 0 || type.IsAbstract || type == typeof(Component) || type == typeof(MonoBehaviour) || type == typeof(qualenia.cardsystem.Nav2Screen))
            {
                return null;
            }
            var child = Child(owner, field).gameObject;
            var made = child.GetComponent(type) ?? child.AddComponent(type);
            if (made is TMP_Text text)
            {
                text.text = "";
            }
            else if (!(made is Transform))
            {
                Fill(made, depth - 1);
            }
            return made;
        }

        private static Transform Child(Component owner, FieldInfo field)
        {
            var go = SceneKit.Obj(SceneKit.ChildName(field), owner.transform);
            go.AddComponent<RectTransform>();
            return go.transform;
        }
    }
}

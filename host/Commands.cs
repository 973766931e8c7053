using System;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Host
{
    /// <summary>
    /// What the player's input devices do: `click <object>` clicks it (its button, toggle or
    /// pointer handlers), `type <object> <text>` fills an input field, `key <KeyCode>` presses a
    /// key, `wait <seconds>` lets time pass, `look` shows the screen again, `quit` ends. Any
    /// other line goes to the debug console when one is open.
    /// </summary>
    public static class Commands
    {
        /// <summary>
        /// Runs one input line and returns false only for `quit`, so a caller reading lines can
        /// stop on the first false. Blank lines and lines starting with "#" are skipped before the
        /// echo, so they print nothing.
        /// </summary>
        public static bool Run(string line)
        {
            line = line.Trim();
            if (line.Length == 0 || line.StartsWith("#"))
            {
                return true;
            }
            // The verb is everything before the first space. "click Panel/Ok" gives the verb
            // "click" and the rest "Panel/Ok"; a line with no space has an empty rest.
            var space = line.IndexOf(' ');
            var verb = space < 0 ? line : line.Substring(0, space);
            var rest = space < 0 ? "" : line.Substring(space + 1).Trim();
            Console.WriteLine("> " + line);
            switch (verb)
            {
                case "quit":
                    return false;
                case "look":
                    ScreenPrinter.Print();
                    return true;
                case "wait":
                    Wait(rest);
                    return true;
                case "click":
                    WithObject(rest, Click);
                    return true;
                case "type":
                    // Only the first space ends the object's name, so the text keeps its inner
                    // spaces: "type NewName My deck" types "My deck". With no text after the name,
                    // the field is set to an empty string.
                    var nameEnd = rest.IndexOf(' ');
                    var name = nameEnd < 0 ? rest : rest.Substring(0, nameEnd);
                    var text = nameEnd < 0 ? "" : rest.Substring(nameEnd + 1);
                    WithObject(name, go => Type(go, text));
                    return true;
                case "key":
                    // Key names are matched ignoring case, so "key escape" and "key Escape" press
                    // the same key.
                    if (Enum.TryParse<KeyCode>(rest, true, out var key))
                    {
                        Input.PressKey(key);
                    }
                    else
                    {
                        Console.WriteLine("No such key: " + rest);
                    }
                    return true;
                default:
                    // The command's own messages and any warning are shown, as the console window
                    // shows them; the running game's traces ("[log name] ...") stay in the log.
                    Application.LogCallback show = (text, stack, type) =>
                    {
                        if (type != LogType.Log || !(text.StartsWith("[") || text.StartsWith("> ")))
                        {
                            Console.WriteLine("  [" + type + "] " + text);
                        }
                    };
                    // The handler is attached only around the console call, so log messages from
                    // later ticks are not echoed.
                    Application.logMessageReceived += show;
                    if (!qualenia.cardsystem.Console.Run(line))
                    {
                        Console.WriteLine("Unknown command (click, type, key, wait, look, quit; other lines need the debug console)");
                    }
                    Application.logMessageReceived -= show;
                    return true;
            }
        }

        /// <summary>
        /// Ticks the engine until the game clock has moved on by the given seconds, or until a quit
        /// is requested. A missing or unreadable number waits one second. The number is read with
        /// the invariant culture, so "0.5" means half a second on any locale. Zero or a negative
        /// value returns without a tick.
        /// </summary>
        private static void Wait(string seconds)
        {
            if (!float.TryParse(seconds, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out var time))
            {
                time = 1f;
            }
            var end = Time.time + time;
            while (Time.time < end && !EngineLoop.QuitRequested)
            {
                EngineLoop.Tick();
            }
        }

        /// <summary>
        /// Finds the visible object by name, or by a path of names ("Panel/Ok") ending at it, where
        /// "#N" stands for the Nth child ("Opp.Hand/#2"); the last-loaded screen wins when several
        /// match.
        /// </summary>
        private static void WithObject(string path, Action<GameObject> action)
        {
            var names = path.Split('/');
            // Inactive objects never match. When several match, the last one in VisibleRoots order
            // is taken.
            var found = ScreenPrinter.VisibleRoots()
                .SelectMany(r => r.GetComponentsInChildren<Transform>())
                .Where(t => t.gameObject.activeInHierarchy && Matches(t, names))
                .Select(t => t.gameObject)
                .LastOrDefault();
            if (found == null)
            {
                Console.WriteLine("Nothing visible is called " + path);
                return;
            }
            // An exception from the action is logged rather than thrown, so one failing command
            // does not end the run of lines.
            try { action(found); } catch (Exception e) { Debug.LogException(e); }
        }

        /// <summary>
        /// Compares the path from its last name upward through the parents. "Panel/Ok" matches an
        /// object "Ok" whose parent is "Panel", whatever lies above "Panel". A path with more names
        /// than the object has ancestors fails when the parent runs out.
        /// </summary>
        private static bool Matches(Transform t, string[] names)
        {
            for (var i = names.Length - 1; i >= 0; i--, t = t.parent)
            {
                // "#N" is compared with the child position only when the object has a parent; a
                // root is always compared by its name.
                if (t == null || (names[i].StartsWith("#") && t.parent != null ? "#" + ScreenPrinter.Position(t) : t.name) != names[i])
                {
                    return false;
                }
            }
            return true;
        }

        private static void Click(GameObject go)
        {
            // A button fires only when interactable, as a real pointer would find it; a toggle is
            // flipped through isOn, so its onValueChanged listeners run.
            var button = go.GetComponent<Button>();
            if (button != null)
            {
                if (button.IsInteractable())
                {
                    button.onClick.Invoke();
                }
                else
                {
                    Console.WriteLine(go.name + " is disabled");
                }
                return;
            }
            var toggle = go.GetComponent<Toggle>();
            if (toggle != null)
            {
                toggle.isOn = !toggle.isOn;
                return;
            }
            // For anything else, pointer down, up and click go in that order, and only to handlers
            // on this object; handlers on its parents are not reached. The raycast result names
            // the object, for handlers that read it.
            var data = new PointerEventData(EventSystem.current) { button = PointerEventData.InputButton.Left, clickCount = 1 };
            data.pointerCurrentRaycast = new RaycastResult { gameObject = go };
            foreach (var handler in go.GetComponents<IPointerDownHandler>())
            {
                handler.OnPointerDown(data);
            }
            foreach (var handler in go.GetComponents<IPointerUpHandler>())
            {
                handler.OnPointerUp(data);
            }
            foreach (var handler in go.GetComponents<IPointerClickHandler>())
            {
                handler.OnPointerClick(data);
            }
        }

        /// <summary>
        /// The TextMeshPro field is tried before the legacy one. onEndEdit is raised after the text
        /// is set, so listeners that act when editing ends see the new text.
        /// </summary>
        private static void Type(GameObject go, string text)
        {
            var tmpInput = go.GetComponent<TMP_InputField>();
            if (tmpInput != null)
            {
                tmpInput.text = text;
                tmpInput.onEndEdit.Invoke(text);
                return;
            }
            var input = go.GetComponent<InputField>();
            if (input != null)
            {
                input.text = text;
                input.onEndEdit.Invoke(text);
                return;
            }
            Console.WriteLine(go.name + " is not an input field");
        }
    }
}

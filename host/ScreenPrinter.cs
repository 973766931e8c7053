/*
 * Builds a text picture of the visible UI and writes it to the console, either every time or only
 * when it differs from the last one printed. Snapshot takes the roots from VisibleRoots and groups
 * them by scene name. It walks each hierarchy depth first through Describe, which asks Line for
 * one line per object, and then folds repeated lines with Collapse. Both print methods share the
 * last printed text, so Print also resets the baseline that PrintIfChanged compares against.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Host
{
    /// <summary>
    /// Shows what the screens show, as text: each loaded scene with its visible texts, input
    /// fields, buttons and toggles, by object name. Hidden objects (inactive, or under a
    /// transparent canvas group) are left out.
    /// </summary>
    public static class ScreenPrinter
    {
        /// <summary>
        /// Only the two print methods set this. It starts null and Snapshot never returns null, so
        /// the first PrintIfChanged call always prints.
        /// </summary>
        private static string _lastPrinted;

        public static void PrintIfChanged()
        {
            var now = Snapshot();
            // Strings compare by value, so an unchanged screen prints nothing even though a new
            // string is built on each call.
            if (now != _lastPrinted)
            {
                Console.WriteLine(now);
                _lastPrinted = now;
            }
        }

        public static void Print()
        {
            _lastPrinted = Snapshot();
            Console.WriteLine(_lastPrinted);
        }

        public static string Snapshot()
        {
            var output = new StringBuilder();
            // GroupBy keeps groups in the order their keys first appear, so scenes come out in the
            // order VisibleRoots sorted them. Two loaded scenes with the same name would share one
            // group.
            foreach (var group in VisibleRoots().GroupBy(r => r.scene.name))
            {
                var lines = new StringBuilder();
                foreach (var root in group)
                {
                    Describe(root.transform, lines);
                }
                // A scene whose roots give no lines gets no heading at all.
                if (lines.Length > 0)
                {
                    output.AppendLine("== " + group.Key + " ==");
                    output.Append(Collapse(lines.ToString()));
                }
            }
            // TrimEnd drops the newline after the last line, so Console.WriteLine ends the output
            // with exactly one.
            return output.ToString().TrimEnd();
        }

        /// <summary>
        /// The active root objects, scene by scene in load order, the kept-across-loads ones last.
        /// </summary>
        public static List<GameObject> VisibleRoots()
        {
            // Scenes are matched by name, and a name missing from this list sorts at int.MaxValue.
            // OrderBy is stable, so roots within one scene keep the order FindObjectsOfType
            // returned them in.
            var order = Enumerable.Range(0, SceneManager.sceneCount).Select(i => SceneManager.GetSceneAt(i).name).ToList();
            return UnityEngine.Object.FindObjectsOfType<Transform>()
                .Where(t => t.parent == null)
                .Select(t => t.gameObject)
                .OrderBy(g => order.IndexOf(g.scene.name) < 0 ? int.MaxValue : order.IndexOf(g.scene.name))
                .ToList();
        }

        private static void Describe(Transform node, StringBuilder output)
        {
            var go = node.gameObject;
            // An object whose CanvasGroup alpha is zero or less is skipped together with its whole
            // subtree.
            if (!go.activeInHierarchy || (go.GetComponent<CanvasGroup>() != null && go.GetComponent<CanvasGroup>().alpha <= 0f))
            {
                return;
            }
            var line = Line(go);
            if (line != null)
            {
                output.AppendLine(line);
                // A control's Label already gathers its child texts, so its children are not
                // walked again. An object that gives no line still has its children described.
                if (go.GetComponent<Selectable>() != null || go.GetComponent<IPointerClickHandler>() != null)
                {
                    return;
                }
            }
            foreach (Transform child in node)
            {
                Describe(child, output);
            }
        }

        /// <summary>
        /// A run of identical lines (a pile of face-down cards) is shown once, with its count.
        /// </summary>
        private static string Collapse(string lines)
        {
            var output = new StringBuilder();
            // Empty lines are dropped and the rest are folded into (line, count) runs. Only
            // adjacent equal lines merge, so A, A, B, A gives "A x2", "B", "A".
            foreach (var run in lines.Split(Environment.NewLine).Where(l => l.Length > 0).Aggregate(new List<(string line, int count)>(), (runs, line) =>
            {
                if (runs.Count > 0 && runs[runs.Count - 1].line == line) runs[runs.Count - 1] = (line, runs[runs.Count - 1].count + 1); else runs.Add((line, 1));
                return runs;
            }))
            {
                output.AppendLine(run.count > 1 ? run.line + " x" + run.count : run.line);
            }
            return output.ToString();
        }

        /// <summary>
        /// The checks run in a fixed order and the first match wins, so a TMP input is chosen over
        /// a legacy one. Null comes back only when nothing matches and the object has no enabled,
        /// non-blank text.
        /// </summary>
        private static string Line(GameObject go)
        {
            var toggle = go.GetComponent<Toggle>();
            if (toggle != null)
            {
                return string.Format("  [toggle {0}] {1} {2}", toggle.isOn ? "on" : "off", go.name, Label(go));
            }
            var tmpInput = go.GetComponent<TMP_InputField>();
            if (tmpInput != null)
            {
                return string.Format("  [input] {0}: \"{1}\"", go.name, tmpInput.text);
            }
            var input = go.GetComponent<InputField>();
            if (input != null)
            {
                return string.Format("  [input] {0}: \"{1}\"", go.name, input.text);
            }
            var button = go.GetComponent<Button>();
            if (button != null)
            {
                return string.Format("  [button{0}] {1} {2}", button.IsInteractable() ? "" : " disabled", go.name, Label(go));
            }
            var card = go.GetComponent<ViewCard>();
            // A card counts as face down in the deck, or in a hand whose controller is not the
            // local player of Battleboard.Instance. Any other card falls through to the later
            // checks.
            if (card != null && card.Card != null && (card.Card.Location == EpicServerCore.CardLocation.Deck
                || (card.Card.Location == EpicServerCore.CardLocation.Hand && card.Card.ControllerId != Battleboard.Instance.myPlayer.Player.Id)))
            {
                // A face-down card shows its back only, and what a click on it does now; as its name
                // is hidden, it is reached by its place in its pile ("Opp.Hand/#2").
                var marks = card.highlightPrefabManager == null ? "" : Label(card.highlightPrefabManager.gameObject);
                // Without highlight labels the card gets no pile or position, so identical backs
                // collapse into one counted line.
                return marks.Length == 0 ? "  [card face down]" : string.Format("  [card face down] {0}/#{1} {2}", go.transform.parent.name, Position(go.transform), marks);
            }
            if (go.GetComponent<IPointerClickHandler>() != null)
            {
                return string.Format("  [clickable] {0} {1}", go.name, Label(go));
            }
            var text = Text(go);
            return string.IsNullOrWhiteSpace(text) ? null : string.Format("  {0}: {1}", go.name, text);
        }

        /// <summary>
        /// The object's place among its parent's active children, from 1.
        /// </summary>
        internal static int Position(Transform t)
        {
            // Counts the siblings before t by activeSelf, not activeInHierarchy. For example,
            // siblings A (active), B (inactive), then t give 2. If t itself is inactive, TakeWhile
            // never meets it, and the result is the active count plus one.
            return t.parent.Cast<Transform>().Where(c => c.gameObject.activeSelf).TakeWhile(c => c != t).Count() + 1;
        }

        private static string Label(GameObject go)
        {
            // GetComponentsInChildren includes the object itself and skips inactive children. TMP
            // texts come first, then legacy texts, and blank ones are dropped.
            var texts = go.GetComponentsInChildren<TMP_Text>().Select(t => t.text)
                .Concat(go.GetComponentsInChildren<Text>().Select(t => t.text))
                .Where(t => !string.IsNullOrWhiteSpace(t));
            var label = string.Join(" | ", texts);
            // An empty label gives an empty string, which leaves a trailing space in the formats
            // that use it.
            return label.Length == 0 ? "" : "\"" + Flatten(label) + "\"";
        }

        private static string Text(GameObject go)
        {
            // A disabled text component gives null, which Line treats as no text.
            var tmp = go.GetComponent<TMP_Text>();
            if (tmp != null && tmp.enabled)
            {
                return Flatten(tmp.text);
            }
            var text = go.GetComponent<Text>();
            return text != null && text.enabled ? Flatten(text.text) : null;
        }

        private static string Flatten(string text)
        {
            // Strips anything shaped like a rich-text tag, removes carriage returns and turns each
            // newline into " / ". For example, "<b>Win</b>\r\nNow" becomes "Win / Now". A null
            // text stays null.
            return text == null ? null : System.Text.RegularExpressions.Regex.Replace(text, "<[^<>]*>", "").Replace("\r", "").Replace("\n", " / ").Trim();
        }
    }
}

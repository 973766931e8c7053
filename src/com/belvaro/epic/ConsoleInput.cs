using System;
using System.Reflection;
using UnityEngine;

namespace com.belvaro.epic
{
    /// <summary>
    /// Takes the console's typed lines for its scene, through HandleText. This one runs
    /// "Command argument" as the public method Command, taking a string or nothing, of the
    /// components on its object (the lobby's commands are LobbyStartPoint's); a subclass may declare
    /// its own HandleText (BattleboardConsole), which then takes the whole line.
    /// </summary>
    public class ConsoleInput : MonoBehaviour
    {
        public void Submit(string line)
        {
            SendMessage("HandleText", line);
        }

        private void HandleText(string text)
        {
            text = text.Trim();
            if (text.Length == 0)
            {
                return;
            }
            var space = text.IndexOf(' ');
            var command = space < 0 ? text : text.Substring(0, space);
            var argument = space < 0 ? string.Empty : text.Substring(space + 1).Trim();

            var found = false;
            foreach (var component in GetComponents<MonoBehaviour>())
            {
                var method = FindCommand(component.GetType(), command);
                if (method == null)
                {
                    continue;
                }
                found = true;
                try
                {
                    method.Invoke(component, method.GetParameters().Length == 1 ? new object[] { argument } : null);
                }
                catch (TargetInvocationException e)
                {
                    QualeniaLogger.LogException(e.InnerException ?? e);
                }
            }
            if (!found)
            {
                QualeniaLogger.LogWarning("Unknown command '" + command + "'");
            }
        }

        /// <summary>
        /// Only methods the component's own classes declare are commands, not the engine's.
        /// </summary>
        private static MethodInfo FindCommand(Type type, string name)
        {
            for (var t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(ConsoleInput); t = t.BaseType)
            {
                foreach (var method in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.DeclaredOnly))
                {
                    var parameters = method.GetParameters();
                    if (string.Equals(method.Name, name, StringComparison.OrdinalIgnoreCase) && !method.IsGenericMethodDefinition &&
                        (parameters.Length == 0 || (parameters.Length == 1 && parameters[0].ParameterType == typeof(string))))
                    {
                        return method;
                    }
                }
            }
            return null;
        }
    }
}

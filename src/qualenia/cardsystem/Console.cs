using com.belvaro;
using com.belvaro.epic;
using UnityEngine;

namespace qualenia.cardsystem {

    /// <summary>
    /// The developer console that ConsoleStarter spawns for developer accounts. Each line typed is
    /// handed to the loaded scenes' ConsoleInput objects.
    /// </summary>
    public class Console : MonoBehaviour {

        /// <summary>
        /// Hands a line to the spawned console; false when there is none (not a developer account).
        /// </summary>
        public static bool Run(string line) {
            var console = FindObjectOfType<Console>();
            if (console == null) {
                return false;
            }
            console.Submit(line);
            return true;
        }

        public void Submit(string line) {
            if (string.IsNullOrWhiteSpace(line)) {
                return;
            }
            QualeniaLogger.Log("> " + line);
            var inputs = FindObjectsOfType<ConsoleInput>();
            if (inputs.Length == 0) {
                QualeniaLogger.LogWarning("No console commands in this scene");
            }
            foreach (var input in inputs) {
                input.Submit(line);
            }
        }
    }
}

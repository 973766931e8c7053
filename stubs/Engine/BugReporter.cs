// Stand-in for the bug reporter asset and its reporting service, written from the project's calls:
// SettingsPopup instantiates its prefab (bugReporterPrefab) and the scenes' providers
// (src/BugReporterData.cs) add their data through AddData. The form has a description field and
// Send / Cancel. Send builds the report (the description and a "log" of the engine log's recent
// lines), hands it to each provider in the loaded scenes in turn and posts it as JSON to url; the
// form then says that it was sent, or shows the error.
using System.Collections;
using System.Collections.Generic;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace BugReporting
{
    public class BugReporter : MonoBehaviour
    {
        const int LogLines = 50;
        static readonly Queue<string> recentLog = new Queue<string>();

        // Where reports are posted (the prefab's setting).
        public string url;

        InputField description;
        Text status;

        static BugReporter()
        {
            Application.logMessageReceived += (text, stack, type) =>
            {
                recentLog.Enqueue("[" + type + "] " + text);
                if (recentLog.Count > LogLines)
                {
                    recentLog.Dequeue();
                }
            };
        }

        void Awake()
        {
            description = Part<InputField>("Description");
            Part<Button>("Send").onClick.AddListener(() => StartCoroutine(Send()));
            Part<Button>("Cancel").onClick.AddListener(() => Destroy(gameObject));
            status = Part<Text>("ReportStatus");
        }

        T Part<T>(string name) where T : Component
        {
            var part = new GameObject(name);
            part.transform.SetParent(transform, false);
            return part.AddComponent<T>();
        }

        IEnumerator Send()
        {
            var report = new Dictionary<string, object> { ["description"] = description.text, ["log"] = string.Join("\n", recentLog) };
            // The providers derive from the project's BugReporterData; their AddData is found by name.
            var signature = new[] { typeof(Dictionary<string, object>) };
            foreach (var provider in FindObjectsOfType<MonoBehaviour>())
            {
                var addData = provider.GetType().GetMethod("AddData", signature);
                if (addData != null && addData.ReturnType == signature[0])
                {
                    report = (Dictionary<string, object>)addData.Invoke(provider, new object[] { report });
                }
            }
            status.text = "Sending...";
            var headers = new Dictionary<string, string> { ["Content-Type"] = "application/json" };
            var www = new WWW(url, Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(report)), headers);
            yield return www;
            var error = www.error;
            var answer = error == null ? JObject.Parse(www.text) : null;
            if (answer != null && (string)answer["result"] != "ok")
            {
                error = (string)answer["message"];
            }
            status.text = error == null ? "The report was sent." : "The report was not sent: " + error;
        }
    }
}

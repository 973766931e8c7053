using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace EpicTutorial
{
    /// <summary>
    /// The tutorial chapters' steps are data: the text resource "Tutorial/chapter<N>steps" holds
    /// a chapter's steps in order. Load builds from it the prefab TutorialController instantiates
    /// (an inactive object of that name with a TutorialStepsManager and one child TutorialStep per
    /// step). The board scene hands these prefabs to TutorialController.chapters.
    /// </summary>
    public static class TutorialChapterSteps
    {
        public const string Folder = "Tutorial";

        private class ChapterData
        {
            public int startFromStep = -1;
            public List<JObject> steps = new List<JObject>();
        }

        public static GameObject Load(string chapterName)
        {
            var text = Resources.Load<TextAsset>(Folder + "/" + chapterName);
            return text == null ? null : Build(chapterName, text.text);
        }

        /// <summary>
        /// Every chapter found in the folder (resources named chapter...steps).
        /// </summary>
        public static GameObject[] LoadAll()
        {
            return Resources.LoadAll<TextAsset>(Folder)
                .Where(t => t.name.StartsWith("chapter") && t.name.EndsWith("steps"))
                .Select(t => Build(t.name, t.text))
                .ToArray();
        }

        private static GameObject Build(string chapterName, string json)
        {
            var data = JsonConvert.DeserializeObject<ChapterData>(json);
            var root = new GameObject(chapterName);
            root.SetActive(false);
            root.AddComponent<TutorialStepsManager>().startFromStep = data.startFromStep;

            for (int i = 0; i < data.steps.Count; i++)
            {
                var stepData = data.steps[i];
                var go = new GameObject((string)stepData["name"] ?? ("Step" + i));
                go.transform.SetParent(root.transform, false);
                var step = go.AddComponent<TutorialStep>();
                step.conditionOfStart = new StepCondition();
                step.uiFilter = new UIFilter[0];
                step.textForButton = string.Empty;
                step.buttonClickAction = string.Empty;
                step.highlightObject = string.Empty;
                step.highlightCard = string.Empty;
                step.highlightCardAssigment = string.Empty;
                step.cameraPoint = string.Empty;
                stepData.Remove("name");
                JsonConvert.PopulateObject(stepData.ToString(), step);
            }

            return root;
        }
    }
}

/*
 * On Start, hands the steps under this object to the tutorial controller in hierarchy order, and
 * sets the index to startFromStep, where -1 makes the first step the next one started.
 */
using UnityEngine;

namespace EpicTutorial {
    public class TutorialStepsManager : MonoBehaviour {
        public int startFromStep = -1;

        private void Start() {
            var steps = GetComponentsInChildren<TutorialStep>();
            TutorialController.Instance.Logger.Log("[TutorialStepsManager] {0} are found", steps.Length);
            TutorialController.Instance.SetSteps(steps);
            TutorialController.Instance.SetCurrentStep(startFromStep);
        }
    }
}

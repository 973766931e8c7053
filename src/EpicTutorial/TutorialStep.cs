/*
 * Holds the editor-set data for one tutorial step: popup text and layout, start conditions,
 * highlights, card input mode, UI holder filters and camera points. TutorialController reads these
 * fields when it starts and stops the step.
 */
using UnityEngine;

using EpicTutorial;

namespace EpicTutorial {
    [System.Serializable]
    public class UIFilter {
        public string holderName;
        public string leaveActiveElement;
        public string deactivateElement;
        public bool holderEnabled = true;
    }

    [System.Serializable]
    public class StepCondition {
        public int cardsPlayed = 0;
        public int initiativePlayer = 0;
        /// <summary>
        /// Player fields are indices 0 or 1 into the state's Players; currentPlayer -1 accepts
        /// either player, and cardsPlayed is compared with the initiative player's count.
        /// </summary>
        public int currentPlayer = -1;
    }

    public class TutorialStep : MonoBehaviour {
        [TextArea(5, 10)]
        public string textForPopup;
        public string textForButton;
        public string buttonClickAction;
        public PopupAnchors popupPosition;
        public Vector2 popupPositionOffset;
        public PopupSize popupSize;
        public Vector2 popupSizeOffset;
        
        public StepCondition conditionOfStart;
        public StepStartType startType;
        public bool restoreGameFlow = false;

        public string highlightObject;
        public string highlightCard;
        public string highlightCardAssigment;
        public StepInputMode inputName;

        public UIFilter[] uiFilter;

        public string cameraPoint;

        public bool useLayer2Popup;
        /// <summary>
        /// Set by StopCurrentStep; NextStep only stops a running step that is not yet used.
        /// </summary>
        [HideInInspector]
        public bool isUsed = false;
    }
}

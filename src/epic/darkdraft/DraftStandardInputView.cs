/*
 * Holds the scene references a standard draft selection needs. GetInputMode builds a
 * DraftStandardInput over this view with an empty starting selection, a limit of maxSelect cards
 * and the onSelect callback, and returns its input mode.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using qualenia.cardsystem;

namespace epic.darkdraft
{
    public class DraftStandardInputView : MonoBehaviour
    {
        public InputModeBehaviour inputModes;
        public DraftZoomCardView zoomView;
        public GameObject selectedGlow;
        public Button submitButton;

        public DraftTimer timer;
        public GameObject timerView;
        public GameObject standardUiInputs;
        public GameObject baseUiElements;

        public DraftCardController cardController;

        public IQualeniaInputMode GetInputMode(int maxSelect, Action<DraftViewCard[]> onSelect)
        {
            return new DraftStandardInput(this, maxSelect, new DraftViewCard[0], onSelect).GetInputMode();
        }
   
    }
}

/*
 * Drives a scripted tutorial over the battleboard. A chapter prefab is instantiated from chapters,
 * and a TutorialStepsManager hands over the ordered steps. Each step then shows a popup,
 * highlights objects, sets a card input mode, filters UI holders and moves the camera. Steps
 * advance either when NextStepStartInput finds the next step's start type and player conditions
 * met, or when a step's validator accepts player input through ValidateInputApply. The step array,
 * _currentStepIdx and the last stored GameContext are the state these paths share.
 */
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using com.belvaro;
using EpicServerCore;
using qualenia.cardsystem;
using epic.ui;

namespace EpicTutorial {
    public class TutorialController : MonoBehaviour {
        [SerializeField]
        Nav2Screen screen;
        public QualeniaLog Logger = QualeniaLogger.GetLog("tutorial");
        private static TutorialController _instance;

        public TutorialStepPopup tutorialStepPopupLayer1;
        public TutorialStepPopup tutorialStepPopupLayer2;
        public CameraManager cameraManager;

        public GameObject[] chapters;
        public GameObject[] hightlights;
        public TutorialUIManager[] uiManagers;
        public TutorialInput tutorialInput;
        public StandardInput standardInput;
        public SelectTargetForEffectInput selectTargetForEffectInput;
        public DeclareAttakersInput declareAttakersInput;
        public DeclareBlockersInput declareBlockersInput;
        public AssignDamageInput assignDamageInput;

        public GameObject[] destroyOnStart;

        TutorialStep[] _steps;
        /// <summary>
        /// -1 means no step has started yet; NextStep increments before starting, so the first
        /// start lands on index 0.
        /// </summary>
        private int _currentStepIdx = -1;
        /// <summary>
        /// Last non-null context passed to NextStepStartInput; CardsInputSet reads its effects
        /// queue and StopCurrentStep uses it to restore game flow.
        /// </summary>
        private GameContext _currentGameContext;
        private PhaseInfo _currentPhaseInfo;
        /// <summary>
        /// Found lazily by DeactivateAllUI and re-enabled in StartStep, so input stays blocked
        /// between queuing a step and starting it.
        /// </summary>
        private GameObject _eventSystem;
        /// <summary>
        /// Chapter number kept as text; NextChapter parses it and StartStep compares it with "2".
        /// </summary>
        private string _chapterId;

        /// <summary>
        /// Looks up the scene's controller on first use and caches it; later reads return the
        /// cached reference.
        /// </summary>
        public static TutorialController Instance {
            get {
                if (_instance == null) {
                    _instance = FindObjectOfType<TutorialController>();
                }
                return _instance;
            }
        }

        /// <summary>
        /// True while steps are loaded and the index has not run past the end; index -1, before any
        /// step starts, also counts as active.
        /// </summary>
        public bool IsActive {
            get {
                if (_steps != null && _steps.Length > 0 && _currentStepIdx < _steps.Length) {
                    return true;
                }
                return false;
            }
        }

        #region Public

        /// <summary>
        /// Instantiates the chapter prefab before destroying the listed objects; the steps arrive
        /// later, when a TutorialStepsManager's Start calls SetSteps and SetCurrentStep.
        /// </summary>
        public void Init(string chapter) {
            _chapterId = chapter;
            InitChapter(chapter);
            destroyOnStart.ToList().ForEach(go => Destroy(go));
        }

        public void SetSteps(TutorialStep[] steps) {
            _steps = steps;
        }

        public void SetCurrentStep(int num) {
            _currentStepIdx = num;
        }

        /// <summary>
        /// int.Parse requires a numeric chapter id and throws otherwise; chapter "1" starts chapter
        /// 2.
        /// </summary>
        public void NextChapter() {
            TutorialScreen.StartChapter(screen, int.Parse(_chapterId) + 1);
        }

        public void SetStartPhase(PhaseInfo phaseInfo) {
            Logger.Log("[NextStepStartPhase] (PhaseInfo) this._currentStepIdx = {0}", _currentStepIdx);


            _currentPhaseInfo = phaseInfo;
        }

        /// <summary>
        /// Decides whether an event may start the next step and, if so, queues NextStep; true tells
        /// the caller a step was started.
        /// </summary>
        public bool NextStepStartInput(GameContext gameContext, StepStartType checkStartType) {
            Logger.Log("[NextStepStartInput] (GameContext) this._currentStepIdx = {0}", _currentStepIdx);
            // With 5 steps and index 4, 4 + 1 >= 5, so nothing can start.
            if (_steps == null || _currentStepIdx + 1 >= _steps.Length) {
                return false;
            }
            // A null context keeps the previously stored one, which CardsInputSet and
            // StopCurrentStep still read.
            if (gameContext != null) {
                _currentGameContext = gameContext;
            }
            // Indexes one past the current step; after the last step there is none to start.
            var nextStep = _steps[_currentStepIdx + 1];
            // && binds tighter than ||, so the step starts at once if its start type is none, or
            // if this is a panel open or close event matching its start type; other events fall
            // through to the condition checks.
            if (nextStep.startType == StepStartType.none || (checkStartType == StepStartType.panelopen || checkStartType == StepStartType.panelclose) && nextStep.startType == checkStartType) {
                // At index -1 nothing is running yet, so there is no step to stop.
                if (_currentStepIdx != -1) { StopStep(_steps[_currentStepIdx]); }

                // Disabling the event system blocks input until StartStep turns it back on;
                // NextStep runs through the animation controller's queue instead of directly.
                DeactivateAllUI();
                Battleboard.Instance.cardSystem.animController.Add(new DelegateAnim(() => {
                    NextStep();
                }));

                return true;
            }
            else {
                // The conditions need game state, so calls without a context, such as card clicks
                // and panel events, cannot start a conditional step.
                if (gameContext == null) { return false; }
                // The current step is stopped before the conditions are tested, so its popup and
                // highlights close even when this call then returns false.
                if (_currentStepIdx != -1) { StopStep(_steps[_currentStepIdx]); }

                // While triggers resolve, the resolving player stands in for the initiative
                // player. The id becomes index 0 or 1 by comparison with Players[0]:
                // Players[0].PlayerId 7 and initiative id 9 give index 1.
                int initiativePlayer = gameContext.State.ResolvingTriggers ? gameContext.State.ResolvingPlayerId : gameContext.State.InitiativePlayer.PlayerId;
                int initiativePlayerIndex = gameContext.State.Players[0].PlayerId == initiativePlayer ? 0 : 1;
                int currentPlayerIndex = gameContext.State.Players[0].PlayerId == gameContext.State.CurrentPlayer.PlayerId ? 0 : 1;
                // A currentPlayer of -1 in the condition accepts either player; otherwise the
                // current player's index must match it.
                bool isCheckCurrentPlayer = nextStep.conditionOfStart.currentPlayer != -1 && nextStep.conditionOfStart.currentPlayer != currentPlayerIndex;
                if (isCheckCurrentPlayer) { return false; }
                // All three must hold: the same start type, the same initiative index, and the
                // initiative player's CardsPlayed equal to the step's cardsPlayed.
                if (checkStartType == nextStep.startType
                    && initiativePlayerIndex == nextStep.conditionOfStart.initiativePlayer
                    && gameContext.State.Players[initiativePlayerIndex].CardsPlayed == nextStep.conditionOfStart.cardsPlayed) {
                    Logger.Log("[NextStep] by condition");

                    DeactivateAllUI();
                    Battleboard.Instance.cardSystem.animController.Add(new DelegateAnim(() => {
                        NextStep();
                    }));

                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// An unused running step is stopped first. If StopCurrentStep reports restoreGameFlow, the
        /// index stays put, and the next step must come through NextStepStartInput.
        /// </summary>
        public void NextStep() {
            Logger.Log("[NextStep] this._currentStepIdx = {0}", _currentStepIdx);
            if (_currentStepIdx >= 0 && !_steps[_currentStepIdx].isUsed && StopCurrentStep()) {
                return;
            }

            _currentStepIdx++;
            StartStep(_steps[_currentStepIdx]);
        }

        /// <summary>
        /// Placed in the input filter as its validator. It runs the current step's validator on the
        /// submitted input. Success ends the step; failure shows the validator's help message when
        /// it has one.
        /// </summary>
        public bool ValidateInputApply(object data) {
            var validator = _steps[_currentStepIdx].gameObject.GetComponent<ITutorialInputValidator>();
            if (validator.Validate(data)) {
                StopCurrentStep();
                return true;
            }
            else {
                if (!string.IsNullOrEmpty(validator.HelpMessage)) {
                    BattleboardUIController.Instance.infoPopup.Show(string.Empty, validator.HelpMessage, "OK", null);
                }
                return false;
            }
        }

        /// <summary>
        /// An in-play card with usable powers opens the powers panel without involving the
        /// tutorial. Otherwise the actions panel opens only if a step starts. With no context
        /// passed, that happens only when the next step's start type is none.
        /// </summary>
        public void CardClick(GameObject o) {
            ViewCard card = Battleboard.Instance.GetViewCardByGameObject(o);
            var actionCard = card.ActionCard;
            BattleboardUIController.Instance.panels.cardPowersPanel.HideInstantly();
            if (actionCard != null && actionCard.Card != null) {
                if (actionCard.CanUsePowers && actionCard.Powers.Count > 0 && actionCard.Card.Location == CardLocation.InPlay) {
                    BattleboardUIController.Instance.panels.cardPowersPanel.SetAction(actionCard, "all");
                    BattleboardUIController.Instance.panels.cardPowersPanel.ShowInstantly();
                }
                else {
                    if (NextStepStartInput(null, StepStartType.cardclick)) {
                        BattleboardUIController.Instance.panels.cardActionsPanel.SetAction(actionCard, "all");
                        BattleboardUIController.Instance.panels.cardActionsPanel.ShowInstantly();
                    }
                }
            }
            else {
                if (NextStepStartInput(null, StepStartType.cardclick)) {
                    BattleboardUIController.Instance.panels.cardActionsPanel.SetPropertiesCard(card.Card);
                    BattleboardUIController.Instance.panels.cardActionsPanel.ShowInstantly();
                }
            }
        }

        /// <summary>
        /// An empty holder name refilters every holder of the current step; a given name limits the
        /// refilter to that holder.
        /// </summary>
        public void RefilterUIForCurrentStep(string uiHolderName = "") {
            if (_steps == null || _steps.Length == 0) {
                return;
            }
            FilterUInow(_steps[_currentStepIdx], uiHolderName);
        }

        #endregion

        #region Private

        /// <summary>
        /// A step without popup text starts nothing here: no popup, highlight, input mode, UI
        /// filter or camera move, and the event system is not re-enabled.
        /// </summary>
        private void StartStep(TutorialStep step) {
            if (string.IsNullOrEmpty(step.textForPopup)) {
                return;
            }
            // On the last step the normal button gives way to the done buttons; chapter "2" also
            // hides the next button.
            if (_currentStepIdx == _steps.Length - 1) {
                tutorialStepPopupLayer1.button.gameObject.SetActive(false);
                tutorialStepPopupLayer1.doneButtons.gameObject.SetActive(true);
                if (_chapterId == "2") {
                    tutorialStepPopupLayer1.nextButton.gameObject.SetActive(false);
                }
            }
            if (step.useLayer2Popup) {
                tutorialStepPopupLayer2.Show(step);
            }
            else {
                tutorialStepPopupLayer1.Show(step);
            }
            EnableHighlight(step);
            CardsInputSet(step);
            StartCoroutine(FilterUI(step));
            // Called by name after 0.1 seconds, so renaming UpdateCamera breaks this without a
            // compile error.
            Invoke("UpdateCamera", 0.1f);
            _eventSystem.SetActive(true);
            // Popup text "empty", in any case, still applies the rest of the step but closes both
            // popups straight away.
            if (step.textForPopup.ToLowerInvariant() == "empty") {
                tutorialStepPopupLayer1.Close();
                tutorialStepPopupLayer2.Close();
            }
        }

        /// <summary>
        /// cameraPoint holds "enter+exit" point names: "A+B" moves the camera to A here and to B in
        /// ResetCamera. An empty value uses the Default point.
        /// </summary>
        private void UpdateCamera() {
            if (!string.IsNullOrEmpty(_steps[_currentStepIdx].cameraPoint)) {
                string[] points = _steps[_currentStepIdx].cameraPoint.Split('+');
                cameraManager.SetToPoint(points[0]);
            }
            else {
                cameraManager.SetToPoint("Default");
            }
        }

        /// <summary>
        /// Only a part after '+' moves the camera when a step stops; "A" alone leaves it where it
        /// is.
        /// </summary>
        private void ResetCamera() {
            if ((_currentStepIdx >= 0) && !string.IsNullOrEmpty(_steps[_currentStepIdx].cameraPoint)) {
                string[] points = _steps[_currentStepIdx].cameraPoint.Split('+');
                if (points.Length > 1) {
                    cameraManager.SetToPoint(points[1]);
                }
            }
        }

        /// <summary>
        /// Marks the step used, stops it and schedules its button action. It returns
        /// restoreGameFlow so that NextStep knows not to advance.
        /// </summary>
        private bool StopCurrentStep() {
            _steps[_currentStepIdx].isUsed = true;
            StopStep(_steps[_currentStepIdx]);
            if (!string.IsNullOrEmpty(_steps[_currentStepIdx].buttonClickAction)) {
                StartCoroutine(DoButtonClickAction(_steps[_currentStepIdx].buttonClickAction));
            }
            if (_steps[_currentStepIdx].restoreGameFlow) {
                // With no stored context the input mode is not reapplied, but true is still
                // returned.
                if (_currentGameContext != null) {
                    (Battleboard.Instance.GameController as TutorialGameController).ReHandleInputMode(_currentGameContext);
                }
                return true;
            }
            return false;
        }

        private void StopStep(TutorialStep step) {
            Logger.Log("[StopStep] {0}", step.textForPopup);
            ResetCamera();
            tutorialStepPopupLayer1.Close();
            tutorialStepPopupLayer2.Close();
            DisableHighlights();
            ResetCardsHighlight();
        }

        /// <summary>
        /// Waits for the end of the frame, then looks up a public method of this class by name and
        /// invokes it with no arguments. The named method must therefore be public and
        /// parameterless, such as NextChapter or SkipMulligan.
        /// </summary>
        IEnumerator DoButtonClickAction(string actionName) {
            yield return new WaitForEndOfFrame();
            Logger.Log("[DoButtonClickAction] actionName = {0}", actionName);
            var thisType = this.GetType();
            var actionMethod = thisType.GetMethod(actionName);
            actionMethod.Invoke(this, null);
        }

        /// <summary>
        /// Chapter "3" becomes "chapter3steps", which is matched case-insensitively against the
        /// prefab names; a miss only logs a warning.
        /// </summary>
        private void InitChapter(string chapter) {
            chapter = ("chapter" + chapter).ToLowerInvariant() + "steps";
            GameObject prefab = null;
            for (int i = 0; i < chapters.Length; i++) {
                if (chapters[i].name.ToLowerInvariant() == chapter) {
                    prefab = chapters[i];
                    break;
                }
            }
            if (prefab == null) {
                Logger.LogWarning("[InitChapter] cannot find chapter '{0}'", chapter);
                return;
            }
            var go = Instantiate(prefab);
            go.SetActive(true);
        }

        /// <summary>
        /// The list is comma-separated and lowercased but not trimmed, so "a, b" looks for " b".
        /// Every highlight whose name matches is enabled; a name with no match only logs a warning.
        /// </summary>
        private void EnableHighlight(TutorialStep step) {
            if (string.IsNullOrEmpty(step.highlightObject)) {
                return;
            }
            string[] objects = step.highlightObject.ToLowerInvariant().Split(',');
            for (int i = 0; i < objects.Length; i++) {
                bool founded = false;
                for (int j = 0; j < hightlights.Length; j++) {
                    if (hightlights[j].name.ToLowerInvariant() == objects[i]) {
                        hightlights[j].SetActive(true);
                        founded = true;
                    }
                }
                if (!founded) {
                    Logger.LogWarning("[EnableHightlight] cannot find '{0}' in hightlights", objects[i]);
                }
            }
        }

        private void DisableHighlights() {
            for (int i = 0; i < hightlights.Length; i++) {
                hightlights[i].SetActive(false);
            }
        }

        /// <summary>
        /// A blank highlightCard leaves the current input mode unchanged. Otherwise the named cards
        /// and highlightCardAssigment form the filter. A validator on the step makes the filter
        /// carry ValidateInputApply.
        /// </summary>
        private void CardsInputSet(TutorialStep step) {
            if (string.IsNullOrEmpty(step.highlightCard.Trim())) {
                return;
            }
            var allowedCards = new List<string>(step.highlightCard.Split(','));
            var validator = step.gameObject.GetComponent<ITutorialInputValidator>();
            var filter = new InputFilter();
            filter.AllowedCards = allowedCards;
            filter.AllowedAssigment = step.highlightCardAssigment;
            if (validator == null) {
                filter.InputFilterValidator = null;
            }
            else {
                filter.InputFilterValidator = new InputFilterValidatorDelegate(ValidateInputApply);
            }
            // The step's inputName picks the input mode the card system switches to; every mode
            // receives the same filter.
            if (step.inputName == StepInputMode.TutorialInput) {
                Battleboard.Instance.cardSystem.SetInputMode(
                    () => tutorialInput.Initialize(
                        Battleboard.Instance.cardSystem,
                        filter
                    ), "TutorialInput"
                );
            }
            else if (step.inputName == StepInputMode.StandardInput) {
                Battleboard.Instance.cardSystem.SetInputMode(
                    () => standardInput.Initialize(
                        Battleboard.Instance.cardSystem,
                        filter
                    ), "StandardInput"
                );
            }
            else if (step.inputName == StepInputMode.SelectTargetForEffectInput) {
                // Reads the first queued effect from the stored context, so an earlier
                // NextStepStartInput call must have supplied one. Both callbacks resolve that
                // effect; the second one passes an empty target list.
                var eTarget = _currentGameContext.State.EffectsQueue[0] as TargetedEffectInfo;
                Battleboard.Instance.cardSystem.SetInputMode(
                    () => selectTargetForEffectInput.Initialize(
                        Battleboard.Instance.cardSystem,
                        eTarget,
                        new GameObject[] { },
                        (selectedTargets) => {
                            Battleboard.Instance.ExecuteMove(new ResolveTargetedEffectMove(eTarget.Id, selectedTargets.ToList()));
                        },
                        () => {
                            Battleboard.Instance.ExecuteMove(new ResolveTargetedEffectMove(eTarget.Id, new List<EffectTarget>()));
                        },
                        null,
                        filter
                    ), "SelectTargetForEffectInput"
                );
            }
            else if (step.inputName == StepInputMode.AssignDamageInput) {
                // unstack cards that could have been stacked previously
                CardsStacker.Instance.UnStackInScroller(new List<QualeniaBaseScroller> { Battleboard.Instance.cardSystem.GetScroller("Player.Combat"), Battleboard.Instance.cardSystem.GetScroller("Opp.Combat") }, false);

                // Also takes the first queued effect from the stored context; the chosen
                // assignments go out as one resolve move.
                var eAssignDamage = _currentGameContext.State.EffectsQueue[0] as AssignDamageEffectInfo;
                Battleboard.Instance.cardSystem.SetInputMode(
                    () => Instance.assignDamageInput.Initialize(
                        Battleboard.Instance.cardSystem,
                        eAssignDamage,
                        new AssignDamageState(),
                        (assigmentList) => {
                            Battleboard.Instance.ExecuteMove(new ResolveAssignDamageEffectMove(eAssignDamage.Id, assigmentList.ToList()));
                        },
                        null,
                        filter
                    ), "AssignDamageInputTutorial"
                );
            }
            else if (step.inputName == StepInputMode.RefreshAssignDamageInput) {
                // Keeps the current assign-damage input and only swaps in the new filter;
                // ResetCardsHighlight leaves that input in place for this case.
                Instance.assignDamageInput.Refresh(filter);
            }
        }

        /// <summary>
        /// When the next step only refreshes the assign-damage input, the current input is kept so
        /// it can be refreshed. Otherwise input switches to TutorialInput with an allowed list
        /// holding only "none".
        /// </summary>
        private void ResetCardsHighlight() {
            // hack cardsystem
            if (_steps.Length > (_currentStepIdx + 1)) {
                var nextStep = _steps[_currentStepIdx + 1];
                if (nextStep.inputName == StepInputMode.RefreshAssignDamageInput) {
                    return;
                }
            }

            var filter = new InputFilter();
            filter.AllowedCards = new List<string>() { "none" };
            filter.AllowedAssigment = string.Empty;
            filter.InputFilterValidator = null;
            Battleboard.Instance.cardSystem.SetInputMode(
                () => tutorialInput.Initialize(
                    Battleboard.Instance.cardSystem,
                    filter
                ), "TutorialInput"
            );
        }

        /// <summary>
        /// Steps with no filters are skipped; otherwise the filters are applied at the end of the
        /// frame.
        /// </summary>
        private IEnumerator FilterUI(TutorialStep step) {
            if (step.uiFilter.Length == 0) {
                yield break;
            }
            yield return new WaitForEndOfFrame();
            FilterUInow(step);
        }

        /// <summary>
        /// Holders are matched by exact GameObject name, unlike the case-insensitive lookups
        /// elsewhere. A missing holder logs an error, and the remaining filters still apply.
        /// </summary>
        private void FilterUInow(TutorialStep step, string uiHolderName = "") {
            for (int i = 0; i < step.uiFilter.Length; i++) {
                if (!string.IsNullOrEmpty(uiHolderName)) {
                    if (uiHolderName != step.uiFilter[i].holderName) {
                        continue;
                    }
                }
                var uiManager = Array.Find(uiManagers, m => m.gameObject.name == step.uiFilter[i].holderName);
                if (uiManager == null) {
                    Logger.LogError("[FilterUI] cannot find UIManager by holderName '" + step.uiFilter[i].holderName + "' in step " + step.gameObject.name);
                    continue;
                }
                uiManager.Apply(step.uiFilter[i]);
                // The element filter is applied first; then the holder itself is shown or hidden
                // per holderEnabled.
                uiManager.gameObject.SetActive(step.uiFilter[i].holderEnabled);
            }
        }

        private void DeactivateAllUI() {
            if (_eventSystem == null) {
                _eventSystem = GameObject.Find("EventSystem");
            }
            _eventSystem.SetActive(false);
        }

        /// <summary>
        /// Builds the same filter as CardsInputSet from the current step, then handles the dragged
        /// card. Attack is checked before block. The first selected card is moved and pushes the
        /// declare input mode; later cards are added to the mode already pushed.
        /// </summary>
        public void DragAndDropInCombatCard(GameObject cardObject) {
            Logger.Log("[DragAndDropInCombatCard] cardObject = " + cardObject);
            var step = _steps[_currentStepIdx];
            var allowedCards = new List<string>(step.highlightCard.Split(','));
            var validator = step.gameObject.GetComponent<ITutorialInputValidator>();
            var filter = new InputFilter();
            filter.AllowedCards = allowedCards;
            filter.AllowedAssigment = step.highlightCardAssigment;
            if (validator == null) {
                filter.InputFilterValidator = null;
            }
            else {
                filter.InputFilterValidator = new InputFilterValidatorDelegate(ValidateInputApply);
            }
            // The tutorial's own declare inputs replace the battleboard's before either is used
            // below.
            Battleboard.Instance.inputModes.declareAttakersInput = declareAttakersInput;
            Battleboard.Instance.inputModes.declareBlockersInput = declareBlockersInput;
            var vc = Battleboard.Instance.GetViewCardByGameObject(cardObject);
            if (vc != null) {
                if (vc.ActionCard.CanAttack) {
                    if (declareAttakersInput._selectedCardsCount == 0) {
                        BattleboardUIController.Instance.InputStatus = false;
                        var card = Battleboard.Instance.GetViewCard(vc.Card);
                        CardsStacker.Instance.UnStackIfPossible(card.gameObject, false);
                        Battleboard.Instance.MoveCards(new CardData[]{ vc.Card }, MoveCardReason.Attack);
                        Battleboard.Instance.cardSystem.PushInputMode(
                            () => declareAttakersInput.Initialize(
                                Battleboard.Instance.cardSystem,
                                new CardData[] { vc.Card },
                                filter
                            ), "DeclareAttakersInput"
                        );
                    }
                    else {
                        declareAttakersInput.DeclareCardAttack(vc.Card);
                    }
                }
                else if (vc.ActionCard.CanBlock) {
                    if (declareBlockersInput._selectedCardsCount == 0) {
                        BattleboardUIController.Instance.InputStatus = false;
                        var card = Battleboard.Instance.GetViewCard(vc.Card);
                        CardsStacker.Instance.UnStackIfPossible(card.gameObject, false);
                        Battleboard.Instance.MoveCards(new CardData[]{ vc.Card }, MoveCardReason.Block);
                        Battleboard.Instance.cardSystem.PushInputMode(
                            () => declareBlockersInput.Initialize(
                                Battleboard.Instance.cardSystem,
                                new CardData[] { vc.Card },
                                filter
                            ), "DeclareBlockersInput"
                        );
                    }
                    else {
                        declareBlockersInput.DeclareCardBlock(vc.Card);
                    }
                }
                else {
                    Logger.LogWarning("[DragAndDropInCombatCard] not allowed drag&drop");
                }
            }
            else {
                Logger.LogWarning("[DragAndDropInCombatCard] no ViewCard on '" + cardObject + "' object");
            }
        }

        /// <summary>
        /// OnClick -> Skip Mulligan
        /// </summary>
        public void SkipMulligan() {
            Battleboard.Instance.inputModes.selectTargetForEffectInput.SendMessage("SelectionIsDone", false);
        }

        public void CloseActionsPanel() {
            BattleboardUIController.Instance.cardPropertyInfoPopup.HideInstantly();
            BattleboardUIController.Instance.panels.cardActionsPanel.HideInstantly();
        }

        /// <summary>
        /// A panel-open event can only start a next step whose start type is none or panelopen.
        /// </summary>
        public void PassPanelsAreOpen() {
            NextStepStartInput(null, StepStartType.panelopen);
        }

        #endregion
    }
}

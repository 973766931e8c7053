/*
 * Drives the draft board scene. The static entry points push the DraftBoard2 level and, once it
 * loads, find this controller and start either a local AI draft or an online one; the online path
 * rebuilds the board from earlier moves. Each frame, Update polls the RTNet2 connection: a status
 * restarts the timer, and a payload move is applied to the immutable DraftUiGameState, animated
 * and turned into the next input mode, while an end move hands the game id to the stored end
 * action. The player's picks come back through SubmitMove, which applies each move locally before
 * sending it.
 */
using com.belvaro;
using epicgameserver.Models;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using qualenia.cardsystem;
using qualenia.rtnet2;

namespace epic.darkdraft {
    public class DraftViewController : MonoBehaviour {
        [SerializeField]
        private InputModeBehaviour inputModes;

        [SerializeField]
        private DraftCardController cardController;

        [SerializeField]
        private DraftNetController netController;

        [SerializeField]
        private Nav2Screen screen;

        [Header("Controls")]
        [SerializeField]
        private Button passedButton;
        [SerializeField]
        private Button burnedButton;
        [SerializeField]
        private Button draftedButton;
        [SerializeField]
        private DraftTimer timer;
        [SerializeField]
        private GameObject standardUiInputs;
        [SerializeField]
        private GameObject baseUiElements;
        [SerializeField]
        private TextMeshProUGUI roundText;
        [SerializeField]
        private TextMeshProUGUI draftedCountText;
        [SerializeField]
        private TextMeshProUGUI oppNameText;
        [SerializeField]
        private Button nextGameButton;
        [SerializeField]
        private Button backButton;

        [Header("Input Modes")]
        [SerializeField]
        private DraftStandardInputView standardInputView;
        [SerializeField]
        private DraftZoomCardView zoomView;
        [SerializeField]
        private DraftCardListView cardListView;
        [SerializeField]
        private WwwCallInputView wwwCallView;
        [SerializeField]
        private InfoPopupInputView infoPopupView;

        [Header("Www Calls")]
        [SerializeField]
        private WwwCall concedeCall;

        [Header("Debugger")]
        [SerializeField]
        private DraftEvalInfoForPlayerHand aiDebuggerPrefab;
        private DraftEvalInfoForPlayerHand debuggerInstance;

        /// <summary>
        /// Set by StartAi or StartOnline, one of which must run before Update reads it.
        /// </summary>
        private RTNet2<DraftReceiveData, DarkDraftMoveData, float> net;
        /// <summary>
        /// Replaced rather than mutated: each move assigns the snapshot that Execute returns.
        /// </summary>
        private DraftUiGameState gameState = new DraftUiGameState();

        /// <summary>
        /// Defaults to an empty mode; only asynchronous online drafts replace it with one that
        /// shows the next-game button.
        /// </summary>
        IQualeniaInputMode mNextButtonInput = InputModes.Create("NoNextButton", () => { });
        /// <summary>
        /// Called when an end move arrives; StartAi and StartOnline each replace this no-op.
        /// </summary>
        private Action<string, Scene> mEndAction = (gameId, sc) => { };
        private Action<string> debugEval;

        public static void StartAi(Nav2Screen screen, Action<string[], string[]> onEnd) {
            screen.NavManager.PushLevel(
                "DraftBoard2",
                s => {
                    var v = FindObjectOfType<DraftViewController>();
                    v.StartAi(onEnd);
                },
                true);
        }

        public static void StartOnline(
            Nav2Screen screen,
            int draftId,
            string oppName,
            bool isRealtime,
            float timeoutTime,
            Action<Scene> next,
            Action<string, Scene> draftEnded,
            IEnumerable<DarkDraftMoveData> moves) {

            screen.NavManager.PushLevel(
               "DraftBoard2",
               s => {
                   var v = FindObjectOfType<DraftViewController>();
                   v.StartOnline(draftId, oppName, isRealtime, timeoutTime, next, draftEnded, moves);
               },
               true);
        }

        /// <summary>
        /// Wraps a DraftLocalGame: its Net serves as the connection, and at the end both players'
        /// decks go to onEnd, with the game id and scene ignored.
        /// </summary>
        void StartAi(Action<string[], string[]> onEnd) {
            ResetUi();

            oppNameText.text = "AI";

            var localGame = new DraftLocalGame();
            net = localGame.Net;

            // The AI debugger is created only in dev builds with a prefab set, and it reads the
            // current player cards each time it asks.
            if (PlatformSpecificObject.IsDevBuild && aiDebuggerPrefab != null) {
                debuggerInstance = Instantiate(aiDebuggerPrefab);
                debuggerInstance.Init(
                    () => cardController.PlayerCards
                                    .Select(pcard => pcard.gameObject).ToList(),
                    localGame);
            }

            mEndAction = (gameid, sc) => {
                onEnd(localGame.GameState.Player1.Deck.ToArray(), localGame.GameState.Player2.Deck.ToArray());
            };

            debugEval = cmd => localGame.DebugEvalAi(cmd);
        }

        /// <summary>
        /// Forwards to the local game's evaluator; debugEval is set only by StartAi.
        /// </summary>
        public void DebugEvalAi(string cmd) {
            debugEval(cmd);
        }

        void StartOnline(
            int draftId,
            string oppName,
            bool isRealtime,
            float timeoutTime,
            Action<Scene> next,
            Action<string, Scene> draftEnded,
            IEnumerable<DarkDraftMoveData> moves) {

            // In asynchronous drafts the next-game button appears only while the net has nothing
            // left to send, checked every frame while this mode is active. Leaving the mode stops
            // the polling and hides the button.
            if (!isRealtime) {

                IDisposable upd = null;
                mNextButtonInput = InputModes.Create(
                    "NextButtonAsync",
                    () => {
                        upd = this.EveryUpdate(() => {
                            // every update of drafting, we're going to see
                            // if we've sent all of our stuff.
                            nextGameButton.gameObject.SetActive(net.SendQueueLength == 0);
                        });
                    },
                    null,
                    () => {
                        upd.Dispose();
                        nextGameButton.gameObject.SetActive(false);
                    }
                );
            }

            if (isRealtime) {
                // Back button should give a warning
                backButton.onClick.SetPersistentListenerState(0, UnityEventCallState.Off);

                Action<string> errorHandle = err => {
                    inputModes.Push(
                        infoPopupView.GetInputMode(
                            $"Failed sending concede request\nError: {err}",
                            inputModes.Pop,
                            "Ok"));
                };

                // Closes the prompt, posts the draft id to the concede call and shows a progress
                // mode; errorHandle reports any failure in a popup whose Ok pops it.
                var concedeAction = new Action(() => {
                    inputModes.Pop();
                    var form = new WWWForm();
                    form.AddField("draftid", draftId);
                    var www = new WwwRun(concedeCall.Generate(form.data));
                    inputModes.Push(
                        wwwCallView.GetInputMode(
                            $"Sending concede request...",
                            concedeCall,
                            www,
                            jo => { },
                            screen.PopScreen,
                            errorHandle));
                });

                backButton.onClick.AddListener(() => {
                    inputModes.Push(
                        infoPopupView.GetInputMode(
                            $"Leaving the draft will cause you to forfeit this match. Are you sure?",
                            concedeAction,
                            "Yes, Concede",
                            inputModes.Pop,
                            "No, Go Back"));
                });
            }

            FlexEvents.SetAction(
                nextGameButton.onClick,
                () => next(gameObject.scene));

            mEndAction = draftEnded;

            // moves must contain at least one move that IsRecieve5 accepts, or Last throws. Moves
            // before the last such receive are applied to the state without animation and used to
            // size the decks, and from that receive on each move is replayed with animation.
            var lastReceive = moves.Last(DarkDraftLogic.IsRecieve5);

            var earlyReceives = moves.TakeWhile(m => m != lastReceive).ToArray();

            foreach (var m in earlyReceives) { // Go through all data before inputs
                gameState = gameState.Execute(m);
            }

            cardController.CreateDecks(gameState.DraftedCards.Count);

            oppNameText.text = oppName;

            ResetUi();

            var rest = moves.SkipWhile(m => m != lastReceive).ToArray();

            foreach (var m in rest) {
                ReplayMove(m);
            }

            // Inputs follow the very last move: a receive opens card selection, and a send shows
            // the waiting layout.
            SetupInputs(moves.Last());

            // The net is given the move count plus one, and 5 for realtime drafts or 20 otherwise.
            net = netController.CreateNet(draftId, isRealtime ? 5f : 20f, moves.Count() + 1);
            // timeoutTime is on the Time.time clock, so subtracting the current time gives the
            // seconds remaining.
            timer.StartTimer(timeoutTime - Time.time);
        }

        void ShowCardList(IEnumerable<string> cards, string title) {
            inputModes.Push(
                cardListView.Show(cards, title));
        }

        /// <summary>
        /// The three list buttons read gameState when clicked, so they show the latest snapshot.
        /// The screen's default start launches an AI draft with no end callback.
        /// </summary>
        void Start() {
            FlexEvents.SetAction(
                passedButton.onClick,
                () => { ShowCardList(gameState.PassedCards, "Passed cards"); });

            FlexEvents.SetAction(
                burnedButton.onClick,
                () => { ShowCardList(gameState.BurnedCards, "Burned cards"); });

            FlexEvents.SetAction(
                draftedButton.onClick,
                () => { ShowCardList(gameState.DraftedCards, "Drafted cards"); });

            screen.DefaultStartEvent.AddListener(() => { StartAi(null); });
        }

        void ResetUi() {
            roundText.text = gameState.Round.ToString();
            draftedCountText.text = gameState.DraftedCards.Count.ToString();
        }

        /// <summary>
        /// The state is updated at once, while the counters are refreshed by an action queued after
        /// the card animation, so the numbers change when the animation ends. In dev AI drafts the
        /// debugger then regenerates its info.
        /// </summary>
        void ReplayMove(DarkDraftMoveData move) {
            gameState = gameState.Execute(move);
            var anim1 = cardController.Animate(move);
            var anim2 = Animations.Action(ResetUi);
            var anim = Animations.Sequential(anim1, anim2);
            Animate(anim);

            if (debuggerInstance != null) {
                inputModes.AnimController.Add(
                    Animations.Action(() => debuggerInstance.GenerateDebugInfos()));
            }
        }

        /// <summary>
        /// Applies the pick locally before sending it, then sets the inputs for a send, which shows
        /// the waiting layout until Update receives the next move.
        /// </summary>
        public void SubmitMove(DraftViewCard[] cards) {
            var move = new DarkDraftMoveData(
                DarkDraftMoveType.send,
                cards.Select(c => c.CardId).ToArray());

            ReplayMove(move);

            net.Send(move);
            SetupInputs(move);
        }

        public void Animate(IQualeniaAnim anim) {
            inputModes.Push(
                cardController.NullInput(new[] { baseUiElements }));
            inputModes.AnimController.Add(anim);
            inputModes.Pop();
        }

        void SetupInputs(DarkDraftMoveData move) {
            IQualeniaInputMode mi;
            if (move.MoveType == DarkDraftMoveType.receive) {
                // A receive maps its card count to a pick count, and a count with no mapping
                // throws.
                mi = DarkDraftLogic.GetSelectCardsCount(move.Cards.Length)
                    .Match(
                        numSelect => standardInputView.GetInputMode(numSelect, SubmitMove),
                        () => { throw new System.Exception($"Invalid card count {move.Cards.Length}"); });
            }
            else {
                mi = InputModes.Sequence(
                // we have to allow the animations to play
                // so we need a way to restart if we're animating
                // when new input arrives. 
                //
                // This is in the order because sequences of inputs are based on
                // inputs ending, not animations ending. In this case, we don't
                // actually want to execute anything, we just want to wait 
                // individaully.
                    mNextButtonInput,
                    InputModes.Create("ShowUi", () => { }, new[] { standardUiInputs }),
                    cardController.NullInput(new[] { baseUiElements })
                );
            }
            // Reset replaces the whole input stack with the chosen mode.
            inputModes.Reset(mi);
        }

        /// <summary>
        /// A network failure shows a popup whose OK pops the whole screen, and it logs the message
        /// and the stack trace.
        /// </summary>
        void HandleNetException(Exception ex) {
            var mi = infoPopupView.GetInputMode(
                "Fatal network error!",
                screen.PopScreen,
                "OK");
            inputModes.Push(mi);
            QualeniaLogger.LogError(ex.Message);
            QualeniaLogger.LogError(ex.StackTrace);
        }

        public void Update() {
            // Polled every frame; each part of the result is handled by its own Match call, in the
            // order status, payload, exception.
            var upd = net.Receive();

            upd.MatchStatus(
                timeLeft => {
                    timer.StartTimer(timeLeft);
                });

            upd.MatchPayload(
                p => {
                    // An end move carries the game id for the end action, and a missing id is
                    // treated as a network error. Any other move is replayed and produces the next
                    // inputs.
                    if (DarkDraftLogic.IsEndMove(p.Move)) {
                        p.GameId.MatchAction(
                            id => mEndAction(id, gameObject.scene),
                            () => HandleNetException(new Exception("No GameId for ended game")));
                    }
                    else {
                        ReplayMove(p.Move);
                        SetupInputs(p.Move);
                    }
                });

            upd.MatchException(HandleNetException);
        }

        public void OnDestroy() {
            net.Dispose();
        }
    }

}

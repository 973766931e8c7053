/*
 * Runs AI-versus-player games with a scripted AI and can rebuild a game by replaying its saved
 * moves. Replay runs the older moves as a background task, then attaches views and plays the
 * remaining moves one by one, waiting for each to finish. RunAi chooses a move in a background
 * task and leaves it in the shared aiMove field, and the coroutine that started the task executes
 * it afterwards. The AI tries block or attack logic first. If neither gives a move, it simulates a
 * power play and a card play and scores the resulting states with EvaluateState. Any failure
 * during replay shows a popup that resets the encounter through the StartGameBase object passed to
 * ReplayEvents.
 */
using Infrastructure;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using CielaSpike;
using com.belvaro;
using UnityEngine;
using Qualenia.Object;

namespace EpicServerCore
{
    public class AiScriptedGameController : GameController
    {
        public AiScriptedGameController() { }

        public override void StartGame()
        {
            log.Log("Start game");
            // A restored game keeps the context it was restored with, so only a new game has its
            // start applied here.
            if (!isRestored) context = context.StartGame();
            PhaseDescription.InitPhasesDescriptions(context.State.Config.XmlLoader);
            gameLogger.LogItem("Game started", true);
            gameLogger.LogItem(string.Format("Start of {0}'s turn", this.context.State.CurrentPlayer.Name), true);
            this.OnGameStarted();
        }

        //debug AI
        public void SetAIDebugInput(GameContext gameContext, Action onDone)
        {
            // Cleared first so a targeted effect left from an earlier debug step is not shown for
            // a card-input step.
            Battleboard.Instance.debugTargetedEffectInfo = null;
            var input = gameContext.GetInput();
            if (input is GameContextCardInput)
            {
                foreach (var ac in ((GameContextCardInput)input).Actions)
                {
                    Debug.LogWarning("[SetAIDebugInput] ac = " + ac);
                }

                // Both steps go through the animation controller, so the action list is updated
                // and the debug input mode is pushed only after earlier queued animations.
                Battleboard.Instance.cardSystem.animController.Add(new DelegateAnim(() =>
                {
                    Battleboard.Instance.UpdateCardsActions(((GameContextCardInput) input).Actions);
                }, "Set AI Action Cards delegate"));

                Battleboard.Instance.cardSystem.animController.Add(new DelegateAnim(() =>
                {
                    Battleboard.Instance.cardSystem.PushInputMode(() => Battleboard.Instance.inputModes.aiDebugInputMode.Initialize(Battleboard.Instance.cardSystem, onDone), "AIDebugInput");
                }, "Set AI Debug Input Mode delegate"));
            }
            else if (input is GameContextEffectInput)
            {
                // Only the first queued effect is inspected, so an effect input is expected to
                // carry at least one effect.
                var ei = ((GameContextEffectInput)input).EffectQueue[0];
                if (ei is TargetedEffectInfo)
                {
                    Battleboard.Instance.debugTargetedEffectInfo = (TargetedEffectInfo)ei;

                    foreach (var et in ((TargetedEffectInfo)ei).Targets)
                    {
                        Debug.LogWarning("[SetAIDebugInput] et = " + et);
                    }

                    Battleboard.Instance.cardSystem.animController.Add(new DelegateAnim(() =>
                    {
                        Battleboard.Instance.cardSystem.PushInputMode(() => Battleboard.Instance.inputModes.aiDebugInputMode.Initialize(Battleboard.Instance.cardSystem, onDone, ei as TargetedEffectInfo), "AIDebugInput");
                    }, "Set AI Debug Input Mode delegate"));
                }
                else
                {
                    // Inputs that have no debug view continue straight away through onDone, so the
                    // debug loop does not stall.
                    onDone.Invoke();
                    return;
                }
            }
            else
            {
                onDone.Invoke();
                return;
            }
        }

        public void ReplayEvents(List<GameMove> moves, IView view, StartGameBase startGameObject)
        {
            // This is the only place the object used by ResetEncounter is stored, and
            // OnAbnormalSituation is reached only from the replay coroutines, so the reset popup
            // always has it.
            _startGameObject = startGameObject;
            StartCoroutine(ReplayEventsIE(moves, view));
        }

        GameMove _concMove;
        StartGameBase _startGameObject;
        public bool isRestored;

        /// <summary>
        /// Replays moves 0 through startReplayIdx inclusive with no views registered. A start index
        /// of 0 replays nothing, because every move then goes through the live loop in
        /// ReplayEventsIE.
        /// </summary>
        private IEnumerator ReplayAsync(int startReplayIdx, List<GameMove> moves)
        {
            _concMove = null;
            QualeniaLogger.LogWarning("[ReplayEventsIE] 1 | moves.Count = " + moves.Count);
            if (startReplayIdx > 0)
            {
                for(var i = 0; i <= startReplayIdx; i++)
                {
                    // A concede found here stops the replay at that point and is kept in
                    // _concMove, so ReplayEventsIE can execute it after the views are attached.
                    if (moves[i].GetType() == typeof(ConcedeMove))
                    {
                        _concMove = moves[i];
                        yield break;
                    }
                    ExecuteMoveReplay(moves[i]);
                    // ExecuteMoveReplay reports errors through moveExecutionException rather than
                    // by throwing, so the string is checked after every move.
                    if (!String.IsNullOrEmpty(moveExecutionException))
                    {
                        OnAbnormalSituation();
                        yield break;
                    }
                }
            }
        }

        private IEnumerator ReplayEventsIE(List<GameMove> moves, IView view)
        {
            ReplayMode = true;
            QualeniaLogger.LogWarning("[ReplayEventsIE] | moves = " + moves.Count);

            // The second-last pass marks where the replay switches from the silent background run
            // to live execution. For example, passes at indices 3, 8 and 12 give startReplayIdx 8,
            // so moves 0 to 8 run silently and moves 9 onward run live. With fewer than two
            // passes, every move runs live.
            var passMovesIdxs = new List<int>();
            for (var i = 0; i < moves.Count; i++)
            {
                if (moves[i].GetType() == typeof(PassMove))
                {
                    passMovesIdxs.Add(i);
                }
            }
            int startReplayIdx = 0;
            if (passMovesIdxs.Count > 1)
            {
                startReplayIdx = passMovesIdxs[passMovesIdxs.Count - 2];
            }
            
            Task task;
            // A failure thrown inside the task shows up only as TaskState.Error, which is checked
            // once the task has finished.
            this.StartCoroutineAsync(ReplayAsync(startReplayIdx, moves), out task);
            yield return StartCoroutine(task.Wait());

            if (task.State == TaskState.Error)
            {
                Debug.Log("[ExecuteMoveAsync] Message: " + task.Exception.Message);
                Debug.LogException(task.Exception);
                OnAbnormalSituation();
                yield break;
            }

            // The first player gets the supplied view and the second a NullView, and this is done
            // only after the silent replay, so the silent moves reach no real view.
            RegisterView(State.Players[0], view);
            RegisterView(State.Players[1], new NullView());
            if (_concMove != null)
            {
                try
                {
                    ExecuteMove(_concMove);
                }
                catch (Exception ex)
                {
                    log.LogException(ex);
                    OnAbnormalSituation();
                    yield break;
                }
            }
            // The UI is built by hand only when the silent replay or a restore has skipped the
            // normal start flow.
            if (startReplayIdx > 0 || this.isRestored)
            {
                InitUI();
            }

            QualeniaLogger.LogWarning("[ReplayEventsIE] 3 | startReplayIdx = " + startReplayIdx);
            // Turns a start of 0 into -1 so the loop below begins at move 0. Otherwise it resumes
            // right after the last silently replayed move, and this happens even when a concede
            // was executed above.
            if (startReplayIdx == 0) startReplayIdx = -1;
            for (var i = startReplayIdx + 1; i < moves.Count; i++)
            {
                ExecuteMove(moves[i]);
                // Waits at least one frame per move and keeps waiting while ExecutingMove is set,
                // so moves never overlap.
                do
                {
                    yield return new WaitForEndOfFrame();
                } while (ExecutingMove);
                if (!String.IsNullOrEmpty(moveExecutionException))
                {
                    OnAbnormalSituation();
                    yield break;
                }
            }

            ReplayMode = false;
            // An empty move list means nothing has started the game yet, so the normal start runs;
            // otherwise the game goes on from the replayed state.
            if (!moves.Any()) FinishStartGame();
            else
                HandleInputMode(context);
        }

        private void InitUI()
        {
            log.LogWarning("[InitUI]");
            var human = context.State.Players[0];
            var ai = context.State.Players[1];
            // Sends the player data of both sides to the views in one InitUiAction, then runs it
            // at once so the UI is built before any live move.
            context = context.AddAction(new InitUiAction(context.State.GetPlayerData(human.PlayerId, true), context.State.GetPlayerData(ai.PlayerId, true)));
            context = ExecuteActions(context); //Execute InitUiAction
        }

        private void OnAbnormalSituation()
        {
            log.LogWarning("[OnAbnormalSituation]" + moveExecutionException);

            // Removes the envBlankOut overlay so the error popup can be seen and used.
            UnityEngine.Object.Destroy(Battleboard.Instance.envBlankOut.gameObject);
            BattleboardUIController.Instance.infoPopup.Show(string.Empty,
                "Oops! Something wrong with this game. Reset is required.", "Reset this game", ResetEncounter, null, null);
        }

        private void ResetEncounter()
        {
            _startGameObject.ResetGameState();
            BattleboardUIController.Instance.BackClick();
        }

        public void RunAi(GameContext gameContext, bool isDebug = false)
        {
            StartCoroutine(ApplyAiIE(gameContext, isDebug));
        }

        GameMove aiMove;

        /// <summary>
        /// The move is read only after the task finishes. A failed task is logged, but any move set
        /// before the failure still runs.
        /// </summary>
        IEnumerator ApplyAiIE(GameContext gameContext, bool isDebug)
        {

            aiMove = null;

            Task task;
            this.StartCoroutineAsync(ApplyAI(gameContext, isDebug), out task);
            yield return StartCoroutine(task.Wait());

            if (task.State == TaskState.Error)
            {
                QualeniaLogger.Log("[ExecuteMoveIE] Message: " + task.Exception.Message);
                QualeniaLogger.LogException(task.Exception);
            }

            // A debug step that needs no view starts the next run from inside this one; the move
            // they share is taken once.
            var move = aiMove;
            aiMove = null;
            if (move != null)
            {
                ExecuteMove(move, true);
            }
        }

        /// <summary>
        /// Sets aiMove instead of executing the move, because ApplyAiIE executes it after the task
        /// completes. When a debug branch hands control to SetAIDebugInput, aiMove stays null and
        /// this run executes nothing.
        /// </summary>
        IEnumerator ApplyAI(GameContext gameContext, bool isDebug)
        {
        	
            //Resolve triggers
            if (gameContext.State.ResolvingTriggers)
            {
                foreach (var player in gameContext.State.Players)
                {
                    if (player.IsAi && player.PlayerId == gameContext.State.ResolvingPlayerId)
                    {
                        // Each target of the top effect gets an evaluation (a score and the
                        // modifiers behind it), which is stored on the target before any move is
                        // chosen.
                        var effectContext = gameContext.State.EffectsQueue[0]; //resolve top effect first
                        if (effectContext is TargetedEffectInfo)
                        {
                            var targeted = (effectContext as TargetedEffectInfo);
                            var targetedEffect = gameContext.State.GetEffectContext(targeted.Id).Effect as TargetedEffect;

                            // A Mulligan, or an effect with no target type, has no target
                            // evaluator, so NextMove is used directly.
                            if (targetedEffect is Mulligan)
                            {
                                aiMove = NextMove(gameContext);
                                yield break;
                            }

                            if (String.IsNullOrEmpty(targetedEffect.TargetEffectType))
                            {
                                aiMove = NextMove(gameContext);
                                yield break;
                            }
                            // The evaluator is looked up by the effect's target-type string. A
                            // damage evaluator needs the amount: it is read from a
                            // DealDamageToTargetEffect, while Wither uses a fixed 3.
                            var evaluator = BaseTargetEvaluator.GetInstance(targetedEffect.TargetEffectType);

                            if (evaluator is DamageTargetEvaluator)
                            {
                                if (targetedEffect is DealDamageToTargetEffect)
                                {
                                    (evaluator as DamageTargetEvaluator).Damage = (targetedEffect as DealDamageToTargetEffect).Damage;
                                }
                                if (targetedEffect is Wither)
                                {
                                    (evaluator as DamageTargetEvaluator).Damage = 3;
                                }
                            }

                            var _evals = new List<CardEval>();
                            foreach (var target in targeted.Targets)
                            {
                                _evals.Clear();
                                var eval = new CardEval();
                                eval.Type = AiActionType.Target;
                                // The evaluator score becomes both the weight and the first
                                // modifier, and each Target-type evaluation of the effect then
                                // adds its modifiers for this target.
                                eval.Weight = evaluator.Evaluate(target, gameContext.State);
                                eval.Modifiers.Add(new PriorityModifier { Text = targetedEffect.TargetEffectType, Value = eval.Weight, Met = true });


                                foreach (var _eval in (gameContext.State.GetEffectContext(targeted.Id).Effect as TargetedEffect).Evals.Where(e => e.Type == AiActionType.Target))
                                {
                                    _eval.Value(target, gameContext.State);
                                    eval.Modifiers.AddRange(_eval.Modifiers);
                                }
                                // The combined evaluation is kept on the target itself, where
                                // later AI steps can read it.
                                target.HighestEval = eval;
                                target.Evals.AddRange(_evals);
                            }
                        }

                        if(isDebug)
                        {
                            // The callback starts a new non-debug run, so after the debug input is
                            // confirmed the AI picks and executes its move normally.
                            SetAIDebugInput(gameContext, () =>
                            { 
                                StartCoroutine(ApplyAiIE(gameContext, false));
                            });
                            yield break;
                        }

                        log.Log("Resolving triggers AI: [{0}]", gameContext.State.EffectsQueue.ToPrettyJson());
                        aiMove = NextMove(gameContext);
                    }
                }
            }
            else if (gameContext.State.InitiativePlayer.IsAi)
            {
                if (isDebug)
                {
                    SetAIDebugInput(gameContext, () =>
                    {
                        StartCoroutine(ApplyAiIE(gameContext, false));
                    });
                    yield break;
                }
                aiMove = NextMove(gameContext);
            }
        }

        /// <summary>
        /// Returns the first of these that gives a move: the block logic in the Block phase, then
        /// the attack logic. Failing both, it picks the best of the power and card plays by
        /// simulated score. If neither reaches the current state's score, it uses the default move.
        /// </summary>
        protected GameMove NextMove(GameContext gameContext)
        {
            var aiscript = new NewEpicAi(gameContext);
            if(gameContext.State.Phase.Name == GamePhaseEnum.Block)
            {
                aiscript.BlockAi();
                // Move holds an optional result, and Match either returns the found move or calls
                // the fallback, which here is the default move.
                return aiscript.Move.Match((m) => { return m; }, () => { return aiscript.GetDefaultMove(); });
            }

            aiscript.AttackAi();
            return aiscript.Move.Match((m) => { return m; }, () =>
            {
                var moves = new List<GameMove>();
                // The current state's score is the baseline, so a candidate is chosen only if its
                // simulated outcome scores at least this much.
                float maxStateValue = EvaluateState(gameContext.State);

                // Each candidate gets a fresh NewEpicAi, so one search does not leave its result
                // in the next.
                aiscript = new NewEpicAi(gameContext);
                aiscript.PlayPower();
                var playPower = aiscript.Move.Match((m) => { return m; }, () => { return aiscript.GetDefaultMove(); });
                if (playPower is PlayPowerMove)
                {
                    playPower.StateValue = EvaluateMoveResult(playPower, gameContext);
                    moves.Add(playPower);
                }

                aiscript = new NewEpicAi(gameContext);
                aiscript.Play();
                var playEvent = aiscript.Move.Match((m) => { return m; }, () => { return aiscript.GetDefaultMove(); });
                if (playEvent is PlayCardMove)
                {
                    playEvent.StateValue = EvaluateMoveResult(playEvent, gameContext);
                    moves.Add(playEvent);
                }

                // For example, with a baseline of 12.0, a power play scoring 11.5 and a card play
                // scoring 14.2, the card play is returned. If both had scored below 12.0, the
                // default move would be returned.
                if (moves.Any(m => m.StateValue >= maxStateValue))
                {
                    return moves.MaxBy((m) => m.StateValue);
                }

                // This default comes from the last NewEpicAi built, the one that ran Play.
                return aiscript.GetDefaultMove();
            });
        }

        /// <summary>
        /// Executes the move on a context built from the given state, then settles any pending
        /// triggers with default moves until none are left or the game ends, and scores the state
        /// that results.
        /// </summary>
        private float EvaluateMoveResult(GameMove move, GameContext context)
        {
            var gameContext = new GameContext(context.State);
            gameContext = move.Execute(gameContext);
            while (gameContext.State.ResolvingTriggers && !gameContext.State.GameEnded)
            {
                var aiscript = new NewEpicAi(gameContext);
                gameContext = aiscript.GetDefaultMove().Execute(gameContext);
            }

            return EvaluateState(gameContext.State);
        }

        /// <summary>
        /// Scores the state for the initiative player. Each side's value is its in-play card
        /// scores, each divided by 10 with integer division, plus its discard count. Its own health
        /// then adds and is scaled by fx, while the opponent's value and health subtract. For
        /// example, with 20 health against 10, side values 7 and 5: 20 + 7×0.792 − 5×0.2875 − 10 ≈
        /// 14.1.
        /// </summary>
        private float EvaluateState(GameState state)
        {
            int playerBoardValue = state.GetCards(CardLocation.InPlay, state.InitiativePlayer.PlayerId).Sum((c) => new BoardTargetEvaluator().Evaluate(new EffectTarget(c.Id, TargetType.Card), state)/10);
            int playerDiscardValue = state.GetCards(CardLocation.Discard, state.InitiativePlayer.PlayerId).Count();
            int playerValue = playerBoardValue + playerDiscardValue;

            int opponentBoardValue = state.GetCards(CardLocation.InPlay, state.OtherPlayer(state.InitiativePlayer.PlayerId).PlayerId).Sum((c) => new BoardTargetEvaluator().Evaluate(new EffectTarget(c.Id, TargetType.Card), state)/10);
            int opponentDiscardValue = state.GetCards(CardLocation.Discard, state.OtherPlayer(state.InitiativePlayer.PlayerId).PlayerId).Count();
            int opponentValue = opponentBoardValue + opponentDiscardValue;

            int myHealth = state.InitiativePlayer.Health;
            int enemyHealth = state.OtherPlayer(state.InitiativePlayer.PlayerId).Health;

            // A state where the opponent's health is at or below zero returns a fixed large score,
            // so under the >= comparison in NextMove such a move outranks the others.
            if (enemyHealth <= 0) return 10000000;

            return myHealth + playerValue * fx(myHealth) - Math.Abs(opponentValue) * fx(enemyHealth) - enemyHealth;
        }

        /// <summary>
        /// Weights a side's board value by its health: below 10 the result is (x/10)^10/12, which
        /// is near zero (x = 5 gives about 0.00008). From 10 up it is (x−15)/(x+6)+0.6, so x = 10
        /// gives 0.2875 and x = 20 gives about 0.792.
        /// </summary>
        static Func<float, float> fx = (x) => x < 10 ? (float)Math.Pow(x/10f, 10f) * 1/12f : (x - 15f)/(x + 6f) + 0.6f;
    }
}

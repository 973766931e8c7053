/*
 * Runs a game by replacing an immutable-style GameContext with the result of each operation, then
 * pushing its queued actions to the registered views. Setup builds the context and ViewManager,
 * and StartGame starts the game and raises GameStarted. FinishStartGame then does the usual pair
 * of steps: HandleResult drains the action queue into the views, and HandleInputMode ends the game
 * or sets the phase and raises InputHandled. ExecuteMove runs a move inside a coroutine task and
 * then does the same pair. The ExecutingMove flag spans the whole cycle. The debug helpers (gold,
 * draw, discard, add card) follow the same pattern.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using CielaSpike;
using EpicTutorial;
using UnityEngine;
using Qualenia.Object;
using com.belvaro;
using epic.darkdraft;
using Random = System.Random;

namespace EpicServerCore
{
    public class GameController : MonoBehaviour, IGameController
    {
        /// <summary>
        /// Raised after every non-replay coroutine move, even a failed one, with a fresh GameState
        /// built from the current state.
        /// </summary>
        public MoveExecutedDelegate MoveExecuted;
        /// <summary>
        /// Raised last in HandleInputMode, after the views have been given the phase or the effects
        /// to resolve.
        /// </summary>
        public InputHandledDelegate InputHandled;
        [HideInInspector]
        public string moveExecutionException;
        protected int contextPlayer;
        /// <summary>
        /// Reassigned by every operation, including ExecuteMoveAsync while it runs inside the task.
        /// </summary>
        protected GameContext context;
        protected ViewManager viewManager;
        public GameLog gameLogger = new GameLog();

        protected QualeniaLog log = QualeniaLogger.GetLog("GameController");


        // Core
        public bool ReplayMode { get; set; }

        /// <summary>
        /// Set true when a move starts and cleared at the end of the cycle or on failure;
        /// HandleInputMode also clears it on replay and game end.
        /// </summary>
        public bool ExecutingMove { get; protected set; }

        public GameState State => context.State;

        public event Action GameStarted;

        public virtual void Setup(IList<GamePlayer> players, QualeniaRandom random, GameConfig gameConfig, int contextPlayer)
        {
            // First() and Last() throw on an empty player list, so Setup needs at least one
            // player.
            log.Log("Setup: random: [{0}], players: [{1}], [{2}]", random.Seed, players.First().Name, players.Last().Name);

            this.contextPlayer = contextPlayer;

            context = new GameContext(new GameState(random, gameConfig), players);
            viewManager = new ViewManager();
        }

        public virtual void StartGame()
        {
            log.Log("Start game");

            // Actions queued by StartGame stay in the context until FinishStartGame or another
            // HandleResult drains them.
            context = context.StartGame();

            gameLogger.LogItem("Game started", true);
            gameLogger.LogItem($"Start of {context.State.CurrentPlayer.Name}'s turn", true);

            OnGameStarted();
        }

        public void FinishStartGame()
        {
            context = HandleResult(context);
            HandleInputMode(context);
        }

        protected void OnGameStarted()
        {
            GameStarted?.Invoke();
        }

        public virtual void ExecuteMove(GameMove move, bool isOpp = false)
        {
            ExecutingMove = true;
            // A failure while building or logging the move text aborts the move before it is
            // executed; ExecuteMoveIE is never started.
            try
            {
                EpicLoggerContext eloggercontext = new EpicLoggerContext(contextPlayer);
                var loginfo = EpicLogger.GenerateLog(eloggercontext, State, move); // logging only
                log.Log("[ExecuteMove] " + Time.realtimeSinceStartup + " | " + loginfo);
                gameLogger.LogItem(loginfo, true); // logging only
                // The status text is queued for the views, and ExecuteActions skips
                // StatusTextAction when logging, so the line is not written to the game log twice.
                context = context.AddAction(new StatusTextAction(loginfo));// logging only
            }
            catch (Exception e)
            {
                log.LogException(e);
                ExecutingMove = false; 
                moveExecutionException = e.Message;
                TelemetrySaver.SaveTraceOnServer(e.Message, e.StackTrace, "GameController.ExecuteMove");
                return;
            }

            StartCoroutine(ExecuteMoveIE(move, isOpp));
        }

        public bool MoveValid(GameMove move)
        {
            var actionCards = context.GetActionCards(false, false);
            var noOppsConnected = context.State.Players.All(p => !p.IsAi);
            // E.g. an acting player with PlayerId 0 is only matched by a move whose SenderIdx is
            // 1.
            var movingPlayer = move.SenderIdx == context.State.ActingPlayer.PlayerId + 1;
            var cardMove = actionCards.Any(a => a.MoveValid(move)) || actionCards.Count == 0;

            // Valid only when no player is AI, the sender is the acting player, and either some
            // action card accepts the move, there are no action cards, or triggers are being
            // resolved.
            return noOppsConnected && movingPlayer && (cardMove || context.State.ResolvingTriggers);
        }

        /// <summary>
        /// Runs the move synchronously on the caller's thread. Errors are recorded rather than
        /// thrown, and ExecutingMove is cleared either way.
        /// </summary>
        public virtual void ExecuteMoveReplay(GameMove move)
        {
            EpicLoggerContext eloggercontext = new EpicLoggerContext(contextPlayer);
            var loginfo = EpicLogger.GenerateLog(eloggercontext, State, move);

            log.Log("[ExecuteMove] " + loginfo);
            ExecutingMove = true;
            moveExecutionException = string.Empty;
            try
            {
                gameLogger.LogItem(loginfo, true); // logging only
                context = context.AddAction(new StatusTextAction(loginfo));// logging only

                context = move.Execute(context);

                context = HandleResult(context);
                HandleInputMode(context);
            }
            catch (Exception e)
            {
                log.LogException(e);
                moveExecutionException = e.Message;
                TelemetrySaver.SaveTraceOnServer(e.Message, e.StackTrace, "GameController.ExecuteMoveReplay");
            }

            ExecutingMove = false;
        }

        // Core
        // make the calculation on a different thread
        private IEnumerator ExecuteMoveIE(GameMove move, bool isOpp)
        {
            QualeniaLogger.Log("[ExecuteMoveIE] Start " + Time.realtimeSinceStartup);

            moveExecutionException = string.Empty;

            Task task;
            var asynAction = ExecuteMoveAsync(move, isOpp);
            // The task is returned through the out parameter, and the coroutine yields on
            // task.Wait() until ExecuteMoveAsync finishes.
            this.StartCoroutineAsync(asynAction, out task);

            QualeniaLogger.Log("[ExecuteMoveIE] Start waiting " + Time.realtimeSinceStartup);
            yield return StartCoroutine(task.Wait());
            // When Execute threw, the context assignment never happened, so context keeps its
            // pre-move value and the rest of the cycle still runs on it.
            if (task.State == TaskState.Error)
            {
                QualeniaLogger.Log("[ExecuteMoveIE] Message: " + task.Exception.Message);
                QualeniaLogger.LogException(task.Exception);
                moveExecutionException = task.Exception.Message;
                OnAbnormalState(task.Exception);
            }

            // Not raised in ReplayMode.
            if (!ReplayMode && MoveExecuted != null)
            {
                MoveExecuted(move, isOpp, new GameState(context.State));
            }

            // normal path
            QualeniaLogger.Log("[ExecuteMoveIE] Start HandleResult " + Time.realtimeSinceStartup);
            // A failure while draining actions or setting input is recorded and reported, but
            // ExecutingMove is still cleared below.
            try
            {
                context = HandleResult(context);
                HandleInputMode(context);
            }
            catch(Exception e)
            {
                moveExecutionException = e.Message;
                QualeniaLogger.LogException(e);
                TelemetrySaver.SaveTraceOnServer(e.Message, e.StackTrace, "GameController.ExecuteMoveIE");
            }

            ExecutingMove = false;
            QualeniaLogger.Log("[ExecuteMoveIE] end " + Time.realtimeSinceStartup);
        }

        public IEnumerator ExecuteMoveAsync(GameMove move, bool isOpp)
        {
            try
            {
                context = move.Execute(context);
            }
            catch (Exception e)
            {
                log.LogException(e);
                moveExecutionException = e.Message;
                ExecutingMove = false;
                // Rethrowing puts the task into TaskState.Error, and the message of this wrapper
                // becomes moveExecutionException in ExecuteMoveIE.
                throw new Exception("Can't process async move", e);
            }
            // The yield makes this an iterator, so nothing in the body runs until the task
            // enumerates it.
            yield return null;
        }

        // Core
        protected virtual GameContext ExecuteActions(GameContext gameContext)
        {
            EpicLoggerContext eloggercontext = new EpicLoggerContext(contextPlayer);
            // The foreach reads the Actions of the context passed in, so reassigning gameContext
            // inside the loop does not change which actions are visited.
            foreach (var action in gameContext.Actions)
            {
                // Status, set-cards and set-player actions go to the views without game-log lines.
                // Other actions may produce several lines, built from the controller's State.
                if (!(action is StatusTextAction) && !(action is SetCardsAction) && !(action is SetPlayerAction))
                {
                    var loginfo = EpicLogger.GenerateLog(eloggercontext, State, action);
                    foreach (var item in loginfo) // logging only
                    {
                        gameLogger.LogItem(item, true); // logging only
                    }
                }               
                // A failing view call is reported, but the action is still removed and the
                // remaining actions are still executed.
                try
                {
                    viewManager.Execute(action);
                }
                catch (Exception e)
                {
                    log.LogException(e);
                    TelemetrySaver.SaveTraceOnServer(e.Message, e.StackTrace, "GameController.ExecuteActions");
                }
                gameContext = gameContext.RemoveAction(action);
            }
            return gameContext;
        }

        // Core
        protected virtual void HandleInputMode(GameContext gameContext)
        {
            log.Log("[HandleInputMode] ReplayMode = " + ReplayMode);
            // In replay mode no view or phase is updated and InputHandled is not raised.
            if (ReplayMode)
            {
                ExecutingMove = false;
                return;
            }
            log.Log("[HandleInputMode] " + Time.realtimeSinceStartup);

            if (gameContext.State.GameEnded)
            {
                log.Log("Game ended");
                viewManager.EndGame(gameContext.State.WinnerId, gameContext.State.EndGameReason);
                ExecutingMove = false;
                return;
            }

            // While triggers resolve, only the resolving player's view receives the effects queue;
            // the other player's view just gets the phase.
            if (gameContext.State.ResolvingTriggers)
            {
                log.Log("[HandleInputMode] Resolving triggers: [{0}]", gameContext.State.EffectsQueue.ToPrettyJson());
                var phaseInfo = new PhaseInfo(gameContext, true);
                viewManager.PhaseChanged(phaseInfo);
                viewManager.GetView(gameContext.State.ResolvingPlayerId)
                    .ResolveEffects(gameContext.State.EffectsQueue.ToList(), gameContext.State.ResolvingQueue);
                viewManager.GetView(gameContext.State.OtherPlayer(gameContext.State.ResolvingPlayerId).PlayerId)
                    .SetPhase(phaseInfo);
            }
            else
            {
                var phaseInfo = new PhaseInfo(gameContext, false);
                log.Log("[HandleInputMode] Set phase: [{0}]", phaseInfo.ToPrettyJson());
                viewManager.PhaseChanged(phaseInfo);
                viewManager.SetPhase(phaseInfo);
            }

            log.Log("[HandleInputMode] Start InputHandled [{0}]", Time.realtimeSinceStartup);

            if (InputHandled != null)
            {
                InputHandled(gameContext);
            }
            log.Log("[HandleInputMode] end InputHandled [{0}]", Time.realtimeSinceStartup);
        }

        // Core
        protected virtual GameContext HandleResult(GameContext gameContext)
        {
            // Subclasses override this to add steps after the action queue is drained.
            gameContext = ExecuteActions(gameContext);
            return gameContext;
        }

        public void AddCardToLocation(string cardName, CardLocation location)
        {
            log.Log("Add card: [{0}]", cardName);
            // The card goes to the initiative player, and the queued actions are shown straight
            // away.
            context = TestContextHelper.AddCard(location, cardName, context.State.InitiativePlayer.PlayerId, context);
            context = HandleResult(context);
            HandleInputMode(context);
        }

        public void SetGold(int amount)
        {
            foreach (var gamePlayer in context.State.Players)
            {
                // Each player gets a SetPlayerAction queued so the views refresh; the loop walks
                // the Players of the state it started with.
                context = context.WithState(s => s.WithPlayer(gamePlayer.SetGold(amount))).AddSetPlayerAction(gamePlayer.PlayerId);
            }
            context = HandleResult(context);
            HandleInputMode(context);
        }

        public void Draw(int amount, TargetSelectorPlayerEnum player)
        {
            context = context.DrawCards(context.State.GetPlayer(player).PlayerId, amount);
            context = HandleResult(context);
            HandleInputMode(context);
        }

        // Core?
        public void Discard(int amount, bool opponent = true)
        {
            // Take returns fewer cards when the hand is short and none for an amount of zero or
            // less. With opponent set, the hand of the player other than the initiative player is
            // used.
            var hands = opponent
                ? context.State.GetCards(CardLocation.Hand, context.State.OtherPlayer(context.State.InitiativePlayer.PlayerId).PlayerId).Take(amount)
                : context.State.GetCards(CardLocation.Hand, context.State.InitiativePlayer.PlayerId).Take(amount);

            foreach (var hand in hands)
            {
                if (hand != null)
                {
                    context = context.MoveCard(hand, CardLocation.Discard, MoveCardReason.Discard, false, false);
                }
            }
            context = HandleResult(context);
            HandleInputMode(context);
        }

        public void RegisterView(GamePlayer player, IView view)
        {
            log.Log("Register view of type [{0}] for player [{1}]", view.GetType().Name, player.Name);
            viewManager.RegisterView(player, view);
        }

        public IView GetView(int playerId)
        {
            return viewManager.GetView(playerId);
        }

        protected virtual void OnAbnormalState(Exception exception)
        {
            // Called only from ExecuteMoveIE when the move task fails; NetworkGameController
            // extends it.
            TelemetrySaver.SaveTraceOnServer(exception.Message, exception.StackTrace, "GameController.ExecuteMoveAsync");
        }
    }
}

/*
 * Decides who acts after each state change: when the game has ended it tells the view manager,
 * when effects are pending it hands them to the resolving player's view, and otherwise it
 * publishes the current phase. Whenever the player who must act is an AI, it schedules a DumbAi
 * turn instead. The DumbAi is given this controller, so its chosen moves come back in through
 * ExecuteMove.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using com.belvaro;
using UnityEngine;
using Qualenia.Object;

namespace EpicServerCore
{
    public class AiGameController : GameController
    {
        private DumbAi ai;

        public AiGameController() { }

        public override void Setup(IList<GamePlayer> players, QualeniaRandom random, GameConfig gameConfig, int contextPlayer)
        {
            base.Setup(players, random, gameConfig, contextPlayer);
            // PlayAi uses this field, so Setup has to run before the first HandleInputMode call
            // that reaches an AI player.
            ai = new DumbAi(this);
        }

        protected override void HandleInputMode(GameContext gameContext)
        {
            if (gameContext.State.GameEnded)
            {
                log.Log("Game ended");
                viewManager.EndGame(gameContext.State.WinnerId, gameContext.State.EndGameReason);
            }
            else if (gameContext.State.ResolvingTriggers)
            {
                foreach (var player in gameContext.State.Players)
                {
                    // Only an AI that owns the pending effects resolves them itself; otherwise the
                    // loop finds no match and the queue is copied to the resolving player's view.
                    if (player.IsAi && player.PlayerId == gameContext.State.ResolvingPlayerId)
                    {
                        log.Log("Resolving triggers AI: [{0}]", gameContext.State.EffectsQueue.ToPrettyJson());
                        StartCoroutine(PlayAi(gameContext));
                        return;
                    }
                }
                log.Log("Resolving triggers: [{0}]", gameContext.State.EffectsQueue.ToPrettyJson());
                viewManager.GetView(gameContext.State.ResolvingPlayerId).ResolveEffects(new List<EffectInfo>(gameContext.State.EffectsQueue), gameContext.State.ResolvingQueue);
            }
            else
            {
                var phase = new PhaseInfo(gameContext, true);
                log.Log("Set phase: [{0}]", phase.ToPrettyJson());
                viewManager.SetPhase(phase);

                if (gameContext.State.InitiativePlayer.IsAi)
                {
                    StartCoroutine(PlayAi(gameContext));
                }
            }
        }

        private IEnumerator PlayAi(GameContext gameContext)
        {
            log.Log("AI takes turn: Callstack {0}", Environment.StackTrace);
            // Waiting one frame makes the AI's move run on a later frame, outside the
            // HandleInputMode call that scheduled it.
            yield return null;
            log.Log("AI takes turn");
            ai.TakeTurn(gameContext);
        }
    }
}

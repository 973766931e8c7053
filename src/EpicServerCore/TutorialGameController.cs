/*
 * Tutorial version of input handling. After the usual replay and game-end checks, it asks
 * TutorialController whether a pre-input step takes over. If one does, the phase and InputHandled
 * steps are skipped until ReHandleInputMode runs them. Otherwise HandleInputDo sets the phase,
 * raises InputHandled and then offers a post-input step.
 */
using System.Linq;
using EpicTutorial;
using Qualenia.Object;

namespace EpicServerCore
{
    public class TutorialGameController : AiScriptedGameController
    {
        public TutorialGameController()
        {
        }

        public void ReHandleInputMode(GameContext gameContext)
        {
            // Skips the replay, game-end and pre-input checks and goes straight to the phase and
            // input steps.
            HandleInputDo(gameContext);
        }

        protected override void HandleInputMode(GameContext gameContext)
        {
            log.Log("[HandleInputMode] ReplayMode = " + ReplayMode);
            if (ReplayMode)
            {
                ExecutingMove = false;
                return;
            }

            if (gameContext.State.GameEnded)
            {
                log.Log("Game ended");
                viewManager.EndGame(gameContext.State.WinnerId, gameContext.State.EndGameReason);
                ExecutingMove = false;
                return;
            }

            // A step that starts here leaves the views untouched and InputHandled unraised.
            if (TutorialController.Instance.NextStepStartInput(gameContext, StepStartType.preinput))
            {
                return;
            }

            HandleInputDo(gameContext);
        }

        private void HandleInputDo(GameContext gameContext)
        {
            if (gameContext.State.ResolvingTriggers)
            {
                log.Log("[HandleInputMode] Resolving triggers: [{0}]", gameContext.State.EffectsQueue.ToPrettyJson());
                // Unlike the base class, the non-resolving player's view is not given the phase
                // here.
                viewManager.PhaseChanged(new PhaseInfo(gameContext, true));
                viewManager.GetView(gameContext.State.ResolvingPlayerId)
                    .ResolveEffects(gameContext.State.EffectsQueue.ToList(), gameContext.State.ResolvingQueue);
            }
            else
            {
                // PhaseInfo is built with true here too, while the base class passes false outside
                // trigger resolution.
                var phaseInfo = new PhaseInfo(gameContext, true);
                log.Log("[HandleInputMode] Set phase: [{0}]", phaseInfo.ToPrettyJson());
                viewManager.PhaseChanged(phaseInfo);
                viewManager.SetPhase(phaseInfo);
            }

            if (InputHandled != null)
            {
                InputHandled(gameContext);
            }

            // The post-input step is checked only after InputHandled listeners have run.
            if (TutorialController.Instance.NextStepStartInput(gameContext, StepStartType.postinput))
            {
                return;
            }
        }
    }
}

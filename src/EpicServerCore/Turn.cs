/*
 * Schedules a delayed effect that, when run, moves the targeted champion into play for its
 * controller. Execute only builds that effect and queues it on the DelayedEndOfTurnEffect queue.
 * The queued effect is tied to the initiative player and has the champion as its source. With no
 * card target there is no change.
 */
using System;
using System.Linq;

namespace EpicServerCore {
    /// <summary>
    /// • Turn target champion until the beginning of your next turn.
    /// </summary>
    [Serializable]
    public class Turn : TargetedEffect {
        public Turn() {
        }

        public Turn(Turn src) : base(src) {
        }

        public override GameContext Execute(GameContext gameContext, EffectContext ctx) {
            gameContext.Logger.Log("Executing Turn effect {0}", GetType().Name);
            var effectCtx = ctx as TargetedEffectContext;
            var targetSelect = effectCtx.Targets.FirstOrDefault(t => t.TargetType == TargetType.Card);
            if (targetSelect == null)
                return gameContext;
            var target = gameContext.State.GetCard<Champion>(targetSelect.Id);
            // The controller is turned into Current or Next by comparing it with the current
            // player at cast time. OnlySelf is paired with the champion being the source of the
            // delayed context.
            var turnBackEffect = new SelectorEffect {
                FinalEffect = new MoveCardEffect {
                    Loc = CardLocation.InPlay, Player = gameContext.State.CurrentPlayer.PlayerId == target.ControllerId(gameContext.State) ? TargetSelectorPlayerEnum.Current : TargetSelectorPlayerEnum.Next,
                    Reason = MoveCardReason.Move, Position = CardPosition.None
                },
                TargetSelector = new TargetSelector {
                    OnlySelf = true
                }
            };
            var delayedEffectContext = new EffectContext(gameContext.State.InitiativePlayer.PlayerId, turnBackEffect,
                target, EffectQueueEnum.DelayedEndOfTurnEffect, gameContext.State);
            // The context gets an id from the state before it is queued; the lambda writes that id
            // into delayedEffectContext.Id through the out parameter.
            gameContext = gameContext.WithState((s) => {
                return s.NextEffectId(out delayedEffectContext.Id);
            });
            gameContext = gameContext.AddEffect(delayedEffectContext);
            return gameContext;
        }


        public override Effect Clone() {
            return new Turn(this);
        }
    }
}

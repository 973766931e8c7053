/*
 * Keeps one chosen champion and breaks every other champion the executing player has in play. The
 * player is resolved from ExecutingPlayer relative to the source card. Nothing happens when no
 * card target was chosen.
 */
using System;
using System.Linq;

namespace EpicServerCore {
    /// <summary>
    /// • Choose your champion. All your other champions will be broken.
    /// </summary>
    [Serializable]
    public class StandAlone : TargetedEffect {
        public StandAlone() {
        }

        public StandAlone(TargetedEffect src) : base(src) {
        }

        public override GameContext Execute(GameContext gameContext, EffectContext ctx) {
            gameContext.Logger.Log("Executing StandAlone effect {0}", GetType().Name);
            var effectCtx = ctx as TargetedEffectContext;
            var targetEffect = effectCtx.Targets.FirstOrDefault(t => t.TargetType == TargetType.Card);
            if (targetEffect == null)
                return gameContext;
            // Only the chosen card's Id is used below. If that champion belongs to another player,
            // all of the executing player's in-play champions are broken.
            var target = gameContext.State.GetCard<Champion>(targetEffect.Id);
            var player = GameState_TargetSelectorPlayer.GetPlayer(gameContext.State, ExecutingPlayer, ctx.Source);
            // Every in-play champion of that player except the chosen one is broken.
            gameContext = gameContext.Break(gameContext.State.GetCards(CardLocation.InPlay, player.PlayerId)
                .Where(c => c is Champion && c.Id != target.Id));
            return gameContext;
        }


        public override string Description => "Choose your champion. All your other champions will be broken.";

        public override Effect Clone() {
            return new StandAlone(this);
        }
    }
}

/*
 * Takes the first card target, converts its name to an id, and narrows the SelectorEffect held in
 * NextEffect to champions with that name. The narrowed effect is queued on the High queue for the
 * player resolved from its ExecutingPlayer. Without a card target, nothing is queued.
 */
using System;
using System.Linq;
using Qualenia.Xml;
using Qualenia.Object;

namespace EpicServerCore
{
    [Serializable]
    public class Wither : TargetedEffect
    {
        public Wither()
        {
        }

        public Wither(TargetedEffect src) : base(src)
        {
        }

        public override GameContext Execute(GameContext gameContext, EffectContext ctx)
        {
            gameContext.Logger.Log("Executing Wither effect {0}", GetType().Name);
            TargetedEffectContext tgt = ctx as TargetedEffectContext;

            // Only the first card target counts; player targets are ignored.
            var targetCard = tgt.Targets.FirstOrDefault(t => t.TargetType == TargetType.Card);

            if (targetCard == null)
            {
                return gameContext;
            }
            // NameToStringId turns the display name into the form that NamedCardFilter is given.
            string name = StringUtils.NameToStringId(gameContext.State.GetCard<GameCard>(targetCard.Id).Name);

            if (NextEffect != null)
            {
                // NextEffect must be a SelectorEffect whose selector has at least one location.
                SelectorEffect next = (SelectorEffect)NextEffect;
                TargetSelectorLoc loc = next.TargetSelector.Locs[0];
                // Replaces every filter on that location with the champion filter and the name
                // filter.
                loc = loc.SetCardFilters(new TargetCardFilter[] { new IsChampionCardFilter(), new NamedCardFilter(name) });
                // Only the first location is kept, because SetLocations receives a one-element
                // array.
                next.TargetSelector = next.TargetSelector.SetLocations(new[] { loc });
                // The narrowed selector is stored back on this instance's NextEffect, so it stays
                // after Execute returns.
                NextEffect = next;
                GamePlayer targetPlayer = GameState_TargetSelectorPlayer.GetPlayer(gameContext.State, NextEffect.ExecutingPlayer, ctx.Source);
                // Queued on the High queue under the player that ExecutingPlayer resolves to
                // relative to the source.
                gameContext = gameContext.AddEffect(NextEffect, ctx.Source, targetPlayer.PlayerId, EffectQueueEnum.High);
            }

            return gameContext;
        }

        public override string Description
        {
            get
            {
                return "Deal 3 damage to target champion and all other champions with the same name. Champions damaged by this card get -3 offense this turn.";
            }
        }

        public override Effect Clone()
        {
            return new Wither(this);
        }
    }
}

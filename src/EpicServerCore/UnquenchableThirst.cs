/*
 * Counts the card targets as X. It banishes the targets that are in the controller's discard pile,
 * then queues a damage effect of X+1 against a champion in play on either side. That damage effect
 * carries a SelectorEffect as its NextEffect, which gives the controller X+1 health.
 */
using System;
using System.Linq;
using System.Collections.Generic;

namespace EpicServerCore
{
    [Serializable]
    public class UnquenchableThirst : TargetedEffect
    {
        public UnquenchableThirst()
        {
        }

        public UnquenchableThirst(UnquenchableThirst src) : base(src)
        {
        }

        public override GameContext Execute(GameContext gameContext, EffectContext ctx)
        {
            gameContext.Logger.Log("Executing Unquenchable Thirst effect {0}", GetType().Name);
            TargetedEffectContext tgt = ctx as TargetedEffectContext;

            List<EffectTarget> cardTargets = tgt.Targets.Where(t => t.TargetType == TargetType.Card).ToList();

            // Example: three card targets give 4 damage and 4 health; no card targets give 1 of
            // each.
            int healAmount = cardTargets.Count() + 1;

            // Only targets in the controller's discard are banished, but X counts every
            // card target.
            gameContext = gameContext.Banish(gameContext.State.GetCards(CardLocation.Discard, ctx.Source.ControllerId(gameContext.State)).Where(c => cardTargets.Any(t => t.Id == c.Id)).ToList());

            // The damage is queued under the controller's id, not dealt here. Its selector
            // excludes untargetable cards, has an empty player list, and offers only in-play
            // champions of Current and Next.
            gameContext = gameContext.AddEffect(new DealDamageToTargetEffect()
            {
                Damage = healAmount,
                TargetEffectType = "Damage",
                TargetSelector = new TargetSelector{ExcludeUntargetable = true}.SetPlayers(new[] { new TargetSelectorPlayer { Player = new TargetSelectorPlayerEnum[0], PlayerFilters = new TargetPlayerFilter[0] } }).SetLocations(new[]{new TargetSelectorLoc {Loc = new[] { CardLocation.InPlay }, Player = new []{TargetSelectorPlayerEnum.Current, TargetSelectorPlayerEnum.Next}}.SetCardFilters(new TargetCardFilter[] {new IsChampionCardFilter()}) }),
                NextEffect = new SelectorEffect
                {
                    FinalEffect = new GainHealthEffect(healAmount.ToString()),
                    TargetSelector = new TargetSelector().SetPlayers(new[] { new TargetSelectorPlayer { Player = new[] { TargetSelectorPlayerEnum.Controller }, PlayerFilters = new TargetPlayerFilter[0] } })
                }
            }, ctx.Source, ctx.Source.ControllerId(gameContext.State));

            return gameContext;
        }

        public override string Description
        {
            get
            {
                return "Banish X evil cards from your discard pile. Deal X+1 damage to target champion. Gain X+1 health.";
            }
        }

        public override Effect Clone()
        {
            return new UnquenchableThirst(this);
        }
    }
}

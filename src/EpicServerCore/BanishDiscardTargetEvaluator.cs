/*
 * Scores a card as a target for banishing from a discard pile, starting at 1 and adding or
 * subtracting fixed amounts. Cards with any discard-only triggered ability or power gain 50, less
 * 10 if a discard-only power has a coin cost. Cards owned by the resolving player lose 55.
 * Non-champions are read as event cards, and champions gain more for a low gold cost. Player
 * targets throw NotSupportedException.
 */
using System;
using System.Linq;

namespace EpicServerCore
{
    public class BanishDiscardTargetEvaluator : BaseTargetEvaluator 
    {
        protected override int EvaluateCard(GameCard card, GameState state)
        {
            var num = 1;
            
            if (card.Abilities.OfType<TriggeredAbility>().Any(a => a.ActiveInDiscardOnly) || 
                card.Powers.Any(p => p.ActiveInDiscardOnly))
            {
                num += 50;
            }

            if (card.Powers.Any(p => p.Costs.Any(c => c is CoinPowerCost) && p.ActiveInDiscardOnly))
            {
                num -= 10;
            }

            if (card.OwnerId == state.ResolvingPlayerId)
            {
                // The 55 outweighs the 50 bonus, so the resolving player's own card with
                // discard-only effects nets 1 + 50 - 55 = -4.
                num -= 55;
            }

            if (!(card is Champion))
            {
                // Non-champion cards must be EventCard instances here, because `as` yields null
                // otherwise and the next line dereferences it.
                var spell = card as EventCard;
                
                if (new [] {"ancient_chant", "wolf_companion"}.Contains(spell.StringId))
                {
                    num += 10;
                }

                // The OR passes when either group has no discard-only entries, and All is true on
                // an empty group: a spell with a discard-only power but no triggered abilities
                // still passes.
                if (spell.Abilities.OfType<TriggeredAbility>().All(a => !a.ActiveInDiscardOnly) ||
                    spell.Powers.All(p => !p.ActiveInDiscardOnly))
                {
                    if (spell.GoldCost == 0)
                    {
                        num += 5;
                    }
                }

                return num;
            }

            var champ = card as Champion;
            if (champ.Abilities.OfType<TriggeredAbility>().All(a => !a.ActiveInDiscardOnly) ||
                champ.Powers.All(p => !p.ActiveInDiscardOnly))
            {
                // This check and the cost-0 check below exclude each other. An opponent's cost-1
                // champion with no discard-only effects scores 1 + 20 = 21.
                if (champ.GoldCost == 1)
                {
                    num += 20;
                }
            }

            if (champ.Abilities.OfType<TriggeredAbility>().All(a => !a.ActiveInDiscardOnly) ||
                champ.Powers.All(p => !p.ActiveInDiscardOnly))
            {
                if (champ.GoldCost == 0)
                {
                    num += 10;
                }
            }

            return num;
        }

        protected override int EvaluatePlayer(GamePlayer player, GameState state)
        {
            throw new NotSupportedException();
        }
    }
}

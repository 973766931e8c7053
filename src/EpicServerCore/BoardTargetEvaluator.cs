/*
 * Scores a champion already on the board. Unlike the banish and damage scorers, it has no penalty
 * for the resolving player's control, and Untargetable adds 20 instead of subtracting. Expend
 * powers count one by one, and triggered abilities count only if they fire outside a listed set of
 * trigger times. Small position penalties come last, keyed to the current player rather than the
 * resolving player.
 */
using System;
using System.Linq;

namespace EpicServerCore
{
    public class BoardTargetEvaluator : BaseTargetEvaluator 
    {
        protected override int EvaluateCard(GameCard card, GameState state)
        {
            var num = 0;

            if (card.GoldCost > 0)
            {
                num += 30;
            }

            if (!(card is Champion))
            {
                return num;
            }

            var champ = card as Champion;
            var cardData = champ.CardData(state);

            if (cardData.Is("Untargetable"))
            {
                num += 20;
            }
            
            num += cardData.Defense * 2 + cardData.Offense * 2;
            
            // Counted per power: two expend-cost powers, one available and one not, add 30 + 5 =
            // 35.
            foreach (var power in champ.Powers.Where(p => p.Costs.Any(c => c is ExpendPowerCost)))
            {
                if (power.Available)
                {
                    num += 30;
                }
                else
                {
                    num += 5;
                }
            }
            
            // An ability qualifies only if its trigger times share none with the listed five:
            // leaving the discard pile, recall, entering play, Loyalty and Tribute.
            if (champ.Abilities.Any(a => a is TriggeredAbility && !((a as TriggeredAbility).TriggerTime.Intersect(new [] {TriggerTime.CardLeavesDiscardPile, TriggerTime.CardRecalled, TriggerTime.EntersPlay, TriggerTime.Loyalty, TriggerTime.Tribute}).Any())))
            {
                num += 15;
            }

            if (cardData.Is("Unblockable") || cardData.Is("Airborne"))
            {
                num += 10;
            }

            if (cardData.Is("Breakthrough"))
            {
                num += 5;
            }

            if (cardData.Is("Unbanishable"))
            {
                num += 5;
            }

            if (cardData.Is("Unbreakable"))
            {
                num += 10;
            }
            
            // remove specific cards
            if (new [] {"thought_plucker", "muse"}.Contains(cardData.StringId))
            {
                num += 20;
            }
            
            // These two checks use CurrentPlayerId, not ResolvingPlayerId. An expended card loses
            // 3 if the current player controls it and 2 otherwise.
            if (cardData.Position == CardPosition.Expended && cardData.ControllerId == state.CurrentPlayerId)
            {
                num -= 3;
            }
            
            if (cardData.Position == CardPosition.Expended && cardData.ControllerId != state.CurrentPlayerId)
            {
                num -= 2;
            }
            
            // worse to remove flipped cards
            if (cardData.Position == CardPosition.Flipped)
            {
                num -= 2;
            }

            return num;
        }

        protected override int EvaluatePlayer(GamePlayer player, GameState state)
        {
            throw new NotSupportedException();
        }

    }
}

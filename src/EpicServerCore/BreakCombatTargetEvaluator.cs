/*
 * Scores a champion as a target for breaking in combat, with the same structure as the banish
 * scorer. Any card with a positive gold cost gets 30, and non-champions stop there. Untargetable
 * champions and champions the resolving player controls each lose 200. Unbreakable costs 100 here
 * while Unbanishable adds 5, and three listed ids lose 50.
 */
using System;
using System.Linq;

namespace EpicServerCore
{
    public class BreakCombatTargetEvaluator : BaseTargetEvaluator 
    {
        protected override int EvaluateCard(GameCard card, GameState state)
        {
            var num = 0;
            
            if (card == null)
            {
                // Evaluate already returns 0 for an unknown id, so this check covers direct
                // callers passing null.
                return 0;
            }
            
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
                num -= 200;
            }

            if (cardData.ControllerId == state.ResolvingPlayerId)
            {
                num -= 200;
            }

            // Offense 3 and defense 2 add 10.
            num += cardData.Defense * 2 + cardData.Offense * 2;
            
            if (champ.Powers.Any(p => p.Costs.Any(c => c is ExpendPowerCost)))
            {
                num += 20;
            }
            
            if (champ.Abilities.Any(a => a is TriggeredAbility))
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
                // This outweighs most of the positive terms, so an Unbreakable champion ranks far
                // down unless its stats are large.
                num -= 100;
            }
            
            // remove specific cards
            if (new [] {"thought_plucker", "muse"}.Contains(cardData.StringId))
            {
                num += 20;
            }
            
            if (new [] {"soul_hunter", "trihorror", "winter_fairy"}.Contains(cardData.StringId))
            {
                num -= 50;
            }

            if (new[] {"dark_leader"}.Contains(cardData.StringId))
            {
                num -= 20;
            }

            return num;
        }

        protected override int EvaluatePlayer(GamePlayer player, GameState state)
        {
            throw new NotSupportedException();
        }

    }
}

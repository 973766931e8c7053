/*
 * Scores a card as a banish target. Any card with a positive gold cost gets 30, and non-champions
 * stop there. Champions are read through CardData(state), so the current keywords, controller and
 * stats count. Untargetable champions and champions the resolving player controls each lose 200,
 * which sinks them below ordinary candidates. Stats, expend powers, triggered abilities, keywords
 * and a few card ids then adjust the score.
 */
using System;
using System.Linq;

namespace EpicServerCore
{
    public class BanishTargetEvaluator : BaseTargetEvaluator 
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
                num -= 200;
            }

            if (cardData.ControllerId == state.ResolvingPlayerId)
            {
                num -= 200;
            }

            // Each point of offense or defense adds 2. An opponent's cost-3 champion with offense
            // 4 and defense 5 and nothing else scores 30 + 18 = 48.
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
                // Unlike most keyword bonuses here, Unbanishable subtracts 100, so such a champion
                // usually ranks below targets that can be banished.
                num -= 100;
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
            
            if (new [] {"soul_hunter", "trihorror", "winter_fairy"}.Contains(cardData.StringId))
            {
                num += 15;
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

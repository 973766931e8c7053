/*
 * Scores a champion as an erase target, using the same base terms as the banish scorer. Any card
 * with a positive gold cost gets 30, and non-champions stop there. Untargetable champions and
 * champions the resolving player controls each lose 200, and stats, expend powers, triggered
 * abilities and keywords add on. Two extra terms weigh ownership against control and Loyalty or
 * Tribute triggers.
 */
using System;
using System.Linq;

namespace EpicServerCore
{
    public class EraseTargetEvaluator : BaseTargetEvaluator 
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

            // A champion the resolving player owns but another player controls gains 20. It still
            // avoids the -200 above because that check looks at control only.
            if (cardData.OwnerId == state.ResolvingPlayerId && cardData.ControllerId != state.ResolvingPlayerId)
            {
                num += 20;
            }

            // Any triggered ability with a Loyalty or Tribute trigger time costs 50.
            if (champ.Abilities.OfType<TriggeredAbility>().Any(a => a.TriggerTime.Contains(TriggerTime.Loyalty) || a.TriggerTime.Contains(TriggerTime.Tribute)))
            {
                num -= 50;
            }

            return num;
        }

        protected override int EvaluatePlayer(GamePlayer player, GameState state)
        {
            throw new NotSupportedException();
        }
    }
}

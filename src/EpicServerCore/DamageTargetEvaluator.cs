/*
 * Scores damage targets against the Damage amount, which callers set before Evaluate because
 * GetInstance leaves it at 0. Champions use the shared banish-style terms. Champions that would
 * survive lose 100, and any gap between damage and defense is subtracted. Players gain 10 when
 * they are not the resolving player, and 200 more if the damage meets their health.
 */
using System;
using System.Linq;

namespace EpicServerCore
{
    public class DamageTargetEvaluator : BaseTargetEvaluator 
    {
        /// <summary>
        /// Read by both EvaluateCard and EvaluatePlayer, and left at 0 unless set.
        /// </summary>
        public int Damage;
        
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
            
            if (cardData.Is("Unbreakable"))
            {
                num -= 100;
            }
            
            // A champion whose defense exceeds the damage survives the hit, so it loses 100.
            if (cardData.Defense > Damage)
            {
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

            // The gap costs 2 per point either way. With Damage 3, defense 5 adds -4 on top of the
            // -100 above, defense 3 adds 0, and defense 1 adds -4.
            num += Math.Abs(Damage - cardData.Defense) * -2;

            return num;
        }

        protected override int EvaluatePlayer(GamePlayer player, GameState state)
        {
            var num = 0;
            
            // always better to kill player
            if (player.PlayerId != state.ResolvingPlayerId)
            {
                num += 10;
            }

            // Lethal when health is at most Damage: health 4 with Damage 4 gives 10 + 200 = 210.
            if (player.PlayerId != state.ResolvingPlayerId && player.Health <= Damage)
            {
                num += 200;
            }
                                
            return num;
        }
    }
}

/*
 * Scores a card to recover. A card with gold cost 0 gets -50. The Weight of its highest-Value Play
 * evaluation is added, and a card with no Play evaluation adds nothing. A cost-0 card whose best
 * weight is 40 scores -10.
 */
using System;
using System.Linq;

namespace EpicServerCore
{
    public class RecoverTargetEvaluator : BaseTargetEvaluator 
    {
        protected override int EvaluateCard(GameCard card, GameState state)
        {
            var num = 0;

            if (card.GoldCost == 0)
            {
                num -= 50;
            }

            // This guard keeps MaxBy from running on an empty sequence.
            if (card.Evals.Any(e => e.Type == AiActionType.Play))
            {
                num += card.Evals.Where(e => e.Type == AiActionType.Play).MaxBy(e => e.Value(new EffectTarget(card.Id, TargetType.Card), state)).Weight;
            }


            return num;
        }

        protected override int EvaluatePlayer(GamePlayer player, GameState state)
        {
            throw new NotSupportedException();
        }
    }
}

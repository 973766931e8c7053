/*
 * Scores a card as a discard choice, mixing fixed bonuses for listed ids and discard-only effects
 * with comparisons against the owner's hand. The hand comparisons rank each hand card by the
 * Weight of one of its Play evaluations. A card whose weight falls below the hand minimum gains
 * 10, and below the hand maximum it loses 50. Playable cards and cards with draw or recycle
 * effects are penalised.
 */
using System;
using System.Linq;

namespace EpicServerCore
{
    public class DiscardTargetEvaluator : BaseTargetEvaluator 
    {
        protected override int EvaluateCard(GameCard card, GameState state)
        {
            var num = 0;
            
            if (card.StringId == "markus__watch_captain")
            {
                // The first queued effect is matched by Id in state.Effects. First throws if no
                // entry matches, so a queued effect must also be listed there.
                var effect = state.EffectsQueue.FirstOrDefault();
                if (effect != null && state.Effects.First(e => e.Id == effect.Id).Effect is DiscardCardEffect && !(state.Effects.First(e => e.Id == effect.Id).Effect as DiscardCardEffect).EndOfTurn)
                {
                    num += 100;
                }
            }
            
            if (card.StringId == "soul_hunter")
            {
                num += 50;
            }
            
            if (new [] {"thought_plucker", "muse"}.Contains(card.StringId))
            {
                num -= 20;
            }
            // Both checks include the same triggered-ability clause, so a card with a discard-only
            // triggered ability gets both bonuses, 30 + 20 = 50. A discard-only power scores 30
            // when it has no coin cost and 20 when it does.
            if (card.Abilities.OfType<TriggeredAbility>().Any(a => a.ActiveInDiscardOnly) || 
                card.Powers.Any(p => p.ActiveInDiscardOnly && p.Costs.All(c => c.CostType != PowerCostEnum.Coin)))
            {
                num += 30;
            }

            if (card.Abilities.OfType<TriggeredAbility>().Any(a => a.ActiveInDiscardOnly) ||
                card.Powers.Any(p => p.ActiveInDiscardOnly && p.Costs.Any(c => c.CostType == PowerCostEnum.Coin)))
            {
                num += 20;
            }

            // For each card in the owner's hand, take the Play evaluation with the lowest Value
            // (MaxBy of the negated value), then its Weight, and keep the smallest. Every hand
            // card needs at least one Play evaluation for this to work.
            var minCost = state.GetCards(CardLocation.Hand, card.OwnerId)
                .Select(c => c.Evals.Where(e => e.Type == AiActionType.Play).MaxBy(e => -e.Value(new EffectTarget(c.Id, TargetType.Card), state)).Weight).Min();
            
            // The card's own weight comes from its highest-Value Play evaluation, not the lowest
            // as in the hand scan.
            if (card.Evals.Where(e => e.Type == AiActionType.Play).MaxBy(e => e.Value(new EffectTarget(card.Id, TargetType.Card), state)).Weight < minCost)
            {
                num += 10;
            }

            // worse to discard cards which will draw more cards
            if (card.Effects.Any(e => e.Text == "Recycle"))
            {
                num -= 5;
            }
            
            if (card.Effects.Any(e => e is DrawCardsEffect))
            {
                num -= 10;
            }
            
            // worse to discard cards that can be played
            if (state.Phase.CanPlay(card, state, true, true))
            {
                num -= 15;
            }

            // The same scan as minCost, keeping the largest weight. With hand weights 3 to 8 and
            // this card at 1, it gets +10 then -50, netting -40.
            var maxCost = state.GetCards(CardLocation.Hand, card.OwnerId)
                .Select(c => c.Evals.Where(e => e.Type == AiActionType.Play).MaxBy(e => -e.Value(new EffectTarget(c.Id, TargetType.Card), state)).Weight).Max();
            
            if (card.Evals.Where(e => e.Type == AiActionType.Play).MaxBy(e => e.Value(new EffectTarget(card.Id, TargetType.Card), state)).Weight < maxCost)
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

/*
 * Scores a card as a recycle target, starting from 50. Cards with any power or triggered ability
 * active only in the discard pile lose 50. Without one, cheap champions and free events lose 10 or
 * 20. Example: a 1-gold champion with no discard power scores 30.
 */
using System.Linq;

namespace EpicServerCore {
	public class RecycleTargetEvaluator : BaseTargetEvaluator {
		protected override int EvaluateCard(GameCard card, GameState state) {
			var score = 50;


			bool hasDiscardPower = card.Abilities.OfType<TriggeredAbility>().Any(a => a.ActiveInDiscardOnly) ||
								   card.Powers.Any(p => p.ActiveInDiscardOnly);
			if(hasDiscardPower) {
				score -= 50;
			}
			if(card is Champion && card.GoldCost == 1 && !hasDiscardPower) {
				score -= 20;
			}

			if(card is Champion && card.GoldCost == 0 && !hasDiscardPower) {
				score -= 10;
			}

			if(card is EventCard && card.GoldCost == 0 && !hasDiscardPower) {
				score -= 10;
			}

			if(new[] { "ancient_chant", "wolf_companion" }.Contains(card.StringId)) {
				score += 10;
			}

			return score;
		}

		protected override int EvaluatePlayer(GamePlayer player, GameState state) {
			// This evaluator scores only cards; asking it to score a player throws.
			throw new System.NotSupportedException();
		}
	}
}

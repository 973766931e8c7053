/*
 * Scores a card as a transform target. Any card with a gold cost above zero gains 30, and that is
 * the whole score for non-champions. A champion is then scored on its current card data from the
 * game state: stats, abilities, keywords and specific ids. Example: a 2-gold opposing champion
 * with offense 3, defense 2 and no extras scores 30 + 6 + 4 = 40.
 */
using System.Linq;

namespace EpicServerCore {
	public class TransformTargetEvaluator : BaseTargetEvaluator {
		protected override int EvaluateCard(GameCard card, GameState state) {
			var score = 0;

			if(card.GoldCost > 0) {
				score += 30;
			}

			if(!(card is Champion)) {
				return score;
			}

			var champion = card as Champion;
			var cardData = champion.CardData(state);

			if(cardData.Is("Untargetable")) {
				score -= 200;
			}


			// A champion controlled by the resolving player is pushed strongly negative.
			if(cardData.ControllerId == state.ResolvingPlayerId) {
				score -= 200;
			}

			score += (cardData.Defense * 2) + (cardData.Offense * 2);
			if(champion.Powers.Any(p => p.Costs.Any(c => c is ExpendPowerCost))) {
				score += 20;
			}

			if(champion.Abilities.Any(a => a is TriggeredAbility)) {
				score += 15;
			}

			if(cardData.Is("Unblockable") || cardData.Is("Airborne")) {
				score += 10;
			}

			if(cardData.Is("Breakthrough")) {
				score += 5;
			}

			// Favors attackers: a champion whose defense exceeds its offense loses 100 on top of
			// its stat bonus.
			if(cardData.Defense > cardData.Offense) {
				score -= 100;
			}

			if(new[] { "thought_plucker", "muse" }.Contains(cardData.StringId)) {
				score += 20;
			}

			if(new[] { "soul_hunter", "trihorror", "winter_fairy" }.Contains(cardData.StringId)) {
				score -= 50;
			}


			if(new[] { "dark_leader" }.Contains(cardData.StringId)) {
				score -= 20;
			}

			return score;
		}

		protected override int EvaluatePlayer(GamePlayer player, GameState state) {
			throw new System.NotSupportedException();
		}
	}
}

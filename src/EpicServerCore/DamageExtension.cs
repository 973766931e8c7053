/*
 * Resolves the pending damage assignments in the game state into health loss for players and
 * damage buffs on cards, and records UI actions for them. ApplyDamage drives the work. It fires
 * "deals damage" triggers once per source card, then hands player-targeted assignments to
 * DealPlayerDamage and card-targeted ones to DealCardDamage, and finally clears all assignments.
 * Both helpers call HandleRighteousDamage for each assignment, so a Righteous source queues a heal
 * for its controller.
 */
using System.Collections.Generic;
using System.Linq;

namespace EpicServerCore
{
	public static class DamageExtension
	{
		/// <summary>Applies damage changes to cards and players</summary>
		public static GameContext ApplyDamage(this GameContext context, string uiEffectId = "")
		{
			// Assignments of zero or less are skipped here, but are still removed by the final
			// ClearDamageAssignments.
			var damagesList = context.State.DamageAssignments.Where(d => d.Damage > 0).ToList();
			// Distinct keeps a source that hits several targets to one DealsDamage trigger.
			// Sources with no Offense trigger nothing, though their damage is still dealt.
			var sourceCards = damagesList.Select(d => context.State.GetCard<GameCard>(d.SourceId))
				.Where(c => c.CardData(context.State).Offense > 0)
				.Distinct();
			//Sources of damage are dealing damage
			context = sourceCards.Aggregate(context, (c, s) => c.DoTriggers(s, TriggerTime.DealsDamage));

			// Player damage is applied before card damage, and the assignments are cleared only
			// after both.
			context = context
				.DealPlayerDamage(uiEffectId, damagesList.Where(d => d.TargetType == TargetType.Player))
				.DealCardDamage(uiEffectId, damagesList.Where(d => d.TargetType == TargetType.Card))
				.WithState(s => s.ClearDamageAssignments());

			return context;
		}

		private static GameContext DealCardDamage(this GameContext context, string uiEffectId,
			IEnumerable<DamageAssignment> damages)
		{
			var logData = new List<DamageLogData>();
			foreach (var damageAssignment in damages)
			{
				var targetCard = context.State.GetCard<Champion>(damageAssignment.TargetId);
				var sourceCard = context.State.GetCard<GameCard>(damageAssignment.SourceId);
				// Card damage is a buff that lasts until end of turn, so the health read for the
				// log already includes this hit.
				context = context.AddCardBuff(new DamageBuff(damageAssignment.Damage, targetCard.Id, sourceCard,
					BuffTiming.TillEndOfTurn));

				logData.Add(new DamageLogData(sourceCard.Name, sourceCard.StringId, targetCard.Name, targetCard.StringId,
					targetCard.Health(context.State), damageAssignment.Damage));

				if (damageAssignment.DamageType == DamageType.DeathTouch)
				{
					// Death touch only marks the card with a "DeathTouched" property until end of
					// combat.
					context = context.AddCardProperty(CardProperties.Get(targetCard.Id, "DeathTouched", false,
						BuffTiming.TillEndOfCombat, null));
				}
				context = context.HandleRighteousDamage(damageAssignment, sourceCard);
			}

			// Damage is summed per target card. For example, hits of 2 and 3 on card 7 give one
			// entry of 5.
			var farr = damages.GroupBy(d => d.TargetId);
			// Card data is read after every buff is added, so the SetCardsAction reflects the
			// final state.
			var cards = farr.Select(g => context.GetCardData(g.Key)).ToArray();
			Dictionary<EffectTarget, int> damage = farr.ToDictionary(g => new EffectTarget(g.Key, TargetType.Card), g => g.Sum(d => d.Damage));

			return context
				.AddAction(new DealDamageAction(damage, logData, uiEffectId))
				.AddAction(new SetCardsAction(cards));
		}

		private static GameContext HandleRighteousDamage(this GameContext context, DamageAssignment dmg, GameCard sourceCard)
		{
			if (sourceCard.Is(context.State, "Righteous"))
			{
				// The heal equals the damage dealt and goes to the source's controller, not to the
				// damaged target.
				context = context.WithState(s => s.AddRighteousRestore(new HealLogData()
				{
					PlayerId = sourceCard.ControllerId(s),
					Heal = dmg.Damage,
					SourceName = sourceCard.Name,
					SourceStringId = sourceCard.StringId,
					TargetName = s.GetPlayer(sourceCard.ControllerId(s)).Name
				}));
			}
			return context;
		}

		private static GameContext DealPlayerDamage(this GameContext context, string uiEffectId, IEnumerable<DamageAssignment> damages)
		{
			var assignmentGroups = damages.GroupBy(d => d.TargetId).ToList();

			foreach (var group in assignmentGroups)
			{
				var playerId = group.Key;
				var targetPlayer = context.State.GetPlayer(playerId);
				var logData = new List<DamageLogData>();
				foreach (var damageAssignment in group)
				{
					var sourceCard = context.State.GetCard<GameCard>(damageAssignment.SourceId);
					
					// The local player copy carries health across the whole group. For example, 20
					// health hit by 3 then 4 becomes 17, then 13.
					targetPlayer = targetPlayer.AddHealth(-damageAssignment.Damage);
					
					// DamagesAnOpponent triggers run first, and the updated player is written into
					// the state after them.
					context = context.DoTriggers(sourceCard, TriggerTime.DamagesAnOpponent)
						.WithState(s => s.WithPlayer(targetPlayer));
					
					logData.Add(new DamageLogData(sourceCard.Name, sourceCard.StringId, targetPlayer.Name, null, targetPlayer.Health, damageAssignment.Damage));
					context = context.HandleRighteousDamage(damageAssignment, sourceCard);
				}
				// One DealDamageAction per player with the group total, 7 in the example above,
				// plus all of that player's log entries.
				var action = new DealDamageAction(
					new Dictionary<EffectTarget, int> {{new EffectTarget(targetPlayer), group.Sum(d => d.Damage)}}, logData, uiEffectId);

				context = context
					.AddAction(action)
					.AddAction(new SetPlayerAction(context.State.GetPlayerData(targetPlayer.PlayerId, false)));
			}

			return context;
		}
	}


}

/*
 * Builds the damage assignment for the player whose champions take combat damage, then hands
 * control to the opponent's damage phase. Process turns the next player's combatants into damage
 * sources, each with its offense and damage type. It turns the current player's combatants into
 * targets capped at their defense. It then queues one AssignDamageEffect for the next player,
 * switches that player to AssignDamageOpp and resolves the queue.
 */
using System;
using System.Linq;

namespace EpicServerCore
{
	[Serializable]
	public class AssignDamageCurrent : GamePhase
	{
		#region Properties

		public override GamePhaseEnum Name
		{
			get { return GamePhaseEnum.Assign_Damage_Cur; }
		}
		
		#endregion

		#region Public methods
		
		public override GameContext Process(GameContext context)
		{
			var deapApply = new AssignDamageEffect();
			GameState gamestate = context.State;
			var sources = context.State.GetCombatants(context.State.NextPlayerId).Select(champion =>
			new DamageSource
			{
				CardId = champion.Id,
				Damage = champion.Offense(gamestate, true),
				DamageType = champion.GetDamageType(context.State)
			}).ToList();

            GamePlayer player = context.State.CurrentPlayer;
			var targets = context.State.GetCombatants(player.PlayerId).Select(champ =>
			new DamageTarget
			{
				Id = champ.Id,
				Type = TargetType.Card,
				MaxDamage = champ.Defense(gamestate)
			}).ToList();

			deapApply.DamageSources = sources;
			deapApply.DamageTargets = targets;

			// The effect is queued before SetPhase, so AssignDamageOpp is already the phase when
			// ResolveEffectsQueue runs last.
			return context
				.AddEffect(deapApply, null, context.State.NextPlayer.PlayerId, queue: EffectQueueEnum.Normal)
				.SetPhase(new AssignDamageOpp(), context.State.NextPlayer.PlayerId)
				.ResolveEffectsQueue();
		}

		public override ActionCard GetActionCard(GameCard card, GameState state, bool fast)
		{
			var ac = base.GetActionCard(card, state, fast);

			// Only combatants owned by someone other than the initiative player become damage
			// targets, each needing at least its defense in damage.
			if (card.IsCombatant(state) && card.OwnerId != state.InitiativePlayer.PlayerId)
			{
				ac.MinDamage = ((Champion) card).Defense(state);
				ac.AssignDamageTarget = true;
			}

			return ac;
		}
		
		#endregion
	}
}

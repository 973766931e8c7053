/*
 * Finishes combat damage in a fixed order. It applies the assigned damage and resolves the results
 * for every in-play combatant that is a Champion. It then fires end-of-combat triggers on all
 * cards and moves the current player to DealDamageResolve before resolving queued effects.
 * GetActionCard matches AssignDamageCurrent and flags the non-initiative player's combatants as
 * damage targets with a minimum equal to their defense.
 */
using System;
using System.Linq;

namespace EpicServerCore
{
	[Serializable]
	public class AssignDamageOpp : GamePhase
	{
		#region Properties
		
		public override GamePhaseEnum Name
		{
			get { return GamePhaseEnum.Assign_Damage_Opp; }
		}
		
		#endregion

		#region Public methods

		public override GameContext Process(GameContext context)
		{
			context = context.
				ApplyDamage(string.Empty);

            context = context.ResolveDamageResults(context.State.GetCards(CardLocation.InPlay)
								.Where(c => c.IsCombatant(context.State)).OfType<Champion>().ToList(), true);

			context = context.DoTriggers(context.State.AllCards.ToList(), TriggerTime.EndOfCombat);

			return context.SetPhase(new DealDamageResolve(), context.State.CurrentPlayerId).ResolveEffectsQueue();

		}

		public override ActionCard GetActionCard(GameCard card, GameState state, bool fast)
		{
			var ac = base.GetActionCard(card, state, fast);

			if (card.IsCombatant(state) && card.OwnerId != state.InitiativePlayer.PlayerId)
			{
				ac.MinDamage = ((Champion)card).Defense(state);
				ac.AssignDamageTarget = true;
			}

			return ac;
		}

		#endregion
	}
}

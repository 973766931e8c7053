/*
 * Closes a combat once its damage is dealt. While triggers are still resolving, it only resolves
 * the effects queue. Afterwards it expires till-end-of-combat buffs and returns to MainPhase with
 * attacking off. It then either declares the next remaining attacker or resets the current
 * player's pass type and passes when auto-pass applies.
 */
using System;

namespace EpicServerCore
{
	[Serializable]
	public class DealDamageResolve : GamePhase
	{
		#region Properties
		
		public override GamePhaseEnum Name
		{
			get { return GamePhaseEnum.Deal_Damage_ResolveEffects; }
		}
		
		#endregion
		
		#region Public methods
		
		public override GameContext Process(GameContext context)
		{
			if (context.State.ResolvingTriggers)
			{
				return context.ResolveEffectsQueue();
			}

			context = context.ExpireProperties(BuffTiming.TillEndOfCombat);

			context = context
				.SetPhase(new MainPhase(), context.State.CurrentPlayer.PlayerId)
                .WithState(s => s.SetAttacking(false));

			// clearAttackers is false here so the remaining attackers survive for the HasAttackers
			// check below.
			context = ResetPassType(context, TargetSelectorPlayerEnum.Next, false);

			if (context.State.HasAttackers)
			{
				int attacker = -1;
				context = context.WithState(s => s.NextAttacker(out attacker));
				return context.ResolveRighteous().DeclareAttackers(new[] { attacker }, false);
			}

			context = ResetPassType(context, TargetSelectorPlayerEnum.Current);

			var pass = AutoPass(context) || context.State.InitiativePlayer.PassType != PassEnum.None;

			return pass ? context.ResolveRighteous().Pass() : context.ResolveRighteous();
		}

		public override ActionCard GetActionCard(GameCard card, GameState state, bool fast)
		{
			return new ActionCard();
		}
		
		#endregion
	}
}

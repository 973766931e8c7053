/*
 * Runs the opponent's event window during an attack and decides where combat goes next. If the
 * current player has no combatants left, combat ends as in AttackCurrent and play returns to
 * MainPhase. If an action was taken, the window goes back to the current player in AttackCurrent,
 * after that player's pass type is reset. If no action was taken, the next player moves on to
 * Block.
 */
using System;
using System.Linq;

namespace EpicServerCore
{
	[Serializable]
	public class AttackOpp : GamePhase
	{
		#region Properties

		public override GamePhaseEnum Name
		{
			get { return GamePhaseEnum.Attack_Opp_Events; }
		}
		
		#endregion
		
		#region Public methods

		public override GameContext Process(GameContext context)
		{
			//player passed
			//if all champions cannot combat go back to attack current player.
			if (!context.State.GetCombatants(context.State.CurrentPlayerId).Any())
			{
				context = context.ExpireProperties(BuffTiming.TillEndOfCombat);
				context = ResetPassType(context, TargetSelectorPlayerEnum.Current);
				context = ResetPassType(context, TargetSelectorPlayerEnum.Next);

				context = context.SetPhase(new MainPhase(), context.State.CurrentPlayer.PlayerId).WithState(s => s.SetAttacking(false)); 

				if (AutoPass(context) || context.State.InitiativePlayer.PassType != PassEnum.None)
					return context.ResolveRighteous().Pass();

				return context.ResolveRighteous();
			}

			if(context.State.ActionTaken)
			{
				context = ResetPassType(context, TargetSelectorPlayerEnum.Current);
				context = context.SetPhase(new AttackCurrent(), context.State.CurrentPlayer.PlayerId);
				if (AutoPass(context) || context.State.InitiativePlayer.PassType != PassEnum.None)
					return context.ResolveRighteous().Pass();
			}
			else
			{
				context = context.SetPhase(new Block(), context.State.NextPlayer.PlayerId);
				// The automatic pass into Block is skipped while the initiative player has the
				// MustBlock property, even when auto-pass or an existing pass type would otherwise
				// trigger it, so that player is left to act in Block.
				if ((context.State.InitiativePlayer.PassType != PassEnum.None || AutoPass(context))
					&& !context.State.InitiativePlayer.Is(context.State, "MustBlock"))
				{
	                return context.ResolveRighteous().Pass();
				}
			}

			return context.ResolveRighteous();
		}

		public override ActionCard GetActionCard(GameCard card, GameState state, bool fast)
		{
			var ac = base.GetActionCard(card, state, fast);

			ac.CanPlay = CanPlay(card, state);
			ac.CanUsePowers = CanUsePowers(card, state);
			if (ac.CanUsePowers)
			{
				ac.Powers = GetCardPowers(card, state);
			}

			if (ac.CanPlay && !fast)
			{
				ac.Effect = GetEffects(card, state);
			}

			return ac;
		}

		#endregion
	}
}

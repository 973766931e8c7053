/*
 * Runs the current player's event window during an attack and hands the window to the opponent's
 * AttackOpp phase. If the current player has no combatants left, combat ends. Till-end-of-combat
 * buffs expire, both players' pass types reset, and play returns to MainPhase with attacking
 * cleared. Otherwise the next player gets the window.
 */
using System;
using System.Linq;

namespace EpicServerCore
{
	[Serializable]
	public class AttackCurrent : GamePhase
	{
		#region Properties
		
		public override GamePhaseEnum Name
		{
			get { return GamePhaseEnum.Attack_Cur_Events; }
		}

		#endregion

		#region Public methods

		public override GameContext Process(GameContext context)
		{
			if (context.State.ActionTaken)
			{
				context = ResetPassType(context, TargetSelectorPlayerEnum.Next);
			}

			//if all champions cannot combat go back to...
			if (!context.State.GetCombatants(context.State.CurrentPlayerId).Any())
			{
				context = context.ExpireProperties(BuffTiming.TillEndOfCombat);
				context = ResetPassType(context, TargetSelectorPlayerEnum.Next);
				context = ResetPassType(context, TargetSelectorPlayerEnum.Current);

				context = context.SetPhase(new MainPhase(), context.State.CurrentPlayer.PlayerId).WithState(s => s.SetAttacking(false));

				if (AutoPass(context) || context.State.InitiativePlayer.PassType != PassEnum.None)
					return context.ResolveRighteous().Pass();

				return context.ResolveRighteous();
			}

			// A pass is forced when the previous phase was Attack_Opp_Events and no action was
			// taken. Otherwise auto-pass or the initiative player's existing pass type decides,
			// and both are checked after AttackOpp has been set.
			bool pass = context.State.LastGamePhase == GamePhaseEnum.Attack_Opp_Events
				&& !context.State.ActionTaken;

			context = context.SetPhase(new AttackOpp(), context.State.NextPlayer.PlayerId);
			pass |= AutoPass(context) || context.State.InitiativePlayer.PassType != PassEnum.None;

			return pass ? context.ResolveRighteous().Pass() : context.ResolveRighteous();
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

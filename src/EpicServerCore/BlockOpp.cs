/*
 * Runs the opponent's event window after blockers are declared and hands the window back to the
 * current player's BlockCurrent, which sets up damage. If an action was taken, the current
 * player's pass type is reset first. If the current player has no combatants, combat ends instead:
 * buffs expire, pass types reset and play returns to MainPhase.
 */
using System;
using System.Linq;

namespace EpicServerCore
{
	[Serializable]
	public class BlockOpp : GamePhase
	{
		#region Properties
		
		public override GamePhaseEnum Name
		{
			get { return GamePhaseEnum.Block_Opp_Events; }
		}
		
		#endregion

		#region Public methods

		public override GameContext Process(GameContext context)
		{
			if (context.State.ActionTaken)
			{
				context = ResetPassType(context, TargetSelectorPlayerEnum.Current);
			}

			//if all champions cannot block go player is defending
			//blockCurrent will finish combat phase
			if (!context.State.GetCombatants(context.State.CurrentPlayer.PlayerId).Any())
			{
				context = context.ExpireProperties(BuffTiming.TillEndOfCombat);
				context = ResetPassType(context, TargetSelectorPlayerEnum.Current);
				context = ResetPassType(context, TargetSelectorPlayerEnum.Next);
				
				context = context.SetPhase(new MainPhase(), context.State.CurrentPlayer.PlayerId).WithState(s => s.SetAttacking(false));

				if (AutoPass(context) || context.State.InitiativePlayer.PassType != PassEnum.None)
					return context.ResolveRighteous().Pass();
					
				return context.ResolveRighteous();
			}

			// A pass is forced when this window directly follows Block_Cur_Events with no action
			// taken. Otherwise auto-pass or the initiative player's pass type decides, and both
			// are checked after BlockCurrent has been set.
			bool pass = context.State.LastGamePhase == GamePhaseEnum.Block_Cur_Events
				&& !context.State.ActionTaken;
							
			context = context.SetPhase(new BlockCurrent(), context.State.CurrentPlayer.PlayerId);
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

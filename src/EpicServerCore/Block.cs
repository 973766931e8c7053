/*
 * Handles the block declaration step: Process hands control to the next player's BlockOpp window,
 * passing automatically when auto-pass applies or the initiative player already has a pass type,
 * and GetActionCard adds whether each card can block.
 */
using System;

namespace EpicServerCore
{
	[Serializable]
	public class Block : GamePhase
	{
		#region Properties
		
		public override GamePhaseEnum Name { get { return GamePhaseEnum.Block; } }
		
		#endregion
		
		#region Public methods
		
		public override GameContext Process(GameContext context)
		{
			context = context.SetPhase(new BlockOpp(), context.State.NextPlayer.PlayerId);

			var pass = AutoPass(context) || context.State.InitiativePlayer.PassType != PassEnum.None;

			return pass ? context.ResolveRighteous().Pass() : context.ResolveRighteous();
		}
		
		public override ActionCard GetActionCard(GameCard card, GameState state, bool fast)
		{
			var ac = base.GetActionCard(card, state, fast);
			ac.CanBlock = CanBlock(card, state);
			return ac;
		}

		#endregion
	}
}

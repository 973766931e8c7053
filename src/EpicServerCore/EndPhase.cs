/*
 * Ends a turn along one of two paths. When no action has been taken, it fires end-of-turn triggers
 * on the current player's in-play cards, then on the next player's. It breaks FinalTasked cards,
 * moves each turned in-play card again within play, shifts delayed end-of-turn effects into the
 * Normal queue, and switches to EndPhaseResolve before resolving the queue. When an action has
 * been taken, it returns to MainPhase for the current player with attacking off and passes if
 * auto-pass or a pass type applies.
 */
using System;
using System.Linq;

namespace EpicServerCore
{
	[Serializable]
	public class EndPhase : GamePhase
	{
		#region Fields
		
		#endregion

		#region Properties
		
		public override GamePhaseEnum Name { get { return GamePhaseEnum.Opp_EndPhase; } }
		
		#endregion
		
		#region Constructors
		
		#endregion
		
		#region Public methods

		public override GameContext Process(GameContext context)
		{
			if (!context.State.ActionTaken)
			{
				context = context.DoTriggers(context.State.GetCards(CardLocation.InPlay, context.State.CurrentPlayerId), TriggerTime.EndOfTurn);
				context = context.DoTriggers(context.State.GetCards(CardLocation.InPlay, context.State.NextPlayerId), TriggerTime.EndOfTurn);

				context = context.Break(context.State.AllCards.Where(c => c.Is(context.State, "FinalTasked")));
				
				foreach (var usedCard in context.State.AllCards.Where(c => c.Is(context.State, "Turned") && c.Location ==CardLocation.InPlay))
				{
					context = context.MoveCard(usedCard, CardLocation.InPlay, MoveCardReason.Move, false, true);
				}

				//Resolve delayed triggers
				foreach (EffectContext effect in context.State.Effects.Where(e => e.Queue == EffectQueueEnum.DelayedEndOfTurnTrigger ))
				{
					// Each delayed effect is removed and re-added with its queue set to Normal, so
					// it sits in the Normal queue when ResolveEffectsQueue runs below.
					context = context.RemoveEffect(effect).AddEffect(effect.WithQueue(EffectQueueEnum.Normal));
				}

				return context.SetPhase(new EndPhaseResolve(), -1).ResolveEffectsQueue();
			}

			context = context.SetPhase(new MainPhase(), context.State.CurrentPlayer.PlayerId);
			context = context.WithState(s => s.SetAttacking(false));
				
			bool pass = AutoPass(context) || context.State.InitiativePlayer.PassType != PassEnum.None;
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

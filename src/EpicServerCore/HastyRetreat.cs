/*
 * Returns the first targeted card to its owner's hand. If that champion is controlled by someone
 * other than the source card's controller and is not blocked, its controller first draws one card.
 * The draw check runs before the move, so control and the "Blocked" state are read while the
 * champion is still where it was. Only the first card target is used, and without one nothing
 * changes.
 */
using System;
using System.Linq;

namespace EpicServerCore
{
	[Serializable]
	public class HastyRetreat : TargetedEffect
	{
		public HastyRetreat()
		{
		}

		public HastyRetreat(HastyRetreat src) : base(src)
		{
		}

		public override GameContext Execute(GameContext gameContext, EffectContext ctx)
		{
			gameContext.Logger.Log("Executing HastyRetreat effect {0}", GetType().Name);
			var targetedCtx = ctx as TargetedEffectContext;
			var target = targetedCtx.Targets.FirstOrDefault(t => t.TargetType == TargetType.Card);
			if (target == null)
			{
				return gameContext;
			}

			var champion = gameContext.State.GetCard<Champion>(target.Id);
			// Both conditions are needed: an opposing champion that is blocked, or one the
			// source's controller controls, causes no draw.
			if (champion.ControllerId(gameContext.State) != ctx.Source.ControllerId(gameContext.State) &&
				!champion.Is(gameContext.State, "Blocked"))
			{
				gameContext = gameContext.DrawCards(champion.ControllerId(gameContext.State), 1);
			}

			// The champion moves to the hand whether or not a card was drawn.
			gameContext = gameContext.MoveCard(champion, CardLocation.Hand, MoveCardReason.Move, false, false);
			return gameContext;
		}

		public override string Description => "Return target attacking champion to its owner's hand. If it was attacking you and was unblocked, its controller draws a card.";

		public override Effect Clone()
		{
			return new HastyRetreat(this);
		}
	}
}

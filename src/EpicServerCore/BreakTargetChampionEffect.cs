/*
 * Breaks every target champion by handing the full target set to one GameContext.Break call, with
 * no filtering of its own. Description uses Text when it is set and otherwise a fixed default.
 */
using System;
using System.Collections.Generic;

namespace EpicServerCore
{
	[Serializable]
	public class BreakTargetChampionEffect : TargetedEffect
	{
		public BreakTargetChampionEffect()
		{
		}

		public BreakTargetChampionEffect(BreakTargetChampionEffect src) : base(src)
		{
		}

		public override GameContext ApplyCardEffect(IEnumerable<GameCard> targets, GameContext gameCtx,
			EffectContext effectCtx)
		{
			return gameCtx.Break(targets);
		}

		public override string Description => string.IsNullOrEmpty(Text) ? "Break target champion" : Text;

		public override Effect Clone()
		{
			return new BreakTargetChampionEffect(this);
		}
	}
}

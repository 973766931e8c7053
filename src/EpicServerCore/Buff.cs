/*
 * Adds a stats buff to every target card, with no location check and no client update action.
 * Timing defaults to Continuous, which differs from BuffEffect. Offense and Defense are readonly,
 * so outside of XML loading they can only be set through the copy constructor.
 */
using System;
using System.Collections.Generic;
using Qualenia.Xml;

namespace EpicServerCore
{
	[Serializable]
	public class Buff : TargetedEffect
	{
		[FromXml(PropertyName = "Offense")]
		public readonly int Offense;
		[FromXml(PropertyName = "Defense")]
		public readonly int Defense;
		[FromXml(PropertyName = "Timing")]
		public BuffTiming Timing = BuffTiming.Continuous;

		public Buff()
		{
		}
		
		public Buff(Buff src) : base(src)
		{
			Offense = src.Offense;
			Defense = src.Defense;
			Timing = src.Timing;
		}

		public override GameContext ApplyCardEffect(IEnumerable<GameCard> targets, GameContext gameCtx, EffectContext effectCtx)
		{
			foreach (var target in targets)
			{
				// When both values are zero, no buff is added and the context comes back
				// unchanged.
				if (Offense != 0 || Defense != 0)
				{
					gameCtx = gameCtx.AddCardBuff(new ChampionStatsBuff(Offense, Defense, target.Id, effectCtx.Source, Timing));
				}
			}

			return gameCtx;
		}

		public override Effect Clone()
		{
			return new Buff(this);
		}
	}
}

/*
 * Banishes target cards while leaving out any in-play card marked "Unbanishable". Two or fewer
 * cards are banished one call at a time, while larger groups go through a single Banish call.
 * Description falls back to a fixed text when Text is empty.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace EpicServerCore
{
	[Serializable]
	public class BanishTargetEffect : TargetedEffect
	{
		public BanishTargetEffect()
		{
		}

		public BanishTargetEffect(BanishTargetEffect src) : base(src)
		{
		}

		public override GameContext ApplyCardEffect(IEnumerable<GameCard> targets, GameContext gameCtx,
			EffectContext effectCtx)
		{
			IList<GameCard> list = targets as IList<GameCard> ?? targets.ToList();
			// The exclusion needs both conditions: an "Unbanishable" card that is in the discard
			// pile is still banished.
			list = list.Except(list.Where(t => t.Is(gameCtx.State, "Unbanishable") && t.Location == CardLocation.InPlay)).ToList();
			// With 2 cards Banish runs twice with one card each; with 3 cards it runs once with
			// the whole list.
			if (list.Count <= 2)
			{
				foreach (var t in list)
				{
					gameCtx = gameCtx.Banish(new List<GameCard>
					{
						t
					});
				}
			}
			else
			{
				gameCtx = gameCtx.Banish(list.ToList());
			}

			return gameCtx;
		}

		public override string Description => string.IsNullOrEmpty(Text) ? "Banish target" : Text;

		public override Effect Clone()
		{
			return new BanishTargetEffect(this);
		}
	}
}

/*
 * Applies stats and controller buffs directly to target cards in allowed locations and reports the
 * changed cards to clients. Each buff is added through AddCardBuff on the returned context, so
 * gameCtx must be reassigned every time. After a target is processed, its card data is snapshotted
 * for the SetCardsAction, which is queued only when Timing is not Continuous and at least one card
 * was processed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Qualenia.Xml;

namespace EpicServerCore
{
	[Serializable]
	public class BuffEffect : LocationRestrictedTargetedEffect
	{
		[FromXml(PropertyName = "Offense")]
		public int Offense;
		[FromXml(PropertyName = "Defense")]
		public int Defense;
		/// <summary>
		/// None means no controller change; any other value picks the player who gains control
		/// until the buff expires.
		/// </summary>
		[FromXml(PropertyName = "Controller")]
		public TargetSelectorPlayerEnum Controller = TargetSelectorPlayerEnum.None;
		[FromXml(PropertyName = "Timing")]
		public BuffTiming Timing = BuffTiming.TillEndOfTurn;

		public BuffEffect()
		{
		}

		public BuffEffect(BuffEffect src) : base(src)
		{
			Offense = src.Offense;
			Defense = src.Defense;
			Controller = src.Controller;
			Timing = src.Timing;
		}

		public override GameContext ApplyCardEffect(IEnumerable<GameCard> targets, GameContext gameCtx, EffectContext effectCtx)
		{
			var dataCards = new List<CardData>();
			foreach (var target in targets)
			{
				if (!AllowedLocations.Contains(target.Location))
				{
					continue;
				}
				if (Offense != 0 || Defense != 0)
				{
					gameCtx = gameCtx.AddCardBuff(new ChampionStatsBuff(Offense, Defense, target.Id, effectCtx.Source, Timing));
				}
				if (Controller != TargetSelectorPlayerEnum.None)
				{
					// The player is resolved against the current state for each target, so every
					// target gets the same player unless the state changes that choice.
					gameCtx = gameCtx.AddCardBuff(new ControllerBuff(
						GameState_TargetSelectorPlayer.GetPlayer(gameCtx.State, Controller).PlayerId,
						GameState_TargetSelectorPlayer.GetPlayer(gameCtx.State, Controller).Name,
						target.Id, effectCtx.Source, Timing));
				}
				// Card data is read after the buffs above, so the snapshot already includes them.
				dataCards.Add(gameCtx.GetCardData(target.Id));
			}

			// A target that passed the location check still counts here even when no buff was
			// added, so a SetCardsAction is still sent for it.
			if (Timing == BuffTiming.Continuous || !dataCards.Any())
			{
				return gameCtx;
			}

			return gameCtx.AddAction(new SetCardsAction(dataCards.ToArray()));
		}

		public override Effect Clone()
		{
			return new BuffEffect(this);
		}
	}
}

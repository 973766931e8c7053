/*
 * Places counters on each target card that sits in an allowed location, then tells clients about
 * the changed cards. For every counter it creates, it can attach a stats buff and a controller
 * buff, so the buffs ride on the counter rather than on the card directly. Each counter is added
 * to the state through an immutable WithState/WithCounters chain, so gameCtx must be reassigned at
 * every step. A SetCardsAction carrying the refreshed card data is queued only for non-continuous
 * timing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Qualenia.Xml;

namespace EpicServerCore
{
	[Serializable]
	public class AddCounterEffect : LocationRestrictedTargetedEffect
	{
		[FromXml(PropertyName = "Offense")]
		public int Offense;
		[FromXml(PropertyName = "Defense")]
		public int Defense;
		[FromXml(PropertyName = "Controller")]
		public TargetSelectorPlayerEnum Controller = TargetSelectorPlayerEnum.None;
		[FromXml(PropertyName = "Timing")]
		public BuffTiming Timing = BuffTiming.TillEndOfTurn;
		[FromXml(PropertyName = "Count")]
		public int Count = 1;
		[FromXml(PropertyName = "UseDamageTakenAsCount")]
		public bool UseDamageTakenAsCount;
		/// <summary>
		/// Identifies the kind of counter created; the same id is given to every counter made by
		/// one execution.
		/// </summary>
		[FromXml(PropertyName = "CounterId")]
		public string CounterId { get; set; }

		public AddCounterEffect()
		{
		}

		public AddCounterEffect(AddCounterEffect src) : base(src)
		{
			Offense = src.Offense;
			Defense = src.Defense;
			Controller = src.Controller;
			Timing = src.Timing;
			Count = src.Count;
			UseDamageTakenAsCount = src.UseDamageTakenAsCount;
			CounterId = src.CounterId;
		}

		/// <summary>
		/// Returns the updated context; cards outside AllowedLocations are skipped and are not
		/// included in the SetCardsAction.
		/// </summary>
		public override GameContext ApplyCardEffect(IEnumerable<GameCard> targets, GameContext gameCtx, EffectContext effectCtx)
		{
			var resolvedTargets = new List<GameCard>();
			foreach (var target in targets)
			{
				// Only place counters on cards in allowed locations
				if (!AllowedLocations.Contains(target.Location))
				{
					continue;
				}

				// This reassigns the Count field itself, so later non-champion targets in the same
				// loop reuse the last champion's damage value.
				if (target is Champion && UseDamageTakenAsCount)
				{
					Count = (target as Champion).Damage(gameCtx.State);
				}

				// With Count 3 and Offense 1, three separate counters are added, each with its own
				// +1 stats buff.
				for (var i = 0; i < Count; i++)
				{
					var counter = new Counter(CounterId, target.Id);
					if (Offense != 0 || Defense != 0)
					{
						counter.Buffs.Add(new ChampionStatsBuff(Offense, Defense, target.Id, effectCtx.Source, Timing));
					}
					if (Controller != TargetSelectorPlayerEnum.None)
					{
						counter.Buffs.Add(new ControllerBuff(
							GameState_TargetSelectorPlayer.GetPlayer(gameCtx.State, Controller).PlayerId,
							GameState_TargetSelectorPlayer.GetPlayer(gameCtx.State, Controller).Name,
							target.Id, effectCtx.Source,
							Timing
						));
					}
					gameCtx = gameCtx.WithState(s => s.WithCounters(c => c.Add(counter)));
				}
				resolvedTargets.Add(target);
			}

			// Continuous timing and an empty target list both return without queuing a client
			// update.
			if (Timing == BuffTiming.Continuous || !resolvedTargets.Any())
			{
				return gameCtx;
			}

			// Card data is read from the final gameCtx.State, so it reflects every counter added
			// above.
			return gameCtx.AddAction(new SetCardsAction(resolvedTargets.Select(c => c.CardData(gameCtx.State)).ToArray()));
		}

		public override Effect Clone()
		{
			return new AddCounterEffect(this);
		}
	}
}

/*
 * Runs a card that banishes itself together with chosen discard-pile cards, reveals that many deck
 * cards, and lets the initiative player keep one. It resolves in two stages. First it drops the
 * pending low-queue effect, banishes the chosen cards plus the source, and moves cards from the
 * deck to the reveal area. Then it queues a low-queue pick effect that moves one revealed card to
 * hand and banishes the rest.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace EpicServerCore
{
	[Serializable]
	public class ArcaneResearch : TargetedEffect
	{
		public ArcaneResearch()
		{
		}

		public ArcaneResearch(TargetedEffect src) : base(src)
		{
		}

		public override GameContext Execute(GameContext gameContext, EffectContext ctx)
		{
			gameContext.Logger.Log("Executing ArcaneResearch effect {0}", GetType().Name);
			var targetedCtx = ctx as TargetedEffectContext;
			var cardTargets = targetedCtx.Targets.Where(t => t.TargetType == TargetType.Card);
			// The source card is banished too, so two chosen cards give a reveal count of 3.
			var revealCount = cardTargets.Count() + 1;
			var playerId = gameContext.State.InitiativePlayer.PlayerId;
			// This comma-joined list of chosen card ids plus the source id is embedded in the
			// selector below, so that only those cards are banished.
			var ids = string.Join(",", cardTargets.Select(t => t.Id.ToString()).Concat(new[] { ctx.Source.Id.ToString() }).ToArray());

			var banishChosen = new SelectorEffect
			{
				FinalEffect = new BanishTargetEffect { Shuffle = true, Mass = true },
				TargetSelector = CardRepository.ParseCardsTargetSelector($"Initiative.Discard+SpellCast.Ids(ids:{ids})", false)
			};

			// First throws if no low-queue effect is pending, so this effect expects to run while
			// one is queued.
			var lowQueueEffectId = gameContext.State.Effects.First(e => e.Queue == EffectQueueEnum.Low).Id;
			gameContext = gameContext.RemoveEffect(lowQueueEffectId);
			gameContext = banishChosen.Execute(gameContext, ctx);

			var deck = gameContext.State.GetCards(CardLocation.Deck, playerId).ToList();
			// Takes the last revealCount cards in the order GetCards returns; Math.Max keeps the
			// skip at zero when the deck is smaller, e.g. 2 cards with revealCount 3 moves both.
			gameContext = gameContext.MoveCards(deck.Skip(Math.Max(0, deck.Count - revealCount)).ToList(), CardLocation.RevealDeck, MoveCardReason.RevealDeck, false);

			var pickCard = new MoveCardEffect
			{
				Loc = CardLocation.Hand,
				Player = TargetSelectorPlayerEnum.Initiative,
				Reason = MoveCardReason.Reveal,
				TargetSelector = CardRepository.ParseCardsTargetSelector("Initiative.RevealDeck", false),
				MinTargets = 1,
				MaxTargets = 1,
				Text = "Put one of cards into your hand and banish the rest.",
				TargetEffectType = "Recover",
				NextEffect = new SelectorEffect
				{
					FinalEffect = new BanishTargetEffect { Shuffle = true, Mass = true },
					TargetSelector = CardRepository.ParseCardsTargetSelector("Initiative.RevealDeck", false)
				}
			};
			// Queued on the low queue so the player's pick happens after the banish and the reveal
			// above have resolved.
			gameContext = EffectsExtension.AddEffect(gameContext, pickCard, ctx.Source, playerId, EffectQueueEnum.Low);
			return gameContext;
		}

		public override string Description => "Banish this card and any number of cards from your discard pile. For each card banished this way, reveal a card from the top of your deck. Put one of them into your hand and banish the rest.";

		public override Effect Clone()
		{
			return new ArcaneResearch(this);
		}
	}
}

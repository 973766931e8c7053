/*
 * Base for every phase: each subclass supplies its Name and Process step and uses the shared
 * helpers here. AutoPass and ResetPassType manage passing, while CanPlay, CanUsePowers, CanAttack
 * and CanBlock decide what a card may do. GetActionCard, GetEffects and GetCardPowers build
 * per-card ActionCard and PowerData results. The previews in GetEffects and GetCardPowers play the
 * card or power on a new GameContext built from new GameState(state) and read the first queued
 * effect.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace EpicServerCore
{
	[Serializable]
	public abstract class GamePhase
	{
		#region Properties

		public abstract GamePhaseEnum Name { get; }
	
		#endregion

		#region Public methods

		public abstract GameContext Process(GameContext context);

		/// <summary>
		/// Auto-pass applies only when no triggers are resolving, no action cards exist and
		/// Config.AutoPass is on.
		/// </summary>
		public bool AutoPass(GameContext context)
		{
			// theres no actions 
			// the whole flow is not inside triggerResolver
			if (context.State.ResolvingTriggers)
				return false;

			if (context.HasActionCards())
				return false;

			if (!context.State.Config.AutoPass)
				return false;

			return true;
		}

		#endregion

		#region Protected methods

		/// <summary>
		/// A Turn pass type is left as it is, and attackers are then not cleared either; any other
		/// pass type becomes Normal, with attackers cleared only when clearAttackers is true.
		/// </summary>
		protected GameContext ResetPassType(GameContext gameContext, TargetSelectorPlayerEnum player, bool clearAttackers = true)
		{
			if (gameContext.State.GetPlayer(player).PassType != PassEnum.Turn)
			{
				return gameContext
					.WithState(s => s.WithPlayer(s.GetPlayer(player)
						.SetPassType(PassEnum.Normal)))
					.WithState(s => s.ClearAttackers(),
						s => clearAttackers);
			}

			return gameContext;
		}

		/// <summary>
		/// A card with id -1 throws InvalidOperationException; subclasses add their flags to the
		/// returned card.
		/// </summary>
		public virtual ActionCard GetActionCard(GameCard card, GameState state, bool fast)
		{
			var ac = new ActionCard();

			if (card.Id != -1)
			{
				ac.Id = card.Id;
			}
			else
			{
				throw new System.InvalidOperationException("All cards should have id.");
			}

			return ac;
		}

		public bool Is(GamePhaseEnum value)
		{
			return Name == value;
		}

		/// <summary>
		/// A card is playable only when all of these hold. It must be in hand, unless
		/// ignoreLocation is set. Its owner must be able to pay for it. A champion needs
		/// Cur_MainPhase or Ambush, unless ignorePhase is set. A choice event needs some choice
		/// whose costs are all payable and conditions all met. Example: an affordable champion
		/// without Ambush, held in hand during Block, is refused.
		/// </summary>
		public bool CanPlay(GameCard card, GameState state, bool ignoreLocation = false, bool ignorePhase = false)
		{
			// check if in hand - it's common check.
			if (card.Location != CardLocation.Hand && !ignoreLocation)
				return false;

			if (!state.GetPlayer(card.OwnerId).CanPay(card, state, false))
				return false;

			//block check if card is champion and phase is not mainPhase and card is not ambush
			if ((card is Champion) && ((!state.Phase.Is(GamePhaseEnum.Cur_MainPhase)) && !ignorePhase)
				&& !card.Is(state, "Ambush"))
			{
				return false;
			}

			EventCard eventCard = card as EventCard;

			//block check if event card has choice effect, but all choices is not payable
			if (eventCard != null && eventCard.MainEffect is ChoiceEffect
				&& !((eventCard.MainEffect as ChoiceEffect).Choices.Any(power =>
					power.Costs.TrueForAll(c => c.IsPayable(card, state)) && 
					power.Conditions.All(c => c.IsMet(card, state)))))
			{
					return false;
			}

			return true;
		}

		public EffectInfo GetEffects(GameCard card, GameState state)
		{
			if (card.Location != CardLocation.Hand || ! (card is EventCard) || !card.CanCancel)
				return null;

			EffectInfo effectInfo = null;

			// The preview keeps the first queued effect only if playing the card left Normal-queue
			// triggers resolving.
			var cloneGameContext = new GameContext(new GameState(state));
			cloneGameContext = cloneGameContext.PlayCard(card.Id, new List<EffectInput>(), true);
			if (cloneGameContext.State.ResolvingTriggers
				&& cloneGameContext.State.ResolvingQueue == EffectQueueEnum.Normal)
			{
				effectInfo = cloneGameContext
				.State
				.EffectsQueue
				.FirstOrDefault();
			}

			if (effectInfo is ChoiceEffectInfo choiceEffectInfo)
			{
				for (int i = 0; i < choiceEffectInfo.Choices.Count; i++)
				{
					// Each choice starts from its own new state built from the preview, and its
					// follow-up effect is kept only if the game has not ended and the initiative
					// player is resolving Normal-queue triggers.
					var cloneGameContextForChoice = new GameContext(new GameState(cloneGameContext.State));
					cloneGameContextForChoice = cloneGameContextForChoice
						.ResolveChoiceEffect(choiceEffectInfo.Id, i, true);
					if (!cloneGameContextForChoice.State.GameEnded 
						&& cloneGameContextForChoice.State.ResolvingTriggers 
						&& cloneGameContextForChoice.State.ResolvingQueue == EffectQueueEnum.Normal 
						&& cloneGameContextForChoice.State.ResolvingPlayerId == cloneGameContextForChoice.State.InitiativePlayer.PlayerId)
					{
						choiceEffectInfo.Choices[i].NextEffectInfo = cloneGameContextForChoice
						.State
						.EffectsQueue
						.FirstOrDefault();
					}
				}
			}

			return effectInfo;
		}

		public bool CanUsePowers(GameCard card, GameState state)
		{
			Champion champCard = card as Champion;
			if (champCard != null)
			{
				// Champions outside play and discard get no powers. A deploying champion without
				// Blitz, or an expended one, needs a power with some cost other than
				// ExpendPowerCost. A prepared or flipped champion needs any available power.
				if (champCard.Location != CardLocation.InPlay && champCard.Location != CardLocation.Discard)
				{
					return false;
				}

				if ((champCard.Is(state, "Deploying") && !champCard.Is(state, "Blitz"))
					|| champCard.Position == CardPosition.Expended)
				{
					return champCard.Abilities.OfType<Power>().Any(p => p.Costs.Any(c => !(c is ExpendPowerCost)))
						&& champCard.GetAvailablePowers(state).Any();
				}
				else if (champCard.Position == CardPosition.Prepared || champCard.Position == CardPosition.Flipped)
				{
					return champCard.Abilities.OfType<Power>().Any() && champCard.GetAvailablePowers(state).Any();
				}
			}

			EventCard eventCard = card as EventCard;
			if (!(eventCard == null))
			{
				return eventCard.Location == CardLocation.Discard
					   && eventCard.GetAvailablePowers(state).Any();
			}

			return false;
		}

		public bool CanAttack(GameCard card, GameState state)
		{
			Champion champCard = card as Champion;
			if (state.PlayerProperties.AllProperties(card.ControllerId(state), "CannotAttack").Any())
				return false;

			// Attacking needs a prepared in-play champion, not deploying unless it has Blitz,
			// whose controller has no CannotAttack property.
			return champCard != null
			    && champCard.Position == CardPosition.Prepared
			    && champCard.Location == CardLocation.InPlay
			    && (!champCard.Is(state, "Deploying") || champCard.Is(state, "Blitz"));
		}

		public bool CanBlock(GameCard card, GameState state, bool ignorePhase = false, bool ignoreLocation = false)
		{
			Champion champCard = card as Champion;
			if (!ignorePhase && Name != GamePhaseEnum.Block)
				return false;

			// Blocking needs a prepared champion in play, or anywhere with ignoreLocation, that
			// some opposing combatant can be blocked by; outside Block this fails unless
			// ignorePhase is set.
			return champCard != null
			    && champCard.Position == CardPosition.Prepared
			    && (champCard.Location == CardLocation.InPlay || ignoreLocation)
			    && state.GetCombatants(state.OtherPlayer(card.ControllerId(state)).PlayerId).Any(c => c.CanBeBlockedBy(state, card));
		}

		public List<PowerData> GetCardPowers(GameCard card, GameState state)
		{
			var champCard = card as Champion;
			if (champCard != null)
			{
				List<Power> availablePowers = champCard.GetAvailablePowers(state);
				var availablePowersIds = new List<PowerData>();
				foreach (Power power in availablePowers)
				{
					PowerData pd = new PowerData
					{
						Id = power.Id,
						Description = power.Effect.Description,
						StringId = power.StringId,
						Costs = power.Costs.Select(cost => cost.CostType).ToList()
					};

					var cloneGameContext = new GameContext(new GameState(state));
					// Each power is previewed like GetEffects, keeping the first queued effect
					// only when the initiative player is resolving Normal-queue triggers.
					cloneGameContext = cloneGameContext.PlayPower(power.Id, null, true);
					if (cloneGameContext.State.ResolvingTriggers
						&& cloneGameContext.State.ResolvingQueue == EffectQueueEnum.Normal
						&& cloneGameContext.State.ResolvingPlayerId == cloneGameContext.State.InitiativePlayer.PlayerId)
					{
						pd.Effect = cloneGameContext
						.State
						.EffectsQueue
						.FirstOrDefault();
					}

					availablePowersIds.Add(pd);
				}

				return availablePowersIds;
			}

			// Other cards are read as event cards and get power data with no effect preview.
			var eventCard = card as EventCard;
			return eventCard.GetAvailablePowers(state).Select(power => new PowerData
			{
				Id = power.Id,
				Description = power.Effect.Description,
				StringId = power.StringId,
				Costs = power.Costs.Select(cost => cost.CostType).ToList()
			}).ToList();
		}
		#endregion
	}
}

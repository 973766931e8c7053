/*
 * Moves a list of cards to one destination and reports the moves as client actions. Execute stores
 * the destination, reason and flags in fields, then folds ProcessCard over the cards so each one
 * sees the context left by the one before. GenerateActions then turns the collected MovedCardsData
 * into actions. Before each card is placed, the Leave hook runs, and GetTransit picks the subclass
 * whose Leave fits the source location.
 */
using System.Collections.Generic;
using System.Linq;

namespace EpicServerCore
{
    public class CardTransit
    {
        /// <summary>
        /// Tokens sent out of play are recorded as RemoveToken; every other card is recorded under
        /// Reason.
        /// </summary>
        protected List<KeyValuePair<MoveCardReason, CardData>> MovedCardsData = new List<KeyValuePair<MoveCardReason, CardData>>();
        protected MoveCardReason Reason;
        protected CardLocation Destination;
        protected bool Bottom;
        protected bool IgnoreInPlayTriggers;

        private GameContext ProcessCard(GameContext context, GameCard card)
        {
            var originalCard = card;
            var newCard = originalCard;

            if (context.State.HasContinuousInGame)
            {
                context = context.WithState(s => s.SetCardContinuousNeedUpdate(true).SetPlayerContinuousNeedUpdate(true));
            }

            // Leave may swap newCard through ref, so the rest of this method places whatever card
            // the subclass returned.
            context = Leave(context, originalCard, ref newCard);

            if (Destination == CardLocation.InPlay && !IgnoreInPlayTriggers)
            {
                // Added whenever the destination is InPlay, even for a card that is already in
                // play, unless in-play triggers are ignored.
                context = context.AddCardProperty(CardProperties.Get(card.Id, "Deploying", false, BuffTiming.TillStartOfTurn));
            }

            //Tokens can only be in play
            if (card.Is(context.State, "Token") && Destination != CardLocation.InPlay)
            {
                newCard = newCard.SetLocation(CardLocation.RemovedFromGame);
                context = context.WithState(s => s.SetCard(newCard));

                // The data is read before the RemoveCard below, because afterwards the card is
                // gone from the state.
                MovedCardsData.Add(new KeyValuePair<MoveCardReason, CardData>(MoveCardReason.RemoveToken, context.GetCardData(newCard.Id)));
                //If a token ends outside the play, it is moved out of the game and removed.
                context = context.WithState(s => s.RemoveCard(card));
                return context;
            }

            // New cards have no original in the state to remove, and they skip the discard,
            // continuous and enters-play steps.
            if (Reason == MoveCardReason.AddToken || Reason == MoveCardReason.AddCard)
            {
                newCard = newCard.SetLocation(Destination);
                context = context.WithState(s => s.AddCard(newCard));
                MovedCardsData.Add(new KeyValuePair<MoveCardReason, CardData>(Reason, context.GetCardData(newCard.Id)));

                return context;
            }

            newCard = newCard.SetLocation(Destination);
            context = context.WithState(s => s.RemoveCard(originalCard).AddCard(newCard, Bottom));
            MovedCardsData.Add(new KeyValuePair<MoveCardReason, CardData>(Reason, context.GetCardData(newCard.Id)));

            if (Destination == CardLocation.Discard)
            {
                context = context.DoTriggers(newCard, TriggerTime.EntersDiscardPile);
            }

            // Entering play turns the game-wide continuous flag on. Leaving play turns it off only
            // if no continuous card is left in play.
            if (card.Abilities.Any(a => a is ContinuousAbility))
            {
                if (Destination == CardLocation.InPlay)
                {
                    context = context.WithState(s => s.SetHasContinuous(true));
                }
                else if (originalCard.Location == CardLocation.InPlay)
                {
                    if (!context.State.HasContinuousCardInPlay())
                    {
                        context = context.WithState(s => s.SetHasContinuous(false));
                    }
                }

                context = context.WithState(s => s.SetCardContinuousNeedUpdate(true).SetPlayerContinuousNeedUpdate(true));
            }
            
            // A card moved from play back into play fires none of EntersPlay, Tribute or Loyalty.
            if (Destination == CardLocation.InPlay && originalCard.Location != CardLocation.InPlay && !IgnoreInPlayTriggers)
            {   
                context = context.DoTriggers(newCard, TriggerTime.EntersPlay).DoTriggers(newCard, TriggerTime.Tribute).DoTriggers(newCard, TriggerTime.Loyalty);
            }

            return context;
        }

        public GameContext Execute(GameContext context, List<GameCard> cards, CardLocation destination, MoveCardReason reason, bool bottom = false, bool ignoreInPlayTriggers = false)
        {
            IgnoreInPlayTriggers = ignoreInPlayTriggers;
            Reason = reason;
            Destination = destination;
            Bottom = bottom;

            context = cards.Aggregate(context, ProcessCard);
            return GenerateActions(context);
        }

        protected virtual GameContext Leave(GameContext context, GameCard originalCard, ref GameCard newCard)
        {
            return context;
        }

        protected GameContext GenerateActions(GameContext context)
        {
            // Groups are built by reason in first-seen order. For example, a token and then a
            // champion sent to Discard under reason X give a RemoveToken group, then an X group,
            // so four actions.
            var locationsGrouped = MovedCardsData.ToLookup(kvp => kvp.Key, kvp => kvp.Value);
            foreach (var l in locationsGrouped)
            {
                context = context.AddAction(new MoveCardsAction(l.ToArray(), l.Key));
                context = context.AddAction(new SetCardsAction(l.ToArray()));
            }

            return context;
        }

        /// <summary>
        /// Discard and InPlay sources get subclasses; any other source uses the base class, whose
        /// Leave does nothing.
        /// </summary>
        public static CardTransit GetTransit(CardLocation sourceLocation)
        {
            switch (sourceLocation)
            {
                case CardLocation.Discard:
                    return new DiscardTransit();
                case CardLocation.InPlay:
                    return new InPlayTransit();
                default:
                    return new CardTransit();
            }
        }
    }
}

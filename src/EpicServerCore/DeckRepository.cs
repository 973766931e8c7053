/*
 * Builds player decks from the card database. The constructor reads the CardsDb text through the
 * loader and keeps every card's string id. The LoadDeck overloads either load a predefined deck,
 * repeating each item Count times, or draw random ids until 30 non-token cards are collected. One
 * overload works in a throwaway GameState and returns card data; the other loads into the caller's
 * state and returns the new state plus the cards.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using com.belvaro;
using EpicCardsShared;
using Newtonsoft.Json;

namespace EpicServerCore
{
    public class DeckRepository
    {
        /// <summary>
        /// Replaced by the constructor argument when one is given, so callers can supply their own
        /// random source.
        /// </summary>
        private QualeniaRandom _random = new QualeniaRandom();
        readonly List<string> cards;
        private IXmlLoader xmlLoader;

        public DeckRepository(IXmlLoader xmlLoader, QualeniaRandom random = null)
        {
            this.xmlLoader = xmlLoader;

            if (random != null)
            {
                _random = random;
            }

            var cardsDB = xmlLoader.LoadTxt("CardsDb");
            var deckBuilderCards = JsonConvert.DeserializeObject<List<DbCard>>(cardsDB, new DeckBuilderCardConverter(typeof(DbCard)));
            cards = deckBuilderCards.Select(c => c.stringId).ToList();
        }

        public List<string> CardsList
        {
            get { return cards; }
        }

        public List<CardData> LoadDeck(int playerId, DeckOptions deckOptions)
        {
            var cardRepository = new CardRepository(xmlLoader);

            var cardsInDeck = new List<GameCard>();
            // A fresh state exists only to give the loaded cards somewhere to live; only their
            // CardData snapshots leave this method.
            var tempState = new GameState(new QualeniaRandom(), new GameConfig(xmlLoader));

            if (deckOptions.GetDeck().Items.Any())
            {
                foreach (var predefinedDeckCard in deckOptions.GetDeck().Items)
                {
                    for (var i = 0; i < predefinedDeckCard.Count; i++)
                    {
                        GameCard gameCard;
                        tempState = cardRepository.LoadCard(predefinedDeckCard.Name, playerId,
                           CardLocation.Deck, tempState, out gameCard);

                        cardsInDeck.Add(gameCard);
                    }
                }

                // Snapshots are taken against tempState, which holds every loaded card.
                return cardsInDeck.Select(c => c.CardData(tempState)).ToList();
            }

            // Ids are drawn with replacement, so a card can appear several times. Tokens are
            // loaded but not counted, and they stay in tempState.
            while (cardsInDeck.Count < 30)
            {
                GameCard gameCard;
                tempState = cardRepository.LoadCard(NextCard(), playerId, CardLocation.Deck, tempState, out gameCard);
                if (gameCard.Is(tempState, "Token"))
                {
                    continue;
                }
                cardsInDeck.Add(gameCard);
            }
            return cardsInDeck.Select(c => c.CardData(tempState)).ToList();
        }

        public GameState LoadDeck(int playerId, GameState state, out List<GameCard> result, DeckOptions deckOptions)
        {
            var cardRepository = new CardRepository(xmlLoader);

            var cardsInDeck = new List<GameCard>();

            // deckOptions may be null here, which falls through to the random deck.
            if (deckOptions != null && deckOptions.GetDeck().Items.Any())
            {
                // The deck is fetched again, this time with the game's Random passed in.
                foreach (var predefinedDeckCard in deckOptions.GetDeck(state.Random).Items)
                {
                    for (var i = 0; i < predefinedDeckCard.Count; i++)
                    {
                        GameCard gameCard;
                        state = cardRepository.LoadCard(predefinedDeckCard.Name, playerId,
                                    CardLocation.Deck, state, out gameCard);

                        cardsInDeck.Add(gameCard);
                    }
                }

                result = cardsInDeck;
                return state;
            }

            while (cardsInDeck.Count < 30)
            {
                GameCard gameCard;
                var loaded = cardRepository.LoadCard(NextCard(), playerId, CardLocation.Deck, state,
                    out gameCard);

                // A token is skipped by keeping the state from before its load.
                if (gameCard.Is(loaded, "Token"))
                {
                    continue;
                }

                state = loaded;
                cardsInDeck.Add(gameCard);
            }

            result = cardsInDeck;
            return state;
        }

        private string NextCard()
        {
            // Draws one id from the list through the repository's random source, whether injected
            // or made at construction.
            return cards[_random.Range(cards.Count)];
        }
    }
}

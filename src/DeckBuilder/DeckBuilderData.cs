/*
 * Holds the state of one deck slot for the builder screen: its type, slot, name, cards string,
 * pool string, id and whether it can be edited. Of builds an instance from a JSON token and
 * returns an empty-valued Option instead of throwing when any field is missing or invalid. GetDeck
 * parses the cards string with DeckValidator.
 */
using System;
using EpicCardsShared;
using EpicServerCore;
using Newtonsoft.Json.Linq;
using qualenia.Functional;

namespace DeckBuilder {
    /// <summary>
    /// Represent data used by DeckBuilder Screen instance
    /// </summary>
    public class DeckBuilderData {

        public string CallerScreen { get; set; }

        public OnlineGameType DeckType { get; set; }

        public int SlotNumber { get; set; }

        /// <summary>
        /// A null or empty stored name falls back to a one-based slot label, so slot 0 reads as
        /// "Deck #1".
        /// </summary>
        public string DeckName {
            get {
                if (string.IsNullOrEmpty(_deckName)) {
                    return $"Deck #{SlotNumber + 1}";
                }

                return _deckName;
            }
            set {
                // Null, empty or whitespace-only values are ignored, so the previous name, or the
                // slot fallback, stays in place.
                if (string.IsNullOrEmpty(value)) {
                    return;
                }

                if (string.IsNullOrEmpty(value.Trim())) {
                    return;
                }

                // The name is trimmed and then cut to EpicConfig.deckNameMaxLength characters, so
                // "  Abc  " is stored as "Abc".
                _deckName = value.Trim();
                _deckName = _deckName.Substring(0, Math.Min(EpicConfig.deckNameMaxLength, _deckName.Length));
            }
        }

        private string _deckName;

        public string DeckCards { get; set; }

        public string DeckCardsPoll { get; set; }

        public string DeckId { get; set; }

        public bool Editable { get; set; }

        public Deck GetDeck() {
            return DeckValidator.DeckFromString(DeckCards);
        }

        /// <summary>
        /// Create DeckBuilderData instance by JToken
        /// </summary>
        /// <param name="deck">JToken describing DeckBuilderData</param>
        /// <returns>DeckBuilderData instance</returns>
        public static Option<DeckBuilderData> Of(JToken deck) {
            try {
                // Each key is read directly, so a missing key or a bad value throws and is handled
                // by the catch below. The deck type is parsed case-insensitively. CallerScreen and
                // DeckCardsPoll are not set here.
                var deckBuilderData = new DeckBuilderData {
                    SlotNumber = deck["slotnumber"].Value<int>(),
                    DeckName = deck["name"].Value<string>(),
                    DeckType = (OnlineGameType) Enum.Parse(typeof(OnlineGameType), deck["decktype"].Value<string>(),
                        true),
                    DeckCards = deck["cards"].Value<string>(),
                    Editable = deck["editable"].Value<bool>(),
                    DeckId = deck["deckid"].Value<string>()
                };
                return Option.Return(deckBuilderData);
            } catch (Exception e) {
                com.belvaro.QualeniaLogger.LogError($"[DeckBuilderData] Cannot create DeckBuilderData by {deck.ToString()}");
                com.belvaro.QualeniaLogger.LogError($"[DeckBuilderData] {e.Message} | {e.StackTrace}");
            }

            // Reached only after an exception. The caller gets an Option wrapping null instead of
            // an exception.
            return Option.Return<DeckBuilderData>(null);
        }
    }
}

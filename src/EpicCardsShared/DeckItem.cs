using System;
using System.Diagnostics.CodeAnalysis;
using Newtonsoft.Json;
using System.Reflection;
using Newtonsoft.Json.Linq;

namespace EpicCardsShared
{
    /// <summary>
    /// Defines an entry of a Deck.
    /// </summary>
    [Serializable]
    [Obfuscation]
    public class DeckItem
    {
        /// <summary>
        /// Gets the name of the card
        /// <remarks>
        /// name is the unique String ID of that card
        /// </remarks>
        /// </summary>
        [JsonProperty(PropertyName = "Name")]
        public string Name;

        /// <summary>
        /// Gets the quantity of each type of card deck can have.
        /// <remarks>Quantity is a property that will be used to instantiate the cards into the game.
        /// </remarks>
        /// </summary>
        [JsonProperty(PropertyName = "Count")]
        public int Count;

        public DeckItem(DbCard card) {
            Name = card.stringId;
            // An inDeckQuantity of 0 becomes a count of 1, so every card from the database appears
            // at least once.
            Count = card.inDeckQuantity == 0 ? 1 : card.inDeckQuantity;
        }

        /// <summary>
        /// Rejects null names and counts below 1; the parameterless constructor used by JSON does
        /// no such check.
        /// </summary>
        public DeckItem(string name, int count) {
            if (name == null) {
                throw new NullReferenceException("name");
            }
            if (count <= 0) {
                throw new ArgumentException("count");
            }
            Name = name;
            Count = count;
        }

        public DeckItem() {
        }
    }
}

/*
 * A deck is a list of DeckItem entries, each a card id with a count, stored under the JSON key
 * "Items". A deck is built from card records with FromSet, or converted to and from Newtonsoft
 * JSON with FromJson and ToJson.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using Newtonsoft.Json;
using System.Reflection;
using Newtonsoft.Json.Linq;
using System.Collections.Immutable;
using Newtonsoft.Json.Serialization;

namespace EpicCardsShared
{
    /// <summary>
    /// Defines a Deck.
    /// </summary>
    [Serializable]
    [Obfuscation]
    public class Deck
    {
        [JsonProperty(PropertyName = "Items")] public List<DeckItem> Items = new List<DeckItem>();

        /// <summary>
        /// Adds the item.
        /// </summary>
        public void AddItem(DeckItem item)
        {
            Items.Add(item);
        }

        /// <summary>
        /// Removes the item.
        /// </summary>
        /// <param name='cardName'>
        /// Card name.
        /// </param>
        public void RemoveItem(string cardName)
        {
            // Find returns the first match or null, and removing null does nothing, so an unknown
            // name leaves the deck unchanged and at most one entry is removed.
            var item = Items.Find(i => i.Name == cardName);
            Items.Remove(item);
        }

        public static Deck FromSet(IEnumerable<DbCard> cards) {
            var d = new Deck();
            // Makes one entry per card without merging, so a card listed twice gives two entries.
            foreach(var c in cards) {
                d.AddItem(new DeckItem(c));
            }
            return d;
        }

        public static Deck FromJson(string json) {
            return Newtonsoft.Json.JsonConvert.DeserializeObject<Deck> (json);
        }

        public static string ToJson(Deck deck) {
            return Newtonsoft.Json.JsonConvert.SerializeObject (deck);
        }

    }
}

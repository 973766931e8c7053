/*
 * Holds a campaign's run state (map, inventory and deck of cards, player health, silver coins and
 * quest log) as immutable snapshots. Each Set method copies the current snapshot through the copy
 * constructor and replaces one property, so callers can chain updates while older snapshots stay
 * unchanged. SaveCampaign and LoadCampaign convert a snapshot to a Base64 string of
 * binary-serialized data and back, and both use the same surrogate selector. EndCampaign reduces
 * the final snapshot to its health and coins.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Reflection;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;

namespace EpicCampaignCore {
    [Serializable]
    [Obfuscation(Exclude = false, ApplyToMembers = true)]
    public class Campaign {
        public Campaign(CampaignMap map) {
            CurrentMap = map;
        }

        /// <summary>
        /// Copy constructor used by every Set method. Inventory and CurrentMap are shared by
        /// reference, while Deck and QuestLog are rebuilt as new immutable lists holding the same
        /// elements.
        /// </summary>
        public Campaign(Campaign state) {
            this.CurrentMap = state.CurrentMap;
            this.Inventory = state.Inventory;
            this.Deck = ImmutableList<DeckCard>.Empty.AddRange(state.Deck);
            this.PlayerHealth = state.PlayerHealth;
            this.QuestLog = ImmutableList<string>.Empty.AddRange(state.QuestLog);
            this.SilverCoins = state.SilverCoins;
        }

        public Campaign(CampaignMap map, ImmutableList<DeckCard> cards, ImmutableList<DeckCard> deck, int coins, int health, ImmutableList<string> log) {
            this.CurrentMap = map;
            this.Inventory = cards;
            this.Deck = deck;
            this.SilverCoins = coins;
            this.PlayerHealth = health;
            this.QuestLog = log;
        }

        public ImmutableList<DeckCard> Inventory { get; private set; }
        public CampaignMap CurrentMap { get; private set; }
        public ImmutableList<DeckCard> Deck { get; private set; }
        public int PlayerHealth { get; private set; }
        public ImmutableList<string> QuestLog { get; private set; }
        public int SilverCoins { get; private set; }


        /// <summary>
        /// The object initializer runs after the copy constructor, so only CurrentMap differs from
        /// this instance. The private setter is reachable here because the code is inside the
        /// class. The other Set methods follow the same pattern.
        /// </summary>
        public Campaign SetCurrentMap(CampaignMap map) {
            return new Campaign(this) { CurrentMap = map };
        }

        public Campaign SetCards(ImmutableList<DeckCard> cards) {
            return new Campaign(this) { Inventory = cards };
        }

        public Campaign SetDeck(ImmutableList<DeckCard> cards) {
            return new Campaign(this) { Deck = cards };
        }

        public Campaign SetCoins(int coins) {
            return new Campaign(this) { SilverCoins = coins };
        }

        public Campaign SetHealth(int health) {
            return new Campaign(this) { PlayerHealth = health };
        }

        public Campaign SetQuestLog(ImmutableList<string> log) {
            return new Campaign(this) { QuestLog = log };
        }

        public string SaveCampaign() {
            IFormatter formatter = new BinaryFormatter { SurrogateSelector = new CampaignSaveSurrogate() };

            // ToArray still returns the written bytes after the using block disposes the stream,
            // so the Base64 conversion can safely come last.
            var stream = new MemoryStream();
            using (stream) {
                formatter.Serialize(stream, this);
            }

            return System.Convert.ToBase64String(stream.ToArray());
        }

        public static Campaign LoadCampaign(string v) {
            // Reading SaveCampaign's output needs the same surrogate selector it used. The binder
            // maps the saved type names back to types.
            IFormatter formatter = new BinaryFormatter { SurrogateSelector = new CampaignSaveSurrogate(), Binder = new EpicServerCore.SavedTypesBinder() };

            var stream = new MemoryStream(System.Convert.FromBase64String(v));
            Campaign state = null;
            using (stream) {
                // Invalid Base64 already fails in FromBase64String. A payload whose root object is
                // not a Campaign fails here with an InvalidCastException.
                state = (Campaign)formatter.Deserialize(stream);
            }
            return state;
        }

        public CampaignSummary EndCampaign() {
            // Only health and coins carry over into the summary. The deck, inventory, map and
            // quest log are dropped.
            CampaignSummary summary = new CampaignSummary(PlayerHealth, SilverCoins);
            return summary;
        }
    }

    public class CampaignSummary {

        public CampaignSummary(int endHealth, int endCoins) {
            EndPlayerHealth = endHealth;
            EndPlayerCoins = endCoins;
        }

        public int EndPlayerHealth { get; private set; }
        public int EndPlayerCoins { get; private set; }
    }
}

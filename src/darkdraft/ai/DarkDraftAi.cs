/*
 * Scores draft picks from a table of per-card base scores and modifiers, and picks the
 * highest-scoring card. DarkDraftAIParser turns a JSON document of categories and cards into
 * CardInfo records, resolving each modifier's category name to its set of card ids, and hands them
 * to DarkDraftAI. DarkDraftAI.Evaluate scores each offered card as its base score, plus its own
 * modifiers measured against the player's deck, passed cards and round, plus bonuses that
 * already-drafted cards grant to it. FixAiFile is a separate pass that rewrites category member
 * names into lowercase, underscore-separated form and returns the re-serialized JSON.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System.Collections.Generic;
using System.Linq;
using System;
using Qualenia.Object;
using epicgameserver.Models;

namespace darkdraft.ai
{
    public class CardModifier
    {
        public CardModifier(int mod, CardModifierType typ, HashSet<string> apply)
        {
            Modifier = mod;
            ModifierType = typ;
            // Each AppliesTo entry is passed through StringUtils.NameToStringId, so later Contains
            // checks against deck and card names compare those converted ids.
            AppliesTo = new HashSet<string>(apply.Select(StringUtils.NameToStringId));
        }

        public int Modifier { get; set; }
        public CardModifierType ModifierType { get; set; }
        public HashSet<string> AppliesTo { get; set; }
    }

    public class CardInfo
    {
        public CardInfo(string c, int baseScore, CardModifier[] mods)
        {
            Card = c;
            BaseScore = baseScore;
            Modifiers = mods;
        }

        public string Card { get; set; }
        public int BaseScore { get; set; }
        public CardModifier[] Modifiers { get; set; }
    }

    public class DarkDraftAI
    {
        public Dictionary<string, CardInfo> CardInfos;

        public DarkDraftAI(IEnumerable<CardInfo> infos)
        {
            // Keyed by Card; ToDictionary throws if two infos share a card name.
            CardInfos = infos.ToDictionary(info => info.Card);
        }

        public string Evaluate(IEnumerable<string> cards, DarkDraftPlayer player, int round)
        {
            // Returns the first card with the highest score, or null when no cards are offered.
            return MaxOf(cards, c => EvaluateCard(c, player, round));
        }

        /// <summary>
        /// The strict greater-than keeps the earliest element on ties; an empty sequence yields
        /// default(T).
        /// </summary>
        private static T MaxOf<T>(IEnumerable<T> sel, Func<T, float> f)
        {
            float maxV = float.MinValue;
            T maxVal = default(T);
            foreach (var t in sel)
            {
                var v = f(t);
                if (v > maxV)
                {
                    maxV = v;
                    maxVal = t;
                }
            }
            return maxVal;
        }

        public static V Lookup<K, V>(Dictionary<K, V> dict, K key)
        {
            V v = default(V);
            if (!dict.TryGetValue(key, out v))
            {
                throw new System.ArgumentException(key + " not found");
            }
            return v;
        }

        /// <summary>
        /// Example: a base of 10 plus a Drafted modifier of 2 whose set matches 3 deck cards gives
        /// 10 + 6 = 16, before future-draft bonuses are added. Lookup throws ArgumentException when
        /// the card has no entry.
        /// </summary>
        public float EvaluateCard(string card, DarkDraftPlayer player, int round)
        {
            var cardInfo = Lookup(CardInfos, card);
            return (cardInfo.BaseScore +
                cardInfo.Modifiers.Sum(m => EvaluateMod(card, player, round, m)) +
                    EvaluateFutureDrafts(card, player.Deck));


        }

        /// <summary>
        /// Sums, over every card already drafted, the FutureDrafts modifiers whose set contains the
        /// candidate card. Each drafted card must itself have an entry in CardInfos, or Lookup
        /// throws.
        /// </summary>
        public float EvaluateFutureDrafts(string card, IEnumerable<string> drafted)
        {
            return drafted.Select(c => Lookup(CardInfos, c)).Sum(inf => 
                inf.Modifiers.Sum(m => {
                    if( m.ModifierType == CardModifierType.FutureDrafts )
                    {
                        return m.AppliesTo.Contains(card) ? m.Modifier : 0.0f;
                    }
                    else
                    {
                        return 0.0f;
                    }
                }));
        }

        public float EvaluateMod(string card, DarkDraftPlayer player, int round, CardModifier mod)
        {
            switch (mod.ModifierType)
            {
                case CardModifierType.Drafted:
                    return mod.Modifier * player.Deck.Count(c => mod.AppliesTo.Contains(c));
                case CardModifierType.Passed:
                    return mod.Modifier * player.PassedCards.Count(c => mod.AppliesTo.Contains(c));
                // FutureDrafts adds nothing here because it is counted from the drafted cards'
                // side in EvaluateFutureDrafts.
                case CardModifierType.FutureDrafts:
                    return 0.0f;
                case CardModifierType.RoundDeduction:
                    // Example: a modifier of 1 in round 3 with one matching deck card gives -1 * 3
                    // * (3 - 1) = -6.
                    return -mod.Modifier * round * (round - player.Deck.Count(c => mod.AppliesTo.Contains(c)));
                case CardModifierType.Loyalty:
                    return mod.Modifier * player.Deck.Count(c => mod.AppliesTo.Contains(c));
                default:
                    // Any enum value without a case above throws.
                    throw new System.InvalidOperationException(mod.ModifierType.ToString());
            }
        }

    }

    public class DarkDraftAIParser
    {
        private class FileCardMod
        {
            public int modifier { get; set; }

            [JsonConverter(typeof(StringEnumConverter))]
            [JsonProperty(PropertyName = "modifierType")]
            public CardModifierType modifierType { get; set; }

            [JsonProperty(PropertyName = "category")]
            public string category { get; set; }
        };

        private class FileCardInfo
        {
            [JsonProperty(PropertyName = "card")]
            public string card { get; set; }

            [JsonProperty(PropertyName = "score")]
            public int score { get; set; }

            [JsonProperty(PropertyName = "mods")]
            public FileCardMod[] mods { get; set; }
        }

        private class DraftAiFile
        {

            [JsonProperty(PropertyName = "categories")]
            public Dictionary<string, string[]> categories { get; set; }

            [JsonProperty(PropertyName = "cards")]
            public FileCardInfo[] cards { get; set; }
        }


        private static V Lookup<K, V>(Dictionary<K, V> dict, K key)
        {
            V v = default(V);
            if (!dict.TryGetValue(key, out v))
            {
                throw new System.ArgumentException(key + " not found");
            }
            return v;
        }

        /// <summary>
        /// A modifier naming a category absent from "categories" makes Lookup throw
        /// ArgumentException, and the whole parse fails. The card projection is lazy and is
        /// materialized by the DarkDraftAI constructor's ToDictionary.
        /// </summary>
        public static DarkDraftAI Parse(string file)
        {
            var wsFile = JsonConvert.DeserializeObject<DraftAiFile>(file);

            var cats = wsFile.categories.ToDictionary(
                kv => kv.Key,
                kv => new HashSet<string>(kv.Value));

            var h = wsFile.cards.Select(c =>
                 new CardInfo(
                     c.card,
                     c.score,
                     c.mods.Select(m =>
                        new CardModifier(
                            m.modifier,
                            m.modifierType,
                            Lookup(cats, m.category)))
                     .ToArray()));
            return new DarkDraftAI(h);
        }
      
        private static string fix(string s)
        {
            // Every character that is not a letter or digit becomes '_', and letters are
            // lowercased, so "Dark Knight" becomes "dark_knight".
            return new string(s.Select(ch => char.IsLetterOrDigit(ch) ? char.ToLowerInvariant(ch) : '_').ToArray());
        }

        private static string[] fix(string[] arr)
        {
            return arr.Select(fix).ToArray();
        }

        public static string FixAiFile(string file)
        {
            var wsFile = JsonConvert.DeserializeObject<DraftAiFile>(file);

            // Entries are copied with ToList before values are written back, so the dictionary is
            // not being enumerated while it changes.
            foreach (var kv in wsFile.categories.ToList())
            {
                wsFile.categories[kv.Key] = fix(kv.Value);
            }
            return JsonConvert.SerializeObject(wsFile);
        }


    }

}

/*
 * Checks a deck against per-card cost and alignment data and reports each broken rule as a message
 * string. Validate joins deck entries to the data by card id, applies a per-alignment cost ratio
 * rule and a 60-card minimum, and records the total card count. String inputs go through
 * DeckFromString, which accepts either the Deck JSON shape or a flat id-to-count object.
 */
using System;
using Newtonsoft.Json;
using System.Linq;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json.Linq;

namespace EpicCardsShared
{
    public class DeckValidationResult
    {
        public int CardCount;
        public List<string> Errors = new List<string>();

        public bool Ok
        {
            // True exactly when no error message was added.
            get { return !Errors.Any(); }
        }
    }

    public class ValidationData
    {
        [JsonProperty(PropertyName = "StringId")] public string Name;
        [JsonProperty(PropertyName = "Cost")] public int Cost;
        [JsonProperty(PropertyName = "Alignment")] public string Alignment;
    }

    public static class ValidationResources
    {
        public static string GetValidationData()
        {
            try
            {
                // The path is relative to the process working directory; on any failure the method
                // returns text beginning with "ERROR:" in place of the file contents and does not
                // throw.
                var txt = File.ReadAllText("epiccardsshared/resources/cardsdb.txt");
                return txt;
            }
            catch (Exception e)
            {
                return "ERROR: File could not be read - " + e.Message;
            }
        }
    }

public static class DeckValidator
{
    public static DeckValidationResult Validate(Deck deckCards, List<ValidationData> data)
    {
        var result = new DeckValidationResult();
        // This is an inner join: deck entries with no matching id in the data drop out of the
        // ratio check but still count toward the 60-card total, and an id listed twice in the data
        // gives one row per match.
        var joined = deckCards.Items.Join(data, deckCard => deckCard.Name, validationItem => validationItem.Name,
            (deckCard, validationItem) =>
                new
                {
                    Name = deckCard.Name,
                    Count = deckCard.Count,
                    Cost = validationItem.Cost,
                    Alignment = validationItem.Alignment
                });

        // For each alignment, twice the number of 0-cost copies must not exceed the number of
        // 1-cost copies; e.g. 3 zero-cost and 5 one-cost copies give 6 > 5, an error, while 6
        // one-cost copies pass.
        foreach (var group in joined.GroupBy(p => p.Alignment)
            .Where(g => g.Where(i => i.Cost == 0).Sum(i => i.Count) * 2 > g.Where(i => i.Cost == 1).Sum(i => i.Count)))
            result.Errors.Add(string.Format(
                "You need (at least) two {0} (1) cost cards for each (0) cost card of the {0} alignment to play this deck in Constructed games",
                group.Key));

        if (deckCards.Items.Sum(c => c.Count) < 60)
            result.Errors.Add("You need (at least) 60 cards in your deck.");

        result.CardCount = deckCards.Items.Sum(c => c.Count);
        return result;
    }

    public static DeckValidationResult Validate(string deckJsonString, string validationData)
    {
        var deckCards = DeckFromString(deckJsonString);
        List<ValidationData> data = JsonConvert.DeserializeObject<List<ValidationData>>(validationData);
        return Validate(deckCards, data);
    }

    public static Deck DeckFromString(string deckJsonString)
    {
        // Only the second parse below is guarded; malformed JSON here throws to the caller.
        Deck deckCards = JsonConvert.DeserializeObject<Deck>(deckJsonString);

        if (deckCards != null && deckCards.Items.Count > 0)
        {
            return deckCards;
        }
        else
        {
            Dictionary<string, int> deck = null;

            try
            {
                // Fallback for a flat object such as {"cruciblequill": 3}, which the first parse
                // reads as a Deck with no items.
                deck = JsonConvert.DeserializeObject<Dictionary<string, int>>(deckJsonString);
            }
            catch (Exception)
            {
                // If neither shape parses, the first result is returned, which may be null or a
                // deck with no items.
                return deckCards;
            }

            deckCards = new Deck();
            if (deck != null && deck.Count > 0)
            {
                foreach (var item in deck.Keys)
                {
                    // The object initializer bypasses the null and count checks of
                    // DeckItem(string, int), so zero or negative counts are kept.
                    deckCards.AddItem(new DeckItem
                    {
                        Count = deck[item],
                        Name = item
                    });
                }
            }
        }

        return deckCards;

    }
}

}

/*
 * Decides whether a deck-builder card passes the current filter settings: cost, alignment,
 * expansion, type, speed and a text search, rejecting on the first mismatch. On first use it reads
 * the CardsDB JSON from Resources and keeps a static list of fast card ids, shared by every
 * instance.
 */
using EpicCardsShared;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class CardFilter
{

    public List<string> alignments;
    public List<string> types;
    public List<string> expansions;
    /// <summary>
    /// -1 means any cost.
    /// </summary>
    public int cost = -1;
    public bool fast;
    public bool slow;

    public string searchText;

    private static List<string> _fastCardsList;

    public bool FilterCard(DbCard card)
    {
        if (_fastCardsList == null)
            InitFilter();

        if (cost != -1 && card.cost != cost)
            return false;

        // A list that is empty or has 4 or more entries sets no limit. The same holds for
        // expansions below, while types limit only when exactly one is chosen.
        if (alignments != null && alignments.Count > 0 && alignments.Count < 4 && !alignments.Contains(card.alignment))
            return false;

        if (expansions != null && expansions.Count > 0 && expansions.Count < 4 && !expansions.Contains(card.expansion))
            return false;

        if (types != null && types.Count > 0 && types.Count < 2 && !types.Contains(card.type))
            return false;

        // Both flags or neither means no speed filter. Fast only rejects champions whose id is not
        // in the fast list. Slow only rejects events and fast champions. Other card types pass
        // either way.
        if (fast && slow)
        {
        }
        else if (!fast && !slow)
        {
        }
        else if (fast)
        {
            if (card.type == "champion" && !_fastCardsList.Contains(card.stringId))
                return false;
        }
        else
        {
            if (card.type == "event")
                return false;
            if (card.type == "champion" && _fastCardsList.Contains(card.stringId))
                return false;
        }

        if (!string.IsNullOrEmpty(searchText))
        {
            // The field itself is lowered, so the stored search text changes after the first card
            // is checked.
            searchText = searchText.ToLowerInvariant();
            if (!FindInTexts(card))
                return false;
        }

        return true;
    }

    private void InitFilter()
    {
        string json = Resources.Load<TextAsset>("CardsDB").ToString();
        List<DbCard> allCards = JsonConvert.DeserializeObject<List<DbCard>>(json, new DeckBuilderCardConverter(new Type[] { typeof(DbCard) }));
        List<DbCard> fastCards = allCards.Where(c => c.isFast == true).ToList();
        _fastCardsList = new List<string>(fastCards.Select(c => c.stringId));
    }

    private bool FindInTexts(DbCard card)
    {
        // Matches the search as a substring of name, type, subtype, rulings, rules text or
        // discard-pile text, ignoring case. Each of these fields must be non-null.
        if (card.name.ToLowerInvariant().IndexOf(searchText) != -1)
            return true;
        if (card.type.ToLowerInvariant().IndexOf(searchText) != -1)
            return true;
        if (card.subtype.ToLowerInvariant().IndexOf(searchText) != -1)
            return true;
        if (card.rulings.ToLowerInvariant().IndexOf(searchText) != -1)
            return true;
        if (card.rulesText.ToLowerInvariant().IndexOf(searchText) != -1)
            return true;
        if (card.discardPileText.ToLowerInvariant().IndexOf(searchText) != -1)
            return true;
        return false;
    }
}

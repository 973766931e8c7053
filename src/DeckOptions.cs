/*
 * Builds a playable deck from a stored deck description, optionally shuffled and with chosen cards
 * placed for the opening hand. One constructor parses JSON through DeckValidator and the other
 * takes a Deck and hand directly. GetDeck expands each entry into single-count cards, shuffles the
 * result, then uses GetCardById to pull each requested hand card out of the remaining list.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Reflection;
using EpicCardsShared;
using Newtonsoft.Json;
using com.belvaro;
using Qualenia.Core;

[Serializable]
[Obfuscation(Exclude = false, ApplyToMembers = true)]
public class DeckOptions {
	private readonly Deck _deck;
	private List<DeckItem> _hand;

	[JsonProperty(PropertyName = "Shuffle")]
	public bool Shuffle = true;

	public DeckOptions(string deckJson) {
		_hand = new List<DeckItem>();
		_deck = DeckValidator.DeckFromString(deckJson);
	}

	public DeckOptions(Deck deck, List<DeckItem> hand = null) {
		_deck = deck;
		_hand = hand ?? new List<DeckItem>();
	}

	public Deck GetDeck(QualeniaRandom random = null) {
		var deckList = new List<DeckItem>();
		foreach(var item in _deck.Items) {
			for(var i = 0; i < item.Count; i++) {
				deckList.Add(new DeckItem(item.Name, 1));
			}
		}

		// Shuffles only when Shuffle is true and a random source is given; otherwise the cards
		// keep the deck's entry order.
		var finalDeck = new Deck {
			Items = Shuffle && random != null ? deckList.ShuffleList(random) : deckList
		};

		if(_hand == null || _hand.Count == 0) {
			return finalDeck;
		}

		var cards = ImmutableList<DeckItem>.Empty.AddRange(finalDeck.Items);
		var startHand = ImmutableList<DeckItem>.Empty;
		foreach(var i in _hand) {
			DeckItem card;
			cards = GetCardById(cards, i.Name, out card);
			startHand = startHand.Add(card);
		}

		startHand = startHand.AddRange(cards);
		// Hand [A,B] with remaining [C,D] gives [A,B,C,D], reversed to [D,C,B,A], so the requested
		// cards end up last, in reverse order of request.
		startHand = ImmutableList<DeckItem>.Empty.AddRange(startHand.Reverse());

		return new Deck { Items = startHand.ToList() };
	}

	/// <summary>
	/// Takes the first card whose Name matches and returns the list without it, so duplicate names
	/// use up one copy each. A hand that asks for a name more times than the deck holds it throws.
	/// </summary>
	private ImmutableList<DeckItem> GetCardById(ImmutableList<DeckItem> deckCards, string stringId, out DeckItem card) {
		card = deckCards.FirstOrDefault(c => c.Name == stringId);
		if(card == null) {
			throw new Exception("[DeckOptions] [GetCardById] Error! Cannot get card by id '" + stringId + "'");
		}

		return deckCards.Remove(card);
	}
}

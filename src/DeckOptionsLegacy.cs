/*
 * Deck setup stored as plain lists of card ids, for JSON. It converts to and from Deck and
 * reorders lists of GameCard that have already been created, matching cards by StringId through
 * GetCardById.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Reflection;
using EpicServerCore;
using EpicCardsShared;
using Newtonsoft.Json;

/// <summary>
/// deckStack is the deck, in the order entered. 
/// startHand is the cards to start with in-hand.
/// </summary>
[Serializable]
[Obfuscation(Exclude = false, ApplyToMembers = true)]
public class DeckOptionsLegacy {
	[JsonProperty(PropertyName = "deckStack")]
	public List<string> deckStack;
	[JsonProperty(PropertyName = "startHand")]
	public List<string> startHand;
	[JsonProperty(PropertyName = "shuffle")]
	public bool shuffle = true;

	public DeckOptionsLegacy() { }

	/// <summary>
	/// Expands counts, so an item with Count 3 yields three copies of its name; startHand stays
	/// null and shuffle stays true.
	/// </summary>
	public DeckOptionsLegacy(Deck deck) {
		deckStack = deck.Items.SelectMany(i => Enumerable.Repeat(i.Name, i.Count)).ToList();
	}

	/// <summary>
	/// deckStack must be set, because each id becomes its own single-count item in list order.
	/// </summary>
	public Deck GetDeck() {
		var deck = new Deck();
		foreach(var item in deckStack) {
			deck.AddItem(new DeckItem(item, 1));
		}

		return deck;
	}

	public List<DeckItem> GetHand() {
		if(startHand == null) {
			return new List<DeckItem>();
		}

		return startHand.Select(i => new DeckItem(i, 1)).ToList();
	}

	/// <summary>
	/// Returns the input unchanged when deckStack is empty or shuffle is on. Otherwise it pulls one
	/// card per deckStack id, in deckStack order, and returns only those cards reversed, so a card
	/// that deckStack does not name is left out.
	/// </summary>
	public List<GameCard> StackDeck(List<GameCard> deckCards) {
		if(deckStack == null || deckStack.Count == 0) {
			return deckCards;
		}

		if(shuffle) {
			return deckCards;
		}

		var cards = ImmutableList<GameCard>.Empty.AddRange(deckCards);
		var startHandCardsList = new List<GameCard>();
		foreach(var i in deckStack) {
			GameCard card;
			cards = GetCardById(cards, i, out card);
			startHandCardsList.Add(card);
		}

		startHandCardsList.Reverse();
		return startHandCardsList;
	}

	/// <summary>
	/// Same reordering as DeckOptions.GetDeck. With startHand [A,B] and deck [A,B,C,D], the result
	/// is [D,C,B,A]: the hand cards come last, in reverse order of request.
	/// </summary>
	public List<GameCard> PrepareHand(List<GameCard> deck) {
		if(startHand == null || startHand.Count == 0) {
			return deck;
		}

		var cards = ImmutableList<GameCard>.Empty.AddRange(deck);
		var startHandCardsList = ImmutableList<GameCard>.Empty;
		foreach(var i in startHand) {
			GameCard card;
			cards = GetCardById(cards, i, out card);
			startHandCardsList = startHandCardsList.Add(card);
		}

		startHandCardsList = startHandCardsList.AddRange(cards);
		startHandCardsList = ImmutableList<GameCard>.Empty.AddRange(startHandCardsList.Reverse());

		return startHandCardsList.ToList();
	}

	/// <summary>
	/// Removes the first card whose StringId matches and throws when no copy is left.
	/// </summary>
	private ImmutableList<GameCard> GetCardById(ImmutableList<GameCard> deckCards, string stringId, out GameCard card) {
		card = deckCards.FirstOrDefault(c => c.StringId == stringId);
		if(card == null) {
			throw new Exception("[DeckOptions] [GetCardById] Error! Cannot get card by id '" + stringId + "'");
		}

		return deckCards.Remove(card);
	}
}

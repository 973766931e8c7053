/*
 * Builds one side's view of a two-player draft game from a server JSON token and turns the
 * difference between two such snapshots into board animations. The constructor reads each zone as
 * a JSON object string whose keys are card ids, and resolves them through a repository and a
 * static cache shared by every instance. GenerateActions is called on the older context with the
 * newer one. It matches cards by StringId, drives DarkDraftBoard move, burn and new-round actions,
 * and marks unchanged hand cards as discarded in place.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using com.belvaro;
using EpicServerCore;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;

public class DarkDraftGameContext
{
	/// <summary>
	/// Static, so the repository and the cache below are shared by all contexts; the first
	/// constructor call creates both.
	/// </summary>
	private static CardRepository _cardRepository;
	private static Dictionary<string, CardData> _cardsCache;
	/// <summary>
	/// Player index of the local side, 1 or 2; GenerateActions compares ControllerId against it to
	/// split burned cards between the two sides.
	/// </summary>
	private int _myIdx;
	
	public List<CardData> cardPoll;
	public List<CardData> myDeck;
	public List<CardData> oppDeck;
	public List<CardData> myHand;
	public List<CardData> oppHand;
	public List<CardData> myPassed;
	public List<CardData> oppPassed;
	public List<CardData> myBurned;
	public List<CardData> oppBurned;
	public List<CardData> myAllPassed;
	public List<CardData> oppAllPassed;
    /// <summary>
    /// Number of cards the local player may pick this turn: 1 with a five-card hand, 2 with four,
    /// otherwise 0.
    /// </summary>
    public int selectionLimit;
	public int roundNumber;
	public int gameId;

	public DarkDraftGameContext(JToken game, int myIdx)
	{
		if (_cardRepository == null) { _cardRepository = new CardRepository(new UnityXmlLoader()); }
		if (_cardsCache == null) { _cardsCache = new Dictionary<string, CardData>(); }

		_myIdx = myIdx;

		myDeck				= new List<CardData>(); 
		oppDeck				= new List<CardData>(); 
        myBurned			= new List<CardData>(); 
        oppBurned			= new List<CardData>(); 
        myHand				= new List<CardData>(); 
        oppHand				= new List<CardData>(); 
        myPassed			= new List<CardData>(); 
		oppPassed			= new List<CardData>(); 

		roundNumber = game["roundnumber"].Value<int>();
		gameId = game["gameid"].Value<int>();
		
		// CardPoll
		cardPoll = InitCards(game["cardpool"].Value<string>(), 0, CardLocation.Null);

		// Players are numbered 1 and 2; any myIdx other than 1 makes the opponent 1.
		var oppIdx = myIdx == 1 ? 2 : 1;

		// Player Decks
		myDeck = InitCards(game[$"player{myIdx}deck"].Value<string>(), myIdx, CardLocation.Deck);
		oppDeck = InitCards(game[$"player{oppIdx}deck"].Value<string>(), oppIdx, CardLocation.Deck);

		// Burned
		myBurned = InitCards(game[$"player{myIdx}burnedcards"].Value<string>(), myIdx, CardLocation.Discard);
		oppBurned = InitCards(game[$"player{oppIdx}burnedcards"].Value<string>(), oppIdx, CardLocation.Discard);

		// AllPassed
		myAllPassed = InitCards(game[$"player{myIdx}allpassedcards"].Value<string>(), myIdx, CardLocation.Discard);
		oppAllPassed = InitCards(game[$"player{oppIdx}allpassedcards"].Value<string>(), oppIdx, CardLocation.Discard);

		// Player Hand
		var cards = InitCards(game[$"player{myIdx}newcards"].Value<string>(), myIdx, CardLocation.Hand);
		// A full deal of five is taken as the hand; any other count means the hand is rebuilt from
		// what the opponent passed.
		if (cards.Count == 5)
        {
            myHand = cards;
		}
        else
        {
            myHand = ReadHandFromPassed(game, myIdx);
        }

        cards = InitCards(game[$"player{oppIdx}newcards"].Value<string>(), oppIdx, CardLocation.Hand);
		if (cards.Count == 5)
        {
            oppHand = cards;
		}
        else
        {
            oppHand = ReadHandFromPassed(game, oppIdx);
        }
        QualeniaLogger.Log("this.myHand = " + myHand.Count);
        QualeniaLogger.Log("this.oppHand = " + oppHand.Count);

        // Player Passed		
        myPassed = InitCards(game[$"player{myIdx}passedcards"].Value<string>(), myIdx, CardLocation.InPlay);
		oppPassed = InitCards(game[$"player{oppIdx}passedcards"].Value<string>(), oppIdx, CardLocation.InPlay);

		// When a hand was rebuilt from the other side's passed cards, that passed list is emptied
		// so the same ids are not in both a hand and a passed list; for example, a myHand of 4
		// clears oppPassed.
		if (oppHand.Count != 5) { myPassed = new List<CardData>(); }
		if (myHand.Count != 5) { oppPassed = new List<CardData>(); }

        selectionLimit = 0;
        if (myHand.Count == 5)
        {
            selectionLimit = 1;
        }
		if (myHand.Count == 4)
        {
            selectionLimit = 2;
        }
	}

	/// <summary>
	/// Each read builds a new list from both players' deck, burned, hand and passed zones; cardPoll
	/// and the all-passed lists are not included. It holds the same CardData objects as those
	/// lists, so changes made through it stick.
	/// </summary>
	public List<CardData> ActiveCards
	{
		get
		{
			var activeCards = new List<CardData>();
			activeCards.AddRange(myDeck);
			activeCards.AddRange(oppDeck);
			activeCards.AddRange(myBurned);
			activeCards.AddRange(oppBurned);
			activeCards.AddRange(myHand);
			activeCards.AddRange(oppHand);
			activeCards.AddRange(myPassed);
			activeCards.AddRange(oppPassed);
			return activeCards;
		}
	}
    
    /// <summary>
    /// Builds a hand for player myIdx from the other player's passed cards, keeping those whose
    /// StringId is not yet in ActiveCards and giving them to myIdx. The result depends on which
    /// zones the constructor has filled at call time: for the local hand only decks and burned
    /// cards are set, while for the opponent's hand myHand is already included, so cards placed in
    /// myHand are not repeated.
    /// </summary>
    List<CardData> ReadHandFromPassed(JToken game, int myIdx)
    {
        var result = new List<CardData>();
		var oppIdx = myIdx == 1 ? 2 : 1;
		// Player Newcards
        var oppPassed = InitCards(game[$"player{oppIdx}passedcards"].Value<string>(), oppIdx, CardLocation.Hand);
        QualeniaLogger.Log("[ReadHandFromPassed] for " + myIdx + " | from oppPassed = " + oppPassed.Count + " by " + oppIdx);
        for (var i = 0; i < oppPassed.Count; i++)
        {
			var card = ActiveCards.FirstOrDefault(c => c.StringId == oppPassed[i].StringId);
            QualeniaLogger.Log("[ReadHandFromPassed] oppPassed[i].StringId = " + oppPassed[i].StringId + " | card = " + card);
			if (card == null)
			{
				oppPassed[i].ControllerId = myIdx;
				result.Add(oppPassed[i]);
			}
		}
        QualeniaLogger.Log("[ReadHandFromPassed] result = " + result.Count);
        return result;
    }

    void UpdateCardsController(List<CardData> cards, int id)
    {
        for (var i = 0; i < cards.Count; i++)
 		{
 			cards[i].ControllerId = id;
		}
    }

	/// <summary>
	/// Compares this snapshot with newContext card by card and queues animations on the board. A
	/// card whose location or controller changed is moved; if it went from InPlay to Deck or
	/// Discard, a SpellCast copy is sent first. A hand card that did not change is set to Discard
	/// here. SetMainInputAction runs only if some action was queued.
	/// </summary>
	public void GenerateActions(DarkDraftBoard darkDraftBoard, DarkDraftGameContext newContext)
	{
		var hasAction = false;
		var spellCast = new List<CardData>();
		var movedCards = new List<CardData>();
		var burnedCards = new List<CardData>();
		var burnedOppCards = new List<CardData>();
		for (var index = 0; index < ActiveCards.Count; index++)
        {
            // A card whose id is no longer among the new state's active cards is skipped.
            var newContextCard = newContext.ActiveCards.FirstOrDefault(c => c.StringId == ActiveCards[index].StringId);
			if (newContextCard == null) { continue; }
			if (newContextCard.Location != ActiveCards[index].Location || newContextCard.ControllerId != ActiveCards[index].ControllerId)
			{
				// Example: a card InPlay before and in Discard now yields a SpellCast copy plus
				// the moved card, sent as two separate batches.
				if (ActiveCards[index].Location == CardLocation.InPlay && (newContextCard.Location == CardLocation.Deck || newContextCard.Location == CardLocation.Discard))
				{
					var copy = newContextCard.Copy();
					copy.Location = CardLocation.SpellCast;
					spellCast.Add(copy);
				}
				movedCards.Add(newContextCard);
			}
			else if (ActiveCards[index].Location == CardLocation.Hand)
			{
				// update locally card from hand to discard
				ActiveCards[index].Location = CardLocation.Discard;
				if (ActiveCards[index].ControllerId == _myIdx)
				{
					burnedCards.Add(ActiveCards[index]);
				}
				else
				{
					burnedOppCards.Add(ActiveCards[index]);
				}
			}
		}

		if (spellCast.Count > 0)
        {
            FireActions(darkDraftBoard, spellCast);
			hasAction = true;
		}
		if (movedCards.Count > 0)
        {
            FireActions(darkDraftBoard, movedCards);
			hasAction = true;
		}

		// Burned cards are animated only on this branch; without a round change they stay marked
		// Discard locally but nothing is shown. After the burn and new-round actions, the local
		// hands and passed lists are cleared and the new context's cards are dealt.
		if (roundNumber < newContext.roundNumber)
        {
			// animate new round
			darkDraftBoard.CardsBurnAction(burnedCards.ToArray());
			darkDraftBoard.CardsBurnAction(burnedOppCards.ToArray());
			darkDraftBoard.NewRoundAction(newContext.roundNumber);
            myHand = new List<CardData>();
            oppHand = new List<CardData>();
            myPassed = new List<CardData>();
            oppPassed = new List<CardData>();
            if (newContext.myHand.Count > 0)
            {
                darkDraftBoard.MoveCardsAction(newContext.myHand.ToArray());
            }
            if (newContext.oppHand.Count > 0)
            {
                darkDraftBoard.MoveCardsAction(newContext.oppHand.ToArray());
            }
            if (newContext.myPassed.Count > 0)
            {
                darkDraftBoard.MoveCardsAction(newContext.myPassed.ToArray());
            }
            if (newContext.oppPassed.Count > 0)
            {
                darkDraftBoard.MoveCardsAction(newContext.oppPassed.ToArray());
            }
			hasAction = true;
		}
        

		if (hasAction)
        {
            darkDraftBoard.SetMainInputAction();
		}
	}

	/// <summary>
	/// Groups cards by location plus controller, with keys like "Deck1" or "Hand2", and sends one
	/// MoveCardsAction per group. The first loop inserts the group of the first Deck card before
	/// any other. Example: Hand/1, Deck/2, Deck/1 gives the groups Deck2, Hand1, Deck1 in insertion
	/// order.
	/// </summary>
	private void FireActions(DarkDraftBoard darkDraftBoard, List<CardData> cardsList)
	{
		var cardActions = new Dictionary<string, List<CardData>>();
		foreach (var card in cardsList)
		{
			if (card.Location == CardLocation.Deck)
			{
				cardActions.Add(CardLocation.Deck.ToString() + card.ControllerId, new List<CardData>());
				break;
			}
		}
		foreach (var card in cardsList)
		{
			if (!cardActions.ContainsKey(card.Location.ToString() + card.ControllerId))
			{
				cardActions.Add(card.Location.ToString() + card.ControllerId, new List<CardData>());
			}
			cardActions[card.Location.ToString() + card.ControllerId].Add(card);
		}
		foreach (var pair in cardActions)
		{
			darkDraftBoard.MoveCardsAction(pair.Value.ToArray());
		}
	}

	/// <summary>
	/// Parses cards as a JSON object and creates one CardData per key, the key being the card's
	/// string id; the values are ignored. Null or empty text gives an empty list. Every card gets
	/// the given owner, controller and location.
	/// </summary>
	private List<CardData> InitCards(string cards, int ownerId, CardLocation location)
	{
		
		var result = new List<CardData>();
		if (string.IsNullOrEmpty(cards))
		{
			return result;
		}
		var dict = JsonConvert.DeserializeObject<JObject>(cards);
		foreach (var pair in dict)
		{
			var cardStrId = pair.Key;
			CardData card;
			// The first time an id is seen, the loaded object itself is stored in the cache and
			// returned; later requests get a Copy of that cached object.
			if (_cardsCache.ContainsKey(cardStrId))
			{
				card = _cardsCache[cardStrId].Copy();
			}
			else
			{
				card = _cardRepository.LoadCardData(cardStrId);
				_cardsCache.Add(cardStrId, card);
			}
			card.OwnerId = ownerId;
			card.ControllerId = ownerId;
			card.Location = location;
			result.Add(card);
		}

		return result;
	}
}

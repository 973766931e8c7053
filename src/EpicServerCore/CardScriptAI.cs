/*
 * Describes a scripted opponent read from XML: its identity, health, deck entries, stack spec,
 * starting hand and turn phases. BuildDeckOptions must run, with StackDeck already set, before
 * Deck is read, because Deck reads the legacy options that it fills. It expands the start hand by
 * quantity and lays out the stack names reversed and repeated.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Qualenia.Xml;

namespace EpicServerCore
{
	public class CardScriptAI
	{
		public CardScriptAI()
		{
			DeckCards = new List<CardScriptCard>();
			StartHand = new List<CardScriptCard>();
			TurnPhases = new List<CardScriptTurnPhase>();
			Health = 30;
		}

		[FromXml(PropertyName = "Class")]
		public string Class { get; set; }

		[FromXml(PropertyName = "Name")]
		public string Name { get; set; }

		[FromXml(PropertyName = "Health")]
		public int Health { get; set; }

		[FromXml(PropertyName = "Avatar")]
		public string Avatar { get; set; }

		[FromXml(PropertyName = "GoesFirst")]
		public bool GoesFirst { get; set; }

		public List<CardScriptCard> DeckCards { get; set; }

		public CardScriptStackDeck StackDeck { get; set; }

		public List<CardScriptCard> StartHand { get; set; }

		public List<CardScriptTurnPhase> TurnPhases { get; set; }
		
		private DeckOptionsLegacy _deckOptions;
		
		public DeckOptions Deck
		{
			// Each read builds a new DeckOptions from the legacy deck and hand, with shuffling
			// taken from StackDeck.Random.
			get { return (new DeckOptions(_deckOptions.GetDeck(), _deckOptions.GetHand()) { Shuffle = StackDeck.Random }); }
		}

		public void BuildDeckOptions()
		{
			_deckOptions = new DeckOptionsLegacy();
			Dictionary<string, int> jsonDeck = new Dictionary<string, int>();

			// The reverse is in place, so every call flips the order of DeckCards again.
			DeckCards.Reverse();
			if (DeckCards.Count > 0) {
				foreach (CardScriptCard card in DeckCards) {
					// Dictionary.Add throws on a repeated card name.
					jsonDeck.Add(card.Name, card.Quantity);
				}
			}

			_deckOptions.shuffle = StackDeck.Random;

			if (StartHand.Count > 0) {
				_deckOptions.startHand = new List<string>();

				foreach (CardScriptCard card in StartHand) {
					// An entry named A with Quantity 2 adds A, A.
					for (int j = 0; j < card.Quantity; j++) {
						_deckOptions.startHand.Add(card.Name);
					}
				}
			}			

			if (!string.IsNullOrEmpty(StackDeck.Cards)) {
				_deckOptions.deckStack = new List<string>();
				
				// Cards "a, b,c" with Repeat 2 gives c, b, a, c, b, a after trimming. A Repeat of
				// zero or less leaves the stack empty.
				string[] cards = StackDeck.Cards.Split(new char[1] { ',' }).Reverse().ToArray();

				for (int i = 0; i < StackDeck.Repeat; i++)
				{
					for (int j = 0; j < cards.Length; j++)
					{
						_deckOptions.deckStack.Add(cards[j].Trim());
					}
				}
			}
		}
		
		public CardScriptAI Clone()
		{
			// Health resets to 30 and GoesFirst to false, and the deck lists, stack and options
			// are not copied.
			CardScriptAI aiClone = new CardScriptAI();
			aiClone.Class = Class;
			aiClone.Name = Name;
			aiClone.Avatar = Avatar;

			aiClone.TurnPhases = new List<CardScriptTurnPhase>();
			foreach (CardScriptTurnPhase turnPhase in TurnPhases)
			{
				aiClone.TurnPhases.Add(turnPhase.Clone());
			}

			return aiClone;
		}
	}
}

/*
 * Describes the human side of a scripted scenario and builds its deck options the first time Deck
 * is read, then caches them. Deck entries become DeckItems of name and quantity, with no starting
 * hand and shuffling off.
 */
using System;
using System.Collections.Generic;
using EpicCardsShared;
using Qualenia.Xml;

namespace EpicServerCore
{
	public class CardScriptPlayer
	{
		private DeckOptions _deckOptions;
		
		public CardScriptPlayer()
		{
			DeckCards = new List<CardScriptCard>();
			Health = 30;
		}

		[FromXml(PropertyName = "Name")]
		public string Name { get; set; }

		[FromXml(PropertyName = "Health")]
		public int Health { get; set; }

		[FromXml(PropertyName = "Avatar")]
		public string Avatar { get; set; }

		[FromXml(PropertyName = "GoesFirst")]
		public bool GoesFirst { get; set; }

		public List<CardScriptCard> DeckCards { get; set; }

		public DeckOptions Deck
		{
			get
			{
				if (_deckOptions == null)
				{
					BuildDeckOptions();
				}
				
				return _deckOptions;
			}
		}

		private void BuildDeckOptions()
		{
			Deck battleDeck = new Deck();
			
			// The cache means this in-place reversal runs once per instance.
			DeckCards.Reverse();			
			if (DeckCards.Count > 0) {
				foreach (CardScriptCard card in DeckCards) {
					battleDeck.AddItem(new DeckItem(card.Name, card.Quantity));
				}
			}

			_deckOptions = new DeckOptions(battleDeck, null);
			_deckOptions.Shuffle = false;
		}
	}
}

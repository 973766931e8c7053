/*
 * Builds a scripted deck from an XML block. Card, Choice, Repeat and Shuffle elements add, pick,
 * repeat or reorder entries in one working list, using one random source. The constructor then
 * merges entries by name into DeckCards, summing their quantities. It also writes the full ordered
 * name sequence to StackDeck.Cards. Shuffle reorders only cards added before it, so element order
 * matters.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using com.belvaro;
using Qualenia.Xml;

namespace EpicServerCore
{
	public class CardScriptDeck
	{
		private QualeniaRandom _random;
		private List<CardScriptCard> _allCards;
		
		public List<CardScriptCard> DeckCards { get; private set; }

		public CardScriptStackDeck StackDeck { get; private set; }

		public CardScriptDeck()
		{
		}

		public CardScriptDeck(XmlElement deckElement, QualeniaRandom random)
		{
			_random = random;
			_allCards = new List<CardScriptCard>();
			
			ParseDeck(deckElement);

			List<string> deckStack = new List<string>();
			Dictionary<string, CardScriptCard> cardDictionary = new Dictionary<string, CardScriptCard>();

			DeckCards = new List<CardScriptCard>();
			StackDeck = new CardScriptStackDeck();
			
			foreach (CardScriptCard card in _allCards)
			{
				if (cardDictionary.ContainsKey(card.Name))
				{
					// The sum goes into the first entry seen for a name. A, B, A gives A with 2
					// and B with 1, while Cards reads A,B,A.
					cardDictionary[card.Name].Quantity += card.Quantity;
				}
				else
				{
					cardDictionary.Add(card.Name, card);
				}
				deckStack.Add(card.Name);
			}
			
			StackDeck.Cards = string.Join(",", deckStack.ToArray());
			DeckCards = cardDictionary.Values.ToList();
		}

		private void ParseDeck(XmlElement startElement)
		{
			foreach (XmlElement element in startElement.GetElements())
			{
				if (element.Name == "Card")
				{
					CardScriptCard card = new CardScriptCard();
					card.SetAttributesFromXml(element);
					card.GenerateCardsToList(_allCards, _random);
				}
				else if (element.Name == "Choice")
				{
					ParseChoice(element);
				}
				else if (element.Name == "Repeat")
				{
					ParseRepeat(element);
				}
				else if (element.Name == "Shuffle")
				{
					Shuffle();
				}
				else
				{
					// Unknown elements are logged and skipped.
					QualeniaLogger.LogWarning("[ParseDeck] Deck block parsing error. Element " + element + " is not expected.");
				}
			}
		}		

		private void ParseChoice(XmlElement choiceElement)
		{
			List<CardScriptCard> cardsList = new List<CardScriptCard>();
			
			foreach (XmlElement cardElement in choiceElement.GetElements())
			{
				CardScriptCard card = new CardScriptCard();
				card.SetAttributesFromXml(cardElement);
				
				cardsList.Add(card);
			}

			// An empty Choice throws here, because indexing an empty list fails.
			CardScriptCard randCard = cardsList[_random.Range(cardsList.Count)];
			randCard.GenerateCardsToList(_allCards, _random);
		}
		
		private void ParseRepeat(XmlElement repeatElement)
		{
			// int.Parse throws if Count is missing or not numeric. A count of zero or less adds
			// nothing.
			int count = int.Parse(repeatElement.GetAttribute("Count"));
			
			for (int i = 0; i < count; i++)
			{
				// Each pass reparses the same children, so random picks are drawn again for every
				// repetition.
				ParseDeck(repeatElement);
			}
		}
		
		private void Shuffle()
		{
			// Walks down from the end, swapping each slot with an index drawn by Range(count + 1),
			// in Fisher–Yates fashion.
			int count = _allCards.Count;
			while (count > 1)
			{
				--count;
				int index = _random.Range(count + 1);

				CardScriptCard card = _allCards[index];
				_allCards[index] = _allCards[count];
				_allCards[count] = card;
			}
		}
	}
}

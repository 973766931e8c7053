/*
 * Describes a deck card entry read from XML and expands it into single-copy entries inside a
 * target list. The name may list comma-separated alternatives, and each copy picks one at random
 * on its own. The Insert setting then places the copies at random positions, at the end, or at the
 * front.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using System.Linq;
using UnityEngine;
using com.belvaro;
using Qualenia.Xml;

namespace EpicServerCore
{
	public class CardScriptCard
	{
		public CardScriptCard()
		{
			Name = string.Empty;
			Quantity = 1;
			Category = string.Empty;
			Filter = string.Empty;
			Insert = string.Empty;
		}

		[FromXml(PropertyName = "Name")]
		public string Name { get; set; }

		[FromXml(PropertyName = "Quantity")]
		public int Quantity { get; set; }

		[FromXml(PropertyName = "Category")]
		public string Category { get; set; }

		[FromXml(PropertyName = "Filter")]
		public string Filter { get; set; }

		[FromXml(PropertyName = "Insert")]
		public string Insert { get; set; }
		
		public void GenerateCardsToList(List<CardScriptCard> cardsList, QualeniaRandom random)
		{
			List<CardScriptCard> globalList = new List<CardScriptCard>();
			
			List<string> cardsNames = new List<string>();

			if (Name.IndexOf(',') != -1) {
				string[] dS = Name.Split(new char[1] { ',' });
				// Split parts are trimmed here, like the single-name case.
				cardsNames = new List<string>(dS.Select(s => s.Trim()));
			} else {
				cardsNames.Add(Name.Trim());
			}

			// A Quantity of zero or less adds nothing. Name "A, B" with Quantity 3 gives three
			// copies, each drawing A or B through random.Range.
			for (int i = 0; i < Quantity; i++)
			{
				CardScriptCard scriptCard = Clone();
				scriptCard.Name = cardsNames[random.Range(cardsNames.Count)];
				scriptCard.Quantity = 1;				
				globalList.Add(scriptCard);
			}

			switch (Insert.Trim().ToLowerInvariant())
			{
			case "random":
				foreach (CardScriptCard scardscripts in globalList) {
					// Each copy's position is drawn from the list's count at that moment, which
					// grows as copies go in.
					cardsList.Insert(random.Range(cardsList.Count), scardscripts);
				}
				break;
				
			case "bottom":
				cardsList.AddRange(globalList);
				break;
				
			case "top":
			// Any other Insert value, including empty, puts the copies at the front in the order
			// they were made.
			default:
				cardsList.InsertRange(0, globalList);
				break;
			}
		}

		public CardScriptCard Clone()
		{
			// Insert is not copied, so a clone keeps the constructor's empty value.
			CardScriptCard card = new CardScriptCard();
			card.Name = Name;
			card.Quantity = Quantity;
			card.Category = Category;
			card.Filter = Filter;			
			
			return card;
		}
	}
}

/*
 * Titled section of a card list that shows how many cards it holds; InitPanel must run first,
 * because UpdateQuantity formats the stored name.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;

namespace DeckBuilder
{
	public class DeckBuilderSubpanelManager : MonoBehaviour
	{
		public GameObject contentHolder;
		public TextMeshProUGUI titleText;
		public int qtySizeIncrease = 10;

		[HideInInspector]
		public string subpanelType;
		[HideInInspector]
		public List<CardListElementManager> cardsElements;

		private string _subpanelName;

		public void InitPanel(string subpanelType, string name)
		{
			this.subpanelType = subpanelType;
			_subpanelName = name;
		}

		public void UpdateQuantity(int quantity)
		{
			var formattedName = EpicGameController.TextIconsMatcher(_subpanelName);
			// A single card drops a trailing "s", e.g. "Creatures" becomes "Creature" when
			// quantity is 1.
			formattedName = quantity == 1 && formattedName.EndsWith("s")
				? formattedName.Substring(0, formattedName.Length - 1)
				: formattedName;
			// Puts the quantity first in a larger size, e.g. 3 with a step of 10 gives
			// "<size=+10>3</size> Name".
			titleText.text = string.Format(
				"<size=+{2}>{1}</size> {0}", 
				formattedName, quantity, qtySizeIncrease
			);
			// Sections with no cards are hidden.
			gameObject.SetActive(quantity > 0);
		}
	}
}

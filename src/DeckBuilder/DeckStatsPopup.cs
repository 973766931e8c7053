/*
 * Counts the current deck's cards per alignment and in total. Cost splits them into coin and free,
 * and a fast card filter splits them into fast and slow. One line is shown per alignment, followed
 * by a final total line. InitPopup destroys the old lines on each open and builds new ones from a
 * hidden template.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using EpicCardsShared;

namespace DeckBuilder
{
	/// <summary>
	/// Counters for one row; Coin plus Free and Fast plus Slow each add up to Total.
	/// </summary>
	public class DeckStatsData
	{
		public int Coin;
		public int Free;
		public int Fast;
		public int Slow;
		public int Total;
	}
	
	public class DeckStatsPopup : PopupBase
	{
		public GameObject linesHolder;
		public GameObject linePrefab;

		private string _totalKey = "Total";
		
		public override void InitPopup()
		{
			// Reparents a visible template to the popup and hides it, so it is neither shown as a
			// row nor found among the holder's lines.
			if (linePrefab.activeInHierarchy)
			{
				linePrefab.transform.SetParent(gameObject.transform);
				linePrefab.SetActive(false);
			}
			
			InitInfoLines();
			PopupOpened();
		}

		public override void DoAction(string action)
		{
			if (!clickAllowed)
			{
				Logger.LogWarning("Click is not allowed yet");
				return;
			}
			HideInstantly();
			switch (action.Trim().ToLowerInvariant())
			{
			case "close":
				HideInstantly();
				break;
			default:
				Logger.LogWarning("Action '{0}' is not mapped!", action);
				break;
			}
		}

		private void InitInfoLines()
		{
			// removing existing lines
			var lines = linesHolder.transform.GetComponentsInChildren<DeckStatsInfoLine>();
			lines.ToList().ForEach(l => { Destroy(l.gameObject); });

			var dict = new Dictionary<string, DeckStatsData>();
			// The total entry is added up front so it always exists and still gets a zero line for
			// an empty deck.
			dict.Add(_totalKey, new DeckStatsData());
			foreach (var card in DeckBuilderManager.Instance.CardsInDeck)
			{
				if (!dict.ContainsKey(card.alignment))
				{
					dict.Add(card.alignment, new DeckStatsData());
				}

				// Each card adds its in-deck quantity, not 1; e.g. 3 copies of a zero-cost card
				// add 3 to Free for its alignment and for the total.
				if (card.cost == 0)
				{
					dict[card.alignment].Free += card.inDeckQuantity;
					dict[_totalKey].Free += card.inDeckQuantity;
				}
				else
				{
					dict[card.alignment].Coin += card.inDeckQuantity;
					dict[_totalKey].Coin += card.inDeckQuantity;
				}

				// Only the fast flag is set, so the filter alone decides fast; any card it rejects
				// counts as slow.
				var filter = new CardFilter();
				filter.fast = true;
				if (filter.FilterCard(card))
				{
					dict[card.alignment].Fast += card.inDeckQuantity;
					dict[_totalKey].Fast += card.inDeckQuantity;
				}
				else
				{
					dict[card.alignment].Slow += card.inDeckQuantity;
					dict[_totalKey].Slow += card.inDeckQuantity;
				}

				dict[card.alignment].Total += card.inDeckQuantity;
				dict[_totalKey].Total += card.inDeckQuantity;
			}

			foreach (var kvp in dict)
			{
				// Alignment rows with no cards are skipped; the total line is added after the loop
				// so it comes last.
				if (kvp.Key != _totalKey)
				{
					if (kvp.Value.Total == 0)
					{
						continue;
					}
					AddStatsLine(kvp.Key, kvp.Value);
				}
			}
			
			AddStatsLine(_totalKey, dict[_totalKey]);
		}

		private void AddStatsLine(string key, DeckStatsData data)
		{
			var line = GameObject.Instantiate(linePrefab);
			// False keeps the prefab's local layout rather than its world position.
			line.transform.SetParent(linesHolder.transform, false);
			var lineMnager = line.GetComponent<DeckStatsInfoLine>();
			lineMnager.Init(key, data);
			line.SetActive(true);
		}
	}
}

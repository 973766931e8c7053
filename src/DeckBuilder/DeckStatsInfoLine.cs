/*
 * One row of the deck stats table, showing coin, free, fast, slow and total counts for one
 * alignment or for the whole deck.
 */
using TMPro;
using UnityEngine;

namespace DeckBuilder
{
	public class DeckStatsInfoLine : MonoBehaviour
	{
		public TextMeshProUGUI titleText;
		public TextMeshProUGUI coinText;
		public TextMeshProUGUI freeText;
		public TextMeshProUGUI fastText;
		public TextMeshProUGUI slowText;
		public TextMeshProUGUI totalText;
		
		public void Init(string key, DeckStatsData data)
		{
			coinText.text = data.Coin.ToString();
			freeText.text = data.Free.ToString();
			fastText.text = data.Fast.ToString();
			slowText.text = data.Slow.ToString();
			totalText.text = data.Total.ToString();
			// The "total" row keeps its plain text title; other keys become an icon tag, such as
			// "{good}", for the text icon matcher.
			if (key.ToLowerInvariant() == "total")
			{
				titleText.text = key;
			}
			else
			{
				titleText.text = EpicGameController.TextIconsMatcher("{" + key.ToLowerInvariant() + "}");
			}
		}
	}
}

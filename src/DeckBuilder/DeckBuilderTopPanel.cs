/*
 * Top bar panel with a title label and one button; SetTitleText replaces the title.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace DeckBuilder
{
	public class DeckBuilderTopPanel : PanelBase
	{
		public TextMeshProUGUI title;
		public Button button;

		public void SetTitleText(string text)
        {
			title.text = text;
        }
	}
}

/*
 * Sort popup that stores the chosen deck view order on the UI controller, which persists it, and
 * then rebuilds the deck card list.
 */
using UnityEngine;
using UnityEngine.UI;

namespace DeckBuilder
{
	public class DeckBuilderSortPopup : PopupBase
	{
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
			case "default":
				DeckBuilderUIController.Instance.DeckViewSort = "default";
				break;
			case "alignment":
				DeckBuilderUIController.Instance.DeckViewSort = "alignment";
				break;
			case "speed":
				DeckBuilderUIController.Instance.DeckViewSort = "speed";
				break;
			default:
				Logger.LogWarning("Action '{0}' is not mapped!", action);
				break;
			}
			// Runs for unmapped actions as well, so the list is then rebuilt with the current sort
			// unchanged.
			DeckBuilderUIController.Instance.InitDeckCardsList();
		}
	}
}

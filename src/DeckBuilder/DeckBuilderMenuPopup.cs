/*
 * Menu popup that turns button action strings into reset, load or save calls on the deck manager.
 * The UI controller sets the state of its save button and autosave toggle, and a change to the
 * toggle is written back to the manager.
 */
using UnityEngine;
using UnityEngine.UI;

namespace DeckBuilder
{
	public class DeckBuilderMenuPopup : PopupBase
	{
		public Button saveDeckButton;
		public Text saveText;
		public Toggle autosaveCheckbox;

		public override void DoAction(string action)
		{
			if (!clickAllowed)
			{
				Logger.LogWarning("Click is not allowed yet");
				return;
			}
			// The popup hides before the switch, so an unmapped action still closes it; trimming
			// and lower-casing let "Save_Deck " match too.
			HideInstantly();
			switch (action.Trim().ToLowerInvariant())
			{
			case "reset_deck":
				DeckBuilderManager.Instance.ResetCurrentDeck();
				break;
			case "load_deck":
				DeckBuilderManager.Instance.LoadDeck();
				break;
			case "save_deck":
				DeckBuilderManager.Instance.SaveDeck(false);
				break;
			default:
				Logger.LogWarning("Action '{0}' is not mapped!", action);
				break;
			}
		}

		public void SetSaveDeckButtonStatus(bool isActive, string saveButtonTitle)
		{
			saveDeckButton.interactable = isActive;
			saveText.text = saveButtonTitle;
		}

		public void SetAutosaveCheckboxStatus(bool isOn)
		{
			autosaveCheckbox.isOn = isOn;
		}

		public void OnAutosaveCheckboxChange(bool isOn)
		{
			DeckBuilderManager.Instance.AutoSave = isOn;
		}
	}
}

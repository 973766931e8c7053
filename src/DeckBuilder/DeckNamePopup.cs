/*
 * Popup for renaming the current deck: opening it clears and focuses the input, and an OK action
 * passes the trimmed name to the deck manager.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace DeckBuilder
{
	public class DeckNamePopup : PopupBase
	{
		public TMP_InputField nameInput;

		public override void InitPopup()
		{
			nameInput.text = string.Empty;
			nameInput.ActivateInputField();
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
			case "ok":
				// Blank or whitespace-only input leaves the name unchanged.
				if (!string.IsNullOrEmpty(nameInput.text.Trim()))
				{
					DeckBuilderManager.Instance.SetNewName(nameInput.text.Trim());
				}
				break;
			default:
				Logger.LogWarning("Action '{0}' is not mapped!", action);
				break;
			}
		}
	}
}

/*
 * Shows a panel attached to a card on the battleboard, with one button per power the card can use,
 * and plays the chosen power when a button is clicked. SetAction moves the panel onto the card's
 * view, hides every button, clears both lookup tables, then fills buttons in array order. OnClick
 * uses the clicked button's index to look up a delegate and a power id. Both are keyed by the
 * order in which buttons were activated, so that order must match the button indices passed to
 * OnClick.
 */
using System;
using System.Collections.Generic;
using EpicServerCore;
using UnityEngine;

public class CardPowersPanel : PanelBase
{
	public ButtonWithCostsManager[] buttons;

	private ActionCard _actionCard;

	/// <summary>
	/// Entry i holds the action for the i-th button activated since the last SetAction; power
	/// buttons store null here.
	/// </summary>
	private List<Action> _delegates = new List<Action>();
	/// <summary>
	/// Maps a delegate index to the id of the power shown on that button; only AddButtonPowers adds
	/// entries.
	/// </summary>
	private Dictionary<int, int> _powersIds = new Dictionary<int, int>();

	public void SetAction(ActionCard actionCard, string filter)
	{
		this._actionCard = actionCard;

		var viewCard = Battleboard.Instance.GetViewCard(actionCard.Card);
		transform.SetParent(viewCard.transform, false);
		// Offsets the panel half a unit along local z from the card view it is now parented to.
		transform.localPosition = new Vector3(0, 0, -0.5f);

		foreach (var t in buttons)
		{
			// Hiding all buttons first matters because both add methods claim the first inactive
			// button.
			t.gameObject.SetActive(false);
		}

		_delegates.Clear();
		_powersIds.Clear();

		// The filter "declareOnly" suppresses every power button even when the card could use
		// them.
		if (_actionCard.CanUsePowers && _actionCard.Powers != null && _actionCard.Powers.Count > 0 && filter != "declareOnly")
		{
			for (int i = 0; i < _actionCard.Powers.Count; i++)
			{
			    AddButtonPowers(_actionCard.Powers[i], null);
			}
		}

		if (EpicTutorial.TutorialController.Instance.IsActive)
		{
		    TutorialUIManager tutorial = gameObject.GetComponent<TutorialUIManager>();
		    if (tutorial != null)
		    {
		        tutorial.Apply();
		    }
		}
	}

	public void OnClick(int i)
	{
		if (!panelClickAllowed)
		{
			Battleboard.Instance.Logger.LogWarning("click is not allowed yet!");
			return;
		}

		// Null entries, as stored for powers, are skipped; the power is played through _powersIds
		// instead.
		if (_delegates[i] != null)
		{
			_delegates[i]();
		}

	    if (_powersIds.ContainsKey(i))
	    {
	        Battleboard.Instance.PlayCardPower(_actionCard, _powersIds[i]);
	    }

		Close();
	}

	public void Close()
	{
		HideInstantly();
	}

	public bool IsSameCard(ActionCard actionCard)
	{
		// Returns false when no card has been set yet.
		if (_actionCard == null || _actionCard.Card == null)
			return false;
		
		return _actionCard.Card.Compare(actionCard.Card);
	}

	private void AddButton(string text, Action act)
	{
		// Claims the first inactive button; with every button already active, nothing is added and
		// no delegate entry is made.
		foreach (var t in buttons)
		{
			if (t.gameObject.activeSelf)
				continue;

			Battleboard.Instance.Logger.Log("[CardActionsPanel] [AddButton] {0}", text);
			t.gameObject.SetActive(true);
			t.InitStatus();
			t.button.SetText(text);

			_delegates.Add(act);
			break;
		}
	}

    private void AddButtonPowers(PowerData power, Action act)
    {
        // If there are more powers than buttons, the extra powers get no button, e.g. three
        // buttons and four powers drop the fourth.
        foreach (var t in buttons)
        {
            if (t.gameObject.activeSelf)
                continue;

            Battleboard.Instance.Logger.Log("[CardActionsPanel] [AddButtonPowers] {0}", power.Description);
            t.gameObject.SetActive(true);
            t.button.SetText(power.Description);
            t.InitStatus(power.Costs);

            _delegates.Add(act);
            // Count-1 is the index of the delegate just added, e.g. the second power activated
            // gets key 1.
            _powersIds.Add(_delegates.Count-1, power.Id);
            break;
        }
    }
}

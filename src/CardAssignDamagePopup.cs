/*
 * Edits the damage one source assigns to one target. UpdateData reads an assign-damage state to
 * show the target's name and the damage already assigned to it from the current source, and to
 * decide whether plus and minus may be pressed. The buttons' actions go back as messages to the
 * component given to Init. As in the phase popup, Awake stores the start position and InitPopup
 * restores it.
 */
using EpicServerCore;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class CardAssignDamagePopup : PopupBase
{
	public Button buttonPlus;
	public Button buttonMinus;
	public TextMeshProUGUI title;
	public TextMeshProUGUI description;
	public TextMeshProUGUI damageValue;
	public ConditionalPopupReparenter anchorsReparenter;

	private Component _component;
	private Vector3 _basePosition;

	private void Awake()
	{
		_basePosition = transform.localPosition;
	}

	public override void InitPopup()
	{
		transform.localPosition = _basePosition;
	}

	public void Init(Component component)
	{
		_component = component;
		InitPopup();
	}

	public void UpdateData(AssignDamageState assignDamageState)
	{
		// check that data is ok
		if (assignDamageState.selectedTarget == null || assignDamageState.selectedSource == null)
		{
			return;
		}

		// check what are we dealing with
		var viewPlayer = assignDamageState.selectedTarget.GetComponent<ViewPlayer>();
		var viewTargetCard = Battleboard.Instance.GetViewCardByGameObject(assignDamageState.selectedTarget);
		var viewSouceCard = Battleboard.Instance.GetViewCardByGameObject(assignDamageState.selectedSource);
		var damageChecker = assignDamageState.GetManagerOfCurrentSourceObject();

		// get target name
		var targetName = string.Empty;
		if (viewTargetCard != null && viewTargetCard.Card != null)
		{
			targetName = viewTargetCard.Card.Name;
		}
		// A player target's name wins over a card name when both lookups succeed, because the
		// player check runs second.
		if (viewPlayer != null && viewPlayer.Player != null)
		{
			targetName = viewPlayer.Player.Name;
		}

		// get sefined damage
		int damageValue = 0;
		// The last assignment that matches the target wins; with no match the shown value stays 0.
		// Card entries match by card Id and player entries by player Id.
		foreach (var assignment in damageChecker.DamageAssignmentList)
		{
			if (viewTargetCard != null && assignment.TargetType == TargetType.Card && assignment.TargetId == viewTargetCard.Card.Id)
			{
				damageValue = assignment.Damage; 
			}
			if (viewPlayer != null && assignment.TargetType == TargetType.Player && assignment.TargetId == viewPlayer.Player.Id)
			{
				damageValue = assignment.Damage;
			}
		}

		// calculate how much damage we can add to target
		var damageLeft = damageChecker.GetFreeDamageLeft();
		// Outside events, a player target is also capped by the breakthrough allowance. Example:
		// with maxBreakthroughDamage 5, 3 already on the player and 4 free damage left, damageLeft
		// becomes 5 - 3 = 2.
		if (!assignDamageState.isEvent)
		{
			var assignType = AssignDamageInput.GetTargetType(assignDamageState.selectedTarget);

			if (assignType == TargetType.Player)
			{

				// we need to manually calculate, how much damage can we deal with breakthrough
				var currentPlayerDamage = assignDamageState.TargetDamage(assignDamageState.selectedTarget);
				var maxDamageForPlayer = assignDamageState.maxBreakthroughDamage - currentPlayerDamage;

				// ensure that our damage is not exided from breakthrough
				if (maxDamageForPlayer < damageLeft)
				{
					damageLeft = maxDamageForPlayer;
				}
			}
		}


		// update data
		title.text = targetName;	
		description.text = "Assign damage from " + viewSouceCard.Card.Name;
		this.damageValue.text = damageValue.ToString();

		// disbale - - - button if there is no damage
		if (damageValue == 0)
		{
			buttonMinus.interactable = false;
		}
		else
		{
			buttonMinus.interactable = true;
		}

		// disable + + + button if there is no more damage to assign
		if (damageLeft == 0)
		{
			buttonPlus.interactable = false;
		}
		else
		{
			buttonPlus.interactable = true;
		}


	}

	public override void DoAction(string actionType = "")
	{
		if (!clickAllowed)
		{
			Battleboard.Instance.Logger.LogWarning($"[{nameof(CardAssignDamagePopup)}] [{nameof(DoAction)}] Click is not allowed yet");
		}

		// The component given to Init needs methods named "CardAssignDamageDone",
		// "CardAssignDamagePlus" and "CardAssignDamageMinus"; this SendMessage overload requires a
		// receiver and logs an error when none exists.
		switch (actionType.Trim().ToLower())
		{ 
			case "switchanchor":
				anchorsReparenter.Switch();
				break;
			case "done":
				_component.SendMessage("CardAssignDamageDone", true);
				break;
			case "plus":
				_component.SendMessage("CardAssignDamagePlus", true);
				break;
			case "minus":
				_component.SendMessage("CardAssignDamageMinus", true);
				break;
			default:
				Battleboard.Instance.Logger.LogWarning($"[{nameof(CardAssignDamagePopup)}] [{nameof(DoAction)}] actionType '{actionType}' is not recognized");
				break;
		}
	}
}

/*
 * Shows the assign-damage phase prompt and forwards its button actions to the component supplied
 * by Init, using Unity SendMessage with the method names "ApplyDamage", "Reset" and "Cancel".
 * Awake records the popup's starting local position and InitPopup restores it, so each Init puts
 * the popup back where it began. Init must run before DoAction, because the forwarding target is
 * only set there.
 */
using EpicServerCore;
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class AssignDamagePhasePopup : PopupBase
{

	public Button buttonApply;
	public Button buttonReset;
	public Button buttonCancel;
	public TextMeshProUGUI title;
	public TextMeshProUGUI description;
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

	public void Init(Component component, bool resetButtonStatus = true, bool withCancel = false)
	{
		_component = component;
		InitPopup();
		title.text = "Assign Damage Phase";
		description.text = "Drag a line from your champion to an opposing champion to assign damage.";
		buttonReset.gameObject.SetActive(resetButtonStatus);
		buttonCancel.gameObject.SetActive(withCancel);
	}

	public override void DoAction(string actionType = "")
	{
		// Action strings are trimmed and lower-cased first, so " Apply " matches "apply";
		// unrecognized strings are only logged.
		switch (actionType.Trim().ToLowerInvariant())
		{
			case "switchanchor":
				anchorsReparenter.Switch();
				break;
			case "apply":
				_component.SendMessage("ApplyDamage", true);
				break;
			case "reset":
				_component.SendMessage("Reset", true);
				break;
			case "cancel":
				_component.SendMessage("Cancel", true);
				break;
			default:
				Battleboard.Instance.Logger.LogWarning($"[{nameof(AssignDamagePhasePopup)}] [{nameof(DoAction)}] actionType '{actionType}' is not recognized");
				break;
		}
	}

	public void AllowApplyStatus(bool status)
	{
		buttonApply.interactable = status;
	}
}

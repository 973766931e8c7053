/*
 * Drives the target-selection prompt for a targeted effect. Init fills the title and description
 * from the effect, and UpdateStatus recomputes the Done button and the status line from the
 * current selection. DoAction sends "Cancel", or sends "SelectionIsDone" with the last computed
 * validity, to the component given in Init. Init must run before UpdateStatus, which reads the
 * stored effect.
 */
using System.Linq;
using EpicServerCore;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Qualenia.Object;

public class TargetedEffectPopup : PopupBase
{
	public RectTransform popupRect;
	public Button buttonDone;
	public Button buttonCancel;
	public TextMeshProUGUI title;
	public TextMeshProUGUI description;
	public LayoutElement descriptionLayout;
	public Text buttonDoneText;
	public Text buttonCancelText;
	public TextMeshProUGUI status;
	public ConditionalPopupReparenter anchorsReparenter;
	
	[System.NonSerialized]
	private TargetedEffectInfo _effect;

	private Component _component;
	private Vector3 _basePosition;
	private bool _isSelectionValid;
	
	private void Awake()
	{
		_basePosition = transform.localPosition;
	}

	public override void InitPopup()
	{
		transform.localPosition = _basePosition;
	}

	public void Init(TargetedEffectInfo effect, Component component, bool withCancel = false)
	{
		_effect = effect;
		_component = component;
		InitPopup();
		title.text = _effect.SourceName;
		description.text = _effect.Description;
		// Sizes the description's layout to the text's preferred height at its current width, so
		// long descriptions make the popup taller.
		descriptionLayout.preferredHeight = description.GetPreferredValues(_effect.Description, description.rectTransform.rect.width, 0).y;
		// The selection stays invalid until UpdateStatus sees at least MinTargets objects.
		_isSelectionValid = false;
		if (withCancel)
		{
			buttonCancel.gameObject.SetActive(true);
		}
		else
		{
			buttonCancel.gameObject.SetActive(false);
		}
	}

	public override void DoAction(string actionType = "")
	{
		if (actionType.ToLower() == "switchanchor")
		{
			transform.localPosition = Vector2.zero;
			anchorsReparenter.Switch();
		}
		else if (actionType.ToLower() == "cancel")
		{
			_component.SendMessage("Cancel");
		}
		else if (actionType.ToLower() == "done")
		{
			_component.SendMessage("SelectionIsDone", _isSelectionValid);
		}
		else
		{
			Battleboard.Instance.Logger.LogWarning($"[CardAssignEffectPopup] [{nameof(DoAction)}] actionType '{actionType}' is not recognized");
		}
	}

	public void UpdateStatus(System.Collections.Generic.IEnumerable<GameObject> selectedObjects)
	{
		// Materializes the sequence once so it is not enumerated again for Count, All and First.
		var objectsArray = selectedObjects as GameObject[] ?? selectedObjects.ToArray();
		var targetsQuantity = objectsArray.Count();
		// Below MinTargets, Done becomes an enabled "Skip" if the effect can be cancelled, still
		// reporting false, and is disabled otherwise. At or above MinTargets it reads "Done" and
		// reports valid. Example: MinTargets 2, one selected and CanCancel true give Skip, which
		// sends false.
		if (targetsQuantity < _effect.MinTargets)
		{
			if (_effect.CanCancel)
			{
				buttonDone.interactable = true;
				buttonDoneText.text = "Skip";
				_isSelectionValid = false;
			}
			else
			{
				buttonDone.interactable = false;
				buttonDoneText.text = "Done";
				_isSelectionValid = false;
			}
		}
		else
		{
			buttonDone.interactable = true;
			buttonDoneText.text = "Done";
			_isSelectionValid = true;
		}

		// More than one selection is counted in words, and a single selection names the card or
		// player.
		if (targetsQuantity > 1)
		{
			if (objectsArray.All(o => o.GetComponent<ViewCard>() != null))
			{
				status.text =
					$"<b><#ffffff>{CommonUtils.FirstLetterToUpper(StringUtils.NumberToWords(targetsQuantity))}</color></b> cards have been selected.";
			}
			else
			{
				status.text =
					$"<b><#ffffff>{CommonUtils.FirstLetterToUpper(StringUtils.NumberToWords(targetsQuantity))}</color></b> targets are selected.";
			}
		}
		else if (targetsQuantity == 1)
		{
			var obj = objectsArray.First();
			var viewCard = obj.GetComponent<ViewCard>();
			if (viewCard != null)
			{
				status.text = $"<b><#f3d85a>{viewCard.Card.Name}</color></b> has been selected.";
			}
			else
			{
				var viewPlayer = obj.GetComponent<ViewPlayer>();
				if (viewPlayer != null)
				{
					status.text = $"<b><#f3d85a>{viewPlayer.Player.Name}</color></b> player is selected.";
				}
				else
				{
					status.text =
						$"<b><#ffffff>{CommonUtils.FirstLetterToUpper(StringUtils.NumberToWords(targetsQuantity))}</color></b> target is selected.";
				}
			}
		}
		else if (_effect.Description.Contains("Loyalty"))
		{
			status.text = $"Choose <b><#ffffff>{(_effect.MaxTargets)}</color></b> cards to reveal. You may select nothing.";
		}
		else if (_effect.CanCancel)
		{
			status.text = "You may select nothing.";
		}
		else if (_effect.MinTargets == 0)
		{
			status.text = "You may select nothing.";
		}
		else
		{
			// Example: MinTargets 2 with MaxTargets 3 gives "Select at least", the count in words,
			// then "targets."; MinTargets 1 with MaxTargets 1 gives "Select a target."
			if (_effect.MaxTargets > _effect.MinTargets)
			{
				status.text = "Select at least " + StringUtils.NumberToWords(_effect.MinTargets) + " target";
			}
			else if (_effect.MinTargets > 1)
			{
				status.text = "Select " + StringUtils.NumberToWords(_effect.MinTargets) + " target";
			}
			else
			{
				status.text = "Select a target";
			}
			if (_effect.MinTargets > 1)
			{
				status.text += "s";
			}
			status.text += ".";
		}
	}
}

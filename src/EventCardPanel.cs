/*
 * Presents a choice effect as a card image plus one button and description per choice, and turns
 * the chosen option into a battleboard move. InitPanel builds a fresh map from each button's
 * GameObject to a callback and fills one group per choice. The cancel button is shown only when an
 * action card is being played. A click hides the panel and then runs the callback. With an action
 * card, the choice index is appended to the card's effect inputs and the next effect runs; without
 * one, a move is sent directly.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using EpicServerCore;
using EpicTutorial;
using UnityEngine;
using UnityEngine.UI;

public class EventCardPanel : PanelBase
{
	public RawImage cardSprite;

	public LayoutElement[] groups;
	public TMPro.TextMeshProUGUI[] descriptions;

    public ButtonWithCostsManager[] selectButtons;
    public Button cancelButton;

	/// <summary>
	/// Rebuilt on every InitPanel, so buttons not used by the current choices have no entry and
	/// OnButtonClicked ignores them.
	/// </summary>
	private Dictionary<GameObject, Action<int>> _objectsAndDelegates;

	private ActionCard _actionCard;
	
	public void InitPanel(ChoiceEffectInfo choiceEffectContext, ActionCard actionCard = null)
	{
		_objectsAndDelegates = new Dictionary<GameObject, Action<int>>();
		_actionCard = actionCard;
		// Cancel is only offered when there is an action card for OnCancel to cancel.
		cancelButton.gameObject.SetActive(_actionCard != null);
		
		// selectButtons, descriptions and groups must each have at least as many entries as there
		// are choices.
		for (var i = 0; i < choiceEffectContext.Choices.Count; i++)
			InitGroup(i, choiceEffectContext.Choices[i], choiceEffectContext);

		cardSprite.texture = ArtResources.Instance.GetCardFace(choiceEffectContext.SourceStringId);

        TutorialController.Instance.NextStepStartInput(null, StepStartType.panelopen);

    }

	private void InitGroup(int idx, ChoiceInfo choice, ChoiceEffectInfo choiceEffectContext)
	{
		selectButtons[idx].id = idx;
		// Clearing listeners first keeps a reused button from collecting handlers from earlier
		// panels.
		selectButtons[idx].button.onClick.RemoveAllListeners();
		selectButtons[idx].button.onClick.AddListener(() => OnButtonClicked(selectButtons[idx].gameObject, selectButtons[idx].id));
		selectButtons[idx].InitStatus(choice.Costs, choice.Available);

		descriptions[idx].text = choice.Description;
		// Measures the wrapped description at the text's current width, with height 0 as the
		// constraint, so the group grows to fit all its lines.
		groups[idx].preferredHeight = descriptions[idx].GetPreferredValues(choice.Description, descriptions[idx].rectTransform.rect.width, 0).y;

		// The callback captures this choice and context, so each button resolves its own option.
		_objectsAndDelegates.Add(selectButtons[idx].gameObject, (index) =>
		{
			if (_actionCard != null)
			{
				EffectInfo nextEffectInfo = choice.NextEffectInfo;
				_actionCard.EffectInputs.Add(new ChoiceEffectInput(index));
				Battleboard.Instance.ExecutePlayCardEffectMove(nextEffectInfo, _actionCard);
			}
			else
			{
                // With no action card, an id of -1 plays the choice's source card with the chosen
                // index as its input.
                if (choiceEffectContext.Id == -1)
				    Battleboard.Instance.ExecuteMove(new PlayCardMove(choiceEffectContext.SourceId, new List<EffectInput> { new ChoiceEffectInput(index) }));
			    else
                    Battleboard.Instance.ExecuteMove(new ResolveChoiceEffectMove(choiceEffectContext.Id, index));
			}
		});
	}

	private void OnButtonClicked(GameObject o, int id)
	{
		if (_objectsAndDelegates.ContainsKey(o))
		{
			// The panel hides before the callback runs the move.
			HideInstantly();
			_objectsAndDelegates[o](id);
        }
    }

	public void OnCancel()
	{
		HideInstantly();
		Battleboard.Instance.CancelPlayCardEffectMove(_actionCard);
	}
}

/*
 * Builds a vertical list of choice rows. Each row is a horizontal holder made from a prefab, and
 * its buttons resolve effects through the battleboard. Each button GameObject maps to a delegate
 * in _objectsAndDelegates, and the shared click handler hides the popup and then runs that
 * delegate, so the buttons' own listeners hold no game logic. Row holders are tracked separately,
 * both to size the window and so Reset can destroy them, and Reset should run before a new set is
 * added.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EpicServerCore;
using TMPro;
using UnityEngine;

public class ChoiceEffectsPopup : PopupBase
{
	public GameObject standartChoiceButtonPrefab;
	public GameObject horisontalChoiceHolderPrefab;

	public Transform buttonsHolder;
	[SerializeField]
	private RectTransform window;

	private Vector3 _basePosition;
	public float baseHeight = 60f;
	public float maxHeight = 450f; 
	private Dictionary<GameObject, Action<int>> _objectsAndDelegates = new Dictionary<GameObject, Action<int>>();
	/// <summary>
	/// One entry per row holder, not per button; its count drives ResizePanel.
	/// </summary>
	private List<GameObject> _linesObjectsList = new List<GameObject>();


	private void Awake()
	{
		_basePosition = transform.localPosition;
	}

	public override void InitPopup()
	{
		transform.localPosition = _basePosition;
	}

	/// <summary>
	/// Adds a row with a single effect. A targeted effect starts target selection through
	/// ResolveTargetedEffect, and any other effect immediately executes a ResolveEffectMove with
	/// the effect's Id. The -1 passed to the delegate is ignored.
	/// </summary>
	public void AddButton(EffectInfo effectInfo)
	{
		var holder = AddButtonToHolder(buttonsHolder, horisontalChoiceHolderPrefab);
		var button = AddButtonToHolder(holder.transform, standartChoiceButtonPrefab, effectInfo.Description);
		button.name = $"Button-{effectInfo.Description}";
		var buttonWithCostsManager = button.GetComponent<ButtonWithCostsManager>();
		// Listeners from the prefab are cleared so that only OnButtonClicked fires.
		buttonWithCostsManager.button.onClick.RemoveAllListeners();
		buttonWithCostsManager.button.onClick.AddListener(() => OnButtonClicked(button, -1));
		buttonWithCostsManager.InitStatus();
		buttonWithCostsManager.InitCard(effectInfo.SourceStringId);
		if (effectInfo is TargetedEffectInfo)
		{
			_objectsAndDelegates.Add(button, (index) =>
			{
				Battleboard.Instance.Logger.Log($"[{nameof(ChoiceEffectsPopup)}] [{nameof(AddButton)}] {nameof(Battleboard.Instance.ResolveTargetedEffect)}");
				Battleboard.Instance.ResolveTargetedEffect(effectInfo as TargetedEffectInfo);
			});
		}
		else
		{
			_objectsAndDelegates.Add(button, (index) =>
			{
				Battleboard.Instance.Logger.Log($"[{nameof(ChoiceEffectsPopup)}] [{nameof(AddButton)}] {nameof(ResolveEffectMove)}");
				Battleboard.Instance.ExecuteMove(new ResolveEffectMove(effectInfo.Id));
			});
		}
		_linesObjectsList.Add(holder);
		ResizePanel();
	}

	/// <summary>
	/// Two stacked-effect buttons share one row. The first resolves the whole stack in one
	/// ResolveStackedEffectMove carrying every Id, and the second resolves only the first effect.
	/// Both use the first effect's description and source, and index 0 is read, so the list must
	/// not be empty.
	/// </summary>
	public void AddButtonsStack(List<EffectInfo> stackedEffects)
	{
		Battleboard.Instance.Logger.Log($"[{nameof(ChoiceEffectsPopup)}] [{nameof(AddButtonsStack)}] count {stackedEffects.Count}");
		var holder = AddButtonToHolder(buttonsHolder, horisontalChoiceHolderPrefab);
		var firstEffectInfo = stackedEffects[0];

		// create buttons
		GameObject multyButton = AddButtonToHolder(holder.transform, standartChoiceButtonPrefab, firstEffectInfo.Description);
		multyButton.name = $"Button-{firstEffectInfo.Description}";
		ButtonWithCostsManager multyButtonManager = multyButton.GetComponent<ButtonWithCostsManager>();
		Battleboard.Instance.Logger.Log($"[{nameof(ChoiceEffectsPopup)}] [{nameof(AddButtonsStack)}] {firstEffectInfo.Description}");
		multyButtonManager.button.onClick.RemoveAllListeners();
		// The manager's id is read at click time, but neither stacked delegate uses it.
		multyButtonManager.button.onClick.AddListener(() => OnButtonClicked(multyButton, multyButtonManager.id));
		multyButtonManager.InitStatus();
		multyButtonManager.InitCard(firstEffectInfo.SourceStringId);
		multyButtonManager.multyInfo.gameObject.SetActive(true);
		multyButtonManager.multyInfo.text = "x" + stackedEffects.Count.ToString();

		_objectsAndDelegates.Add(multyButton, (index) =>
		{
			Battleboard.Instance.Logger.Log($"[{nameof(ChoiceEffectsPopup)}] [{nameof(AddButtonsStack)}] STACKED | quantity = {stackedEffects.Count}");
			Battleboard.Instance.ExecuteMove(new ResolveStackedEffectMove(stackedEffects.Select(e => e.Id).ToArray()));
		});

		GameObject singleButton = AddButtonToHolder(holder.transform, standartChoiceButtonPrefab, firstEffectInfo.Description);
		singleButton.name = $"Button-1-{firstEffectInfo.Description}";
		ButtonWithCostsManager singleButtonManager = singleButton.GetComponent<ButtonWithCostsManager>();
		Battleboard.Instance.Logger.Log($"[{nameof(ChoiceEffectsPopup)}] [{nameof(AddButtonsStack)}] {firstEffectInfo.Description}");
		singleButtonManager.button.onClick.RemoveAllListeners();
		singleButtonManager.button.onClick.AddListener(() => OnButtonClicked(singleButton, singleButtonManager.id));
		singleButtonManager.InitStatus();
		singleButtonManager.InitCard(firstEffectInfo.SourceStringId);
		singleButtonManager.multyInfo.gameObject.SetActive(true);
		singleButtonManager.multyInfo.text = "x1";

		_objectsAndDelegates.Add(singleButton, (index) =>
		{
			Battleboard.Instance.Logger.Log($"[{nameof(ChoiceEffectsPopup)}] [{nameof(AddButtonsStack)}] STACKED | effect id = {firstEffectInfo.Id}");
			Battleboard.Instance.ExecuteMove(new ResolveEffectMove(firstEffectInfo.Id));
		});

		_linesObjectsList.Add(holder);
		ResizePanel();
	}

	/// <summary>
	/// Adds one row with a button per choice. Each manager id is set to its choice index, and that
	/// index reaches ResolveChoiceEffectMove when clicked. Example: choices A, B and the empty
	/// effect get ids 0, 1 and 2, and clicking the third sends index 2.
	/// </summary>
	public void AddButtonsPack(ChoiceEffectInfo choiceEffectContext)
	{
		Battleboard.Instance.Logger.Log($"[{nameof(ChoiceEffectsPopup)}] [{nameof(AddButtonsPack)}] choices count {choiceEffectContext.Choices.Count}");
		var holder = AddButtonToHolder(buttonsHolder, horisontalChoiceHolderPrefab);
		for (int i = 0; i < choiceEffectContext.Choices.Count; i++)
		{
			var description = choiceEffectContext.Choices[i].Description;
			// The empty effect is labelled "Cancel", and any choice labelled cancel in any letter
			// case gets InitCard(null) instead of the choice source.
			if (description == "EpicServerCore.EmptyEffect")
			{
				description = "Cancel";
			}
			
			var button = AddButtonToHolder(holder.transform, standartChoiceButtonPrefab, description);
			button.name = $"Button-{description}";
			var buttonWithCostsManager = button.GetComponent<ButtonWithCostsManager>();
			Battleboard.Instance.Logger.Log($"[{nameof(ChoiceEffectsPopup)}] [{nameof(AddButtonsPack)}] choice {i} | {description}");
			buttonWithCostsManager.id = i;
			buttonWithCostsManager.button.onClick.RemoveAllListeners();
			buttonWithCostsManager.button.onClick.AddListener(() => OnButtonClicked(button, buttonWithCostsManager.id));
			// Costs and availability come from each choice, unlike the single and stacked buttons,
			// which call InitStatus with no arguments.
			buttonWithCostsManager.InitStatus(choiceEffectContext.Choices[i].Costs, choiceEffectContext.Choices[i].Available);
			if (description.ToLowerInvariant() != "cancel")
			{
				buttonWithCostsManager.InitCard(choiceEffectContext.SourceStringId);
			}
			else
			{
				buttonWithCostsManager.InitCard(null);
			}
			
			_objectsAndDelegates.Add(button, (index) =>
			{
				Battleboard.Instance.Logger.Log($"[{nameof(ChoiceEffectsPopup)}] [{nameof(AddButtonsPack)}] index = {index}");
				Battleboard.Instance.ExecuteMove(new ResolveChoiceEffectMove(choiceEffectContext.Id, index));
			});
		}
		_linesObjectsList.Add(holder);		
		ResizePanel();
	}

	/// <summary>
	/// Destroys every button and row holder and empties both collections; Unity defers the actual
	/// destruction to the end of the frame.
	/// </summary>
	public void Reset()
	{
		foreach (var child in _objectsAndDelegates)
		{
			Destroy(child.Key);
		}
		_objectsAndDelegates.Clear();
		foreach (var child in _linesObjectsList)
		{
			Destroy(child);
		}
		_linesObjectsList.Clear();
	}

	/// <summary>
	/// Clicks on buttons no longer in the map, for example after Reset, do nothing; otherwise the
	/// popup hides before the delegate runs.
	/// </summary>
	private void OnButtonClicked(GameObject o, int id)
	{
		if (_objectsAndDelegates.ContainsKey(o))
		{
			HideInstantly();
			_objectsAndDelegates[o](id);
		}
	}

	/// <summary>
	/// Parents the clone without keeping its world position, so it takes the holder's layout, and
	/// writes the text into every TextMeshPro label inside it; empty text leaves the prefab labels
	/// unchanged.
	/// </summary>
	private GameObject AddButtonToHolder(Transform holder, GameObject prefab, string text = "")
	{
		var button = Instantiate(prefab);
		button.transform.SetParent(holder, false);
		if (!string.IsNullOrEmpty(text))
		{
			var componentsInChildren = button.GetComponentsInChildren<TextMeshProUGUI>();
			if (componentsInChildren.Length > 0)
			{
				for (int i = 0; i < componentsInChildren.Length; i++)
				{
					componentsInChildren[i].text = text;
				}
			}
		}
		return button;
	}

	/// <summary>
	/// The height is baseHeight plus 55 per row, capped at maxHeight. Example with the defaults: 3
	/// rows give 60 + 165 = 225, and 8 rows would give 500, which is clamped to 450.
	/// </summary>
	private void ResizePanel()
	{
		var sizeDelta = window.sizeDelta;
		sizeDelta.y = baseHeight + _linesObjectsList.Count * 55 ;
		if (sizeDelta.y > maxHeight)
		{
			sizeDelta.y = maxHeight;
		}
		window.sizeDelta = sizeDelta;
	}
}

/*
 * Lists the player's decks of one type. On open it clears old entries and requests the deck list
 * through a web call popup, then builds one entry per deck with its card count, alignment icons
 * and a preview card. Selection and editing go out through delegates set by the caller, and the
 * add action starts a new deck in the next slot. SetDeckType should be called before opening,
 * because its value is sent as the request parameter. Clicks are enabled once the list has loaded.
 */
using System.Linq;
using com.belvaro;
using DeckBuilder;
using EpicCardsShared;
using EpicServerCore;
using Newtonsoft.Json.Linq;
using TMPro;
using UnityEngine;
using qualenia.Functional;

public class DecksListPopup : PopupBase
{
	public TextMeshProUGUI title;
	public GameObject listPanel;
	public GameObject elementsHolder;
	public GameObject listElement;
	public GameObject addDeckButton;
	public WwwCall wwwCall;
	public System.Action<DeckBuilderData> deckSelectedAction;
	public System.Action<DeckBuilderData> deckToEditAction;
	private string _deckType;
	private JToken _deckslist;
	private DeckCardsRepository _deckCardsRepository;

	/// <summary>
	/// Combined with each deck's own Editable flag to decide whether its reset button shows.
	/// </summary>
	private bool allowEdit = true;

	public void SetTitle(string text)
	{
		title.text = text;
	}
    public void SetEditMode(bool allowEdit)
    {
        this.allowEdit = allowEdit;
    }
	public void SetDeckType(string deckType)
	{
		_deckType = deckType;
	}

	public override void InitPopup()
	{
		var list = elementsHolder.transform.GetComponentsInChildren<DeckListElementManager>();
		list.ToList().ForEach(e => { Destroy(e.gameObject); });
		PopupOpened();
	}

	public override void PopupOpened()
	{
		GetDecks();
	}

	public override void DoAction(string action)
	{
		if (!clickAllowed)
		{
			Logger.LogWarning("[DecksListPopup] [DoAction] clicking is not allowed yet");
			return;
		}

		switch (action.Trim().ToLowerInvariant())
		{
			case "adddeck":
				AddNewDeck();
				break;
			case "close":
				popupsManager.Close(this);
				break;
			default:
				Logger.LogWarning(
					"[DecksListPopup] [DoAction] Action '" + action + "' is not allowed"
				);
				break;
		}
	}

	public void DeckSelected(DeckBuilderData deck)
	{
		deckSelectedAction(deck);
	}

	public void DeckEdit(DeckBuilderData deck)
	{
		// Also used by AddNewDeck to open a new, empty deck for editing.
		deckToEditAction(deck);
	}

	private void InitDecks(JObject json)
	{
		QualeniaLogger.Log("[InitDecks] json = " + json.ToString());
		// Kept for AddNewDeck, which counts the decks and reads their slot numbers.
		_deckslist = json["decklist"];
		// Created once and reused on later refreshes.
		if (_deckCardsRepository == null)
		{
			_deckCardsRepository = new DeckCardsRepository(
				new UnityXmlLoader(),
				string.Empty
			);
		}

		listPanel.SetActive(true);

		foreach (var deck in _deckslist)
		{
			this.AddDeckListElement(deck);
		}

		// Reparenting to the popup and back moves the add button after the new entries, so it
		// stays last in the list.
		addDeckButton.transform.SetParent(transform, false);
		addDeckButton.transform.SetParent(elementsHolder.transform, false);
		addDeckButton.gameObject.SetActive(true);

		clickAllowed = true;
	}

	private void AddDeckListElement(JToken deck)
	{
		Option<DeckBuilderData> optionDeck = DeckBuilderData.Of(deck);
		// Decks that fail to parse are logged and get no entry.
		if (optionDeck.IsNone)
		{
			Logger.LogError("[AddDeckListElement] error in Json parsing");
			return;
		}

		DeckBuilderData dbData = optionDeck.Match(
			d => d,
			() => null
		);

		var newDeck = GameObject.Instantiate(listElement);
		newDeck.transform.SetParent(elementsHolder.transform, false);

		var listElementManager = newDeck.GetComponent<DeckListElementManager>();
		listElementManager.editable = dbData.Editable && allowEdit;

		DbCard cardForSprite = null;
		int cardsCount = 0;

		System.Collections.Generic.Dictionary<string, int> alignmentsCount = new System.Collections.Generic.Dictionary<string, int>();
		System.Collections.Generic.Dictionary<string, DbCard> maxCards = new System.Collections.Generic.Dictionary<string, DbCard>();

		Deck deckStr = DeckValidator.DeckFromString(dbData.DeckCards);
		if (deckStr != null && deckStr.Items.Count > 0)
        {	
			// Each item with a positive count adds its copies to cardsCount but only 1 to its
			// alignment's count, so alignment counts measure distinct cards.
			foreach(DeckItem di in deckStr.Items)
            {
				if (di.Count > 0)
                {					
					DbCard card = _deckCardsRepository.GetCardById(di.Name);
					if(!alignmentsCount.ContainsKey(card.alignment))
					  alignmentsCount[card.alignment] = 0;					
					alignmentsCount[card.alignment]++;
					
					if(!maxCards.ContainsKey(card.alignment))
					  maxCards[card.alignment] = card;

					// The preview candidate for each alignment is its card with the highest
					// offense plus defense; on a tie the first one seen stays.
					if((card.offense + card.defense) > (maxCards[card.alignment].offense + maxCards[card.alignment].defense))
					{
						maxCards[card.alignment] = card;
					}
					cardsCount += di.Count;
                }
			}

			string maxAlignment = string.Empty;
			int max = 0;
			
			// Strict greater-than picks the alignment with the most distinct cards, and on a tie
			// the one met first is kept. For example, good 8 and evil 5 previews good's strongest
			// card.
			foreach(var a in alignmentsCount)
            {
				if (a.Value > max)
                {
					max = a.Value;
					maxAlignment = a.Key;
                }
            }

			// If no item had a positive count, no alignment is chosen and cardForSprite stays
			// null, which hides the preview image.
			maxCards.TryGetValue(maxAlignment, out cardForSprite);
        }
        else
        {
			Logger.LogWarning("[AddDeckListElement] deck is empty or error in Json parsing");
        }
		listElementManager.Init(dbData, cardsCount, cardForSprite, alignmentsCount);
	}

	private void AddNewDeck()
	{
		var existingDecks = _deckslist.Count();
		// Only more decks than the free slot count block adding. With 5 free slots, 5 existing
		// decks still allow a new one, but 6 show the purchase message.
		if (existingDecks > EpicConfig.freeDeckSlots)
		{
			var infoPopup = UIController.popups.GetPopup("InfoMessagePopup") as InfoMessagePopup;
			infoPopup.SetDescription("You have to buy additional slots to add a new deck.");
			infoPopup.SetButton(
				"OK",
				() => { UIController.popups.Close(infoPopup); }
			);
			UIController.popups.Show(infoPopup);
			return;
		}

		int newSlotNumber = 0;
		if (existingDecks != 0)
		{
			// The new slot is one past the highest slot number, e.g. slots 0, 1 and 4 give 5; with
			// no decks it is 0.
			newSlotNumber = _deckslist.Max(d => d["slotnumber"].Value<int>()) + 1;
		}

		DeckBuilderData newDeck = new DeckBuilderData()
		{
			SlotNumber = newSlotNumber,
			DeckType = OnlineGameType.Constructed
		};
		DeckEdit(newDeck);
	}

	private void GetDecks()
	{
		// The list panel stays hidden until InitDecks gets the response.
		listPanel.SetActive(false);
		var paramsDict = new System.Collections.Generic.Dictionary<string, string>();
		paramsDict.Add("decktype", _deckType);
		var run = new WwwRun(wwwCall.Generate(paramsDict));

		// A failed request closes this popup.
		System.Action<string> errorHandler = message => { UIController.popups.Close(this); };

		var popup = UIController.popups.GetPopup("WwwCallPopup") as WwwCallPopup;

		popup.Setup(UIController, wwwCall, run, InitDecks, errorHandler, "Refreshing...");
		UIController.popups.Show(popup);
	}
}

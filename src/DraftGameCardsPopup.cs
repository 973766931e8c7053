/*
 * Runs one pick round of a draft. It requests the offered cards for draftid through the shared
 * WwwCallPopup and creates one list element per card. The player then toggles a selection capped
 * at the round's keep count, and Done posts the kept and passed cards back. A successful save
 * closes this popup and re-initialises DraftGamePopup so the draft list reloads. A failed request
 * in either step just closes this popup.
 */
using System;
using System.Collections.Generic;
using com.belvaro;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class DraftGameCardsPopup : PopupBase{

    /// <summary>
    /// The caller must set this before the popup opens, because RefreshData puts it into the
    /// request.
    /// </summary>
    [HideInInspector]
    public int draftid;
    public TextMeshProUGUI description;

    public WwwCall getDraftCardsCall;
    public WwwCall saveDraftCardsCall;
    public GameObject listHolder;
    public GameObject listElement;
    public Button doneButton;

    /// <summary>
    /// This is the number of cards the server asks the player to keep this round. It is zero until
    /// the data loads.
    /// </summary>
    private int _numbertokeep;
    /// <summary>
    /// The round number comes from the loaded data and is sent back unchanged on save.
    /// </summary>
    private int _roundnumber;
    /// <summary>
    /// Holds one manager per offered card. DoneClicked splits these cards into a keep set and a
    /// pass set.
    /// </summary>
    private List<DraftGameCardManager> _cards;
    /// <summary>
    /// Holds the selected card ids in click order, so the oldest pick sits at index 0 and is
    /// evicted first.
    /// </summary>
    private List<string> _selectedCards;

    public override void InitPopup() {
        description.text = string.Empty;
        _numbertokeep = 0;
        // Done stays disabled until the loaded keep count has been met.
        doneButton.interactable = false;

        _cards = new List<DraftGameCardManager>();
        _selectedCards = new List<string>();

        // Destroys the elements left from an earlier opening so the list shows only this round's
        // cards.
        DraftGameCardManager[] listItems = listHolder.transform.GetComponentsInChildren<DraftGameCardManager>();
        if (listItems.Length > 0) {
            foreach (DraftGameCardManager item in listItems) {
                Destroy(item.gameObject);
            }
        }

        PopupOpened();
    }

    public override void PopupOpened() {
        clickAllowed = false;
        RefreshData();
    }

    public void RefreshData() {
        Dictionary<string, string> replacements = new Dictionary<string, string> {
            {"draftid", draftid.ToString()}
        };

        WwwRun getDraftCardsRun = new WwwRun(getDraftCardsCall.Generate(replacements));
        // On failure the popup closes instead of leaving an empty or partial list.
        Action<string> errorAction = (message) => {
            PlayOnlineUIController.Instance.popups.Close(this, true);
        };

        // The shared request popup receives this call with DraftCardsLoaded as its success handler
        // and the "Loading..." caption.
        WwwCallPopup popupController = PlayOnlineUIController.Instance.popups.GetPopup("WwwCallPopup") as WwwCallPopup;
        popupController.Setup(
            PlayOnlineUIController.Instance,
            getDraftCardsCall, getDraftCardsRun, DraftCardsLoaded, errorAction,
            "Loading..."
        );
        PlayOnlineUIController.Instance.popups.Show(popupController);
    }

    private void DraftCardsLoaded(JObject json) {
        QualeniaLogger.Log("[DraftCardsLoaded] json = " + json.ToString());
        clickAllowed = true;

        // The "cards" field is itself a JSON string holding an object that maps card id to count.
        // Only the keys are used, so each id gets a single element whatever its count.
        Dictionary<string, int> dCards = JsonConvert.DeserializeObject<Dictionary<string, int>>(json["cards"].Value<string>());
        if (dCards != null && dCards.Count > 0) {
            foreach (KeyValuePair<string, int> kv in dCards) {
                AddCardListElement(kv.Key);
            }
        }
        _roundnumber = json["roundnumber"].Value<int>();
        _numbertokeep = json["numbertokeep"].Value<int>();

        // Singular wording is used for a keep count of 1 or less, e.g. "Select 1 card for your
        // deck".
        if (_numbertokeep > 1) {
            description.text = "Select " + _numbertokeep.ToString() + " cards for your deck";
        } else {
            description.text = "Select " + _numbertokeep.ToString() + " card for your deck";
        }

        UpdateCardsSelection();
    }

    private void AddCardListElement(string cardId) {
        GameObject element = Instantiate(listElement);
        element.transform.SetParent(listHolder.transform, false);

        DraftGameCardManager card = element.GetComponent<DraftGameCardManager>();
        card.draftGameCardsPopup = this;
        card.Init(cardId);

        _cards.Add(card);
    }

    /// <summary>
    /// Toggles a card. When adding at the cap, the earliest pick is dropped: with a keep count of 2
    /// and picks [A, B], clicking C leaves [B, C]. The Count &gt; 0 guard stops RemoveAt(0) on an
    /// empty list when the keep count is 0.
    /// </summary>
    public void CardClicked(string name) {
        if (_selectedCards.Contains(name)) {
            _selectedCards.Remove(name);
        } else {
            if (_selectedCards.Count >= _numbertokeep && _selectedCards.Count > 0) {
                _selectedCards.RemoveAt(0);
            }
            _selectedCards.Add(name);
        }

        UpdateCardsSelection();
    }

    public void DoneClicked() {
        // Every offered card lands in exactly one of the two objects, mapped to 1. The keys are
        // unique because they come from the loaded dictionary.
        JObject toKeepCards = new JObject();
        JObject toPassCards = new JObject();
        foreach (DraftGameCardManager card in _cards) {
            if (_selectedCards.Contains(card.CardId)) {
                toKeepCards.Add(card.CardId, 1);
            } else {
                toPassCards.Add(card.CardId, 1);
            }
        }

        WWWForm form = new WWWForm();
        form.AddField("draftid", draftid);
        form.AddField("roundnumber", _roundnumber);
        form.AddField("cardstokeep", toKeepCards.ToString());
        form.AddField("cardstopass", toPassCards.ToString());

        // The encoded form bytes carry draftid, the round number and both card sets to the save
        // call.
        WwwRun saveDraftCardsRun = new WwwRun(saveDraftCardsCall.Generate(form.data));
        Action<string> errorAction = (message) => {
            PlayOnlineUIController.Instance.popups.Close(this, true);
        };

        WwwCallPopup popupController = PlayOnlineUIController.Instance.popups.GetPopup("WwwCallPopup") as WwwCallPopup;
        popupController.Setup(
            PlayOnlineUIController.Instance,
            saveDraftCardsCall, saveDraftCardsRun, DraftCardsSubmitted, errorAction,
            "Saving..."
        );
        PlayOnlineUIController.Instance.popups.Show(popupController);
    }

    private void DraftCardsSubmitted(JObject json) {
        QualeniaLogger.Log("[DraftCardsSubmitted] json = " + json.ToString());
        // Closes this popup first, then re-initialises the draft list, which clears its elements
        // and fetches them again.
        PlayOnlineUIController.Instance.popups.Close(this, true);

        DraftGamePopup popupController = PlayOnlineUIController.Instance.popups.GetPopup("DraftGamePopup") as DraftGamePopup;
        popupController.InitPopup();
    }

    private void UpdateCardsSelection() {
        foreach (DraftGameCardManager card in _cards) {
            card.Selected(_selectedCards.Contains(card.CardId));
        }

        // Done is enabled once the selections reach the keep count. For example, with a keep count
        // of 3, exactly three picks enable it, because CardClicked evicts rather than exceeding
        // the cap.
        doneButton.interactable = _selectedCards.Count >= _numbertokeep;
    }

}

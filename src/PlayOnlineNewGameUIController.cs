/*
 * Drives the new-online-game screen. The three tabs (beginner, realtime and duel) each show one
 * panel. The chosen tab is saved in PlayerPrefs, and Init restores it only for players who own the
 * core set. The constructed starts open the shared deck list popup, filtered by game type.
 * Choosing a deck there resolves its cards and collects those whose expansion is not among the
 * purchases, while editing a deck pushes the deck builder with that deck.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using com.belvaro;
using EpicCardsShared;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class PlayOnlineNewGameUIController : BaseUIController {

    private static PlayOnlineNewGameUIController _instance;
    public PlayOnlineNewGamePanelsManager panels;
    public TextMeshProUGUI titleText;
    public OnlineTabButtonManager beginnerTab;
    public OnlineTabButtonManager realtimeTab;
    public OnlineTabButtonManager duelTab;

    private string _currentPanel;

    /// <summary>
    /// Lazy lookup: the first access searches the scene and caches the result. If no instance
    /// exists, the value stays null and the search runs again on the next access.
    /// </summary>
    public static PlayOnlineNewGameUIController Instance {
        get {
            if (_instance == null) {
                _instance = FindObjectOfType<PlayOnlineNewGameUIController>();
            }
            return _instance;
        }
    }

    public void Init() {
        //setup current online type panel
        _currentPanel = "beginner";
        if (Purchases.LoadPurchases().Contains(PurchaseEnum.CoreSet) &&
            PlayerPrefs.HasKey("playonline_default_panel")) {
            _currentPanel = PlayerPrefs.GetString("playonline_default_panel");
        }
        UpdatePanelsView();
    }

    /// <summary>
    /// Saves the choice immediately so the next Init can restore it. An unknown name is saved as
    /// well, and it later leaves every panel off and logs a warning.
    /// </summary>
    public void ShowPanel(string name) {
        _currentPanel = name;
        PlayerPrefs.SetString("playonline_default_panel", name);
        PlayerPrefs.Save();
        UpdatePanelsView();
    }

    private void UpdatePanelsView() {
        // Everything is switched off first, so a known name ends with exactly one panel and one
        // tab active.
        panels.beginnerPanel.SetActive(false);
        panels.realtimePanel.SetActive(false);
        panels.duelPanel.SetActive(false);
        beginnerTab.SetOff();
        realtimeTab.SetOff();
        duelTab.SetOff();

        switch (_currentPanel) {
            case "beginner":
                titleText.text = "Beginner";
                beginnerTab.SetOn();
                panels.beginnerPanel.SetActive(true);
                break;
            case "realtime":
                titleText.text = "Realtime";
                realtimeTab.SetOn();
                panels.realtimePanel.SetActive(true);
                break;
            case "duel":
                titleText.text = "Duel";
                duelTab.SetOn();
                panels.duelPanel.SetActive(true);
                break;
            default:
                QualeniaLogger.LogWarning("[UpdatePanelsView] do not understand 'currentPanel' value [" + _currentPanel + "]");
                break;
        }
    }

    public void BeginnerGameStart(int deckId) {
    }

    public void ConstructedAsyncStart() {
        GameTypeSelected(GameTiming.Async, OnlineGameType.Constructed);
    }

    public void ConstructedRealtimeStart() {
        GameTypeSelected(GameTiming.RealTime, OnlineGameType.Constructed);
    }

    public void Random30AsyncGameStart() {
    }

    public void Random30RealtimeGameStart() {
    }

    public void DarkDraftAsymcGameStart() {
    }

    public void DarkDraftRealtimeGameStart() {
    }

    private void GameTypeSelected(GameTiming gameTiming, OnlineGameType gameType) {
        var popup = popups.GetPopup("DecksListPopup") as DecksListPopup;
        // The deck filter is the lowercased enum name, e.g. "constructed".
        popup.SetDeckType(gameType.ToString().ToLower());
        popup.SetTitle("Select deck to play");
        popup.deckSelectedAction = deck => {

            //check if deck cards are in purchases
            IEnumerable<string> purchases = Purchases.LoadPurchases().Select(
                purchaseEnum => purchaseEnum.ToString().ToLowerInvariant()
            );

            var cardsRepository = new DeckCardsRepository(new UnityXmlLoader(), string.Empty);

            // Parses the deck string and maps each item name to its card definition through the
            // repository. The lookups are deferred until the query is enumerated.
            var deckCards = DeckValidator.DeckFromString(deck.DeckCards)
                .Items.Select(dItem => cardsRepository.GetCardById(dItem.Name));

            // Compares expansion names and purchase names as lowercased text, so an enum spelling
            // must match for a card to count as owned. ToList runs the deferred card lookups here.
            var invalidCards = deckCards.Where(
                dbcard => !purchases.Contains(dbcard.expansion.ToString().ToLowerInvariant())
            ).ToList();

            QualeniaLogger.Log("selected deck " + deck.SlotNumber + " with cards " + deck.DeckCards);
            popups.Close(popup, true);
        };
        popup.deckToEditAction = deck => {
            QualeniaLogger.Log("selected deck to edit " + deck.SlotNumber + " with cards " + deck.DeckCards);
            // Tags the deck with this screen's name and the game type before handing it to the
            // deck builder in the Hashtable.
            deck.CallerScreen = "PlayOnlineNewGameScreen";
            deck.DeckType = gameType;
            var ht = new Hashtable {
                {"DeckBuilderData", deck}
            };

            // The popup is closed before the builder screen is pushed.
            popups.Close(popup, true);
            navManager.PushScreen("DeckBuilderScreen", ht);
        };
        popups.Show(popup, false, true, false);
    }

    public void OpenProfileScreen() {
        navManager.PushScreen("ProfileScreen");
    }

    public void OpenStoreScreen() {
        navManager.PushScreen("ExpansionStoreScreen");
    }

}

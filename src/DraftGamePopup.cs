/*
 * Lists the player's drafts. On each opening it destroys the old list elements, requests the
 * drafts through the shared WwwCallPopup, and creates one element per returned draft. If the
 * drafts array is empty, the popup closes instead. GameSelected opens a started game by its
 * positive id, or otherwise pushes the dark draft board for that draft's data.
 */
using System;
using System.Collections.Generic;
using com.belvaro;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.UI;

public class DraftGamePopup : PopupBase{

    public WwwCall listDraftsCall;
    public GameObject listHolder;
    public GameObject listElement;
    public Button createNewDeckButton;

    [HideInInspector]
    public GameTiming gameTiming;

    public override void InitPopup() {
        // Removes the elements from the previous opening so that drafts are not listed twice.
        DraftGameListElementManager[] listItems = listHolder.transform.GetComponentsInChildren<DraftGameListElementManager>();
        if (listItems.Length > 0) {
            foreach (DraftGameListElementManager item in listItems) {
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
        //params to request string
        Dictionary<string, string> replacements = new Dictionary<string, string>();

        WwwRun listDraftsRun = new WwwRun(listDraftsCall.Generate(replacements));
        // A failed request closes the popup.
        Action<string> errorAction = (message) => {
            PlayOnlineUIController.Instance.popups.Close(this, true);
        };

        WwwCallPopup popupController = PlayOnlineUIController.Instance.popups.GetPopup("WwwCallPopup") as WwwCallPopup;
        popupController.Setup(
            PlayOnlineUIController.Instance,
            listDraftsCall, listDraftsRun, InitGames, errorAction,
            "Initializing..."
        );
        PlayOnlineUIController.Instance.popups.Show(popupController);
    }

    private void InitGames(JObject json) {
        QualeniaLogger.Log("[InitDecks] json = " + json.ToString());
        clickAllowed = true;


        // HasValues is false for an empty array, which sends control to JoinToDraftQueue. That
        // method only closes this popup.
        if (!json["drafts"].HasValues) {
            JoinToDraftQueue();
            return;
        }
        foreach (JToken draft in json["drafts"]) {
            AddGameListElement(draft);
        }
    }

    private void AddGameListElement(JToken game) {
        QualeniaLogger.Log("[AddGameListElement] game = " + game.ToString());

        GameObject element = Instantiate(listElement);
        element.transform.SetParent(listHolder.transform, false);

        DraftGameListElementManager item = element.GetComponent<DraftGameListElementManager>();
        // Gives the element a reference back to this popup before it initialises from the draft
        // data.
        item.listManager = this;
        item.Init(game);
    }

    public void JoinToDraftQueue() {
        PlayOnlineUIController.Instance.popups.Close(this, true);
    }

    /// <summary>
    /// A gameId above zero goes to PlayOnlineManager. Zero or less passes the raw draft token to
    /// the dark draft board screen.
    /// </summary>
    public void GameSelected(JToken game, int gameId) {
        if (gameId > 0) {
            PlayOnlineManager.Instance.GameSelected(gameId);
        } else {
            PlayOnlineUIController.Instance.OpenDarkDraftBoardScreen(game);
        }
    }

}

/*
 * Scene-level UI controller for the draft board: it holds the card list panels and card view that
 * the board opens, toggles the UI group, and leaves the board for the online play screen by
 * handing navManager a Hashtable of arguments.
 */
using UnityEngine;
using System.Collections;

public class DarkDraftBoardUIController : BaseUIController {

    private static DarkDraftBoardUIController _instance;

    /// <summary>
    /// Found lazily and cached; a missing controller yields null and is searched again on the next
    /// access.
    /// </summary>
    public static DarkDraftBoardUIController Instance {
        get {
            if (_instance == null) {
                _instance = GameObject.FindObjectOfType<DarkDraftBoardUIController>();
            }
            return _instance;
        }
    }

    public BattleboardListCardsManager deckListCardsManager;
    public BattleboardListCardsManager passedListCardsManager;
    public BattleboardListCardsManager burnedListCardsManager;

    public CardViewPanel cardViewPanel;

    public CanvasGroup uiElements;

    /// <summary>
    /// Does nothing when no UI group is assigned.
    /// </summary>
    public override void SwitchUIStatus(bool status) {
        if (this.uiElements != null && this.uiElements.gameObject != null) {
            this.uiElements.gameObject.SetActive(status);
        }
    }

    #region Redirect functions
    /// <summary>
    /// Passes the game id under "StartGameId" to the play screen.
    /// </summary>
    public void StartGameId(int id) {
        Hashtable hash = new Hashtable();
        hash["StartGameId"] = id;
        navManager.PopAndPushScreen("PlayOnlineScreen", hash, 2);
    }

    public void NextGameClick() {
        Hashtable hash = new Hashtable();
        hash["Action"] = "LoadNextGame";
        navManager.PopAndPushScreen("PlayOnlineScreen", hash, 2);
    }
    #endregion
}

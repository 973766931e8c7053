/*
 * Holds the online screen's fader, popups and paginator for the manager, and turns its bucketed
 * games list into item prefabs. IsAnyPopupOpened reports whether any of the five popups is active,
 * which the manager uses to postpone list refreshes. Drawing first destroys the previous items,
 * then pages action-needed games ahead of everything else.
 */
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using EpicServerCore;
using qualenia.cardsystem;

public class PlayOnlineScreenController : MonoBehaviour
{
    public Nav2Screen screen;

    public BackdropFader fader;

    [Header("Pagination")]
    [SerializeField]
    private RectPaginator paginator;

    [Header("Popups")]
    public WwwCallPopupV2 wwwPopup;
    public InfoPopupV2 infoPopup;
    public ChallengeDecisionPopup challengeDecisionPopup;
    public QueueItemPopup queuePopup;
    public BeginnerDeckSelectPopup beginnerDeckSelectPopup;

    /// <summary>
    /// Checks activeSelf only, so a popup under an inactive parent still counts as open.
    /// </summary>
    public bool IsAnyPopupOpened()
    {
        if (wwwPopup.gameObject.activeSelf)
        {
            return true;
        }

        if (infoPopup.gameObject.activeSelf)
        {
            return true;
        }

        if (challengeDecisionPopup.gameObject.activeSelf)
        {
            return true;
        }

        if (queuePopup.gameObject.activeSelf)
        {
            return true;
        }

        if (beginnerDeckSelectPopup.gameObject.activeSelf)
        {
            return true;
        }

        return false;
    }

    #region DATA
    private const string YourMoveName = "Your Move";
    private const string OnHoldName = "On Hold";
    private const string CompletedName = "Completed";
    #endregion DATA

    #region SCREEN ELEMENTS
    [Header("Game Item Prefab")]
    [SerializeField]
    private GameObject gameItemPrefab;
    #endregion SCREEN ELEMENTS

    /// <summary>
    /// Expects all three keys in the dictionary; a missing one throws KeyNotFoundException.
    /// </summary>
    public void CreateGamesVisualInstances(Dictionary<GamesListStatus, List<ListGameItem>> gamesList)
    {
        // FindObjectsOfType returns active item managers across all loaded scenes, so every drawn
        // item from earlier refreshes is destroyed here.
        var old = FindObjectsOfType<GameItemListManager>();
        if (old.Length > 0)
        {
            for (int i = 0; i < old.Length; i++)
            {
                Destroy(old[i].gameObject);
            }
        }

        List<RectTransform> myMoves = new List<RectTransform>();
        List<RectTransform> otherItems = new List<RectTransform>();

        //Adding "action needed"-games
        foreach (var gItem in gamesList[GamesListStatus.ActionNeeded].OrderBy(gItem => gItem.lastUpdate))
        {
            // Action-needed items are ordered oldest update first and created with the completed
            // flag false.
            var item = Instantiate(gameItemPrefab);
            var itemController = item.GetComponent<GameItemListManager>();
            itemController.Init(gItem, false);
            myMoves.Add(item.GetComponent<RectTransform>());
        }

        //Adding all other Games
        foreach (var gItem in gamesList[GamesListStatus.OnHold].Concat(gamesList[GamesListStatus.Completed]).OrderByDescending(gItem => gItem.lastUpdate))
        {
            // On-hold and completed items share one list ordered newest update first; the second
            // Init argument marks those found in the completed bucket.
            var item = Instantiate(gameItemPrefab);
            var itemController = item.GetComponent<GameItemListManager>();
            itemController.Init(gItem, gamesList[GamesListStatus.Completed].Contains(gItem));
            otherItems.Add(item.GetComponent<RectTransform>());
        }

        paginator.FillPaginator(myMoves.Concat(otherItems));
    }
}

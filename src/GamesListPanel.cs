/*
 * Rebuilds a horizontally scrolling list of game items. Queue entries, challenge entries and
 * ordinary games each clone their own prefab, which is kept hidden under this panel. Existing
 * items are destroyed before the new ones are added, and a coroutine then pushes the scroll view.
 */
using System.Collections;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;

public class GamesListPanel : PanelBase {

  public GameObject gamesListHolder;
  public GameObject gameItemPrefab;
  public GameObject challengeItemPrefab;
  public GameObject queueItemPrefab;
  public RectTransform canvas;
  public ScrollRect scroll;

  public void InitGamesListing(GamesListStatus currentGamesStatus, List<ListGameItem> gamesList) {

    // Moving the templates out of the list holder keeps the cleanup below from destroying them
    // along with the old items.
    gameItemPrefab.SetActive(false);
    gameItemPrefab.transform.SetParent(transform, false);
    challengeItemPrefab.SetActive(false);
    challengeItemPrefab.transform.SetParent(transform, false);
    queueItemPrefab.SetActive(false);
    queueItemPrefab.transform.SetParent(transform, false);

    var currentGames = gamesListHolder.transform.GetComponentsInChildren<GameItemListManager>();

    if (currentGames.Length > 0) {
      for (var i = 0; i < currentGames.Length; i++) {
        Destroy(currentGames[i].gameObject);
      }
    }

    scroll.horizontalNormalizedPosition = -10000;

    foreach (var game in gamesList) {
      GameObject gameObj = null;
      // A queue id takes precedence over a challenge id. An item with neither above 0 uses the
      // plain game prefab.
      if (game.QueueId > 0) {
        gameObj = Instantiate(queueItemPrefab);
      } else


      if (game.ChallengeId > 0) {
        gameObj = Instantiate(challengeItemPrefab);
      } else {
        gameObj = Instantiate(gameItemPrefab);
      }

      gameObj.transform.SetParent(gamesListHolder.transform);
      gameObj.transform.localScale = Vector3.one;

      var gm = gameObj.GetComponent<GameItemListManager>();
      gm.Init(game, false);

      gameObj.SetActive(true);
    }

    // Coroutines cannot start on an inactive object, so the scroll update is skipped while the
    // panel is hidden.
    if (gameObject.activeInHierarchy) {
      StartCoroutine(UpdateScroll());
    }
  }

  private IEnumerator UpdateScroll() {
    var pos = gamesListHolder.transform.localPosition;
    pos.x = 10000;
    gamesListHolder.transform.localPosition = pos;
    yield return new WaitForEndOfFrame();
    scroll.velocity = new Vector2(2000, 0);
  }

  /// <summary>
  /// Splits games into three groups and keeps input order within each. The first group is games on
  /// the player's turn with WinnerIdx below 1, then other unfinished games, then games with
  /// WinnerIdx of 1 or more.
  /// </summary>
  private List<OnlineGameItem> OrderGamesList(List<OnlineGameItem> gamesList) {
    var myTurnList = new List<OnlineGameItem>();
    var oppTurnList = new List<OnlineGameItem>();
    var finishedGamesList = new List<OnlineGameItem>();

    foreach (var game in gamesList) {
      if (game.CurrentPlayerIdx == game.myIndex && game.WinnerIdx < 1) {
        myTurnList.Add(game);
      } else


      if (game.WinnerIdx < 1) {
        oppTurnList.Add(game);
      } else {
        finishedGamesList.Add(game);
      }
    }

    var retList = new List<OnlineGameItem>();
    retList.AddRange(myTurnList);
    retList.AddRange(oppTurnList);
    retList.AddRange(finishedGamesList);

    return retList;
  }
}

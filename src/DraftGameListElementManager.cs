/*
 * List row for a draft game, built from a game JSON token. It shows the opponent's name, the round
 * number and a status line, and passes the game and its id to the owning popup when selected.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

using Newtonsoft.Json.Linq;
using com.belvaro;

public class DraftGameListElementManager : MonoBehaviour {

  public TextMeshProUGUI gameName;
  public TextMeshProUGUI roundNumber;
  public TextMeshProUGUI status;
  public GameObject openButton;
  [HideInInspector]
  public DraftGamePopup listManager;

  private bool _enabled;
  private JToken _game;
  private int _gameId;

  public void Init(JToken game) {

    _game = game;
    _gameId = game["gameid"].Value<int>();

    gameName.text = "vs " + GetOppName(game);
    roundNumber.text = "Round " + game["roundnumber"].Value<int>().ToString();

    _enabled = true;

    openButton.SetActive(true);
    status.text = string.Empty;

    QualeniaLogger.Log("this.GetOppName(game) = " + GetOppName(game));
    QualeniaLogger.Log("game[player1name].Value<string>() = " + game["player1name"].Value<string>());
    QualeniaLogger.Log("game[player2name].Value<string>() = " + game["player2name"].Value<string>());
    // With game id 0, the row shows Wait for opponent unless the player slot that matches the
    // logged-in user has its actionneeded flag set. Any other id shows Game is ready.
    if (_gameId == 0) {

      if ((game["player1id"].Value<string>() == LoginInfo.Instance.UserId.ToString() && game["player1actionneeded"].Value<bool>()) ||
      (game["player2id"].Value<string>() == LoginInfo.Instance.UserId.ToString() && game["player2actionneeded"].Value<bool>())) {
        openButton.SetActive(true);
        _enabled = true;
      } else {
        status.text = "Wait for opponent";
      }
    } else {
      status.text = "Game is ready";
      _enabled = true;
    }
  }

  public void OnSelectClick() {

    if (_enabled) {
      listManager.GameSelected(_game, _gameId);
    }
  }

  /// <summary>
  /// Compares player1id with the logged-in user id as strings. If they match, player 2 is the
  /// opponent; otherwise player 1's name is returned.
  /// </summary>
  private string GetOppName(JToken game) {
    if (game["player1id"].Value<string>() == LoginInfo.Instance.UserId.ToString()) {
      return game["player2name"].Value<string>();
    }
    return game["player1name"].Value<string>();
  }
}

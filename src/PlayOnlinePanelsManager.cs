
/*
 * Holds inspector references to the games list panel and player info panel.
 */
using UnityEngine;
using UnityEngine.UI;

public class PlayOnlinePanelsManager : MonoBehaviour {
  public GamesListPanel gamesListPanel;
  public PlayerInfoPanel playerInfoPanel;

}

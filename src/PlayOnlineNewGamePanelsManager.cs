/*
 * Holds inspector references to the beginner, realtime and duel panel objects.
 */
using UnityEngine;

public class PlayOnlineNewGamePanelsManager : MonoBehaviour {

  public GameObject beginnerPanel;
  public GameObject realtimePanel;
  public GameObject duelPanel;
}

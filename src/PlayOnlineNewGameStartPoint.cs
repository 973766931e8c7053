/*
 * On Start, calls Init on the new game UI controller's static instance.
 */
using UnityEngine;

public class PlayOnlineNewGameStartPoint : MonoBehaviour {

  private void Start () {
    PlayOnlineNewGameUIController.Instance.Init();
	}
}

/*
 * For async games, shows a status object until the network manager reports everything sent, then
 * swaps it for the main object. For any other game the checker disables itself on enable.
 */
using com.belvaro.rtnetwork;
using UnityEngine;

public class NetworkSenderChecker : MonoBehaviour {
    public GameObject mainObject;
    public GameObject statusObject;
    public RTNetworkManager networkManager;

    private bool _checkAllowed;

    private void OnEnable() {
        if (NetworkBattleBoard.Instance.gameItem != null && NetworkBattleBoard.Instance.gameItem.Timing == GameTiming.Async) {
            mainObject.SetActive(false);
            statusObject.SetActive(true);
            _checkAllowed = true;
        }
        else {
            mainObject.SetActive(false);
            gameObject.SetActive(false);
        }
    }

    private void Update() {
        // Clearing _checkAllowed makes the swap happen only once per enable.
        if (_checkAllowed && networkManager.IsAllSent) {
            mainObject.SetActive(true);
            statusObject.SetActive(false);
            _checkAllowed = false;
        }
    }

}

/*
 * Handles a click on a locked item by showing a popup that names the required expansion and offers
 * a Store button.
 */
using qualenia.cardsystem;
using UnityEngine;

public class PurchaseLockManager : MonoBehaviour {
    [SerializeField]
    Nav2Screen screen;
    [SerializeField]
    InfoPopupV2 infoPopup;
    [SerializeField]
    PurchaseSpecificObject pSpecific;

    public void LockClick() {
        // When the player is not logged in, the Store button runs login first and pushes the store
        // screen from the login callback.
        infoPopup.Show(string.Empty, string.Format("Expansion {0} is required to proceed", pSpecific.Purchase), "Store",
            LoginInfo.Instance.IsLoggedIn ?
            (System.Action)(() => { screen.PushScreen("ExpansionStoreScreen"); }) :
            (System.Action)(() => { LoginV2.Login(screen, (scr) => { scr.PushScreen("ExpansionStoreScreen"); }); }));
    }
}

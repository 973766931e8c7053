using System.Collections;
using System.Collections.Generic;
using com.belvaro;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Buys a store item through Steam: the game server starts the Steam transaction at InitTxnUrl and
/// Steam's overlay asks the player to approve it. Needs the Steam client running.
/// </summary>
public class SteamIapButton : MonoBehaviour
{
    public Button BuyButton;

    public string InitTxnUrl { get; set; }

    public void StartPurchase()
    {
        if (!SteamManager.Initialized)
        {
            QualeniaLogger.LogWarning("[SteamIapButton] Steam is not running, no purchase");
            return;
        }
        StartCoroutine(InitTxn(GetComponent<StoreButtonManager>().PurchaseItem));
    }

    private IEnumerator InitTxn(StoreButtonManager.PurchaseInfo item)
    {
        var form = new WWWForm();
        form.AddField("purchaseid", item.purchaseId);
        var www = new WWW(InitTxnUrl, form.data, new Dictionary<string, string> { { "Auth", LoginInfo.Instance.UserToken } });
        yield return www;
        if (!string.IsNullOrEmpty(www.error))
        {
            QualeniaLogger.LogWarning("[SteamIapButton] {0}: {1}", InitTxnUrl, www.error);
            yield break;
        }
        var answer = JObject.Parse(www.text);
        QualeniaLogger.Log("[SteamIapButton] {0}: {1} {2}", item.titleName, answer["result"], answer["message"]);
    }
}

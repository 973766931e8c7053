using System;
using System.Collections.Generic;
using com.belvaro;
using UnityEngine;

/// <summary>
/// The store screen's purchases: buying an item of the page through the platform's billing and,
/// once paid, recording it and asking for the page again (OnSyncDlcs).
/// </summary>
public class StoreController : MonoBehaviour
{
    /// <summary>
    /// Stand-in for the platform's billing, which can't be had here: it answers unpaid. Only a
    /// test sets it to answer otherwise.
    /// </summary>
    public static Func<StoreButtonManager.PurchaseInfo, bool> Billing = item => false;

    public event Action OnSyncDlcs;

    [SerializeField] InfoPopupV2 infoPopup;

    private List<StoreButtonManager> _buttons = new List<StoreButtonManager>();

    /// <summary>
    /// Items bought through Steam go through their SteamIapButton; the others through Billing.
    /// </summary>
    public void Init(List<StoreButtonManager> buttons)
    {
        _buttons = buttons;
        foreach (var button in _buttons)
        {
            var steamButton = button.GetComponent<SteamIapButton>();
            if (button.buyButton == null || (steamButton != null && !string.IsNullOrEmpty(steamButton.InitTxnUrl)))
            {
                continue;
            }
            var item = button;
            button.buyButton.onClick.AddListener(() => Buy(item.PurchaseItem));
        }
    }

    private void Buy(StoreButtonManager.PurchaseInfo item)
    {
        if (item.isOwned)
        {
            return;
        }
        if (!Billing(item))
        {
            QualeniaLogger.LogWarning("[StoreController] {0} not paid", item.titleName);
            infoPopup.Show("Store", "The purchase was not completed.", "OK", infoPopup.Close);
            return;
        }
        if (Purchases.IsExpansion(item.stringEnum))
        {
            Purchases.SavePurchase((PurchaseEnum)Enum.Parse(typeof(PurchaseEnum), item.stringEnum, true));
        }
        if (OnSyncDlcs != null)
        {
            OnSyncDlcs();
        }
    }
}

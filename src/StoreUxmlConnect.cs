/*
 * Configures store buttons from UXML markup and hands them to the store controller. For each
 * processed element, attributes are read into a StoreButtonManager's PurchaseInfo and that manager
 * is collected in buttons. Elements carrying a SteamIapButton get a sync URL and, if it is set, a
 * click listener. PostprocessUxml passes the collected list to store.Init, and when the store
 * raises OnSyncDlcs the current screen is reloaded.
 */
using System.Collections.Generic;
using UnityEngine;
using com.belvaro;
using qualenia.cardsystem;
using qualenia.uxml;

public class StoreUxmlConnect : UxmlCustomProcessor
{
    [SerializeField] StoreController store;
    [SerializeField] Nav2Screen screen;

    /// <summary>
    /// Filled by ProcessElement and consumed by store.Init in PostprocessUxml.
    /// </summary>
    List<StoreButtonManager> buttons = new List<StoreButtonManager>();
    void Awake()
    {
        store.OnSyncDlcs += RestartStore;
    }

    public override void ProcessElement(UxmlContext ctx, GameObject go, System.Xml.XmlElement el)
    {
        Uxml.WithComponent<StoreButtonManager>(go, (buttonManager) =>
        {
            var steamAppIdText = Uxml.GetAttr(el, "steamappid", string.Empty);
            // On a failed parse id stays 0 and the button is still configured with that value.
            if (!uint.TryParse(steamAppIdText, out var id))
                QualeniaLogger.LogWarning("Cannot parse steamappid string: " + steamAppIdText + " . Overlay will not be called for " + Uxml.GetAttr(el, "titlename", string.Empty) + " click.");
            // bool.Parse accepts only true or false text, in any case, so any other isowned value
            // throws.
            var info = new StoreButtonManager.PurchaseInfo()
            {
                stringEnum = Uxml.GetAttr(el, "enumid", string.Empty),
                titleName = Uxml.GetAttr(el, "titlename", string.Empty),
                description = Uxml.GetAttr(el, "description", string.Empty),
                defaultPrice = Uxml.GetAttr(el, "steamprice", string.Empty),
                googleId = Uxml.GetAttr(el, "googleid", string.Empty),
                appleId = Uxml.GetAttr(el, "appleid", string.Empty),
                steamAppId = id,
                purchaseId = Uxml.GetAttr(el, "purchaseid", string.Empty),
                isOwned = bool.Parse(Uxml.GetAttr(el, "isowned", bool.FalseString))
            };
            print(info);
            buttonManager.PurchaseItem = info;
            buttons.Add(buttonManager);
        });

        Uxml.WithComponent<SteamIapButton>(go, (steamButton) =>
        {
            steamButton.InitTxnUrl = Uxml.GetAttr(el, "steamsyncurl", string.Empty);
            if (!string.IsNullOrEmpty(steamButton.InitTxnUrl)) steamButton.BuyButton.onClick.AddListener(steamButton.StartPurchase);
        });
    }

    public override void PostprocessUxml(UxmlContext ctx, System.Xml.XmlElement root)
    {
        store.Init(buttons);
    }

    void RestartStore()
    {
        screen.NavManager.PopAndPushScreen(gameObject.scene.name, gameObject.scene);
    }
}

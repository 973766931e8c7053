/*
 * Saves a deck to the server as a form post, choosing the constructed or sealed call by deck type
 * and running it through the deck builder's shared request popup. SaveDeck is a coroutine that
 * waits until that popup is hidden, stores the success callback in one pending field, and starts
 * the save. DeckIsSaved, given to the popup as the result handler, clears the builder's changed
 * flag, then clears and invokes that callback. Only one callback is held, so a second save started
 * before the first answers replaces it.
 */
using DeckBuilder;
using com.belvaro;
using UnityEngine;
using System.Collections;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using EpicCardsShared;
using EpicServerCore;

public class DeckStorageManager : MonoBehaviour
{
    public QualeniaLog Logger = QualeniaLogger.GetLog("DeckManager");

    public DeckBuilderUIController UIController;
    public WwwCall saveConstructedDeckCall;
    public WwwCall saveSealedDeckCall;

    private System.Action pendingOnSuccess;

    public IEnumerator SaveDeck(DeckBuilderData deckData, System.Action onSuccess = null, System.Action onFail = null, bool silent = true)
    {
        // Polls every 0.2 s until the popup is hidden, so a new save does not start while another
        // request is showing in it.
        while (UIController.wwwCallPopup.gameObject.activeSelf)
        {
            yield return new WaitForSeconds(0.2f);
        }

        if (deckData.DeckType == OnlineGameType.Constructed)
        {
            pendingOnSuccess = onSuccess;
            SaveConstructedDeck(deckData, onFail, silent);
        }
        else if (deckData.DeckType == OnlineGameType.Sealed)
        {
            pendingOnSuccess = onSuccess;
            SaveSealedDeck(deckData, onFail, silent);
        }
        else
        {
            // Other deck types only log; neither onFail nor onSuccess is called.
            Logger.LogError("[SaveDeck] Error! Unsupported DeckType - '" + deckData.DeckType + "'");
        }
    }

    public void SaveConstructedDeck(DeckBuilderData deckData, System.Action onFail = null, bool silent = true)
    {
        Logger.Log("[SaveConstructedDeck] Save deck " + deckData.SlotNumber);

        WWWForm wForm = new WWWForm();
        // Both endpoints receive the same three fields. The two save methods differ only in which
        // WwwCall builds the request.
        wForm.AddField("deckslotid", deckData.SlotNumber);
        wForm.AddField("deckname", deckData.DeckName);
        wForm.AddField("deckcards", deckData.DeckCards);
            
        WwwRun w = new WwwRun(saveConstructedDeckCall.Generate(wForm.data));
        // DeckIsSaved is the result handler. onFail and silent are passed through to the popup
        // unchanged.
        UIController.wwwCallPopup.Show(saveConstructedDeckCall, w, DeckIsSaved, "Please wait...", false, onFail, silent);
    }

    public void SaveSealedDeck(DeckBuilderData deckData, System.Action onFail = null, bool silent = true)
    {
        Logger.Log("[SaveSealedDeck] Save deck " + deckData.SlotNumber);

        WWWForm wForm = new WWWForm();
        wForm.AddField("deckslotid", deckData.SlotNumber);
        wForm.AddField("deckname", deckData.DeckName);
        wForm.AddField("deckcards", deckData.DeckCards);

        WwwRun w = new WwwRun(saveSealedDeckCall.Generate(wForm.data));
        UIController.wwwCallPopup.Show(saveSealedDeckCall, w, DeckIsSaved, "Please wait...", false, onFail, silent);
    }

    void DeckIsSaved(JObject result)
    {
        Logger.Log("[DeckIsSaved] result = "+result.ToString());
        if (DeckBuilderManager.Instance != null)
            DeckBuilderManager.Instance.DeckChanged = false;

        // The field is cleared before the call, so a callback that starts another save can store
        // its own callback without it being wiped.
        System.Action callback = pendingOnSuccess;
        pendingOnSuccess = null;
        if (callback != null)
            callback();
    }

}

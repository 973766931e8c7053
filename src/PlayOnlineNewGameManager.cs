/*
 * Puts the player into a matchmaking queue: each button chooses a game type and deck slot,
 * JoinToQueue posts them through the realtime or async join call, and the screen is popped once
 * the server replies. Constructed asks for a deck first, Random30 and DarkDraft send slot 0, and
 * Beginner always joins realtime.
 */
using EpicServerCore;
using com.belvaro;
using Newtonsoft.Json.Linq;
using UnityEngine;

public class PlayOnlineNewGameManager : MonoBehaviour {

    [SerializeField]
    private WwwCall joinAsyncCall;

    [SerializeField]
    private WwwCall joinRealtimeCall;

    [SerializeField]
    private qualenia.cardsystem.Nav2Screen screen;

    [SerializeField]
    private WwwCallPopupV2 wwwPopup;

    private QualeniaLog Logger = QualeniaLogger.GetLog("playonline");

    private void JoinToQueue(int deckId, OnlineGameType gameType, bool isRealtime)
    {
        WWWForm form = new WWWForm();
        form.AddField("clientid", " ");
        // The game type goes out as hand-built JSON with the lower-cased enum name, e.g. DarkDraft
        // gives {"gametype":"darkdraft"}; clientid and playerdata are single spaces.
        form.AddField("mmdata", "{\"gametype\":\"" + gameType.ToString().ToLower() + "\"}");
        form.AddField("playerdata", " ");
        form.AddField("deckslotnumber", deckId);
        var call = isRealtime ? joinRealtimeCall : joinAsyncCall;
        WwwRun run = new WwwRun(call.Generate(form.data, null));
        wwwPopup.Show(call, run, JoinedToQueue, "Joining queue...", true);
    }

    void JoinedToQueue(JObject result)
    {
        Logger.Log("[JoinedToQueue] result = " + result.ToString());
        // Popping happens only in the success callback, so a failed join leaves the player on this
        // screen.
        screen.PopScreen();
    }

    public void BeginnerGameStart(int deckId)
    {
        JoinToQueue(deckId, OnlineGameType.Beginner, true);
    }

    public void ConstructedClick(bool isRealtime)
    {
        ListDecksV2.SelectDeck(screen, delegate (DeckBuilder.DeckBuilderData d)
        {
            JoinToQueue(d.SlotNumber, OnlineGameType.Constructed, isRealtime);
        }, true);
    }

    public void Random30Click(bool isRealtime)
    {
        JoinToQueue(0, OnlineGameType.Random30, isRealtime);
    }

    public void DarkDraftClick(bool isRealtime)
    {
        JoinToQueue(0, OnlineGameType.DarkDraft, isRealtime);
    }
}

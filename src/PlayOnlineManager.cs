/*
 * Runs the online-play lobby: it requests the player's games list, sorts the entries into
 * action-needed, on-hold and completed buckets, and hands them to the screen controller to draw.
 * Choosing an entry sends a request through the controller's request popup. Game moves arrive
 * encrypted and start the battle board, and drafts open the draft view. Challenge and queue
 * actions post forms and then reload the list, and reloads wait while any popup is open. The
 * static LoadGameId and LoadNext carry a pending selection across the screen replacement done by
 * OpenPlayOnline.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using epicgameserver.Models;
using EpicServerCore;
using epicgameserver.epiccardsshared;
using com.belvaro;
using com.belvaro.rtnetwork;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

public class PlayOnlineManager : MonoBehaviour
{
    public PlayOnlineScreenController UIController;

    private static PlayOnlineManager _instance;

    /// <summary>
    /// Lazily finds the first active PlayOnlineManager in the loaded scenes and caches it; while
    /// none exists the getter returns null and searches again on the next access.
    /// </summary>
    public static PlayOnlineManager Instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = FindObjectOfType<PlayOnlineManager>();
            }
            return _instance;
        }
    }

    public QualeniaLog Logger = QualeniaLogger.GetLog("playonline");

    /// <summary>
    /// Id of a game to open when a freshly pushed screen starts; -1 means none. It is static so the
    /// value survives the scene swap, and LoadGame consumes it once.
    /// </summary>
    public static int LoadGameId = -1;

    /// <summary>
    /// When true, the next list refresh opens the last action-needed draft or game by itself. Each
    /// refresh pass clears it, whether it opens a tournament item or runs to the end.
    /// </summary>
    public static bool LoadNext;

    /// <summary>
    /// Pops screensToPop screens, unloads toUnload and pushes a new online screen, whose manager
    /// then opens any pending game before refreshing. A logged-out player goes through login first,
    /// and the push runs in its completion callback.
    /// </summary>
    public static void OpenPlayOnline(qualenia.cardsystem.Nav2Screen screen, Scene toUnload, int screensToPop = 0)
    {
        Action pushThis = delegate
        {
            screen.NavManager.PopAndPushScreen("PlayOnlineTest", toUnload, screensToPop, delegate (qualenia.cardsystem.Nav2Screen scr)
            {
                // Looked up on the new screen because this callback runs while the old scene, with
                // its own manager, is still loaded.
                var ponline = scr.GetComponentInChildren<PlayOnlineManager>();
                // Runs before the refresh: if it opens the request popup, RefreshGamesList sees a
                // popup open and keeps deferring itself in 0.2 s steps until the popups close.
                ponline.LoadGame();
                ponline.RefreshGamesList();
            }, false);
        };

        if (LoginInfo.Instance.IsLoggedIn)
        {
            pushThis();
        }
        else
        {
            LoginV2.Login(screen, delegate (qualenia.cardsystem.Nav2Screen scr) { pushThis(); });
        }
    }

    /// <summary>
    /// Resets the static id before selecting, so a later reopen of this screen does not load the
    /// same game again; for example, LoadGameId 42 becomes -1 and GameSelected(42) runs.
    /// </summary>
    void LoadGame()
    {
        if (LoadGameId < 0)
        {
            return;
        }

        var load = LoadGameId;
        LoadGameId = -1;
        GameSelected(load);
    }

    public void GameSelected(int gameId)
    {
        // CancelInvoke without arguments drops every pending Invoke on this behaviour, including a
        // deferred RefreshGamesList, so a queued refresh does not fire while the game loads.
        CancelInvoke();

        Logger.Log("[GameClicked] " + gameId);

        Dictionary<string, string> postData = new Dictionary<string, string>();
        postData.Add("GameId", gameId.ToString());

        WwwRun run = new WwwRun(gameMovesCall.Generate(postData, null));

        // The callback captures gameId because the response payload is decrypted with a key salted
        // by that id.
        UIController.wwwPopup.Show(gameMovesCall, run, delegate(JObject json)
        {
            GameMovesLoaded(json, gameId);
        }, "Loading game data");
    }

    [SerializeField]
    private WwwCall listGamesCall;
    [SerializeField]
    private WwwCall getDraftDataCall;
    [SerializeField]
    private WwwCall gameMovesCall;
    [SerializeField]
    private WwwCall startChallengeCall;
    [SerializeField]
    private WwwCall acceptChallengeCall;
    [SerializeField]
    private WwwCall rejectChallengeCall;
    [SerializeField]
    private WwwCall leaveQueueCall;

    [SerializeField]
    private QualeniaSound actionNeededSound;

    /// <summary>
    /// Shape of the draft data response; both properties are Required.Always, so deserialization
    /// throws if the server omits either one.
    /// </summary>
    class DraftLoadMoves
    {
        [JsonProperty(Required = Required.Always, PropertyName = "moves")]
        public DarkDraftMoveData[] moves { get; set; }

		[JsonProperty(Required = Required.Always, PropertyName = "secondsLeft")]
		public float secondsLeft { get; set; }
    }

    private void GameMovesLoaded(JObject result, int gameid)
    {
        Logger.Log("[GameMovesLoaded] result = " + result.ToString());
        
        // The data field holds an AES-encrypted JSON string whose key is the network key salted
        // with the game id; the first delegate gets the decrypted text, the second gets the
        // exception when decryption fails.
        NetworkHelpers.DecryptAes(result["data"].Value<string>(), EpicConfig.networkKey.Salt(gameid)).MatchAction(delegate(string res)
        {
            Logger.Log("[GameMovesLoaded] res = " + res);
            var jData = JsonConvert.DeserializeObject<JObject>(res);
            var game = new OnlineGameItem(jData["game"]);
            game.WebsocketGameUrl = jData["websocketgameurl"].Value<string>();
            // Appends the socket channel and the escaped user token; for game 17 on a dev build
            // the channel is epicdev-game-17, otherwise epic-game-17. Escaping keeps characters
            // such as + or / in the token from breaking the query.
            game.WebsocketGameUrl += $"?channel={(PlatformSpecificObject.IsDevBuild ? "epicdev" : "epic")}-game-{game.GameId}&token={Uri.EscapeDataString(LoginInfo.Instance.UserToken)}";

            // The board starts only after the fade-out completes, with the game item and the raw
            // moves array handed to StartOnlineGame.
            UIController.fader.FadeOut(delegate
            {
                BattleboardUIController.StartBoard(UIController.screen, new StartOnlineGame(game, jData["moves"]));
            });
        }, delegate(Exception ex)
        {
            QualeniaLogger.LogError(ex.Message);
            UIController.infoPopup.Show(string.Empty, ex.Message, "OK", UIController.infoPopup.Close);
            TelemetrySaver.SaveTraceOnServer(ex.Message, ex.StackTrace, "PlayOnlineManager.GameMovesLoaded");
        });
    }

    public void DraftSelected(ListGameItem draftGame)
    {
        Logger.Log("[DraftSelected] " + draftGame.DraftId);

        Dictionary<string, string> postData = new Dictionary<string, string>();
        postData.Add("draftid", draftGame.DraftId.ToString());

        WwwRun run = new WwwRun(getDraftDataCall.Generate(postData, null));

        UIController.wwwPopup.Show(getDraftDataCall, run, delegate(JObject jobj)
        {
            DraftDataLoaded(draftGame, jobj, UIController.screen);
        }, "Loading draft game data", true);
    }

    /// <summary>
    /// Refuses a draft whose moves already contain an end move and reloads the list instead. The
    /// remaining time becomes an absolute game time: secondsLeft 30 at Time.time 100 gives 130. The
    /// draft counts as realtime only when Timing is exactly "realtime".
    /// </summary>
    void DraftDataLoaded(ListGameItem draftGame, JObject result, qualenia.cardsystem.Nav2Screen screen)
    {
        Logger.Log("[DraftDataLoaded] result = " + result.ToString());
        var data = JsonConvert.DeserializeObject<DraftLoadMoves>(result.ToString());
		if (data.moves.Any(DarkDraftLogic.IsEndMove))
        {
            UIController.infoPopup.Show(string.Empty, "Draft is already ended!", "Ok", delegate
            {
                UIController.infoPopup.Close();
                // fix situation where draft is returned from server as started, but it's actually ended at this point
                CancelInvoke("RefreshGamesList");
                RefreshGamesList();
            });
            return;
        }
        UIController.fader.FadeOut(delegate
        {
            // The first callback sets LoadNext, so the rebuilt list opens the next action-needed
            // item. The second parses the started game's id into LoadGameId (int.Parse throws on
            // non-numeric text). Both pop two screens and unload the draft scene.
            epic.darkdraft.DraftViewController.StartOnline(UIController.screen, draftGame.DraftId, draftGame.OppName, draftGame.Timing == "realtime", Time.time + data.secondsLeft, delegate(Scene scene)
            {
                LoadNext = true;
                OpenPlayOnline(UIController.screen, scene, 2);
            }, delegate(string gameId, UnityEngine.SceneManagement.Scene scene)
            {
                LoadGameId = int.Parse(gameId);
                OpenPlayOnline(UIController.screen, scene, 2);
            }, data.moves);
        });
    }

    public void ChallengeSelected(ListGameItem challenge)
    {
        UIController.challengeDecisionPopup.Show(delegate() { ChallengeAccepted(challenge.ChallengeId, challenge.GameType); }, delegate() { SendChallengeRejected(challenge.ChallengeId); }, challenge.GameType, challenge.OppName);
    }

    public void QueueItemSelected(ListGameItem queueItem)
    {
        UIController.queuePopup.Show(delegate { SendLeaveQueue(queueItem.QueueId); });
    }

    /// <summary>
    /// The opponent name is trimmed, and the game type is sent as hand-built JSON with the
    /// lower-cased enum name, e.g. Constructed gives {"gametype":"constructed"}; playerdata is a
    /// single space.
    /// </summary>
    public void SendChallengeRequest(string oppName, int deckId, GameTiming gameTiming, OnlineGameType gameType)
    {
        Logger.Log("[SendChallengeRequest] oppName = " + oppName + " | deckId = " + deckId + " | gameTiming = " + gameTiming + " | gameType = " + gameType);
        WWWForm form = new WWWForm();
        form.AddField("opponent", oppName.Trim());
        //{"gametype" : "constructed"}
        form.AddField("mmdata", "{\"gametype\":\"" + gameType.ToString().ToLower() + "\"}");
        form.AddField("playerdata", " ");
        form.AddField("deckslotid", deckId);

        WwwRun run = new WwwRun(startChallengeCall.Generate(form.data, null));
        UIController.wwwPopup.Show(startChallengeCall, run, ChallengeRequestSent, "Sending request...");
    }

    void ChallengeRequestSent(JObject result)
    {
        Logger.Log("[ChallengeRequestSent] result = " + result.ToString());
        UIController.infoPopup.Show(string.Empty, "Your request is sent!\nPlease, wait for opponent response.", "OK", UIController.infoPopup.Close);
    }

    public void SendChallengeAccepted(int challengeId, OnlineGameType gameType, int deckId)
    {
        WWWForm form = new WWWForm();
        form.AddField("challengeid", challengeId);
        form.AddField("mmdata", "{\"gametype\":\"" + gameType.ToString().ToLower() + "\"}");
        form.AddField("playerdata", " ");
        form.AddField("deckslotid", deckId);

        WwwRun run = new WwwRun(acceptChallengeCall.Generate(form.data, null));

        UIController.wwwPopup.Show(acceptChallengeCall, run, ChallengeAccepted, "Please wait...", true);
    }

    void ChallengeAccepted(JObject result)
    {
        Logger.Log("[ChallengeAccepted] result = " + result.ToString());
        UIController.infoPopup.Show(string.Empty, "Challenge is accepted!", "OK", delegate {
            UIController.infoPopup.Close();
            RefreshGamesList();
        });
    }

    public void SendChallengeRejected(int id)
    {
        WWWForm form = new WWWForm();
        form.AddField("challengeid", id);

        WwwRun run = new WwwRun(rejectChallengeCall.Generate(form.data, null));
        UIController.wwwPopup.Show(rejectChallengeCall, run, ChallengeRejectedResult, "Please wait...", false, RefreshGamesList);
    }

    void ChallengeRejectedResult(JObject json)
    {
        QualeniaLogger.Log("[ChallengeRejectedResult] json = " + json.ToString());
        RefreshGamesList();
    }

    public void SendLeaveQueue(int id)
    {
        WWWForm form = new WWWForm();
        form.AddField("queueid", id);

        WwwRun run = new WwwRun(leaveQueueCall.Generate(form.data, null));
        UIController.wwwPopup.Show(leaveQueueCall, run, LeaveQueueResult, "Please wait...", false, RefreshGamesList);
    }

    void LeaveQueueResult(JObject json)
    {
        QualeniaLogger.Log("[LeaveQueueResult] json = " + json.ToString());
        RefreshGamesList();
    }

    public void SetCurrentListStatus(GamesListStatus ls)
    {
        _currentListStatus = ls;
    }

    public void ShowYourTurnGames()
    {
        // Only records which bucket is selected, and selecting the current one again returns
        // without change; the two methods below work the same way.
        if (_currentListStatus == GamesListStatus.ActionNeeded)
        {
            return;
        }

        _currentListStatus = GamesListStatus.ActionNeeded;
    }

    public void ShowOnHoldGames()
    {
        if (_currentListStatus == GamesListStatus.OnHold)
        {
            return;
        }

        _currentListStatus = GamesListStatus.OnHold;
    }

    public void ShowCompletedGames()
    {
        if (_currentListStatus == GamesListStatus.Completed)
        {
            return;
        }

        _currentListStatus = GamesListStatus.Completed;
    }

    /// <summary>
    /// Picks the deck source by game type: DarkDraft and Random30 accept with slot 0, Beginner asks
    /// through the beginner deck popup, and Constructed sends the chosen deck's slot number. Any
    /// other type does nothing.
    /// </summary>
    public void ChallengeAccepted(int challengeId, OnlineGameType gameType)
    {
        if (gameType == OnlineGameType.DarkDraft || gameType == OnlineGameType.Random30)
        {
            SendChallengeAccepted(challengeId, gameType, 0);
        }
        else if (gameType == OnlineGameType.Beginner)
        {
            UIController.beginnerDeckSelectPopup.Show(delegate (int id)
            {
                QualeniaLogger.Log("selected deck " + id);
                SendChallengeAccepted(challengeId, gameType, id);
            });
        }
        else if (gameType == OnlineGameType.Constructed)
        {
            ListDecksV2.SelectDeck(UIController.screen, delegate (DeckBuilder.DeckBuilderData d)
            {
                SendChallengeAccepted(challengeId, gameType, d.SlotNumber);
            }, true);
        }
    }
    #region DATA
    /// <summary>
    /// Rebuilt from scratch on each refresh callback, which creates all three buckets before
    /// filling them.
    /// </summary>
    private Dictionary<GamesListStatus, List<ListGameItem>> _gamesList;

    /// <summary>
    /// Current status of displayed games
    /// </summary>
    private GamesListStatus _currentListStatus;
    #endregion DATA

    public void RefreshGamesList()
    {
        if (UIController.IsAnyPopupOpened())
        {
            // Invoke calls by method name, so the string must match this method's name; the retry
            // repeats every 0.2 s while a popup stays open.
            this.Invoke("RefreshGamesList", 0.2f);
            return;
        }

        Dictionary<string, string> postData = new Dictionary<string, string>();
        postData.Add("coreversion", EpicConfig.coreVersion.ToString());

        WwwRun run = new WwwRun(listGamesCall.Generate(postData, null));

        UIController.wwwPopup.Show(listGamesCall, run, RefreshGamesListCallback, "Reading games list...");
    }

    private ListGameItem draftSelected;

    /// <summary>
    /// Fills the buckets in the order queues, drafts, challenges, active games, finished games,
    /// then draws them. Queue entries always count as action-needed, drafts, challenges and active
    /// games follow their ActionNeeded flag, and finished games go to completed.
    /// </summary>
    void RefreshGamesListCallback(JObject result)
    {
        Logger.Log("[RefreshGamesListCallback] result = " + result.ToString());
        _gamesList = new Dictionary<GamesListStatus, List<ListGameItem>>();
        _gamesList[GamesListStatus.ActionNeeded] = new List<ListGameItem>();
        _gamesList[GamesListStatus.OnHold] = new List<ListGameItem>();
        _gamesList[GamesListStatus.Completed] = new List<ListGameItem>();

        foreach (JToken queue in result["queues"])
        {
            _gamesList[GamesListStatus.ActionNeeded].Add(new ListGameItem(queue));
        }

        foreach (JToken draft in (JArray)result["drafts"])
        {
            var item = new ListGameItem(draft);

            if (item.ActionNeeded)
            {
                _gamesList[GamesListStatus.ActionNeeded].Add(item);
            }
            else
            {
                _gamesList[GamesListStatus.OnHold].Add(item);
            }

            // A tournament draft is opened at once and the method returns, so later entries are
            // not read and the list is not redrawn on this pass.
            if (item.TournamentGame)
            {
                DraftSelected(item);
                LoadNext = false;
                return;
            }
        }

        foreach (JToken challenge in (JArray)result["challenges"])
        {
            var item = new ListGameItem(challenge);

            if (string.IsNullOrEmpty(item.OppName))
            {
                continue;
            }

            if (item.ActionNeeded)
            {
                _gamesList[GamesListStatus.ActionNeeded].Add(item);
            }
            else
            {
                _gamesList[GamesListStatus.OnHold].Add(item);
            }
        }

        foreach (JToken activeGame in (JArray)result["activegames"])
        {
            var item = new ListGameItem(activeGame);

            if (item.ActionNeeded)
            {
                _gamesList[GamesListStatus.ActionNeeded].Add(item);
            }
            else
            {
                _gamesList[GamesListStatus.OnHold].Add(item);
            }

            // Same early exit for a tournament game, opened by its game id.
            if (item.TournamentGame)
            {
                GameSelected(item.GameId);
                LoadNext = false;
                return;
            }
        }

        foreach (JToken finishedGame in (JArray)result["finishedgames"])
        {
            var item = new ListGameItem(finishedGame);
            _gamesList[GamesListStatus.Completed].Add(item);
        }

        if (LoadNext)
        {
            //NOTE: take last
            if (_gamesList[GamesListStatus.ActionNeeded].Count > 0)
            {
                // Keeps the last action-needed entry with a positive draft or game id and ignores
                // entries with neither; a positive DraftId wins over GameId. For example, entries
                // [0/0, draft 5, game 9] pick game 9 and call GameSelected(9).
                ListGameItem lastGame = null;
                foreach(var game in _gamesList[GamesListStatus.ActionNeeded])
                {
                    if(game.DraftId > 0 || game.GameId > 0)
                    {
                        lastGame = game;
                    }
                }

                if(lastGame != null)
                {
                    if (lastGame.DraftId > 0)
                    {
                        DraftSelected(lastGame);
                    }
                    else if (lastGame.GameId > 0)
                    {
                        GameSelected(lastGame.GameId);
                    }
                }
            }
        }
        // Cleared whether or not an item was opened, so auto-open happens at most once per
        // setting.
        LoadNext = false;

        _currentListStatus = GamesListStatus.ActionNeeded;

        UIController.CreateGamesVisualInstances(_gamesList);

        // The sound plays on each refresh that finds at least one action-needed entry, queue
        // entries included.
        if (_gamesList[GamesListStatus.ActionNeeded].Count > 0)
        {
            actionNeededSound.Play();
        }
    }

    /// <summary>
    /// Unity calls this with false when the app resumes, and the list is then reloaded to pick up
    /// changes made while away.
    /// </summary>
    void OnApplicationPause(bool paused)
    {
        QualeniaLogger.Log("[PlayOnlineManager] [OnApplicationPause] paused = " + paused);
        if (!paused)
        {
            RefreshGamesList();
        }
    }
}

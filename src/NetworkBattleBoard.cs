/*
 * Connects a battle board to a realtime game server. StartNetwork opens the connection and sets up
 * turn timers. Update polls for server messages and applies each received move through the game
 * controller. SendMove serializes local moves together with a move type and both players' names
 * and health. On rejoin, ReplayEvents rebuilds the game from the move history: an early prefix
 * runs without a view and the remaining moves run live. The mAborted flag and the controller's
 * ReplayMode and ExecutingMove flags decide when incoming messages are processed, and an invalid
 * move sends a report and shows a popup.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using EpicServerCore;
using System;
using System.Linq;
using CielaSpike;
using Qualenia.Object;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using com.belvaro;
using com.belvaro.rtnetwork;

public class NetworkBattleBoard : MonoBehaviour
{
    private static NetworkBattleBoard _instance;
    public Battleboard board;

    public RTNetworkManager networkManager;

    public NetworkGameController underlyingGameController;

    public StatusText statusText;
    [SerializeField]
    private WwwCall cheaterReport;

    [HideInInspector]
    public OnlineGameItem gameItem;

    /// <summary>
    /// Set by OnAbnormalSituation and never cleared here; once true, Update stops polling and
    /// OnGameEvent and ReplayEvents return at once.
    /// </summary>
    protected QualeniaLog Logger = QualeniaLogger.GetLog("NetworkBattleBoard");
    private bool mAborted = false;

    /// <summary>
    /// Filled by ReplayAsync when a ConcedeMove is found in the silent prefix, so ReplayEventsIE
    /// can execute it live after the view is registered.
    /// </summary>
    private GameMove concMove = null;


    /// <summary>
    /// Payload serialized into each sent move, with names and health for player indexes 0 and 1;
    /// the JsonProperty names fix the JSON keys.
    /// </summary>
    private class ClientData
    {
        [JsonProperty(PropertyName = "player0")]
        public string player0;

        [JsonProperty(PropertyName = "player0health")]
        public int player0health;

        [JsonProperty(PropertyName = "player1")]
        public string player1;

        [JsonProperty(PropertyName = "player1health")]
        public int player1health;
    }

    /// <summary>
    /// Must run before any move is sent, because SendMove, GetGameId and the error popups all read
    /// gameItem.
    /// </summary>
    public void StartNetwork(OnlineGameItem game)
    {
        gameItem = game;
        networkManager.StartNetwork(gameItem.RowVersion, gameItem.LastMoveOrder);
        networkManager.onFatalError.AddListener(HandleNetworkError);

        networkManager.receiver.OpenConnection(gameItem.WebsocketGameUrl);


        if (gameItem.Timing == GameTiming.RealTime)
        {
            board.myTimer.gameObject.SetActive(true);
            board.oppTimer.gameObject.SetActive(true);

            // myIndex 1 means the local player is player 1, so the local timer gets
            // player1secondsleft; otherwise the two values swap.
            if (gameItem.myIndex == 1)
            {
                board.myTimer.SetMainTime(gameItem.player1secondsleft);
                board.oppTimer.SetMainTime(gameItem.player2secondsleft);
            }
            else
            {
                board.myTimer.SetMainTime(gameItem.player2secondsleft);
                board.oppTimer.SetMainTime(gameItem.player1secondsleft);
            }

            // Timer highlighting waits in a coroutine because board.myPlayer.Player may not be set
            // yet.
            StartCoroutine(StartTimers(game));
            // Realtime games hide the normal exit button and let the realtime exit button take
            // part in layout.
            BattleboardUIController.Instance.settingsPopup.exitButton.gameObject.SetActive(false);
            BattleboardUIController.Instance.settingsPopup.exitRealtimeButton.ignoreLayout = false;
        }
        else
        {
            // Turn-based games have no clock, so both timer objects are destroyed.
            Destroy(Battleboard.Instance.myTimer.gameObject);
            Destroy(Battleboard.Instance.oppTimer.gameObject);
        }

        underlyingGameController.OnNetworkAbnormalState += OnControllerAbnormalState;
    }

    /// <summary>
    /// Polls once per frame until the local player exists. It then marks as active the timer whose
    /// 0-based player Id plus one equals the 1-based CurrentPlayerIdx; for example,
    /// CurrentPlayerIdx 2 activates the player with Id 1.
    /// </summary>
    IEnumerator StartTimers(OnlineGameItem game)
    {
        do
        {
            yield return new WaitForEndOfFrame();
        } while (board.myPlayer.Player == null);

        board.myTimer.SetStatus(game.CurrentPlayerIdx == board.myPlayer.Player.Id + 1);
        board.oppTimer.SetStatus(game.CurrentPlayerIdx == board.oppPlayer.Player.Id + 1);
        
    }

    /// <summary>
    /// Fatal errors remove both timers and show a popup whose OK button goes back through
    /// BackClick.
    /// </summary>
    public void HandleNetworkError(string message)
    {

        if (Battleboard.Instance.myTimer != null && Battleboard.Instance.myTimer.gameObject != null)
        {
            GameObject.Destroy(Battleboard.Instance.myTimer.gameObject);
        }

        if (Battleboard.Instance.oppTimer != null && Battleboard.Instance.oppTimer.gameObject != null)
        {
            GameObject.Destroy(Battleboard.Instance.oppTimer.gameObject);
        }

        BattleboardUIController.Instance.infoPopup.Show(string.Empty, string.Format("Fatal network error!\n{0}", message), "OK", BattleboardUIController.Instance.BackClick);
    }

    /// <summary>
    /// Returns an empty string until StartNetwork has set gameItem.
    /// </summary>
    public string GetGameId()
    {
        if (gameItem != null)
        {
            return gameItem.GameId.ToString();
        }
        return string.Empty;
    }

    /// <summary>
    /// Lazily finds the first NetworkBattleBoard in the scene and caches it; this stays null if
    /// none exists.
    /// </summary>
    public static NetworkBattleBoard Instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = GameObject.FindObjectOfType<NetworkBattleBoard>();
            }
            return _instance;
        }
    }

    /// <summary>
    /// Opponent moves are never sent back to the server, so an isOpp call does nothing.
    /// </summary>
    public void SendMove(GameMove move, bool isOpp, GameState gameState = null)
    {
        if (isOpp)
        {
            return;
        }
        Logger.Log("[SendMove] move = " + move.ToString());
        var request = new EpicNetworkSendMessage();
        request.GameId = gameItem.GameId;       
        request.MoveData = BuildMoveRequest(move);

        // While triggers resolve, the resolving player is reported instead of the initiative
        // holder. The 0-based id becomes 1-based, so PlayerId 0 gives "nextplayer1".
        int initiativePlayer = underlyingGameController.State.ResolvingTriggers ? underlyingGameController.State.ResolvingPlayerId : underlyingGameController.State.InitiativePlayer.PlayerId;
        var s = (initiativePlayer + 1).ToString();
        string moveType = "nextplayer" + s;

        // An ended game overrides the turn type, for example WinnerId 1 gives "win2".
        if (underlyingGameController.State.GameEnded)
        {
            moveType = "win" + (underlyingGameController.State.WinnerId + 1).ToString();
        }

        // Assumes exactly two players at indexes 0 and 1; this is serialized below as compact JSON
        // without indentation.
        var jObjectData = JObject.FromObject(new ClientData()
        {
            player0 = underlyingGameController.State.Players[0].Name,
            player0health = underlyingGameController.State.Players[0].Health,
            player1 = underlyingGameController.State.Players[1].Name,
            player1health = underlyingGameController.State.Players[1].Health
        });

        QualeniaLogger.LogWarning("[SendMove] moveType = " + moveType);
        request.MoveType = moveType;
        request.ClientData = jObjectData.ToString(Formatting.None);
       
       
        if (gameState != null && !isOpp && move is PassMove)
        {
            string gameLog = Battleboard.Instance.GetGameLog();
        }

        networkManager.Send(request);

        // Per-move countdowns restart after each send, because the turn passes or continues from
        // here.
        if (board.myTimer != null)
        {
            board.myTimer.ResetMovesSeconds();
            board.oppTimer.ResetMovesSeconds();
        }
    }

    /// <summary>
    /// Polls only when no move is executing, the board is not aborted and no replay runs, so a
    /// received move is never applied on top of another. Only EpicNetworkReceiveMessage results are
    /// handled.
    /// </summary>
    void Update()
    {
        if (!underlyingGameController.ExecutingMove && !mAborted && !underlyingGameController.ReplayMode)
        {
            var result = networkManager.Receive();
            if (result is EpicNetworkReceiveMessage)
            {
                var message = result as EpicNetworkReceiveMessage;
                OnGameEvent(message, message.NetworkMessageType);
            }
        }
    }

    void OnGameEvent(EpicNetworkReceiveMessage message, NetworkMessageType messageType)
    {
        Logger.LogWarning("[OnGameEvent] >>> message.Move = " + message.Move.ToString() + " | type = " + messageType);
        if (mAborted || underlyingGameController.State.GameEnded)
            return;
        // Gets the local player's 1-based index by matching NetId to the logged-in user id; First
        // throws if no player matches.
        int myIndex = underlyingGameController.State.Players.IndexOf(underlyingGameController.State.Players.First(p => p.NetId == LoginInfo.Instance.UserId)) + 1;

        if (board.myTimer != null && board.oppTimer != null)
        {
            board.myTimer.ResetMovesSeconds();
            board.oppTimer.ResetMovesSeconds();
        }
        // With myIndex 1 the local clock takes p1Seconds and the opponent's takes p2Seconds; with
        // myIndex 2 they swap.
        float myTimerSeconds = myIndex == 1 ? message.p1Seconds : message.p2Seconds;
        float oppTimerSeconds = myIndex == 2 ? message.p1Seconds : message.p2Seconds;

        // Values of -1 or below leave the timer as it is.
        if (board.myTimer != null && myTimerSeconds > -1)
        {
            board.myTimer.SetMainTime(myTimerSeconds);
        }

        if (board.oppTimer != null && oppTimerSeconds > -1)
        {
            board.oppTimer.SetMainTime(oppTimerSeconds);
        }

        if (messageType == NetworkMessageType.normal)
        {

            // A received pass while local moves are still unsent means the two sides disagree, so
            // the game is reloaded by id through OnDisconnect.
            if (message.Move is PassMove && !networkManager.IsAllSent)
            {
                Logger.LogWarning("[OnGameEvent] OUT OF SYNC!");
                OnDisconnect();
                return;
            }

            // An open card list is closed through the animation queue, so it closes in order with
            // pending animations.
            if (BattleboardUIController.Instance.listCardsManager.IsOpened)
            {
                Battleboard.Instance.cardSystem.animController.Add(
                    new DelegateAnim(() => BattleboardUIController.Instance.listCardsManager.Close(),
                    "Close list cards panel delegate (from networkbattleboard)"));
            }

            // A move the local rules reject is not executed; a report is sent instead.
            if (!underlyingGameController.MoveValid(message.Move))
            {
                StartCoroutine(SendReport(GetGameId(), new CheaterException().Message));
                return;
            }



            underlyingGameController.ExecuteMove(message.Move, true);
        }
    }

    /// <summary>
    /// Aborting is permanent for this board; the popup then offers a restart or an exit.
    /// </summary>
    public void OnAbnormalSituation(string message)
    {
        Logger.LogWarning("[OnAbnormalSituation] {0}", message);
        mAborted = true;

        if (Battleboard.Instance.envBlankOut != null)
        {
            Destroy(Battleboard.Instance.envBlankOut.gameObject);
        }

        ShowErrorPopup(message);
    }

    private void OnControllerAbnormalState(Exception exception)
    {
        ShowErrorPopup(exception.Message);
    }

    /// <summary>
    /// Restart reloads the same game id; Exit goes back through BackClick.
    /// </summary>
    private void ShowErrorPopup(string withMessage)
    {
        BattleboardUIController.Instance.infoPopup.Show("Error!",
                                                 withMessage,
                                                    "Restart",
                                                     new Action(() =>
                                                     { BattleboardUIController.Instance.StartGameId(gameItem.GameId); }),
                                                    "Exit",
                                                    new Action(() =>
                                                    { BattleboardUIController.Instance.BackClick(); })
        );
    }

    public void OnTimerUpdated()
    {
    }

    /// <summary>
    /// Reconnecting is done by loading the same game id again.
    /// </summary>
    public void OnDisconnect()
    {
        Logger.LogWarning("[OnDisconnect]");
        BattleboardUIController.Instance.StartGameId(gameItem.GameId);
    }

    private void LeaveScene()
    {
        QualeniaLogger.LogWarning("[LeaveScene]");
    }

    public void ReplayEvents(List<GameMove> moves, IView view)
    {
        if (mAborted)
            return;
        
        StartCoroutine(ReplayEventsIE(moves, view));
    }

    /// <summary>
    /// Silently executes moves 0 through startReplayIdx inclusive, with no view. It stops early at
    /// a ConcedeMove, which is kept in concMove, or when the controller reports a move execution
    /// error. An invalid move throws CheaterException, which ReplayEventsIE sees as a task error.
    /// With startReplayIdx 0 nothing runs.
    /// </summary>
    IEnumerator ReplayAsync(int startReplayIdx, List<GameMove> moves)
    {
        concMove = null;
        QualeniaLogger.LogWarning($"[ReplayAsync] startReplayIdx = {startReplayIdx} | moves.Count = {moves.Count}");
        if (startReplayIdx > 0)
        {
            for (int i = 0; i <= startReplayIdx; i++)
            {
                if (moves[i].GetType() == typeof(ConcedeMove))
                {
                    concMove = moves[i];
                    yield break;
                }

                QualeniaLogger.LogWarning($"[ReplayAsync] call ExecuteMoveReplay with move[{i}] = {moves[i].ToString()}");
                if (!underlyingGameController.MoveValid(moves[i]))
                {
                    throw new CheaterException();
                }
                underlyingGameController.ExecuteMoveReplay(moves[i]);
                if(!string.IsNullOrEmpty(underlyingGameController.moveExecutionException))
                {
                    OnAbnormalSituation(underlyingGameController.moveExecutionException);
                    yield break;
                }
            }
        }
    }

    /// <summary>
    /// Posts the game id and message as a form through cheaterReport and shows the request in the
    /// WWW popup. On completion the network manager and status informer are turned off and the
    /// message is shown, with OK going back.
    /// </summary>
    IEnumerator SendReport(string gameId, string message)
    {
        WWWForm postForm = new WWWForm();
        postForm.AddField("GameId", gameId);
        postForm.AddField("Message", message);
        WwwRun reportRun = new WwwRun(cheaterReport.Generate(postForm.data, null));
        Action<JObject> report = delegate (JObject jo) {
            networkManager.StopAllCoroutines();
            networkManager.enabled = false;
            RTNetworkStatusInformer informer = FindObjectOfType<RTNetworkStatusInformer>();
            informer.enabled = false;
            informer.errorText.gameObject.SetActive(false);

            BattleboardUIController.Instance.infoPopup.Show(string.Empty, message, "OK", BattleboardUIController.Instance.BackClick);
        };

        BattleboardUIController.Instance.WwwPopup.Show(cheaterReport, reportRun, report, message, false, null, false);

        yield return new WaitWhile(() =>
        {
            return reportRun.IsDone;
        });
    }

    /// <summary>
    /// ReplayMode stays true for the whole replay, which keeps Update from polling until the last
    /// step.
    /// </summary>
    IEnumerator ReplayEventsIE(List<GameMove> moves, IView view)
    {
        underlyingGameController.ReplayMode = true;
        int startReplayIdx = 0;
        List<int> passMovesIdxs = new List<int>();
        // Pass, attack-declaration and block-declaration moves mark the points the silent replay
        // may stop at.
        for (int i = 0; i < moves.Count; i++)
        {
            if (moves[i].GetType() == typeof(PassMove) || moves[i].GetType() == typeof(DeclareAttackersMove)
                || moves[i].GetType() == typeof(DeclareBlockersMove))
            {
                passMovesIdxs.Add(i);
            }           
        }
        // Picks the second-to-last marked index if the last marked move is the final move, or else
        // the last marked index. For example, with 10 moves marked at [2,5,9], 9 is the final
        // move, so replay stops at 5. Marked at [2,5,7], it stops at 7.
        if(passMovesIdxs.Count > 1)
        {
            var tmpPassStep = passMovesIdxs[passMovesIdxs.Count - (passMovesIdxs[passMovesIdxs.Count - 1] >= moves.Count - 1 ? 2 : 1)];
            startReplayIdx = tmpPassStep;
        } else if(passMovesIdxs.Count == 1)
        {
            if (passMovesIdxs[0] < moves.Count - 1)
                startReplayIdx = passMovesIdxs[0];
        }
        Task t;

        // ReplayAsync runs as a task through StartCoroutineAsync; this coroutine waits for it
        // before touching the view.
        this.StartCoroutineAsync(ReplayAsync(startReplayIdx, moves), out t);
        yield return StartCoroutine(t.Wait());

        if (t.State == TaskState.Error)
        {
            UnityEngine.Debug.Log("[ExecuteMoveAsync] Message: " + t.Exception.Message);
            UnityEngine.Debug.LogException(t.Exception);
            // Both error kinds send a report; only the non-cheater case also aborts the board.
            if (t.Exception is CheaterException)
            {
                yield return SendReport(GetGameId(), t.Exception.Message);
                yield break;
            } else
            {
                yield return SendReport(GetGameId(), t.Exception.Message);
                OnAbnormalSituation(t.Exception.Message);
                yield break;
            }

        }
        underlyingGameController.RegisterView(view);

        QualeniaLogger.LogWarning("[ReplayEventsIE] | moves.Count = " + moves.Count);

        Logger.Log(string.Format("Local player = [{0}]", LoginInfo.Instance.Username));
        Logger.Log(string.Format("Player1 [{0}], player2 [{1}]", underlyingGameController.State.Players[0], underlyingGameController.State.Players[1]));
        Logger.Log("Replaying Events to Live View n=" + moves.Count);

        // A concede found in the silent prefix is played live so the view shows the game ending.
        if (concMove != null)
        {
            underlyingGameController.ExecuteMove(concMove, true);
        }

        if (startReplayIdx > 0 || underlyingGameController.isRestored)
        {
            underlyingGameController.InitUI();
        }
        QualeniaLogger.LogWarning("[ReplayEventsIE] | startReplayIdx = " + startReplayIdx);


        // Using 0 means no silent prefix ran, so it becomes -1 and the live loop starts at move 0.
        // Otherwise the live loop starts right after the last silently executed move.
        if (startReplayIdx == 0)
        {
            startReplayIdx = -1;
        }
        for (int i = startReplayIdx + 1; i < moves.Count; i++)
        {
            QualeniaLogger.LogWarning($"[ReplayAsync] call ExecuteMove with move[{i}] = {moves[i].ToString()}");
            QualeniaLogger.LogError($"Executing={moves[i].ToPrettyJson()}");
            underlyingGameController.ExecuteMove(moves[i], true);
            // Waits frame by frame until the controller finishes the move, so live moves animate
            // one at a time.
            do
            {
                yield return new WaitForEndOfFrame();
            } while (underlyingGameController.ExecutingMove);
            if(!string.IsNullOrEmpty(underlyingGameController.moveExecutionException))
            {
                OnAbnormalSituation(underlyingGameController.moveExecutionException);
                yield break;
            }
        }

        QualeniaLogger.LogWarning(">>> _gameItem.player1secondsleft = " + gameItem.player1secondsleft);
        QualeniaLogger.LogWarning(">>> _gameItem.player2secondsleft = " + gameItem.player2secondsleft);
        // Saved clock values are applied only when player 1 has time left; the index mapping
        // matches StartNetwork.
        if (gameItem.player1secondsleft > 0)
        {
            if (gameItem.myIndex == 1)
            {
                board.myTimer.SetMainTime(gameItem.player1secondsleft);
                board.oppTimer.SetMainTime(gameItem.player2secondsleft);
            }
            else
            {
                board.myTimer.SetMainTime(gameItem.player2secondsleft);
                board.oppTimer.SetMainTime(gameItem.player1secondsleft);
            }
        }

        // Clearing ReplayMode lets Update start polling server messages again.
        underlyingGameController.ReplayMode = false;
        // An empty history means the game has not started yet, so start-of-game setup runs instead
        // of input mode.
        if (!moves.Any())
        {
            underlyingGameController.FinishStartGame();
        }
        else
        {
            underlyingGameController.SetInputMode();
        }
    }


    private string BuildMoveRequest(GameMove move)
    {
        return GameMove.Serialize(move);
    }
}

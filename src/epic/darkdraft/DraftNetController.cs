/*
 * Connects a draft to the server through RTNet2, using an HTTP POST to send moves, an HTTP GET to
 * poll and a websocket to receive pushed moves. CreateNet wires these for one draft id and starts
 * receiving at the given move order. It also limits notifications to that draft and, each frame,
 * shows networkActiveObject while sends are queued. Both response paths deserialize the same
 * DraftMoveReturn JSON into RTNet messages and differ only in where the first move order comes
 * from.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Newtonsoft.Json;
using epicgameserver.Models;
using System.Linq;
using qualenia.rtnet2;
using qualenia.cardsystem;
using System.Diagnostics;
using UniRx;

namespace epic.darkdraft
{
    public class DraftNetController : MonoBehaviour
    {
        [SerializeField] private WwwCall _sender;
        [SerializeField] private WwwCall _poller;
        [SerializeField] private string webSocketUrl;
        [SerializeField] private GameObject networkActiveObject;

        [SerializeField] QualeniaNotificationHandler _notificationHandler;

        public RTNet2<DraftReceiveData, DarkDraftMoveData, float> CreateNet(int draftId, float pollTime, int nextMoveOrder)
        {
            var net = new RTNet2<DraftReceiveData, DarkDraftMoveData, float>(
                (state, m) => NetSend(state, m, draftId),
                state => NetPoll(state, draftId),
                NetReceive(draftId));


            net.StartReceive(nextMoveOrder, pollTime, null);

            // Returns true only for notifications whose draftid user data equals this draft's id
            // as text.
            _notificationHandler.ReceiveHandler = notification =>
            {
                return notification.GetUserData("draftid") == draftId.ToString();
            };

            this.EveryUpdate(() => { networkActiveObject.SetActive((net.SendQueueLength > 0)); });


            return net;
        }

        IObservable<RTNetSendReturn<float>> NetSend(RTNetState netState, DarkDraftMoveData md, int draftId)
        {
            var headers = new System.Collections.Generic.Dictionary<string, string>();
            headers.Add("Content-Type", "application/json");
            // Draft id and move order are sent as strings, and the move object is serialized as it
            // is.
            var draftSend = new { draftId = draftId.ToString(), moveOrder = netState.MoveOrder.ToString(), move = md };
            // Timeouts are logged and retried after 3 seconds, while other errors pass through.
            // Every successful response maps to 30 with no payload, whatever its body.
            return _sender.PostJson(draftSend, headers).OnErrorRetry((System.TimeoutException ex) => { UnityEngine.Debug.LogException(ex); }, TimeSpan.FromSeconds(3)).Select(s => new RTNetSendReturn<float>(30f, null));
        }

        private RTNetMessage<DraftReceiveData, float> ParseMoves(string s)
        {
            UnityEngine.Debug.Log("Received from socket " + s);
            var result = JsonConvert.DeserializeObject<DraftMoveReturn>(s);
            // A response without moves becomes a message carrying only the remaining seconds.
            if (result.moves.Length == 0)
            {
                return new RTNetMessage<DraftReceiveData, float>(result.secondsLeft);
            }
            // Pushed messages take their starting move order from the payload's
            // movesFirstMoveOrder.
            return new RTNetMessage<DraftReceiveData, float>(result.movesFirstMoveOrder, result.secondsLeft, result.moves.Select(m => new DraftReceiveData(m, result.gameId)).ToArray());
        }

        private static RTNetMessage<DraftReceiveData, float> ParseMoves(int moveOrder, string s)
        {
            UnityEngine.Debug.Log("Received from poll " + moveOrder + ":" + s);
            var result = JsonConvert.DeserializeObject<DraftMoveReturn>(s);
            if (result.moves.Length == 0)
            {
                return new RTNetMessage<DraftReceiveData, float>(result.secondsLeft);
            }
            // Polled moves are numbered from the move order that was requested.
            return new RTNetMessage<DraftReceiveData, float>(moveOrder, result.secondsLeft, result.moves.Select(m => new DraftReceiveData(m, result.gameId)).ToArray());
        }

        IObservable<RTNetMessage<DraftReceiveData, float>> NetPoll(RTNetState netState, int draftId)
        {
            // Draft id and move order are passed in the headers dictionary given to GetRequest.
            var headers = new System.Collections.Generic.Dictionary<string, string>
            {
                { "draftId", draftId.ToString() },
                { "moveOrder", netState.MoveOrder.ToString() }
            };

            return _poller.GetRequest(headers).OnErrorRetry((System.TimeoutException ex) => { UnityEngine.Debug.LogException(ex); }, TimeSpan.FromSeconds(3)).Select(s => ParseMoves(netState.MoveOrder, s));
        }

        IObservable<RTNetMessage<DraftReceiveData, float>> NetReceive(int draftId)
        {
            // The channel name joins a dev-build or regular prefix, "darkdraft" and the draft id,
            // and the user token is escaped before it goes into the query string.
            var wss = string.Format("{0}?channel={1}-darkdraft-{2}&token={3}", webSocketUrl, PlatformSpecificObject.IsDevBuild ? "epicdev" : "epic", draftId, Uri.EscapeDataString(LoginInfo.Instance.UserToken));
            return RtWebsocket.Connect(wss, 5f).Select(s => ParseMoves(s));
        }

        /// <summary>
        /// JSON shape shared by poll and websocket responses; property names must match the
        /// server's keys for JsonConvert to fill them.
        /// </summary>
        public class DraftMoveReturn
        {
            public DarkDraftMoveData[] moves { get; set; }

            public int nextMoveOrder { get; set; }

            public int movesFirstMoveOrder { get; set; }

            public float secondsLeft { get; set; }

            public string gameId { get; set; }
        }
    }
}

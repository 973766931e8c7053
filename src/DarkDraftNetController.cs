/*
 * Connects the draft view to a move transport: either a local loop against an AI, or a remote
 * server. In local mode every sent move is answered in-process. DarkDraftLogic.NextRound advances
 * the state with an AI reply, and player 1's next move is pushed into a Subject that serves as the
 * incoming stream. In remote mode moves are posted and polled over HTTP and pushed over a
 * websocket, all parsed from the same DraftMoveReturn JSON shape. ReceivePayload drains incoming
 * results into the view, so StartNetwork must run before any Send, receive or OnDestroy, because
 * it creates net.
 */
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System;
using UnityEngine;
using UniRx;
using epicgameserver.Models;
using com.belvaro;
using darkdraft.ai;
using qualenia.rtnet2;
using Newtonsoft.Json;
using UnityEngine.UI;

public class DarkDraftNetController : MonoBehaviour {

	public DarkDraftViewController viewController;
	public DarkDraftGameState lastMove;
	
	RTNet2<DarkDraftMoveData, DarkDraftMoveData, float> net;

	[SerializeField] WwwCall _sender;
	[SerializeField] WwwCall _poller;
	[SerializeField] WwwCall _getGame;
	/// <summary>
	/// Defaults to true, so calling the parameterless StartNetwork without the overload starts a
	/// local game.
	/// </summary>
	bool _isLocalGame = true;
	int _nextMoveTurn = 1;
	DarkDraftAI draftAI;

	public void StartNetwork(bool isLocal, int nextMoveTurn) {
		_isLocalGame = isLocal;
		_nextMoveTurn = nextMoveTurn;
		StartNetwork();
	}
	
	public void StartNetwork() {
		if (_isLocalGame) {
			var rand = new QualeniaRandom();
			var darkDraftCardsRepo = new DeckCardsRepository(new UnityXmlLoader(), string.Empty);
			var shuffledAllCards = (CommonUtils.ShuffleList(darkDraftCardsRepo.GetRandomCards(100)) as List<string>).ToImmutableList();

			//Create incoming data steam
			var netReceiver = new Subject<RTNetMessage<DarkDraftMoveData, float> >();

			draftAI = DarkDraftAIParser.Parse(Resources.Load<TextAsset>("OutputDraftCardsAI").ToString());

			//Create local dummy connection
			net = new RTNet2<DarkDraftMoveData, DarkDraftMoveData, float>((netState, move) => {
				lastMove = DarkDraftLogic.NextRound(
					lastMove,
					move,
					GenerateAiMove(lastMove.Player2.LastReceiveMove.Cards.ToImmutableList())
				);
				rcvMove(netReceiver, lastMove.Player1.LastReceiveMove);
				return Observable.Return(new RTNetSendReturn<float>(30f));
			},
			(state) => Observable.Never<RTNetMessage<DarkDraftMoveData, float> >(),
			netReceiver);
			net.StartReceive(_nextMoveTurn, 5f);

			// Range helper passed to the game logic: for min 3 and max 10 it returns 3 plus
			// rand.Range(7).
			lastMove = DarkDraftLogic.Start(shuffledAllCards, (min, max) => min + rand.Range(max - min));
			// The opening move is queued and drained at once, because Update only drains in remote
			// mode.
			rcvMove(netReceiver, lastMove.Player1.LastReceiveMove);
			ReceivePayload();
		} else {
			net = new RTNet2<DarkDraftMoveData, DarkDraftMoveData, float>(NetSend, NetPoll, NetReceive());
			net.StartReceive(
				_nextMoveTurn, 
				viewController.gameTiming == GameTiming.RealTime ? 5 : 160000
			);
		}
	}

	IObservable<RTNetSendReturn<float> > NetSend(RTNetState netState, DarkDraftMoveData md) {
		var headers = new Dictionary<string, string>
		{
			{ "Content-Type", "application/json" }
		};

		var data = new {
			draftId = viewController.draftId.ToString(),
			moveOrder = netState.MoveOrder.ToString(),
			move = md
		};
		
		// A TimeoutException is logged and the post is retried after 3 seconds. The response body
		// is ignored, and each success becomes a fixed status of 30.
		var sent = _sender.PostJson(data, headers).OnErrorRetry((TimeoutException ex) => {
			Debug.LogException(ex);
		}, TimeSpan.FromSeconds(3));
		return sent.Select(s => new RTNetSendReturn<float>(30f));
	}

	/// <summary>
	/// Websocket messages carry their own first move order, taken from movesFirstMoveOrder. Polled
	/// replies instead use the order that was requested.
	/// </summary>
	RTNetMessage<DarkDraftMoveData, float> ParseMoves(string s) {
		Debug.Log("Received from socket " + s);
		var json = JsonConvert.DeserializeObject<DraftMoveReturn>(s);
		return ParseMoves(json.movesFirstMoveOrder, s);
	}

	static RTNetMessage<DarkDraftMoveData, float> ParseMoves(int moveOrder, string s) {
		var json = JsonConvert.DeserializeObject<DraftMoveReturn>(s);
		Debug.Log(json);
		// A reply with no moves becomes a status-only message holding the seconds left.
		return json.moves.Length == 0 ? new RTNetMessage<DarkDraftMoveData, float>(json.secondsLeft)
		                              : new RTNetMessage<DarkDraftMoveData, float>(moveOrder, json.secondsLeft, json.moves);
	}

	public void OnDestroy() {
		net.Dispose();
	}

	IObservable<RTNetMessage<DarkDraftMoveData, float> > NetPoll(RTNetState netState) {
		var data = new Dictionary<string, string>
		{
			{ "draftId", viewController.draftId.ToString() },
			{ "moveOrder", netState.MoveOrder.ToString() }
		};
		
		var polled = _poller.GetRequest (data).OnErrorRetry ((TimeoutException ex) => {
			Debug.LogException (ex);
		}, TimeSpan.FromSeconds(3));

		return polled.Select (s => ParseMoves(netState.MoveOrder, s));
	}
	
	IObservable<RTNetMessage<DarkDraftMoveData, float> > NetReceive() {
		// The user token is escaped because it is placed in the query string.
		var wsURI = string.Format(
			"{0}?channel={1}-darkdraft-{2}&token={3}",
			viewController.gameUrl,
			PlatformSpecificObject.IsDevBuild ? "epicdev" : "epic",
			viewController.draftId,
			Uri.EscapeDataString(LoginInfo.Instance.UserToken)
		);
		return RtWebsocket.Connect(wsURI, 5).Select(ParseMoves);
	}

	public void ReceivePayload() {
		// Status messages update the timer and keep the loop going. A move, or the case with
		// nothing pending, ends it, so at most one move is handled per call. Errors are rethrown.
		while (true) {
			var rcv = net.Receive();
			var keepReceiving = rcv.Match<bool>(
					p => {HandleMove(p); return false;},
					status => {HandleStatus(status); return true;},
					ex => {throw ex;},
					() => false
			);
			
			if (!keepReceiving)
				break;
		}
	}



	void rcvMove(IObserver<RTNetMessage<DarkDraftMoveData, float>> netReceiver, DarkDraftMoveData move) {
		// Wraps one move as a message at the core state's current move order, with 30 seconds
		// left.
		netReceiver.OnNext(new RTNetMessage<DarkDraftMoveData, float>(net.NextCoreState.MoveOrder, 30, new[] { move }));
	}

	void HandleStatus(float status) {
		QualeniaLogger.Log("status: " + status);
		viewController.UpdateTimer(status);
	}

	public DarkDraftMoveData GenerateAiMove(ImmutableList<string> cards) {
		// With exactly 4 cards offered, the AI picks two: first from all 4, then from the 3 left
		// after removing the first pick.
		var moveCards = new List<string> { draftAI.Evaluate(cards, lastMove.Player2, viewController.round) };
		if (cards.Count == 4) {
			moveCards.Add(draftAI.Evaluate(cards.Remove(moveCards[0]), lastMove.Player2, viewController.round));
		}
		return new DarkDraftMoveData(DarkDraftMoveType.send, moveCards.ToArray());
	}

	public void HandleMove(DarkDraftMoveData m) {
		Debug.Log (m.MoveType);
		// A move with no cards marks the end of the draft.
		if(m.Cards.Length == 0){
			viewController.DraftEnded();
		} else {
			// Applied through the card animation controller rather than directly.
			viewController.cardSystem.animController.Add(()=>{viewController.OnNetMoveReceived(m);});
		}
	}

	public void SendAction(DarkDraftMoveData m) {
		net.Send(m);
	}

	public void RequestAiMove(ImmutableList<string> cards) {
		net.Send(GenerateAiMove(cards));
	}

	public void GetGameJson(JsonDelegate callback) {
		Dictionary<string, string> data = new Dictionary<string, string>();
		data.Add("draftid", viewController.draftId.ToString());
		WwwRun wwwcall = new WwwRun(_getGame.Generate(data));
		// Errors are ignored here; only the popup handles the call.
		Action<string> errorFunction = (string message) => {
		};
		WwwCallPopup popup = (WwwCallPopup)DarkDraftBoardUIController.Instance.popups.GetPopup("WwwCallPopup");
		popup.Setup(
			DarkDraftBoardUIController.Instance,
			_getGame,
			wwwcall,
			callback,
			errorFunction,
			"Loading game data...",
			null
		);
			DarkDraftBoardUIController.Instance.popups.Show(popup);
	}


	void Update() {
		if (!_isLocalGame) {
			ReceivePayload();
		}
	}

	/// <summary>
	/// Shape of the server's move reply; nextMoveOrder is not read in this class.
	/// </summary>
	public class DraftMoveReturn {
		[JsonProperty(PropertyName="moves")]
		public DarkDraftMoveData[] moves { get; set; }
		[JsonProperty(PropertyName="nextMoveOrder")]
		public int nextMoveOrder { get; set; }
		[JsonProperty(PropertyName="movesFirstMoveOrder")]
		public int movesFirstMoveOrder { get; set; }
		[JsonProperty(PropertyName="secondsLeft")]
		public float secondsLeft { get; set; }
	}
}

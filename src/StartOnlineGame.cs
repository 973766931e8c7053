/*
 * Builds a networked game from a server game record and its move history. The constructor seeds
 * both random sources from the record's seed and creates the two players from the record.
 * StartGame sets up the controller and starts the network board. It also forwards each executed
 * move to the board unless a move-debug count is set. Once the game has started, the stored moves
 * are parsed and replayed through the network board.
 */
using System.Collections.Generic;
using System.Linq;
using Infrastructure;
using com.belvaro;
using EpicServerCore;
using Newtonsoft.Json.Linq;
using UnityEngine;


public class StartOnlineGame : StartGameBase {
	private NetworkBattleBoard _networkBattleboard;
	private OnlineGameItem _gameItem;
	private JToken _initialMoves;
	private IView _view;

	private int _restoredMovesCount;

	/// <summary>
	/// Both clients build the same game from the server's: its players, decks and seed.
	/// </summary>
	public StartOnlineGame(OnlineGameItem game, JToken moves) : base(game.Timing == GameTiming.RealTime ? GameType.Realtime : GameType.Asynchronous) {
		_gameItem = game;
		_initialMoves = moves;
		random = new QualeniaRandom(game.Seed);
		uiRandom = new QualeniaRandom(game.Seed);
		players = new List<GamePlayer> {
			new GamePlayer(0, game.P1, game.P1Avatar, game.P1Playmat, new DeckOptions(game.P1Deck), 30, int.Parse(game.P1Id)),
			new GamePlayer(1, game.P2, game.P2Avatar, game.P2Playmat, new DeckOptions(game.P2Deck), 30, int.Parse(game.P2Id))
		};
	}

	public override IGameController StartGame(IView view, GameController controller) {
		_view = view;

		OnlineSaveGameRepository savedGameState = null;
		if (savedGameState != null) {
			_restoredMovesCount = savedGameState.storedMovesCount;
			var p = savedGameState.gameState.Players.First(pp => pp.NetId == LoginInfo.Instance.UserId);
			
			savedGameState.gameState = savedGameState.gameState.WithPlayer(p.SetAvatar(LoginInfo.Instance.Profile.UserAvatar).SetPlaymat(LoginInfo.Instance.Profile.UserPlaymat));
			((NetworkGameController)controller).Setup(savedGameState.gameState);
		} else {
			// The record's myIndex is reduced by one before it reaches the controller, so 2
			// becomes 1.
			controller.Setup(players, random, gameConfig, _gameItem.myIndex - 1);
		}
		
		// Replay is tied to GameStarted, so stored moves are applied only after the controller
		// reports that the game has started.
		controller.GameStarted += () => {
			if (savedGameState != null && !string.IsNullOrEmpty(savedGameState.gameLog)) {
				controller.gameLogger.ResetLog(savedGameState.gameLog.Split(new[] { System.Environment.NewLine }, System.StringSplitOptions.None).ToList());
			}

			ReplayMoves();
		};
		
		QualeniaLogger.Log($"Starting player = [{controller.State.CurrentPlayer.Name}]");

		_networkBattleboard = Object.FindObjectOfType<NetworkBattleBoard>();
		_networkBattleboard.StartNetwork(_gameItem);
		
		
		// With a positive debug count, executed moves are not sent over the network.
		if (EpicGameController.Instance.onlineGameMovesDebug > 0) {
			QualeniaLogger.LogWarning($"Debug moves mode - not subscribed for [MoveExecuted]");
		} else {
			controller.MoveExecuted = (move, isOpp, state) => {
				_networkBattleboard.SendMove(move, isOpp, state);
			};
		}

		return controller;
	}

	private void ReplayMoves() {
		QualeniaLogger.Log("[StartWsOnlineGame] [ReplayMoves] _initialMoves = "+_initialMoves);
		
		_networkBattleboard.ReplayEvents(ParseInitialMovesData(), _view);
	}

	private List<GameMove> ParseInitialMovesData() {
		var newMoves = new List<GameMove>();
		var movesCount = 0;
		
		foreach (var m in _initialMoves) {
			
			// Moves already covered by the restored count are skipped, so with a count of 0 every
			// move is parsed. Each entry must have "movedata" and "senderidx" fields.
			if (movesCount >= _restoredMovesCount) {
				var result = GameMove.Deserialize(m["movedata"].ToString());
				result.SenderIdx = int.Parse(m["senderidx"].ToString());

				newMoves.Add(result);
			}
			movesCount++;
		
			// In the editor with a nonzero debug count, parsing stops once that many moves have
			// been collected; a count of 5 replays only the first five moves.
			if (Application.isEditor && EpicGameController.Instance.onlineGameMovesDebug != 0 &&  newMoves.Count == EpicGameController.Instance.onlineGameMovesDebug) {
				break;
			}
		}

		return newMoves;
	}
}

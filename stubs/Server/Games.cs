// Stand-in for the game's server: online games, their moves, and the list of a player's games.
using System;
using System.Collections.Generic;
using System.Linq;
using com.belvaro;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace GameServer
{
    public partial class World
    {
        // Each player's clock in a realtime game.
        private const float RealtimeSeconds = 600f;

        private readonly List<Game> _games = new List<Game>();

        private Game NewGame(string gameType, string timing, string source, Account p1, string p1Deck, Account p2, string p2Deck)
        {
            var seed = _random.Next();
            var game = new Game
            {
                Id = NewId(),
                GameType = gameType,
                Timing = timing,
                Source = source,
                P1 = p1,
                P2 = p2,
                P1Deck = p1Deck,
                P2Deck = p2Deck,
                Seed = seed,
                // The deal picks the starting player with the seed's first draw (GameContext), and the
                // other player's mulligan is the game's first action.
                CurrentPlayerIdx = new QualeniaRandom(seed).Range(2) == 0 ? 2 : 1,
                RowVersion = Guid.NewGuid().ToString("N"),
                P1Seconds = timing == "realtime" ? RealtimeSeconds : -1,
                P2Seconds = timing == "realtime" ? RealtimeSeconds : -1
            };
            _games.Add(game);
            return game;
        }

        private Game GameOf(Account a, int id)
        {
            var game = _games.FirstOrDefault(g => g.Id == id);
            if (game == null || game.IndexOf(a) == 0)
            {
                throw new ServerError("No such game");
            }
            return game;
        }

        /// <summary>
        /// The game as the client's OnlineGameItem reads it.
        /// </summary>
        private static JObject GameJson(Game g)
        {
            return new JObject
            {
                ["gameid"] = g.Id,
                ["rowversion"] = g.RowVersion,
                ["mmdata"] = new JObject { ["gametype"] = g.GameType },
                ["timing"] = g.Timing,
                ["gametype"] = g.GameType,
                ["player1name"] = g.P1.Name,
                ["player2name"] = g.P2.Name,
                ["player1id"] = g.P1.Id.ToString(),
                ["player2id"] = g.P2.Id.ToString(),
                ["player1avatar"] = g.P1.Avatar,
                ["player2avatar"] = g.P2.Avatar,
                ["player1playmat"] = g.P1.Playmat,
                ["player2playmat"] = g.P2.Playmat,
                ["currentplayeridx"] = g.CurrentPlayerIdx,
                ["endreason"] = g.EndReason,
                ["winneridx"] = g.WinnerIdx,
                ["source"] = g.Source,
                ["gameseed"] = g.Seed,
                ["lastmoveorder"] = g.Moves.Count,
                ["player1startingdeck"] = JToken.Parse(g.P1Deck),
                ["player2startingdeck"] = JToken.Parse(g.P2Deck),
                ["player1secondsleft"] = g.P1Seconds,
                ["player2secondsleft"] = g.P2Seconds
            };
        }

        /// <summary>
        /// The game and all its moves, encrypted with the game's key.
        /// </summary>
        public JObject GameMoves(Request r)
        {
            var game = GameOf(Need(r), r.IntField("GameId"));
            var data = new JObject
            {
                ["game"] = GameJson(game),
                ["moves"] = new JArray(game.Moves.Select(m => new JObject { ["moveorder"] = m.MoveOrder, ["senderidx"] = m.SenderIdx, ["movedata"] = m.MoveData })),
                ["websocketgameurl"] = r.WebsocketUrl
            };
            return Ok(new { data = Encrypt(game.Id, data) });
        }

        /// <summary>
        /// Takes one move, sent against the game's current row version; the answer and every
        /// socket on the game's channel get the move as stored. The other player is notified when
        /// the turn passes to them or the game ends.
        /// </summary>
        public JObject SendMove(Request r)
        {
            var a = Need(r);
            var game = GameOf(a, r.IntField("gameid"));
            if (game.Finished)
            {
                throw new ServerError("The game has ended");
            }
            var sent = JObject.Parse(Decrypt(game.Id, r.Field("data")));
            if (sent["RowVersion"].Value<string>() != game.RowVersion)
            {
                throw new ServerError("The game has changed, please reload it");
            }
            var idx = game.IndexOf(a);
            ChargeClock(game, idx);
            var move = new GameMoveRecord { MoveOrder = game.Moves.Count + 1, SenderIdx = idx, MoveData = sent["MoveData"] };
            game.Moves.Add(move);
            game.RowVersion = Guid.NewGuid().ToString("N");
            game.ClientData = sent["ClientData"] as JObject;
            var moveType = sent["MoveType"].Value<string>();
            var turn = game.CurrentPlayerIdx;
            if (moveType.StartsWith("win"))
            {
                game.WinnerIdx = int.Parse(moveType.Substring(3));
                game.EndReason = "win";
                Notify(game.Opponent(a), "Your game against " + a.Name + " has ended", new { gameid = game.Id });
            }
            else if (moveType.StartsWith("nextplayer"))
            {
                game.CurrentPlayerIdx = int.Parse(moveType.Substring(10));
                if (game.CurrentPlayerIdx != turn && game.CurrentPlayerIdx != idx)
                {
                    Notify(game.Opponent(a), a.Name + " has moved: it is your turn", new { gameid = game.Id });
                }
            }
            var answer = new JObject
            {
                ["moveorder"] = move.MoveOrder,
                ["rowversion"] = game.RowVersion,
                ["movedata"] = move.MoveData,
                ["player1secondsleft"] = game.P1Seconds,
                ["player2secondsleft"] = game.P2Seconds,
                ["senderidx"] = idx
            };
            Channels.SendToChannel("game-" + game.Id, Encrypt(game.Id, answer));
            return Ok(new { data = Encrypt(game.Id, answer) });
        }

        /// <summary>
        /// In a realtime game, the time since the last move comes off the clock of the player who
        /// sent this move.
        /// </summary>
        private static void ChargeClock(Game game, int senderIdx)
        {
            var now = DateTime.UtcNow;
            if (game.Timing == "realtime")
            {
                var spent = (float)(now - game.LastUpdate).TotalSeconds;
                if (senderIdx == 1)
                {
                    game.P1Seconds = Math.Max(0, game.P1Seconds - spent);
                }
                else
                {
                    game.P2Seconds = Math.Max(0, game.P2Seconds - spent);
                }
            }
            game.LastUpdate = now;
        }

        /// <summary>
        /// A game or draft made for this player from a queue since the last check.
        /// </summary>
        public JObject CheckGame(Request r)
        {
            var a = Need(r);
            return a.Matched.Count > 0 ? Ok(new { game = a.Matched.Dequeue() }) : Ok();
        }

        public JObject ListGames(Request r)
        {
            var a = Need(r);
            var queues = _queue.Where(q => q.Player == a).Select(q => new JObject
            {
                ["queueid"] = q.Id,
                ["gametype"] = q.GameType,
                ["timing"] = q.Timing
            });
            var drafts = _drafts.Where(d => !d.Ended && d.IndexOf(a) > 0).Select(d => new JObject
            {
                ["draftid"] = d.Id,
                ["gametype"] = "darkdraft",
                ["timing"] = d.Timing,
                ["actionneeded"] = d.SendOf(a) == null,
                ["opponentname"] = d.Opponent(a).Name,
                ["tournamentgame"] = false,
                ["lastupdatedtime"] = d.RoundStarted.ToString("o")
            });
            var challenges = _challenges.Where(c => c.Status == "Open" && (c.Challenger == a || c.Opponent == a)).Select(c => new JObject
            {
                ["challengeid"] = c.Id,
                ["gametype"] = c.GameType,
                ["challengername"] = c.Challenger.Name,
                ["opponentname"] = c.Opponent.Name,
                ["status"] = c.Status
            });
            var mine = _games.Where(g => g.IndexOf(a) > 0).ToList();
            var active = mine.Where(g => !g.Finished).Select(g => new JObject
            {
                ["gameid"] = g.Id,
                ["gametype"] = g.GameType,
                ["timing"] = g.Timing,
                ["actionneeded"] = g.CurrentPlayerIdx == g.IndexOf(a),
                ["opponentname"] = g.Opponent(a).Name,
                ["player0id"] = g.P1.Id,
                ["player1id"] = g.P2.Id,
                ["clientdata"] = g.ClientData,
                ["tournamentgame"] = false,
                ["lastupdatedtime"] = g.LastUpdate.ToString("o")
            });
            var finished = mine.Where(g => g.Finished).Select(g => new JObject
            {
                ["gameid"] = g.Id,
                ["gametype"] = g.GameType,
                ["timing"] = g.Timing,
                ["won"] = g.WinnerIdx == g.IndexOf(a),
                ["opponentname"] = g.Opponent(a).Name,
                ["displaylostgame"] = true,
                ["lastupdatedtime"] = g.LastUpdate.ToString("o")
            });
            return Ok(new
            {
                queues = new JArray(queues),
                drafts = new JArray(drafts),
                challenges = new JArray(challenges),
                activegames = new JArray(active),
                finishedgames = new JArray(finished)
            });
        }
    }
}

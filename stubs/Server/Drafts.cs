// Stand-in for the game's server: dark drafts between two players, by the project's own draft rules
// (DarkDraftLogic), and the game their decks go to.
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using epicgameserver.Models;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace GameServer
{
    public partial class World
    {
        private const double RealtimeRoundSeconds = 90;
        private const double AsyncRoundSeconds = 48 * 3600;

        private readonly List<Draft> _drafts = new List<Draft>();

        private Draft NewDraft(string timing, Account p1, Account p2)
        {
            var state = DarkDraftLogic.Start(RandomCards(100).ToImmutableList(), (min, max) => min + _random.Next(max - min));
            var draft = new Draft { Id = NewId(), Timing = timing, P1 = p1, P2 = p2, State = state };
            draft.P1Moves.Add(state.Player1.LastReceiveMove);
            draft.P2Moves.Add(state.Player2.LastReceiveMove);
            _drafts.Add(draft);
            return draft;
        }

        private Draft DraftOf(Account a, int id)
        {
            var draft = _drafts.FirstOrDefault(d => d.Id == id);
            if (draft == null || draft.IndexOf(a) == 0)
            {
                throw new ServerError("No such draft");
            }
            return draft;
        }

        private float SecondsLeft(Draft d)
        {
            var round = d.Timing == "realtime" ? RealtimeRoundSeconds : AsyncRoundSeconds;
            return (float)Math.Max(0, round - (DateTime.UtcNow - d.RoundStarted).TotalSeconds);
        }

        /// <summary>
        /// Takes a player's pick. moveOrder, when given, is the pick's place in the player's moves:
        /// a pick sent again is answered as before. Once both have picked, the round is dealt and
        /// each player's socket gets what they received, and each is notified; the last round
        /// starts the game.
        /// </summary>
        private void Pick(Draft d, Account a, DarkDraftMoveData send, int moveOrder)
        {
            var moves = d.MovesOf(a);
            if (moveOrder > 0 && moveOrder <= moves.Count && moves[moveOrder - 1].MoveType == DarkDraftMoveType.send
                && moves[moveOrder - 1].Cards.SequenceEqual(send.Cards))
            {
                return;
            }
            if (d.Ended)
            {
                throw new ServerError("The draft has ended");
            }
            if (moveOrder > 0 && moveOrder != moves.Count + 1)
            {
                throw new ServerError("Move " + moveOrder + " is out of order, expected " + (moves.Count + 1));
            }
            if (d.SendOf(a) != null)
            {
                throw new ServerError("Already picked this round");
            }
            var received = moves.Last();
            try
            {
                DarkDraftLogic.CheckMove(send, received);
            }
            catch (DarkDraftMoveException ex)
            {
                throw new ServerError(ex.Message);
            }
            moves.Add(send);
            var passed = received.Cards.Length == 5 ? received.Cards.Except(send.Cards).ToArray() : new string[0];
            if (a == d.P1)
            {
                d.P1Send = send;
                d.P1Passed = passed;
            }
            else
            {
                d.P2Send = send;
                d.P2Passed = passed;
            }
            d.RowVersion++;
            if (d.P1Send != null && d.P2Send != null)
            {
                NextRound(d);
            }
        }

        private void NextRound(Draft d)
        {
            d.State = d.State.NextRound(d.P1Send, d.P2Send);
            d.P1Send = null;
            d.P2Send = null;
            d.P1Moves.Add(d.State.Player1.LastReceiveMove);
            d.P2Moves.Add(d.State.Player2.LastReceiveMove);
            d.RoundStarted = DateTime.UtcNow;
            d.RowVersion++;
            if (d.State.IsEnded())
            {
                d.Ended = true;
                var game = NewGame("darkdraft", d.Timing, "draft", d.P1, DeckJson(d.State.Player1.Deck), d.P2, DeckJson(d.State.Player2.Deck));
                d.GameId = game.Id;
            }
            foreach (var player in new[] { d.P1, d.P2 })
            {
                var moves = d.MovesOf(player);
                Channels.SendToUser("darkdraft-" + d.Id, player, MovesJson(d, player, moves.Count).ToString(Formatting.None));
                var about = "Your draft against " + d.Opponent(player).Name;
                Notify(player, d.Ended ? about + " is over: the game starts" : about + ": a new round",
                    d.Ended ? (object)new { draftid = d.Id, gameid = d.GameId } : new { draftid = d.Id });
            }
        }

        /// <summary>
        /// The player's moves from moveOrder on, as the draft screens read them.
        /// </summary>
        private JObject MovesJson(Draft d, Account a, int moveOrder)
        {
            var moves = d.MovesOf(a);
            var from = Math.Max(1, moveOrder);
            return new JObject
            {
                ["moves"] = JArray.FromObject(moves.Skip(from - 1).ToList()),
                ["movesFirstMoveOrder"] = from,
                ["nextMoveOrder"] = moves.Count + 1,
                ["secondsLeft"] = SecondsLeft(d),
                ["gameId"] = d.GameId > 0 ? d.GameId.ToString() : null
            };
        }

        public JObject DraftData(Request r)
        {
            var a = Need(r);
            var d = DraftOf(a, r.IntField("draftid"));
            return Ok(new { moves = JArray.FromObject(d.MovesOf(a)), secondsLeft = SecondsLeft(d) });
        }

        /// <summary>
        /// {draftId, moveOrder, move} as JSON.
        /// </summary>
        public JObject DraftSend(Request r)
        {
            var a = Need(r);
            var d = DraftOf(a, r.IntField("draftId"));
            Pick(d, a, r.Json["move"].ToObject<DarkDraftMoveData>(), r.IntField("moveOrder"));
            return Ok();
        }

        /// <summary>
        /// draftId and moveOrder come as headers.
        /// </summary>
        public JObject DraftPoll(Request r)
        {
            var a = Need(r);
            var d = DraftOf(a, r.IntField("draftId"));
            return MovesJson(d, a, r.IntField("moveOrder"));
        }

        public JObject DraftConcede(Request r)
        {
            var a = Need(r);
            var d = DraftOf(a, r.IntField("draftid"));
            if (!d.Ended)
            {
                d.Ended = true;
                var end = new DarkDraftMoveData(DarkDraftMoveType.receive, new string[0]);
                var other = d.Opponent(a);
                d.MovesOf(other).Add(end);
                d.RowVersion++;
                Channels.SendToUser("darkdraft-" + d.Id, other, MovesJson(d, other, d.MovesOf(other).Count).ToString(Formatting.None));
                Notify(other, a.Name + " conceded your draft", new { draftid = d.Id });
            }
            return Ok();
        }

        public JObject DraftGame(Request r)
        {
            var d = DraftOf(Need(r), r.IntField("draftid"));
            return Ok(new { gameid = d.GameId });
        }

        // ---- the draft as the board screens (DarkDraftBoard, the draft popups) read it ----

        private static string CardSet(IEnumerable<string> cards) =>
            JsonConvert.SerializeObject(cards.Distinct().ToDictionary(c => c, c => 1));

        /// <summary>
        /// Card lists are JSON objects of card id to count. A player's newcards are a fresh hand of
        /// five; a hand of four is what the opponent passed (their passedcards).
        /// </summary>
        private JObject BoardJson(Draft d, Account a)
        {
            var json = new JObject
            {
                ["draftid"] = d.Id,
                ["rowversion"] = d.RowVersion.ToString(),
                ["gameid"] = d.GameId,
                ["roundnumber"] = d.State.GetRound(),
                ["timing"] = d.Timing,
                ["player1id"] = d.P1.Id.ToString(),
                ["player2id"] = d.P2.Id.ToString(),
                ["player1name"] = d.P1.Name,
                ["player2name"] = d.P2.Name,
                ["roundsecondsleft"] = SecondsLeft(d),
                ["cardpool"] = CardSet(d.State.CardPool)
            };
            foreach (var player in new[] { d.P1, d.P2 })
            {
                var n = d.IndexOf(player);
                var state = d.PlayerOf(player);
                var hand = d.SendOf(player) == null && state.LastReceiveMove != null ? state.LastReceiveMove.Cards : new string[0];
                json["player" + n + "deck"] = CardSet(state.Deck);
                json["player" + n + "burnedcards"] = CardSet(state.BurnedCards);
                json["player" + n + "allpassedcards"] = CardSet(state.PassedCards);
                json["player" + n + "newcards"] = CardSet(hand.Length == 5 ? hand : new string[0]);
                json["player" + n + "passedcards"] = CardSet(n == 1 ? d.P1Passed : d.P2Passed);
                json["player" + n + "actionneeded"] = !d.Ended && d.SendOf(player) == null;
            }
            return json;
        }

        public JObject BoardPoll(Request r)
        {
            var a = Need(r);
            var d = DraftOf(a, r.IntField("draftid"));
            return Ok(new { data = Encrypt(d.Id, new JObject { ["draft"] = BoardJson(d, a) }) });
        }

        /// <summary>
        /// DraftId and Data: the encrypted pick ({DraftId, RoundNumber, CardsToKeep, CardsToPass,
        /// RowVersion}).
        /// </summary>
        public JObject BoardSend(Request r)
        {
            var a = Need(r);
            var d = DraftOf(a, r.IntField("DraftId"));
            var pick = JObject.Parse(Decrypt(d.Id, r.Field("Data")));
            var keep = JObject.Parse(pick["CardsToKeep"].Value<string>()).Properties().Select(p => p.Name).ToArray();
            Pick(d, a, new DarkDraftMoveData(DarkDraftMoveType.send, keep), 0);
            return Ok(new { data = Encrypt(d.Id, new JObject { ["draft"] = BoardJson(d, a) }) });
        }

        public JObject ListDrafts(Request r)
        {
            var a = Need(r);
            return Ok(new { drafts = new JArray(_drafts.Where(d => !d.Ended && d.IndexOf(a) > 0).Select(d => BoardJson(d, a))) });
        }

        public JObject DraftCards(Request r)
        {
            var a = Need(r);
            var d = DraftOf(a, r.IntField("draftid"));
            var received = d.SendOf(a) == null ? d.MovesOf(a).Last().Cards : new string[0];
            var keep = DarkDraftLogic.GetSelectCardsCount(received.Length).Match(n => n, () => 0);
            return Ok(new { cards = CardSet(received), roundnumber = d.State.GetRound(), numbertokeep = keep });
        }

        public JObject SaveDraftCards(Request r)
        {
            var a = Need(r);
            var d = DraftOf(a, r.IntField("draftid"));
            var keep = JObject.Parse(r.Field("cardstokeep")).Properties().Select(p => p.Name).ToArray();
            Pick(d, a, new DarkDraftMoveData(DarkDraftMoveType.send, keep), 0);
            return Ok();
        }
    }
}

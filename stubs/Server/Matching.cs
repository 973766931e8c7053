// Stand-in for the game's server: matchmaking queues and challenges, which start games and drafts.
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace GameServer
{
    public partial class World
    {
        private readonly List<QueueEntry> _queue = new List<QueueEntry>();
        private readonly List<Challenge> _challenges = new List<Challenge>();

        private static string GameTypeOf(Request r)
        {
            var mmdata = r.Field("mmdata");
            var type = string.IsNullOrWhiteSpace(mmdata) ? null : JObject.Parse(mmdata)["gametype"];
            if (type == null)
            {
                throw new ServerError("No game type in mmdata");
            }
            return type.Value<string>().ToLowerInvariant();
        }

        /// <summary>
        /// Waits in the queue of this game type and timing, or starts a match with the player
        /// already waiting there.
        /// </summary>
        public JObject JoinQueue(Request r, string timing)
        {
            var a = Need(r);
            var gameType = GameTypeOf(r);
            var slot = r.IntField("deckslotnumber");
            if (gameType != "darkdraft")
            {
                DeckFor(a, gameType, slot);
            }
            var waiting = _queue.FirstOrDefault(q => q.GameType == gameType && q.Timing == timing && q.Player != a);
            if (waiting == null)
            {
                var entry = new QueueEntry { Id = NewId(), Player = a, GameType = gameType, Timing = timing, DeckSlot = slot };
                _queue.Add(entry);
                return Ok(new { queueid = entry.Id });
            }
            _queue.Remove(waiting);
            var match = StartMatch(gameType, timing, "queue", waiting.Player, waiting.DeckSlot, a, slot);
            waiting.Player.Matched.Enqueue(match);
            a.Matched.Enqueue(match);
            Notify(waiting.Player, "Your " + (gameType == "darkdraft" ? "draft" : "game") + " against " + a.Name + " has started", MatchId(match));
            return Ok(new { match });
        }

        public JObject LeaveQueue(Request r)
        {
            var a = Need(r);
            _queue.RemoveAll(q => q.Id == r.IntField("queueid") && q.Player == a);
            return Ok();
        }

        public JObject StartChallenge(Request r)
        {
            var a = Need(r);
            var opponent = AccountNamed(r.Field("opponent"));
            if (opponent == null)
            {
                throw new ServerError("There is no player named " + r.Field("opponent"));
            }
            if (opponent == a)
            {
                throw new ServerError("You cannot challenge yourself");
            }
            var gameType = GameTypeOf(r);
            var slot = r.IntField("deckslotid");
            if (gameType != "darkdraft")
            {
                DeckFor(a, gameType, slot);
            }
            var challenge = new Challenge { Id = NewId(), Challenger = a, Opponent = opponent, GameType = gameType, ChallengerDeckSlot = slot };
            _challenges.Add(challenge);
            Notify(opponent, a.Name + " challenges you", new { challengeid = challenge.Id });
            return Ok(new { challengeid = challenge.Id });
        }

        private Challenge OpenChallengeFor(Account a, int id)
        {
            var challenge = _challenges.FirstOrDefault(c => c.Id == id && c.Opponent == a && c.Status == "Open");
            if (challenge == null)
            {
                throw new ServerError("No such challenge");
            }
            return challenge;
        }

        public JObject AcceptChallenge(Request r)
        {
            var a = Need(r);
            var challenge = OpenChallengeFor(a, r.IntField("challengeid"));
            var match = StartMatch(challenge.GameType, "async", "challenge", challenge.Challenger, challenge.ChallengerDeckSlot, a, r.IntField("deckslotid"));
            challenge.Status = "Accepted";
            Notify(challenge.Challenger, a.Name + " accepted your challenge", MatchId(match));
            return Ok(new { match });
        }

        public JObject RejectChallenge(Request r)
        {
            var challenge = OpenChallengeFor(Need(r), r.IntField("challengeid"));
            challenge.Status = "Rejected";
            Notify(challenge.Challenger, challenge.Opponent.Name + " declined your challenge", new { challengeid = challenge.Id });
            return Ok();
        }

        /// <summary>
        /// A dark draft match starts with its draft, the others with their game; the answer names
        /// which.
        /// </summary>
        private JObject StartMatch(string gameType, string timing, string source, Account p1, int p1Slot, Account p2, int p2Slot)
        {
            if (gameType == "darkdraft")
            {
                var draft = NewDraft(timing, p1, p2);
                return new JObject { ["draftid"] = draft.Id, ["gametype"] = gameType, ["timing"] = timing };
            }
            var game = NewGame(gameType, timing, source, p1, DeckFor(p1, gameType, p1Slot), p2, DeckFor(p2, gameType, p2Slot));
            return GameJson(game);
        }

        /// <summary>
        /// What a notification of a match names: its draft or its game.
        /// </summary>
        private static JObject MatchId(JObject match) =>
            match["draftid"] != null ? new JObject { ["draftid"] = match["draftid"] } : new JObject { ["gameid"] = match["gameid"] };
    }
}

// Stand-in for the game's server: what it keeps in memory, all of it lost when it stops.
using System;
using System.Collections.Generic;
using epicgameserver.Models;
using Newtonsoft.Json.Linq;

namespace GameServer
{
    public class Account
    {
        public int Id;
        public string Name;
        public string Password;
        public string Email;
        public bool IsDeveloper;
        // The Steam user linked to this account, if any.
        public string SteamUser;
        public string Avatar = "MurderousNecromancer";
        public string Playmat = "good1";
        public int Gems;
        public List<string> Purchases = new List<string>();
        public List<string> PushTokens = new List<string>();
        // Key: deck type ("constructed", "sealed") and slot.
        public Dictionary<(string type, int slot), DeckSlot> Decks = new Dictionary<(string, int), DeckSlot>();
        // Games and drafts made for this player from a queue, not yet picked up by games/check.
        public Queue<JObject> Matched = new Queue<JObject>();
    }

    public class DeckSlot
    {
        public string Type;
        public int Slot;
        public string Name;
        public string Cards;
    }

    public class Game
    {
        public int Id;
        public string Timing;   // "realtime" or "async"
        public string GameType; // "beginner", "constructed", "sealed", "random30", "darkdraft"
        public string Source;   // "queue", "challenge" or "draft"
        public Account P1;
        public Account P2;
        public string P1Deck;
        public string P2Deck;
        public int Seed;
        public string RowVersion;
        public int CurrentPlayerIdx;
        public int WinnerIdx;
        public string EndReason = string.Empty;
        public JObject ClientData;
        public float P1Seconds;
        public float P2Seconds;
        public DateTime LastUpdate = DateTime.UtcNow;
        public List<GameMoveRecord> Moves = new List<GameMoveRecord>();

        public bool Finished => WinnerIdx > 0;

        public int IndexOf(Account a) => a == P1 ? 1 : a == P2 ? 2 : 0;

        public Account Opponent(Account a) => a == P1 ? P2 : P1;
    }

    public class GameMoveRecord
    {
        public int MoveOrder;
        public int SenderIdx;
        public JToken MoveData;
    }

    public class Draft
    {
        public int Id;
        public string Timing;
        public Account P1;
        public Account P2;
        public DarkDraftGameState State;
        // Each player's moves in order: what they received and what they sent.
        public List<DarkDraftMoveData> P1Moves = new List<DarkDraftMoveData>();
        public List<DarkDraftMoveData> P2Moves = new List<DarkDraftMoveData>();
        // A player's pick of this round, until the other one has picked too.
        public DarkDraftMoveData P1Send;
        public DarkDraftMoveData P2Send;
        // The pass of this round (the cards not kept), as the board screens show it.
        public string[] P1Passed = new string[0];
        public string[] P2Passed = new string[0];
        public int RowVersion = 1;
        public DateTime RoundStarted = DateTime.UtcNow;
        public int GameId;
        public bool Ended;

        public int IndexOf(Account a) => a == P1 ? 1 : a == P2 ? 2 : 0;

        public Account Opponent(Account a) => a == P1 ? P2 : P1;

        public List<DarkDraftMoveData> MovesOf(Account a) => a == P1 ? P1Moves : P2Moves;

        public DarkDraftMoveData SendOf(Account a) => a == P1 ? P1Send : P2Send;

        public DarkDraftPlayer PlayerOf(Account a) => a == P1 ? State.Player1 : State.Player2;
    }

    public class QueueEntry
    {
        public int Id;
        public Account Player;
        public string GameType;
        public string Timing;
        public int DeckSlot;
    }

    public class Challenge
    {
        public int Id;
        public Account Challenger;
        public Account Opponent;
        public string GameType;
        public int ChallengerDeckSlot;
        public string Status = "Open";
    }
}

/*
 * One player's identity, health, turn counters and gold, kept as a value that the methods never
 * change in place. Each Set, Add and Pay method returns a new player built by the private copy
 * constructor. IsAi and IsFirst are the exceptions, because they have public setters. Gold is
 * split into a general pool and four alignment pools chosen by string, and card payments use a
 * matching alignment pool before the general one. Several setters return the same instance when
 * the value is unchanged, which lets GameState.WithPlayer skip a new state by comparing
 * references.
 */
using System.Linq;
using System.Reflection;

namespace EpicServerCore
{
    [System.Reflection.Obfuscation
    (
        ApplyToMembers = true,
        Exclude = false
    )]
    [System.Serializable]
    public class GamePlayer
    {
        private readonly int _playerId;
        private string _avatar;
        private string _playmat;
        private readonly string _name;

        private int _health;
        private readonly int _netId;
        private readonly DeckOptions _deckOptions;

        /// <summary>
        /// A new player starts at turn 0 with no cards played and 1 general gold. The alignment
        /// pools start at 0, and health defaults to 30.
        /// </summary>
        public GamePlayer(int playerId, string name, string avatar, string playmat, DeckOptions deck = null, int health = 30, int netId = 0)
        {
            _playerId = playerId;
            _name = name;
            _avatar = avatar;
            _playmat = playmat;
            _health = health;
            _deckOptions = deck;
            _netId = netId;

            TurnNumber = 0;
            CardsPlayed = 0;
            Gold = 1;
        }
        /// <summary>
        /// This chains to the public constructor for identity, deck and health, then overwrites the
        /// counters that constructor reset. A new counter property must be copied here, or every
        /// Set or Add call will drop it. The deck options object is shared by reference, not
        /// copied.
        /// </summary>
        private GamePlayer(GamePlayer src) : this(src.PlayerId, src.Name, src.Avatar, src.Playmat, src._deckOptions, src.Health, src.NetId)
        {
            TurnNumber = src.TurnNumber;
            PassType = src.PassType;
            CardsPlayed = src.CardsPlayed;
            Gold = src.Gold;
            WildGold = src.WildGold;
            EvilGold = src.EvilGold;
            GoodGold = src.GoodGold;
            SageGold = src.SageGold;
            TotalOffense = src.TotalOffense;
            TotalBreakthrough = src.TotalBreakthrough;
            IsAi = src.IsAi;
            IsFirst = src.IsFirst;
        }

        public int PlayerId => _playerId;
        public string Avatar => _avatar;
        public string Playmat => _playmat;
        public string Name => _name;
        public int Health => _health;

        public int NetId => _netId;

        public DeckOptions DeckOptions => _deckOptions;

        public PassEnum PassType { get; private set; }
        public int TurnNumber { get; private set; }
        public int CardsPlayed { get; private set; }
        public int Gold { get; private set; }
        public int WildGold { get; private set; }
        public int EvilGold { get; private set; }
        public int SageGold { get; private set; }
        public int GoodGold { get; private set; }
        public int TotalOffense { get; private set; }
        public int TotalBreakthrough { get; private set; }
        /// <summary>
        /// These have public setters, and GameState copies share the Players list. Assigning one of
        /// them on an instance therefore changes it in every snapshot that holds that instance.
        /// </summary>
        public bool IsAi { get; set;  }
        public bool IsFirst { get; set; }

        public GamePlayer SetTurnNumber(int playerTurnNumber)
        {
            // Returning this when the value is unchanged keeps the same reference, so
            // GameState.WithPlayer returns its own state.
            if (playerTurnNumber == TurnNumber) return this;
            return new GamePlayer(this)
            {
                TurnNumber = playerTurnNumber
            };
        }
        public GamePlayer SetPassType(PassEnum value)
        {
            if (value == PassType) return this;
            return new GamePlayer(this)
            {
                PassType = value
            };
        }
        /// <summary>
        /// Unlike the counter setters, this always builds a new instance, even for the same value.
        /// </summary>
        public GamePlayer SetAvatar(string avatar)
        {
            return new GamePlayer(this)
            {
                _avatar = avatar
            };
        }
        public GamePlayer SetPlaymat(string playman)
        {
            return new GamePlayer(this)
            {
                _playmat = playman
            };
        }
        public GamePlayer SetCardPlayed(int cardsPlayedCount)
        {
            if (cardsPlayedCount == CardsPlayed) return this;
            return new GamePlayer(this)
            {
                CardsPlayed = cardsPlayedCount
            };
        }

        /// <summary>
        /// The alignment picks the pool: "Evil", "Sage", "Good" or "Wild". Any other string,
        /// including the default empty one, sets general Gold. For example, SetGold(3, "Wild") on a
        /// player whose WildGold is already 3 returns this.
        /// </summary>
        public GamePlayer SetGold(int goldValue, string alignment = "")
        {
            if (goldValue == GetGold(alignment)) return this;
            switch (alignment)
            {
                case "Evil":
                    return new GamePlayer(this)
                    {
                        EvilGold = goldValue
                    };
                case "Sage":
                    return new GamePlayer(this)
                    {
                        SageGold = goldValue
                    };
                case "Good":
                    return new GamePlayer(this)
                    {
                        GoodGold = goldValue
                    };
                case "Wild":
                    return new GamePlayer(this)
                    {
                        WildGold = goldValue
                    };
                default:
                    return new GamePlayer(this)
                    {
                        Gold = goldValue
                    };
            }
        }
        /// <summary>
        /// Uses the same mapping as SetGold, so the unchanged check reads the pool that would be
        /// written.
        /// </summary>
        private int GetGold(string alignment)
        {
            switch (alignment)
            {
                case "Evil":
                    return EvilGold;
                case "Sage":
                    return SageGold;
                case "Good":
                    return GoodGold;
                case "Wild":
                    return WildGold;
                default:
                    return Gold;
            }
        }
        /// <summary>
        /// Alignment pools are checked in the order Evil, Good, Sage, Wild. A card with any
        /// matching pool above 0 is payable. Otherwise a power needs general gold, and a card with
        /// GoldCost below 1 is always payable. Example: a Good card with GoodGold 0, Gold 0 and
        /// GoldCost 2 returns false.
        /// </summary>
        public bool CanPay(GameCard card, GameState state, bool isPower = false)
        {
            if (card.Is(state, "Evil") && EvilGold > 0) return true;
            if (card.Is(state, "Good") && GoodGold > 0) return true;
            if (card.Is(state, "Sage") && SageGold > 0) return true;
            if (card.Is(state, "Wild") && WildGold > 0) return true;
            if (isPower) return Gold > 0;
            return card.GoldCost < 1 || Gold > 0;
        }
        /// <summary>
        /// Follows CanPay's order: it takes one from the first matching alignment pool that has
        /// gold, and otherwise one from general Gold. It does not call CanPay, and it always spends
        /// exactly one, whatever the GoldCost.
        /// </summary>
        public GamePlayer PayGold(GameCard card, GameState state)
        {
            if (card.Is(state, "Evil") && EvilGold > 0) return new GamePlayer(this)
            {
                EvilGold = EvilGold - 1
            };
            if (card.Is(state, "Good") && GoodGold > 0) return new GamePlayer(this)
            {
                GoodGold = GoodGold - 1
            };
            if (card.Is(state, "Sage") && SageGold > 0) return new GamePlayer(this)
            {
                SageGold = SageGold - 1
            };
            if (card.Is(state, "Wild") && WildGold > 0) return new GamePlayer(this)
            {
                WildGold = WildGold - 1
            };
            return new GamePlayer(this)
            {
                Gold = Gold - 1
            };
        }

        /// <summary>
        /// There is no unchanged check here, so a new instance is always returned. A negative value
        /// subtracts.
        /// </summary>
        public GamePlayer AddGold(int value, string alignment = "")
        {
            switch (alignment)
            {
                case "Evil":
                    return new GamePlayer(this)
                    {
                        EvilGold = EvilGold + value
                    };
                case "Sage":
                    return new GamePlayer(this)
                    {
                        SageGold = SageGold + value
                    };
                case "Good":
                    return new GamePlayer(this)
                    {
                        GoodGold = GoodGold + value
                    };
                case "Wild":
                    return new GamePlayer(this)
                    {
                        WildGold = WildGold + value
                    };
                default:
                    return new GamePlayer(this)
                    {
                        Gold = Gold + value
                    };
            }
        }
        /// <summary>
        /// Health is not clamped, so a negative value can take it to 0 or below.
        /// </summary>
        public GamePlayer AddHealth(int value)
        {
            return new GamePlayer(this)
            {
                _health = Health + value
            };
        }

        /// <summary>
        /// True when the player property map holds at least one entry with this name for this
        /// player's id.
        /// </summary>
        public bool Is(GameState state, string property)
        {
            return state.PlayerProperties.AllProperties(PlayerId, property).Any();
        }

        public override string ToString()
        {
            return string.Format("[id:{0} Name:{1}]", PlayerId, Name);
        }
    }
}

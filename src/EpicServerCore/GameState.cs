/*
 * One snapshot of a whole game, used as a persistent value. Each mutation method returns a new
 * GameState from the copy constructor and replaces only the changed fields, so callers must keep
 * the returned state. The immutable lists and maps are shared by reference between snapshots. The
 * class keeps players, cards, card and player properties, buffs, counters, effect contexts, the
 * pending effect queue, damage assignments and attackers. It also keeps turn data: current and
 * initiative player, phase, and the winner. Card queries filter by each card's controller as
 * evaluated against this state.
 */
using System;
using System.Collections.Immutable;
using System.Linq;
using com.belvaro;

namespace EpicServerCore
{
    [System.Reflection.Obfuscation(ApplyToMembers = true, Exclude = false)]
    [Serializable]
    public class GameState
    {
        /// <summary>
        /// Shared by reference between copies. WithPlayer swaps in a new list instead of changing
        /// this one.
        /// </summary>
        public ImmutableList<GamePlayer> Players;
        private GamePhase _gamePhase = new MainPhase();
        private GamePhaseEnum _lastGamePhase;
        private bool _resolvingTriggers;
        private bool _isAttacking;
        private int _currentPlayerId;
        private int _initiativePlayerId;
        private bool _actionTaken;
        private bool _cardContinuousNeedUpdate;
        private bool _playerContinuousNeedUpdate;
        private bool _hasContinuousInGame;
        private int _nextEffectId;
        private EffectQueueEnum _resolvingQueue;
        private int _nextCardId;
        private readonly QualeniaRandom _random;
        private int _resolvingPlayerId;
        /// <summary>
        /// -1 means no winner yet, and GameEnded tests exactly this.
        /// </summary>
        private int _winnerId = -1;
        private EndGameReason _endGameReason;

        private ImmutableList<DamageAssignment> _damageAssignments = ImmutableList<DamageAssignment>.Empty;
        private ImmutableList<EffectInfo> _effectsQueue = ImmutableList<EffectInfo>.Empty;

        private readonly GameConfig _gameConfig;
        private ImmutableList<EffectInput> _inputs;
        private CardsMap _cards;
        private ImmutableList<EffectContext> _effects;
        private CardPropertyMap _cardProperties;
        private CardPropertyMap _playerProperties;
        private BuffMap _cardBuffs;

        private ImmutableList<HealLogData> _righteousHealData;
        private CountersMap _counters;

        private ImmutableList<int> _attackers;

        /// <summary>
        /// Makes its own generator from random.Seed instead of keeping the passed object.
        /// </summary>
        public GameState(QualeniaRandom random, GameConfig gameConfig)
        {
            Players = ImmutableList<GamePlayer>.Empty;
            _damageAssignments = ImmutableList<DamageAssignment>.Empty;
            _effectsQueue = ImmutableList<EffectInfo>.Empty;
            _random = new QualeniaRandom(random.Seed);
            _gameConfig = gameConfig;
            _cards = CardsMap.Empty;
            _effects = ImmutableList<EffectContext>.Empty;
            _cardProperties = CardPropertyMap.Empty;
            _playerProperties = CardPropertyMap.Empty;
            _cardBuffs = BuffMap.Empty;
            _righteousHealData = ImmutableList<HealLogData>.Empty;
            _counters = CountersMap.Empty;
            _attackers = ImmutableList<int>.Empty;
            _inputs = ImmutableList<EffectInput>.Empty;
        }
        /// <summary>
        /// Chains to the constructor above, which resets every collection and builds a generator
        /// from state.Random.Seed, then copies each field back. A field added to the class must
        /// also be copied here, or every mutation silently resets it to its initial value.
        /// </summary>
        public GameState(GameState state) : this(state.Random, state._gameConfig)
        {
            Players = state.Players;
            _damageAssignments = state._damageAssignments;
            _effectsQueue = state._effectsQueue;
            _currentPlayerId = state._currentPlayerId;
            _initiativePlayerId = state._initiativePlayerId;
            _gamePhase = state._gamePhase;
            _lastGamePhase = state._lastGamePhase;
            _resolvingTriggers = state._resolvingTriggers;
            _resolvingPlayerId = state._resolvingPlayerId;
            _winnerId = state._winnerId;
            _actionTaken = state.ActionTaken;
            _cardContinuousNeedUpdate = state._cardContinuousNeedUpdate;
            _playerContinuousNeedUpdate = state._playerContinuousNeedUpdate;
            _hasContinuousInGame = state._hasContinuousInGame;
            _nextEffectId = state._nextEffectId;
            _nextCardId = state._nextCardId;
            _isAttacking = state._isAttacking;
            _endGameReason = state._endGameReason;
            _resolvingQueue = state._resolvingQueue;
            _gameConfig = state._gameConfig;
            _cards = state._cards;
            _effects = state._effects;
            _cardProperties = state._cardProperties;
            _playerProperties = state._playerProperties;
            _cardBuffs = state._cardBuffs;
            _righteousHealData = state._righteousHealData;
            _counters = state._counters;
            _attackers = state._attackers;
            _inputs = state._inputs;
        }

        public QualeniaRandom Random => _random;
        [Newtonsoft.Json.JsonIgnore]
        public GameConfig Config => _gameConfig;
        [Newtonsoft.Json.JsonIgnore]
        public GamePlayer CurrentPlayer => GetPlayer(_currentPlayerId);

        [Newtonsoft.Json.JsonIgnore]
        public int CurrentPlayerId => _currentPlayerId;
        /// <summary>
        /// Goes through OtherPlayer, so it needs two players and a current id held by one of them.
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        public int NextPlayerId => OtherPlayer(_currentPlayerId).PlayerId;
        [Newtonsoft.Json.JsonIgnore]
        public GamePlayer NextPlayer => OtherPlayer(_currentPlayerId);
        [Newtonsoft.Json.JsonIgnore]
        public GamePlayer InitiativePlayer => GetPlayer(_initiativePlayerId);
        [Newtonsoft.Json.JsonIgnore]
        public GamePlayer ActingPlayer => ResolvingTriggers ? GetPlayer(_resolvingPlayerId) : GetPlayer(_initiativePlayerId);
        public bool GameEnded => _winnerId != -1;
        public GamePhase Phase => _gamePhase;
        public GamePhaseEnum LastGamePhase => _lastGamePhase;
        /// <summary>
        /// Derived from the queue contents, so clearing the queue through SetResolvingTriggers
        /// makes this false.
        /// </summary>
        public bool ResolvingTriggers => _effectsQueue.Any();
        public bool ActionTaken => _actionTaken;
        public bool CardContinuousNeedUpdate => _cardContinuousNeedUpdate;
        public bool PlayerContinuousNeedUpdate => _playerContinuousNeedUpdate;
        public bool HasContinuousInGame => _hasContinuousInGame;

        [Newtonsoft.Json.JsonIgnore]
        public System.Collections.Generic.List<Power> AllPowers { get { return AllCards.SelectMany(c => c.Powers).ToList(); } }
        [Newtonsoft.Json.JsonIgnore]
        public System.Collections.Generic.IEnumerable<GameCard> AllCards => _cards.AllCards;
        [Newtonsoft.Json.JsonIgnore]
        public CardPropertyMap CardProperties => _cardProperties;
        [Newtonsoft.Json.JsonIgnore]
        public CardPropertyMap PlayerProperties => _playerProperties;
        [Newtonsoft.Json.JsonIgnore]
        public BuffMap CardBuffs => _cardBuffs;

        public bool IsAttacking => _isAttacking;
        public int ResolvingPlayerId => _resolvingPlayerId;
        public EffectQueueEnum ResolvingQueue => _resolvingQueue;
        /// <summary>
        /// These four properties return new List copies, so callers editing them leave the state
        /// unchanged.
        /// </summary>
        public System.Collections.Generic.List<EffectInfo> EffectsQueue => _effectsQueue.ToList();
        public System.Collections.Generic.List<EffectContext> Effects => _effects.ToList();
        public System.Collections.Generic.List<DamageAssignment> DamageAssignments => _damageAssignments.ToList();
        public System.Collections.Generic.List<HealLogData> HealData => _righteousHealData.ToList();
        public bool HasAttackers => _attackers.Any();
        public CountersMap Counters => _counters;
        public EndGameReason EndGameReason => _endGameReason;

        public int WinnerId => _winnerId;
        public GamePlayer GetPlayer(int playerId)
        {
            return Players.FirstOrDefault(p => p.PlayerId == playerId);
        }
        public T GetCard<T>(int id) where T : GameCard
        {
            // The cast throws when the stored card is not a T.
            return (T)_cards.GetCard(id);
        }

        // STATE MUTATION METHODS -------------------------------------------------------------------
        public GameState AddRighteousRestore(HealLogData value)
        {
            return new GameState(this)
            {
                _righteousHealData = _righteousHealData.Add(value)
            };
        }
        public GameState ClearRighteousRestore(int playerId)
        {
            // Keeps the other players' entries in their original order.
            return new GameState(this)
            {
                _righteousHealData = ImmutableList<HealLogData>.Empty.AddRange(_righteousHealData.Where(l => l.PlayerId != playerId))
            };
        }
        /// <summary>
        /// These flag setters always build a new state, even when the value is the same.
        /// </summary>
        public GameState SetCardContinuousNeedUpdate(bool changed)
        {
            return new GameState(this)
            {
                _cardContinuousNeedUpdate = changed
            };
        }
        public GameState SetPlayerContinuousNeedUpdate(bool changed)
        {
            return new GameState(this)
            {
                _playerContinuousNeedUpdate = changed
            };
        }
        public GameState SetHasContinuous(bool has)
        {
            return new GameState(this)
            {
                _hasContinuousInGame = has
            };
        }

        /// <summary>
        /// The function gets the current map and returns the replacement. The same pattern applies
        /// to properties, counters and effects below.
        /// </summary>
        public GameState WithCardBuffs(System.Func<BuffMap, BuffMap> func)
        {
            var newValue = func(_cardBuffs);
            return new GameState(this)
            {
                _cardBuffs = newValue
            };
        }
        public GameState WithCardProperties(Func<CardPropertyMap, CardPropertyMap> func)
        {
            return new GameState(this)
            {
                _cardProperties = func(_cardProperties)
            };
        }
        public GameState WithPlayerProperties(Func<CardPropertyMap, CardPropertyMap> func)
        {
            return new GameState(this)
            {
                _playerProperties = func(_playerProperties)
            };
        }
        public GameState WithCounters(Func<CountersMap, CountersMap> func)
        {
            return new GameState(this)
            {
                _counters = func(_counters)
            };
        }
        public GameState WithEffects(Func<ImmutableList<EffectContext>, ImmutableList<EffectContext>> func)
        {
            return new GameState(this)
            {
                _effects = func(_effects)
            };
        }
        /// <summary>
        /// Hands out the current counter through id and returns a state whose counter is one
        /// higher. Example: counter 5 gives id 5, and the returned state would give 6. Calling it
        /// twice on the same old state gives the same id twice.
        /// </summary>
        public GameState NextEffectId(out int id)
        {
            id = _nextEffectId;
            return new GameState(this)
            {
                _nextEffectId = _nextEffectId + 1
            };
        }
        public GameState NextCardId(out int id)
        {
            id = _nextCardId;
            return new GameState(this)
            {
                _nextCardId = _nextCardId + 1
            };
        }
        public GameState WithPlayer(GamePlayer player)
        {
            // An empty list is appended to directly, without searching.
            if (!Players.Any()) return new GameState(this)
            {
                Players = Players.Add(player)
            };
            var index = Players.FindIndex(x => x.PlayerId == player.PlayerId);

            // No changes
            if (index >= 0 && player == Players[index]) return this;

            return new GameState(this)
            {
                Players = index < 0 ? Players.Add(player) : Players.SetItem(index, player)
            };
        }
        public GameState AddDamageAssignments(System.Collections.Generic.List<DamageAssignment> assignments)
        {
            return new GameState(this)
            {
                _damageAssignments = _damageAssignments.AddRange(assignments)
            };
        }
        public GameState ClearDamageAssignments()
        {
            return new GameState(this)
            {
                _damageAssignments = ImmutableList<DamageAssignment>.Empty
            };
        }

        /// <summary>
        /// Replaces any remaining attackers rather than appending to them.
        /// </summary>
        public GameState AddAttackers(System.Collections.Generic.IEnumerable<int> attackers)
        {
            return new GameState(this)
            {
                _attackers = ImmutableList<int>.Empty.AddRange(attackers)
            };
        }
        /// <summary>
        /// First throws on an empty list, so check HasAttackers beforehand. Remove takes out the
        /// first occurrence of that id, which is the head.
        /// </summary>
        public GameState NextAttacker(out int attacker)
        {
            attacker = _attackers.First();
            return new GameState(this)
            {
                _attackers = _attackers.Remove(attacker)
            };
        }
        public GameState ClearAttackers()
        {
            return new GameState(this)
            {
                _attackers = ImmutableList<int>.Empty
            };
        }

        public GameState SetCurrentPlayer(int playerId)
        {
            if (playerId == _currentPlayerId) return this;

            return new GameState(this)
            {
                _currentPlayerId = playerId
            };
        }
        public GameState SetInitiativePlayer(int playerId)
        {
            if (playerId == _initiativePlayerId) return this;

            return new GameState(this)
            {
                _initiativePlayerId = playerId
            };
        }

        public GameState SetPhase(GamePhase phase)
        {
            // Phases are compared by Name, so a different object with the same name is ignored.
            // _lastGamePhase records the previous name only on a real change.
            if (phase.Name == _gamePhase.Name) return this;
            return new GameState(this)
            {
                _gamePhase = phase,
                _lastGamePhase = _gamePhase.Name
            };
        }

        /// <summary>
        /// All four queue fields are reset together. With the defaults, the queue is emptied, the
        /// resolving player becomes -1 and ResolvingTriggers turns false. Each given effect is
        /// passed through EffectInfo.GetInstance before it is stored.
        /// </summary>
        public GameState SetResolvingTriggers(bool isResolvingTriggers, EffectQueueEnum queue = EffectQueueEnum.Normal, int playerId = -1, System.Collections.Generic.List<EffectInfo> effects = null)
        {
            return new GameState(this)
            {
                _resolvingTriggers = isResolvingTriggers,
                _resolvingPlayerId = playerId,
                _effectsQueue = effects == null ? ImmutableList<EffectInfo>.Empty : ImmutableList<EffectInfo>.Empty.AddRange(effects.Select(EffectInfo.GetInstance)),
                _resolvingQueue = queue,
            };
        }

        public GameState SetAttacking(bool attacking)
        {
            if (attacking == _isAttacking) return this;
            return new GameState(this)
            {
                _isAttacking = attacking
            };
        }
        /// <summary>
        /// A winner id of -1 leaves GameEnded false.
        /// </summary>
        public GameState EndGame(int winnerPlayerId, EndGameReason reason)
        {
            return new GameState(this)
            {
                _winnerId = winnerPlayerId,
                _endGameReason = reason,
            };
        }
        /// <summary>
        /// Filters by controller as computed against this state, not by owner.
        /// </summary>
        public System.Collections.Generic.IEnumerable<GameCard> GetCards(CardLocation loc, int playerId)
        {
            return _cards
                .GetLocation(loc)
                .Where(c => c.ControllerId(this) == playerId);
        }
        public System.Collections.Generic.IEnumerable<GameCard> GetCards(CardLocation loc)
        {
            return _cards
                .GetLocation(loc);
        }
        public System.Collections.Generic.IEnumerable<GameCard> GetCards(Func<GameCard, bool> predicate)
        {
            return _cards
                .AllCards
                .Where(predicate);
        }

        public int CountCards(CardLocation loc, int playerId)
        {
            return GetCards(loc, playerId)
                .Count();
        }
        public System.Collections.Generic.IEnumerable<Champion> GetCombatants(int playerId)
        {
            // The Champion cast runs lazily, so a combatant that is not a Champion throws only
            // when enumerated.
            return _cards
                .GetLocation(CardLocation.InPlay)
                .Where(c => c.ControllerId(this) == playerId && c.IsCombatant(this))
                .Cast<Champion>();
        }

        public GameState WithCards(Func<GameCard, GameCard> apply)
        {
            // A predicate that is always true hands every card to apply.
            return WithCards(apply, t => true);
        }
        /// <summary>
        /// This builds the new cards in a local map before copying, so the source snapshot keeps
        /// its own cards.
        /// </summary>
        public GameState WithCards(Func<GameCard, GameCard> apply, Func<GameCard, bool> predicate)
        {
            var cards = _cards;
            // Iterates the original map's cards while each Replace works on the map built so far,
            // passing the card id with apply and predicate.
            foreach (var card in _cards.AllCards)
            {
                cards = cards.Replace(card.Id, apply, predicate);
            }
            return new GameState(this)
            {
                _cards = cards
            };
        }

        public GameState RemoveCard(GameCard card)
        {
            return new GameState(this)
            {
                _cards = _cards.Remove(card.Id)
            };
        }

        public GameState SetActionTaken(bool taken)
        {
            if (taken == _actionTaken) return this;
            return new GameState(this)
            {
                _actionTaken = taken
            };
        }

        /// <summary>
        /// With bottom set, the card goes to the start of the map's order. Otherwise it goes to the
        /// end.
        /// </summary>
        public GameState AddCard(GameCard card, bool bottom = false)
        {
            return new GameState(this)
            {
                _cards = bottom ? _cards.Prepend(card) : _cards.Add(card)
            };
        }
        public GameState SetCard(GameCard card)
        {
            // Removing and re-adding moves the card to the end of the order, as AddCard without
            // bottom does, instead of keeping its old position.
            var existing = GetCard<GameCard>(card.Id);
            return RemoveCard(existing)
                .AddCard(card);
        }
        public GameState AddCards(System.Collections.Generic.IEnumerable<GameCard> cards)
        {
            var result = this;

            // Each card is added in sequence, so the last one in the input ends up last in the
            // order.
            foreach (var card in cards)
            {
                result = result.AddCard(card);
            }
            return result;
        }

        // HELPERS ---------------------------------------------------------------------------------------
        public GamePlayer OtherPlayer(int playerId)
        {
            // Assumes exactly two players in slots 0 and 1. An id held by neither throws
            // ArgumentException, and a list with fewer than two players fails on the index.
            if (Players[0].PlayerId == playerId) return Players[1];
            if (Players[1].PlayerId == playerId) return Players[0];
            throw new ArgumentException(playerId.ToString());
        }
        public override string ToString()
        {
            return string.Join(",", Players.Select(x => x.ToString()).ToArray());
        }

        public EffectContext GetEffectContext(int contextId)
        {
            // Null when no effect context has this id.
            return _effects.FirstOrDefault(e => e.Id == contextId);
        }

        public PlayerData GetPlayerData(int playerId, bool full = false)
        {
            // An unknown id gives a null player, and the reads below then throw.
            var player = GetPlayer(playerId);

            // DeckCount counts by owner, while the piles below are filtered by controller.
            var data = new PlayerData
            {
                Id = playerId,
                Name = player.Name,
                Avatar = player.Avatar,
                Playmat = player.Playmat,
                Health = player.Health,
                TotalOffense = player.TotalOffense,
                TotalBreakthrough = player.TotalBreakthrough,
                DeckCount = _cards.AllCards.Count(c => c.OwnerId == playerId && c.Location == CardLocation.Deck),
                Gold = player.Gold,
                EvilGold = player.EvilGold,
                GoodGold = player.GoodGold,
                SageGold = player.SageGold,
                WildGold = player.WildGold,
                Properties = PlayerProperties.AllProperties(playerId).Select(p => p.Name).ToArray(),
                PropertiesData = PlayerProperties.AllProperties(playerId).Select(p => new PropertyData(p)).ToArray()
            };
            // Discard, hand, in-play and cast card details are included only when full is true.
            if (full)
            {
                data.DiscardPile = _cards.AllCards
                    .Where(c => c.ControllerId(this) == playerId && c.Location == CardLocation.Discard)
                    .Select(c => c.CardData(this)).ToArray();
                data.Hand = _cards.AllCards
                    .Where(c => c.ControllerId(this) == playerId && c.Location == CardLocation.Hand)
                    .Select(c => c.CardData(this)).ToArray();
                data.InPlay = _cards.AllCards
                    .Where(c => c.ControllerId(this) == playerId && c.Location == CardLocation.InPlay)
                    .Select(c => c.CardData(this)).ToArray();
                data.SpellCast = _cards.AllCards
                    .Where(c => c.ControllerId(this) == playerId && c.Location == CardLocation.SpellCast)
                    .Select(c => c.CardData(this)).ToArray();
            }

            return data;
        }
    }
}

/*
 * Defines the base card record. Cards are treated as values: each setter returns a new instance
 * built by the subclass's GetNewInstance, or the same card when nothing changes. Facts that change
 * during play, such as properties, buffs and counters, are read from the GameState passed in.
 * Buffs and counters are applied in order to produce the card's effective values, for example its
 * controller. The class also builds the CardData view sent to clients and decides power
 * availability, blocking and faction triggers from state properties.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using Qualenia.Xml;
using QualeniaCore;
using Qualenia.Object;

namespace EpicServerCore
{
    /// <summary>
    /// Cards compare equal when their Id and Name match. GetHashCode returns the same value for
    /// every card.
    /// </summary>
    [Serializable]
    [System.Reflection.Obfuscation(ApplyToMembers = true, Exclude = false)]

    public abstract class GameCard : IEquatable<GameCard>
    {
        public int Id;

        [FromXml(PropertyName = "Name")]
        public string Name;

        [FromXml(PropertyName = "GoldCost")]
        public int GoldCost;

        [FromXml(PropertyName = "CanCancel")]
        public bool CanCancel = true;

        [JsonIgnore]
        public ImmutableList<CardEval> Evals;
        /// <summary>
        /// Read only through ControllerId, which takes the value from the buffed copy so that buffs
        /// can change who controls the card.
        /// </summary>
        private int controllerId;

        private string[] FACTIONS = { "Evil", "Good", "Sage", "Wild" };

        public GameCard()
        {
            Id = -1;
            Abilities = ImmutableList<Ability>.Empty;
            Evals = ImmutableList<CardEval>.Empty;
        }

        public GameCard(string name, int goldCost = 0, int cardid = -1)
        {
            Id = cardid;
            Name = name;
            GoldCost = goldCost;

            StringId = StringUtils.NameToStringId(Name);

            Abilities = ImmutableList<Ability>.Empty;
            Evals = ImmutableList<CardEval>.Empty;
        }

        /// <summary>
        /// The copy constructor does not copy the cached powers and effects lists, so each new
        /// instance rebuilds them on first use.
        /// </summary>
        public GameCard(GameCard src) : this(src.Name, src.GoldCost, src.Id)
        {
            CanCancel = src.CanCancel;
            Abilities = ImmutableList<Ability>.Empty.AddRange(src.Abilities);
            Evals = ImmutableList<CardEval>.Empty.AddRange(src.Evals);
            Location = src.Location;
            OwnerId = src.OwnerId;
            controllerId = src.controllerId;
        }


        public string StringId { get; set; }

        [JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
        public CardLocation Location { get; private set; }

        /// <summary>
        /// A faction counts when the state holds any property with that faction's name for this
        /// card, whatever its lifetime.
        /// </summary>
        public IEnumerable<string> Factions(GameState state) => FACTIONS.Where((f) => state.CardProperties.AllProperties(Id, f).Any());

        public int OwnerId { get; private set; }

        public int ControllerId(GameState state)
        {
            var buffedCard = GetBuffedCard<GameCard>(state);
            return buffedCard.controllerId;
        }

        public ImmutableList<Ability> Abilities { get; private set; }

        protected abstract GameCard GetNewInstance();

        public bool VisibleToOpponent => Location == CardLocation.InPlay || Location == CardLocation.Discard;

        /// <summary>
        /// The base version always reports CardType.Event. Damage buffs are left out of
        /// PropertiesData.
        /// </summary>
        public virtual CardData CardData(GameState state) => new CardData
        {
            Id = Id,
            StringId = StringId,
            Name = Name,
            GoldCost = GoldCost,
            VisibleToOpponent = VisibleToOpponent,
            OwnerId = OwnerId,
            ControllerId = ControllerId(state),
            Type = CardType.Event,
            Properties =
                       state.CardProperties.AllPropertyNames(Id).ToArray(),
            PropertiesData =
                state.CardProperties.AllProperties(Id).Select(p => new PropertyData(p))
                    .Concat(state.CardBuffs.AllBuffs(Id, b => !(b is DamageBuff))
                        .Select(b => new PropertyData(b))).ToArray(),
            Location = Location,
            CombatValue = new BreakCombatTargetEvaluator().Evaluate(new EffectTarget(Id, TargetType.Card), state, false)
        };

        /// <summary>
        /// Card buffs are applied first, then buffs from counters, each to the result of the one
        /// before. The cast returns null if the final card is not a T.
        /// </summary>
        protected T GetBuffedCard<T>(GameState state) where T : GameCard
        {
            GameCard buffedCard = this;
            var buffs = state.CardBuffs.AllBuffs(Id).Concat(state.Counters.AllCounters(Id).SelectMany(c => c.Buffs));

            foreach (BuffBase buff in buffs)
            {
                buffedCard = buff.Apply(buffedCard);
            }
            return buffedCard as T;
        }

        /// <summary>
        /// Location has a private setter, so only these copy-producing calls change it. Callers
        /// must keep the returned card.
        /// </summary>
        public GameCard SetLocation(CardLocation newLocation)
        {
            if (newLocation == Location)
            {
                return this;
            }

            var card = GetNewInstance();
            card.Location = newLocation;
            return card;
        }

        public GameCard SetOwner(int playerId)
        {
            if (OwnerId == playerId)
            {
                return this;
            }

            var card = GetNewInstance();
            card.OwnerId = playerId;
            return card;
        }
        public GameCard SetController(int playerId)
        {
            if (controllerId == playerId)
            {
                return this;
            }

            var card = GetNewInstance();
            card.controllerId = playerId;
            return card;
        }

        public GameCard AddEval(CardEval eval)
        {
            var card = GetNewInstance();
            card.Evals = Evals.Add(eval);
            return card;
        }

        public GameCard AddAbility(Ability ability)
        {
            var card = GetNewInstance();
            card.Abilities = Abilities.Add(ability);
            return card;
        }

        /// <summary>
        /// A power is available when all its conditions are met and all its costs are payable. It
        /// must also be live where the card sits: discard-only powers work only in the discard
        /// pile, and others only in play.
        /// </summary>
        public List<Power> GetAvailablePowers(GameState state)
        {
            return Abilities.OfType<Power>()
                .Where(a => a.Conditions.All(c => c.IsMet(this, state))
                    && a.Costs.All(c => c.IsPayable(this, state))
                    && (Location == CardLocation.Discard && a.ActiveInDiscardOnly
                        || Location == CardLocation.InPlay && !a.ActiveInDiscardOnly)).ToList();
        }

        public bool Is(GameState state, string property)
        {
            return state.CardProperties.AllProperties(Id, property).Any(IsPropertyActive);
        }

        /// <summary>
        /// InPlay-lifetime properties count only while the card is in play. Any other lifetime
        /// value throws.
        /// </summary>
        private bool IsPropertyActive(CardProperty prop)
        {
            switch (prop.LifeTime)
            {
                case PropertyLifeTime.Everywhere:
                    return true;
                case PropertyLifeTime.InPlay:
                    return Location == CardLocation.InPlay;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        public bool Is(GameState state, IEnumerable<string> properties)
        {
            return properties.Any(p => Is(state, p));
        }

        /// <summary>
        /// Unblockable cards can never be blocked. Airborne cards can be blocked only by Airborne
        /// blockers. Every other card can be blocked by any card.
        /// </summary>
        public bool CanBeBlockedBy(GameState state, GameCard c)
        {
            if (Is(state, "Unblockable"))
            {
                return false;
            }

            if (Is(state, "Airborne"))
            {
                return c.Is(state, "Airborne");
            }
            return true;
        }

        public bool IsCombatant(GameState state) => Is(state, new[] { "Attacker", "Blocker" });

        /// <summary>
        /// Computed once from Abilities and cached, so abilities added later through AddAbility
        /// show up only on the new instance it returns.
        /// </summary>
        public virtual List<Power> Powers => powers ?? (powers = Abilities.FindAllInstances<Power>());

        public virtual List<Effect> Effects => effects ?? (effects = Abilities.FindAllInstances<Effect>());

        public List<TriggerTime> GetAllyTriggers(GameState state)
        {
            var triggerTimes = new List<TriggerTime>();
            if (Is(state, "Evil"))
            {
                triggerTimes.Add(TriggerTime.AllyPlayedEvil);
            }
            if (Is(state, "Sage"))
            {
                triggerTimes.Add(TriggerTime.AllyPlayedSage);
            }
            if (Is(state, "Wild"))
            {
                triggerTimes.Add(TriggerTime.AllyPlayedWild);
            }
            if (Is(state, "Good"))
            {
                triggerTimes.Add(TriggerTime.AllyPlayedGood);
            }

            return triggerTimes;
        }

        protected List<Power> powers;

        protected List<Effect> effects;

        public bool Equals(GameCard other)
        {
            if (ReferenceEquals(other, null)) return false;
            if (ReferenceEquals(this, other)) return true;
            return Id.Equals(other.Id) && Name.Equals(other.Name) && GetHashCode() == other.GetHashCode();
        }
        public override int GetHashCode()
        {
            int hashCode = 45;
            return hashCode;
        }

        public override string ToString()
        {
            return $"[Card: Id={Id}, Name={Name}, GoldCost={GoldCost}, Type={GetType().Name}, VisibleToOpponent={VisibleToOpponent}, Abilities={Abilities}, Location={Location}, Owner={OwnerId}]";
        }

        /// <summary>
        /// Maps a type name to an empty card of that type. Any name other than Champion or
        /// EventCard throws.
        /// </summary>
        public static GameCard GetInstance(string type)
        {
            switch (type)
            {
                case "Champion":
                    return new Champion();
                case "EventCard":
                    return new EventCard();
                default:
                    throw new Exception($"Can't find type {type} of GameCard");
            }
        }
    }
}

/*
 * Holds a flat snapshot of a card's state, with combat checks between two snapshots and value
 * equality. Properties is a string array used as a set of tags, so Is, CanBlock, CanKillAttacker,
 * CanDieFromAttacker and IsInCombat all need it to be non-null. Equality compares Id, Name and the
 * fields checked in Compare, while the hash is just Id.
 */
using System;
using System.Linq;
using System.Reflection;
using com.belvaro;

namespace EpicServerCore
{
    [Serializable]
    [Obfuscation(ApplyToMembers = true, Exclude = false)]
    public class CardData : IEquatable<CardData>
    {
        public CardData()
        {

        }

        public int Id { get; set; }
        public string StringId { get; set; }
        public string Name { get; set; }
        public int GoldCost { get; set; }
        public CardLocation Location { get; set; }
        public bool VisibleToOpponent { get; set; }
        public int OwnerId { get; set; }
        public int ControllerId { get; set; }

        public CardType Type { get; set; }

        public int Offense { get; set; }
        public int Defense { get; set; }
        public int Damage { get; set; }
        public int OriginalDefense { get; set; }
        public CardPosition Position { get; set; }
        public string[] Properties { get; set; }

        public PropertyData[] PropertiesData { get; set; }
        public string[] Counters { get; set; }

        public float BoardValue { get; set; }
        public float CombatValue { get; set; }

        /// <summary>
        /// Shallow copy: the Properties, PropertiesData and Counters arrays are shared with the
        /// source, so changing an element of one copy's array shows in the other.
        /// </summary>
        public CardData Copy()
        {
            return new CardData()
            {
                Id = Id,
                StringId = StringId,
                Name = Name,
                GoldCost = GoldCost,
                VisibleToOpponent = VisibleToOpponent,
                OwnerId = OwnerId,
                ControllerId = ControllerId,
                Type = Type,
                Offense = Offense,
                Defense = Defense,
                Damage = Damage,
                OriginalDefense = OriginalDefense,
                Position = Position,
                Properties = Properties,
                PropertiesData = PropertiesData,
                Counters = Counters,
                Location = Location,
                BoardValue = BoardValue,
                CombatValue = CombatValue
            };
        }

        public bool Is(String cardProperty)
        {
            return Properties.Contains(cardProperty);
        }

        /// <summary>
        /// Checks whether this card can block the attacking card passed in. An Unblockable attacker
        /// can never be blocked, and an Airborne attacker can only be blocked by a card that is
        /// itself Airborne.
        /// </summary>
        public bool CanBlock(CardData card)
        {
            if (card.Is("Unblockable"))
                return false;

            if (card.Is("Airborne") && !Is("Airborne"))
                return false;

            return true;
        }

        /// <summary>
        /// The check is inclusive, so a blocker with Offense 3 kills an attacker with Defense 3.
        /// Damage the attacker has already taken is not counted.
        /// </summary>
        public bool CanKillAttacker(CardData card)
        {
            if (!CanBlock(card))
                return false;

            return (card.Defense <= Offense);
        }

        /// <summary>
        /// Also inclusive: an attacker with Offense 2 kills a blocker with Defense 2. An attacker
        /// this card cannot block returns false here as well.
        /// </summary>
        public bool CanDieFromAttacker(CardData card)
        {
            if (!CanBlock(card))
                return false;

            return (card.Offense >= Defense);
        }

        public bool IsInCombat()
        {
            return Is("Attacker") || Is("Blocker");
        }

        public override string ToString()
        {
            return string.Format("[Card: Id={0}, Name={1}, GoldCost={2}, Type={3}, VisibleToOpponent={4}, pos={5}, loc={6} props={7}]",
                    Id, Name, GoldCost, GetType().Name, VisibleToOpponent,
                    Position, Location, string.Join(",", Properties));
        }

        public override int GetHashCode()
        {
            return Id;
        }

        public bool Equals(CardData other)
        {
            if (ReferenceEquals(other, null))
                return false;

            // Name must be non-null on this instance. The remaining field checks are done by
            // Compare.
            return Id.Equals(other.Id) && Name.Equals(other.Name) && GetHashCode() == other.GetHashCode() && this.Compare(other);
        }

        public bool Compare(CardData c)
        {
            if (((this.StringId != c.StringId) || (this.Location != c.Location)) || (this.Position != c.Position))
            {
                return false;
            }
            if ((this.Damage != c.Damage) || (this.Defense != c.Defense))
            {
                return false;
            }
            // Property lists are compared as comma-joined strings, so order matters: ["A","B"]
            // does not match ["B","A"].
            if ((this.Offense != c.Offense) || (string.Join<string>(",", this.Properties) != string.Join<string>(",", c.Properties)))
            {
                return false;
            }
            // When this card's Counters is null, the counters are treated as matching whatever the
            // other card holds.
            return ((this.Counters == null) || (string.Join(",", this.Counters) == string.Join(",", c.Counters)));
        }

        /// <summary>
        /// Reads a stat by name, ignoring case, so "Offense" and "OFFENSE" both work. Any other
        /// name logs an error and yields 0.
        /// </summary>
        public int GetPropertyValueByString(string p)
        {
            switch (p.ToLowerInvariant())
            {
                case "offense":
                    return Offense;
                case "defense":
                    return Defense;
                case "damage":
                    return Damage;
            }
            QualeniaLogger.LogError("[GetPropertyValueByString] not supported property is provided [" + p + "]");
            return 0;
        }
    }
}

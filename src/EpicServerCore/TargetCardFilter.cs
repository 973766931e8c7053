/*
 * Card filters that decide whether a card qualifies as a target: each filter answers IsValid for
 * one card against the game state. GetInstance builds a filter from a type name, and fields tagged
 * FromXml carry the XML property names they map to. Several filters append their settings to
 * ToString for display.
 */
using System;
using System.Linq;
using Qualenia.Xml;
using Qualenia.Object;

namespace EpicServerCore
{
    /// <summary>
    /// class to filter the cards step by step given a set of rules
    /// </summary>
    [Serializable]
    public abstract class TargetCardFilter
    {
        public abstract bool IsValid(GameCard c, GameState state);

        protected TargetCardFilter()
        {
        }

        /// <summary>
        /// Maps a type name to a new filter that holds only its field defaults, such as -1 for
        /// every EqualityCardFilter bound. Matching is exact and case-sensitive, and a null or
        /// unknown name throws.
        /// </summary>
        public static TargetCardFilter GetInstance(string type)
        {
            switch (type)
            {
                case "CanAttack":
                    return new CanAttackCardFilter();
                case "CanBlock":
                    return new CanBlockCardFilter();
                case "CanPlay":
                    return new CanPlayCardFilter();
                case "CanUsePowers":
                    return new CanUsePowersCardFilter();
                case "Equality":
                    return new EqualityCardFilter();
                case "Id":
                    return new IdCardFilter();
                case "Ids":
                    return new IdsCardFilter();
                case "IsBuffed":
                    return new IsBuffedCardFilter();
                case "IsChampion":
                    return new IsChampionCardFilter();
                case "IsCost":
                    return new IsCostCardFilter();
                case "IsEvent":
                    return new IsEventCardFilter();
                case "Named":
                    return new NamedCardFilter();
                case "NotNamed":
                    return new NotNamedCardFilter();
                case "NotPosition":
                    return new NotPositionCardFilter();
                case "Position":
                    return new PositionCardFilter();
                case "Damage":
                    return new DamageCardFilter();
                case "Defense":
                    return new DefenseCardFilter();
                case "Health":
                    return new HealthCardFilter();
                case "Is":
                    return new IsCardFilter();
                case "NotIs":
                    return new NotIsCardFilter();
                case "Offense":
                    return new OffenseCardFilter();
                default: throw new Exception(String.Format("Can't find type {0} of TargetCardFilter", type));
            }
        }
    }

    [Serializable]
    public abstract class PropertyCardFilter : TargetCardFilter
    {
        /// <summary>
        /// Name of the card property to test; IsCardFilter passes it to the card's Is check
        /// together with the state.
        /// </summary>
        [FromXml(PropertyName = "Property")] public string Property;

        protected PropertyCardFilter()
        {
        }
    }

    [Serializable]
    public class EqualityCardFilter : TargetCardFilter
    {
        /// <summary>
        /// Each bound defaults to -1, which IsValid treats as unset. Eq at -1 is still compared, so
        /// a filter with no bound set matches only cards whose compared value is -1.
        /// </summary>
        [FromXml(PropertyName = "Eq")] public int Eq = -1;
        [FromXml(PropertyName = "Gt")] public int Gt = -1;
        [FromXml(PropertyName = "Lt")] public int Lt = -1;
        [FromXml(PropertyName = "Gte")] public int Gte = -1;
        [FromXml(PropertyName = "Lte")] public int Lte = -1;
        public EqualityCardFilter()
        {
        }
        /// <summary>
        /// The base returns 0 for every card, so an EqualityCardFilter used directly compares 0
        /// with its bounds.
        /// </summary>
        protected virtual int GetComparedValue(GameCard c, GameState state) { return 0; }

        /// <summary>
        /// Only the first set bound is used, in the order Gt, Lt, Lte, Gte, then Eq. For example,
        /// with Gt 2 and Lt 5 both set and a value of 7, the result is true because Lt is never
        /// checked.
        /// </summary>
        public override bool IsValid(GameCard c, GameState state)
        {
            int v = GetComparedValue(c, state);
            if (Gt != -1)
                return v > Gt;
            if (Lt != -1)
                return v < Lt;
            if (Lte != -1)
                return v <= Lte;
            if (Gte != -1)
                return v >= Gte;
            return v == Eq;
        }
    }

    [Serializable]
    public class NamedCardFilter : TargetCardFilter
    {
        [FromXml(PropertyName = "Names")] public string[] Names;
        [FromXml(PropertyName = "Name")] public string Name;
        public NamedCardFilter()
        {
        }
        public NamedCardFilter(string name)
        {
            Name = name;
        }

        public override bool IsValid(GameCard c, GameState state)
        {
            // A non-null Names array takes precedence and Name is then ignored. Both are compared
            // with the card name converted by NameToStringId, not with the raw name.
            if (Names == null)
                return Name == c.Name.NameToStringId();
            return Names.Contains(c.Name.NameToStringId());
        }

        public override string ToString()
        {
            // Shows the Names list when it is set, otherwise Name, matching whichever one IsValid
            // uses.
            return base.ToString() + (Names == null ? Name : string.Join(",", Names));
        }
    }

    [Serializable]
    public class NotNamedCardFilter : TargetCardFilter
    {
        [FromXml(PropertyName = "Names")] public string[] Names;
        [FromXml(PropertyName = "Name")] public string Name;
        public NotNamedCardFilter()
        {
        }
        public NotNamedCardFilter(string name)
        {
            Name = name;
        }

        public override bool IsValid(GameCard c, GameState state)
        {
            // Inverse of NamedCardFilter. With Names set, it passes only cards whose converted
            // name is absent from the array; otherwise it passes only cards whose converted name
            // differs from Name.
            if (Names == null)
                return Name != c.Name.NameToStringId();
            return !Names.Contains(c.Name.NameToStringId());
        }

        public override string ToString()
        {
            return base.ToString() + (Names == null ? Name : string.Join(",", Names));
        }
    }

    [Serializable]
    public class IsCardFilter : PropertyCardFilter
    {
        public IsCardFilter()
        {
        }
        public override bool IsValid(GameCard c, GameState state)
        {
            return c.Is(state, Property);
        }

        public override string ToString()
        {
            return base.ToString() + Property;
        }
    }

    [Serializable]
    public class IsBuffedCardFilter : TargetCardFilter
    {
        public IsBuffedCardFilter()
        {
        }

        public override bool IsValid(GameCard c, GameState state)
        {
            // True when at least one buff on this card has a SourceName equal to the Name of some
            // card currently in the discard location. A card with no buffs, or an empty discard,
            // never passes.
            return state.CardBuffs.AllBuffs(c.Id).Any(b => state.GetCards(CardLocation.Discard).Where(card => card.Name == b.SourceName).Any());
        }
    }

    [Serializable]
    public class IdCardFilter : TargetCardFilter
    {
        [FromXml(PropertyName = "Id")] public int Id;
        public IdCardFilter()
        {
        }
        public override bool IsValid(GameCard c, GameState state)
        {
            return c.Id == Id;
        }
        public override string ToString()
        {
            return base.ToString() + Id;
        }

    }

    [Serializable]
    public class IdsCardFilter : TargetCardFilter
    {
        [FromXml(PropertyName = "Ids")] public int[] Ids;
        public IdsCardFilter()
        {
        }
        public override bool IsValid(GameCard c, GameState state)
        {
            // Passes when the card id appears in the Ids array; duplicate ids in the array make no
            // difference.
            return Ids.Contains(c.Id);
        }

        public override string ToString()
        {
            return base.ToString() + string.Join(",", Ids.Select(i => i.ToString()).ToArray());
        }
    }

    [Serializable]
    public class IsChampionCardFilter : TargetCardFilter
    {
        public IsChampionCardFilter()
        {
        }
        public override bool IsValid(GameCard c, GameState state)
        {
            // The as-cast succeeds for Champion and any subclass of it, so derived champion types
            // also pass.
            return c as Champion != null;
        }

        public override string ToString()
        {
            return base.ToString() + "IsChampionCardFilter";
        }
    }

    [Serializable]
    public class IsEventCardFilter : TargetCardFilter
    {
        public IsEventCardFilter()
        {
        }
        public override bool IsValid(GameCard c, GameState state)
        {
            // Same type test as IsChampionCardFilter, applied to EventCard.
            return c as EventCard != null;
        }

        public override string ToString()
        {
            return base.ToString() + "IsEventCardFilter";
        }
    }

    [Serializable]
    public class PositionCardFilter : TargetCardFilter
    {
        [FromXml(PropertyName = "Position")] public CardPosition Position;
        public PositionCardFilter()
        {
        }
        public override bool IsValid(GameCard c, GameState state)
        {
            // Reads the position through a Champion cast, so this filter expects Champion cards
            // only.
            return (c as Champion).Position == Position;
        }

        public override string ToString()
        {
            return base.ToString() + "PositionCardFilter : " + Position;
        }
    }

    [Serializable]
    public class NotPositionCardFilter : TargetCardFilter
    {
        [FromXml(PropertyName = "Position")] public CardPosition Position;
        public NotPositionCardFilter()
        {
        }
        public override bool IsValid(GameCard c, GameState state)
        {
            // Negation of PositionCardFilter, with the same expectation of Champion cards.
            return !((c as Champion).Position == Position);
        }

        public override string ToString()
        {
            return base.ToString() + "NotPositionCardFilter : " + Position;
        }
    }
}

/*
 * Card predicates used as target filters. Each class either answers IsValid directly or, through
 * EqualityCardFilter, supplies a number for that base class to compare. The champion-stat filters
 * read Defense, Damage and Offense from the live game state, so a card can pass in one state and
 * fail in another, and they throw on any card that is not a Champion. The Can* filters hold no
 * rules of their own: they ask the phase object stored in the state whether the action is allowed,
 * passing their XML flags through.
 */
using System;
using Qualenia.Xml;

namespace EpicServerCore
{
    [Serializable]
    public class IsCostCardFilter : TargetCardFilter
    {
        /// <summary>
        /// Compared for exact equality with the card's GoldCost, so a filter with Cost 3 accepts
        /// only cards costing exactly 3.
        /// </summary>
        [FromXml (PropertyName = "Cost")]
        public int Cost;

        public IsCostCardFilter()
        {
        }

        public override bool IsValid(GameCard c, GameState state)
        {
            return c.GoldCost == Cost;
        }

        public override string ToString()
        {
            return base.ToString() + Cost;
        }
    }

    [Serializable]
    public class DefenseCardFilter : EqualityCardFilter
	{
		public DefenseCardFilter ()
		{
        }

        /// <summary>
        /// Supplies the champion's current defense for the EqualityCardFilter base to compare. A
        /// non-champion card throws instead of simply failing the match, so the selector feeding
        /// this filter must only reach champions.
        /// </summary>
        protected override int GetComparedValue (GameCard c, GameState state)
        {
            if (!(c is Champion))
                throw new InvalidOperationException ("Non-champion card provided for champion card filter");
            var champ = c as Champion;
            return champ.Defense(state);
	    }
    }

    [Serializable]
    public class DamageCardFilter : EqualityCardFilter
    {
        public DamageCardFilter()
        {
        }

        protected override int GetComparedValue(GameCard c, GameState state)
        {
            if (!(c is Champion))
                throw new InvalidOperationException("Non-champion card provided for champion card filter");
            var champ = c as Champion;
            return champ.Damage(state);
        }
    }

    [Serializable]
    public class HealthCardFilter : EqualityCardFilter
    {
        public HealthCardFilter()
        {
        }

        /// <summary>
        /// Health here is remaining toughness, derived as Defense minus Damage. For example, a
        /// champion with Defense 5 and 2 Damage yields 3.
        /// </summary>
        protected override int GetComparedValue(GameCard c, GameState state)
        {
            if (!(c is Champion))
                throw new InvalidOperationException("Non-champion card provided for champion card filter");
            var champ = c as Champion;
            return champ.Defense(state) - champ.Damage(state);
        }
    }

    [Serializable]
    public class OffenseCardFilter : EqualityCardFilter
    {
        public OffenseCardFilter()
        {
        }

        protected override int GetComparedValue(GameCard c, GameState state)
        {
            if (!(c is Champion))
                throw new InvalidOperationException("Non-champion card provided for champion card filter");
            var champ = c as Champion;
            return champ.Offense(state, true);
        }
    }

    [Serializable]
    public class NotIsCardFilter : PropertyCardFilter
    {
        public NotIsCardFilter()
        {
        }

        public override bool IsValid(GameCard c, GameState state)
        {
            // Negates the property test, so it passes any card that lacks Property in the given
            // state.
            return !c.Is(state, Property);
        }

        public override string ToString()
        {
            // Both the base text and Property come from PropertyCardFilter, with "not" inserted to
            // mark the negation.
            return base.ToString() + "not" + Property;
        }
    }

    [Serializable]
    public class CanAttackCardFilter : TargetCardFilter
    {
        public CanAttackCardFilter()
        {
        }

        public override bool IsValid(GameCard c, GameState state)
        {
            return state.Phase.CanAttack(c, state);            
        }
    }

    [Serializable]
    public class CanBlockCardFilter : TargetCardFilter
    {
        /// <summary>
        /// Both flags come from XML, default to false when absent, and are passed unchanged to the
        /// phase's CanBlock check.
        /// </summary>
        [FromXml(PropertyName = "IgnorePhase")]
        public bool IgnorePhase;

        [FromXml(PropertyName = "IgnoreLocation")]
        public bool IgnoreLocation;

        public CanBlockCardFilter()
        {
        }

        public override bool IsValid(GameCard c, GameState state)
        {
            return state.Phase.CanBlock(c, state, IgnorePhase, IgnoreLocation);
        }
    }

    [Serializable]
    public class CanPlayCardFilter : TargetCardFilter
    {
        [FromXml(PropertyName = "IgnoreLocation")]
        public bool IgnoreLocation;

        public CanPlayCardFilter()
        {
        }

        public override bool IsValid(GameCard c, GameState state)
        {
            // Forwards IgnoreLocation from XML; the last argument is always false for this filter.
            return state.Phase.CanPlay(c, state, IgnoreLocation, false);
        }
    }

    [Serializable]
    public class CanUsePowersCardFilter : TargetCardFilter
    {
        public CanUsePowersCardFilter()
        {
        }

        public override bool IsValid(GameCard c, GameState state)
        {
            // The answer depends entirely on the current phase object, so the same card can pass
            // in one phase and fail in another.
            return state.Phase.CanUsePowers(c, state);
        }
    }
}

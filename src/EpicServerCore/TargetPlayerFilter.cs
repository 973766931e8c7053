/*
 * Player predicates chosen by name. GetInstance maps an XML type string to a fresh filter object,
 * and the FromXml fields are filled from the same XML. Selectors then call IsValid on each
 * candidate player with the current game state. The filters test gold, health or a named property,
 * and an unknown type name throws.
 */
using System;
using Qualenia.Xml;

namespace EpicServerCore
{
    [Serializable]
    public abstract class TargetPlayerFilter
    {
        protected TargetPlayerFilter()
        {
        }
        public abstract bool IsValid(GamePlayer player, GameState state);

        /// <summary>
        /// Returns a new, unconfigured instance on each call. Names must match one of the five
        /// cases exactly, including case, or the method throws.
        /// </summary>
        public static TargetPlayerFilter GetInstance (string type)
        {
	    	switch (type)
            {
                case "HasGold": return new HasGoldPlayerFilter();
                case "HasNoGold": return new HasNoGoldPlayerFilter();
                case "Health": return new HealthPlayerFilter();
                case "Is": return new IsPlayerFilter();
                case "NotIs": return new NotIsPlayerFilter();
            }
            throw new Exception(String.Format("Can't find type {0} of TargetPlayerFilter", type));
        }
    }

    [Serializable]
    public class IsPlayerFilter : TargetPlayerFilter
    {
        [FromXml(PropertyName = "Property")]
        public string Property;

        public IsPlayerFilter()
        {
        }

        public override bool IsValid(GamePlayer p, GameState state)
        {
            // Property is looked up on the player against the current state, so the answer can
            // change as the game state changes.
            return p.Is(state, Property);
        }

        public override string ToString()
        {
            return base.ToString() + Property;
        }
    }

    [Serializable]
    public class NotIsPlayerFilter : IsPlayerFilter
    {
        public NotIsPlayerFilter()
        {
        }

        public override bool IsValid(GamePlayer p, GameState state)
        {
            // Replaces the inherited test with its negation.
            return !p.Is(state, Property);
        }

        public override string ToString()
        {
            // base.ToString() here is IsPlayerFilter's, so the text already ends with Property
            // before "not" and Property are appended.
            return base.ToString() + "not" + Property;
        }
    }

    [Serializable]
    public class HasGoldPlayerFilter : TargetPlayerFilter
    {
        public HasGoldPlayerFilter()
        {
        }

        public override bool IsValid(GamePlayer p, GameState state)
        {
            return p.Gold > 0;
        }

        public override string ToString()
        {
            return base.ToString() + "has gold";
        }
    }

    [Serializable]
    public class HasNoGoldPlayerFilter :TargetPlayerFilter
    {
        public HasNoGoldPlayerFilter()
        {
        }

        public override bool IsValid(GamePlayer p, GameState state)
        {
            // Passes only when Gold is exactly zero.
            return p.Gold == 0;
        }

        public override string ToString()
        {
            return base.ToString() + "has no gold";
        }
    }

    [Serializable]
    public class HealthPlayerFilter : TargetPlayerFilter
    {
        /// <summary>
        /// -1 marks a bound as unset, so none of the three bounds can test for -1 health except Eq
        /// by default.
        /// </summary>
        [FromXml(PropertyName = "Eq")]
        public int Eq = -1;

        [FromXml(PropertyName = "Gt")]
        public int Gt = -1;

        [FromXml(PropertyName = "Lt")]
        public int Lt = -1;

        public HealthPlayerFilter()
        {
        }

        /// <summary>
        /// Only one bound applies, chosen in the order Gt, Lt, Eq. With Gt 3 and Lt 10 both set,
        /// health 12 passes because Lt is never checked. With no bound set, the test becomes Health
        /// == -1.
        /// </summary>
        public override bool IsValid(GamePlayer p, GameState state)
        {
            if (Gt != -1)
                return p.Health > Gt;
            if (Lt != -1)
                return p.Health < Lt;
            return p.Health == Eq;
        }
    }
}

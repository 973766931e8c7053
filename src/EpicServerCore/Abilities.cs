/*
 * Card abilities: an ability holds a list of conditions and an optional effect, and it can be
 * copied with its concrete type kept or created empty from a type name. ConditionsMet is true only
 * when every condition holds for the source card against the context's state. Each subclass
 * decides what Activate returns as the new context.
 */
using System;
using System.Linq;

namespace EpicServerCore
{
    public class AbilitiesCloneFactory
    {
        /// <summary>
        /// The checks run in this order and the first match picks the copy constructor, so a
        /// subclass of one of these three is copied as that base type. Any other type throws.
        /// </summary>
        public static Ability Clone(Ability ab)
        {
            if (ab is ContinuousAbility)
            {
                return new ContinuousAbility((ContinuousAbility)ab);
            }
            if (ab is TriggeredAbility)
            {
                return new TriggeredAbility((TriggeredAbility)ab);
            }
            if (ab is Power)
            {
                return new Power((Power)ab);
            }
            throw new Exception("Unknown ability type");
        }
    }

    [Serializable]
    [System.Reflection.Obfuscation(ApplyToMembers = true, Exclude = false)]
    public abstract class Ability
    {
        [Qualenia.Xml.FromXml(PropertyName = "ActiveInDiscardOnly")] public bool ActiveInDiscardOnly;

        protected Ability()
        {
            // An empty list makes ConditionsMet return true, since All over no items is true.
            Conditions = new System.Collections.Generic.List<Condition>();
        }
        public Ability(Ability src)
        {
            // The effect and each condition are cloned so that edits to the copy don't reach the
            // source. Card is an int, so its value is copied directly.
            this.Effect = src.Effect == null ? null : src.Effect.Clone();
            Conditions = src.Conditions.Select(c => c.Clone()).ToList();
            ActiveInDiscardOnly = src.ActiveInDiscardOnly;
            Card = src.Card;
        }

        public System.Collections.Generic.List<Condition> Conditions { get; set; }
        public Effect Effect { get; set; }

        public bool ConditionsMet(GameContext gameContext, GameCard source)
        {
            return Conditions.All(c => c.IsMet(source, gameContext.State));
        }
        [Newtonsoft.Json.JsonIgnore]
        public int Card { get; set; }

        /// <summary>
        /// Only these three exact, case-sensitive names are matched. Any other string throws.
        /// </summary>
        public static Ability GetInstance(string type)
        {
            switch (type)
            {
                case "ContinuousAbility":
                    return new ContinuousAbility();
                case "Power":
                    return new Power();
                case "TriggeredAbility":
                    return new TriggeredAbility();
                default:
                    throw new Exception(string.Format("Can't find type {0} of Ability", type));
            }
        }

        public abstract GameContext Activate(GameContext context, GameCard source);
    }
}

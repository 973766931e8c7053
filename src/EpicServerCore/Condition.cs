/*
 * Base of the condition tree that decides whether a card ability may run. Each condition answers
 * IsMet for a card and a game state, and may hold child conditions. Conditions are copied through
 * the virtual Clone, so copies keep their concrete subclass. GetInstance turns a type name into an
 * empty instance of the matching subclass.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace EpicServerCore
{
    [Serializable, Obfuscation(Exclude = false, ApplyToMembers = true)]
    public class Condition
    {
        public TargetSelector TargetSelector { get; set; }

        /// <summary>
        /// Child conditions. The default constructor starts this list empty, and the base IsMet
        /// treats an empty list as met.
        /// </summary>
        public List<Condition> Conditions { get; set; }

        /// <summary>
        /// The base version ANDs all children, so a plain Condition with no children always returns
        /// true.
        /// </summary>
        public virtual bool IsMet(GameCard card, GameState state) { return Conditions.TrueForAll(c => c.IsMet(card, state)); }

        public Condition()
        {
            Conditions = new List<Condition>();
        }

        public Condition(Condition src)
        {
            // TargetSelector is copied through its own copy constructor and the children through
            // Clone. Each copy therefore owns its own child objects, and each child's overridden
            // Clone decides its type.
            this.TargetSelector = src.TargetSelector == null ? null : new TargetSelector(src.TargetSelector);
            this.Conditions = src.Conditions.Select(c => c.Clone()).ToList();
        }

        public virtual Condition Clone()
        {
            return new Condition(this);
        }

        #region ### Factory ###
        /// <summary>
        /// Maps a condition type name to a new default instance. Matching is case-sensitive, and an
        /// unknown name throws a general Exception that names the type.
        /// </summary>
        public static Condition GetInstance(String type)
        {
            switch (type)
            {
                case "ActionTaken": return new ActionTakenCondition();
                case "And": return new AndCondition();
                case "CardFilter": return new CardFilterCondition();
                case "CardLocation": return new CardLocationCondition();
                case "CardPlayed": return new CardPlayedCondition();
                case "CardPosition": return new CardPositionCondition();
                case "Combat": return new CombatCondition();
                case "Count": return new CountCondition();
                case "HasProperty": return new HasPropertyCondition();
                case "NoActionTaken": return new NoActionTakenCondition();
                case "NotHasProperty": return new NotHasPropertyCondition();
                case "Or": return new OrCondition();
                case "Phase": return new PhaseCondition();
                case "PileCompare": return new PileCompareCondition();
                case "Turn": return new TurnCondition();
                case "TurnNumber": return new TurnNumberCondition();
                case "OppAttackersDefense": return new OppAttackersDefenseCondition();
                case "OppDefendersDefense": return new OppDefendersDefenseCondition();
                case "OutnumberChampion": return new OutnumberChampionCondition();
                case "OutnumberDamage": return new OutnumberDamageCondition();
            }
            throw new System.Exception(String.Format("Can't find type {0} of Condition", type));
        }
        #endregion ### Factory ###
    }
}

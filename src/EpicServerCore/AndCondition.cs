/*
 * Combines child conditions with logical AND: IsMet holds only when every entry in Conditions is
 * met for the given card and state, and an empty list counts as met.
 */
using System;

namespace EpicServerCore
{
    [Serializable, System.Reflection.Obfuscation(Exclude = false, ApplyToMembers = true)]
    public class AndCondition : Condition
    {
        public AndCondition() { }

        public AndCondition(Condition src) :
            base(src)
        { }

        public override bool IsMet(GameCard card, GameState state) { return Conditions.TrueForAll(c => c.IsMet(card, state)); }

        public override Condition Clone()
        {
            return new AndCondition(this);
        }
    }
}

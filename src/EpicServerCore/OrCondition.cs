/*
 * Combines child conditions with logical OR: met as soon as any child is met, and never met when
 * Conditions is empty.
 */
using System;
using System.Linq;

namespace EpicServerCore
{
    [Serializable, System.Reflection.Obfuscation(Exclude = false, ApplyToMembers = true)]
    public class OrCondition : Condition
    {
        public OrCondition() { }

        public OrCondition(OrCondition src) :
            base(src)
        { }

        public override bool IsMet(GameCard card, GameState state) { return Conditions.Any(c => c.IsMet(card, state)); }

        public override Condition Clone()
        {
            return new OrCondition(this);
        }
    }
}

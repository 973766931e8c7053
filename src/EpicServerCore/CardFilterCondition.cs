/*
 * Passes a card only when every TargetCardFilter in Filters accepts it for the given state.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace EpicServerCore
{
    [Serializable, System.Reflection.Obfuscation(Exclude = false, ApplyToMembers = true)]
    public class CardFilterCondition : Condition
    {
        public List<TargetCardFilter> Filters;

        public CardFilterCondition() { }

        public CardFilterCondition(CardFilterCondition src) :
            base(src)
        {
            // The copy points at the same Filters list object, so changes to that list show up in
            // both conditions.
            this.Filters = src.Filters;
        }

        public override bool IsMet(GameCard card, GameState state)
        {
            // An empty Filters list yields true through All.
            return this.Filters.All(f => f.IsValid(card, state));
        }

        public override Condition Clone()
        {
            return new CardFilterCondition(this);
        }
    }
}

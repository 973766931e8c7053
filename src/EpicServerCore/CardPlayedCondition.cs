/*
 * Compares how many cards the initiative player has played against thresholds read from XML, where
 * -1 marks a threshold as unset.
 */
using System.Reflection;
using Qualenia.Xml;

using System;

namespace EpicServerCore
{
    [Serializable, Obfuscation(Exclude = false, ApplyToMembers = true)]
    public class CardPlayedCondition : Condition
    {
        [FromXml(PropertyName = "Gt")]
        public int Gt = -1;

        [FromXml(PropertyName = "Lt")]
        public int Lt = -1;

        [FromXml(PropertyName = "Eq")]
        public int Eq = -1;

        [FromXml(PropertyName = "NotEq")]
        public int NotEq = -1;

        [FromXml(PropertyName = "NextMultOf")]
        public int NextMultOf = -1;

        public CardPlayedCondition() { }

        public CardPlayedCondition(CardPlayedCondition src) :
            base(src)
        {
            this.Gt = src.Gt;
            this.Lt = src.Lt;
            this.Eq = src.Eq;
            this.NotEq = src.NotEq;
            this.NextMultOf = src.NextMultOf;
        }

        public override bool IsMet(GameCard card, GameState state)
        {
            // Only the first set field is used, checked in the order Gt, Lt, NotEq, Eq. For
            // example, with Gt 2, Eq 5 and 3 cards played, the Gt test alone returns true.
            int A = state.InitiativePlayer.CardsPlayed;
            if (this.Gt != -1)
                return A > this.Gt;
            if (this.Lt != -1)
                return A < this.Lt;
            if (this.NotEq != -1)
                return A != this.NotEq;
            if (this.Eq != -1)
                return A == this.Eq;
            // This is reached when no comparison field is set. It is true when the next count is a
            // multiple: NextMultOf 3 with A at 5 gives 6 % 3 == 0. A NextMultOf of 0 throws
            // DivideByZeroException.
            return ((A + 1) % this.NextMultOf == 0);
        }

        public override Condition Clone()
        {
            return new CardPlayedCondition(this);
        }
    }
}

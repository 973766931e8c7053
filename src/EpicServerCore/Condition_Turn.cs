/*
 * TurnCondition checks whose turn it is relative to the card's controller. TurnNumberCondition
 * compares the initiative player's turn number against thresholds read from XML, where -1 marks a
 * threshold as unset.
 */
using System;

namespace EpicServerCore
{
    [Serializable, System.Reflection.Obfuscation(Exclude = false, ApplyToMembers = true)]
    public class TurnCondition : Condition
    {
        [Qualenia.Xml.FromXml(PropertyName = "Your")]
        public bool Your;

        public TurnCondition() { }

        public TurnCondition(TurnCondition src) :
            base(src)
        {
            this.Your = src.Your;
        }

        public override bool IsMet(GameCard card, GameState state)
        {
            // When Your is true, the controller must be the current player; when false, it must be
            // the next player.
            return card.ControllerId(state) == (Your ? state.CurrentPlayer.PlayerId : state.NextPlayer.PlayerId);
        }

        public override Condition Clone()
        {
            return new TurnCondition(this);
        }
    }

    [Serializable, System.Reflection.Obfuscation(Exclude = false, ApplyToMembers = true)]
    public class TurnNumberCondition : Condition
    {
        [Qualenia.Xml.FromXml(PropertyName = "Gt")]
        public int Gt = -1;

        [Qualenia.Xml.FromXml(PropertyName = "Eq")]
        public int Eq = -1;

        [Qualenia.Xml.FromXml(PropertyName = "NotEq")]
        public int NotEq = -1;

        [Qualenia.Xml.FromXml(PropertyName = "NextMultOf")]
        public int NextMultOf = -1;

        public TurnNumberCondition() { }

        public TurnNumberCondition(TurnNumberCondition src) :
            base(src)
        {
            this.Gt = src.Gt;
            this.Eq = src.Eq;
            this.NotEq = src.NotEq;
            this.NextMultOf = src.NextMultOf;
        }

        public override bool IsMet(GameCard card, GameState state)
        {
            // The first set field wins, in the order Gt, NotEq, Eq. With none set, the NextMultOf
            // test runs: NextMultOf 2 on turn 3 gives 4 % 2 == 0 and passes, while turn 4 fails.
            int turnNumber = state.InitiativePlayer.TurnNumber;
            
            if (this.Gt != -1)
                return turnNumber > this.Gt;
            if (this.NotEq != -1)
                return (turnNumber != this.NotEq);
            if (this.Eq != -1)
                return (turnNumber == this.Eq);
            return ((turnNumber + 1) % this.NextMultOf == 0);
        }

        public override Condition Clone()
        {
            return new TurnNumberCondition(this);
        }
    }

}

/*
 * Tests the position of a champion card against Pos, which is read from XML.
 */
using System;

namespace EpicServerCore
{
    [Serializable, System.Reflection.Obfuscation(Exclude = false, ApplyToMembers = true)]
    public class CardPositionCondition : Condition
    {
        public CardPositionCondition() { }

        public CardPositionCondition(CardPositionCondition src) :
            base(src)
        {
            this.Pos = src.Pos;
        }

        [Qualenia.Xml.FromXml(PropertyName = "Pos")]
        public CardPosition Pos { get; set; }

        public override bool IsMet(GameCard card, GameState state)
        {
            // Only Champion cards carry a position, so any other kind of card fails the condition
            // instead of throwing.
            if (card is Champion)
                return (card as Champion).Position == this.Pos;
            return false;
        }

        public override Condition Clone()
        {
            return new CardPositionCondition(this);
        }
    }
}

/*
 * Tests whether the card sits in the CardLocation given by Loc, which is read from the XML
 * attribute of the same name. The card's own Location is compared directly, and child conditions
 * are not consulted.
 */
using System;

namespace EpicServerCore
{
    [Serializable, System.Reflection.Obfuscation(Exclude = false, ApplyToMembers = true)]
    public class CardLocationCondition : Condition
    {
        public CardLocationCondition() { }

        public CardLocationCondition(CardLocationCondition src) :
            base(src)
        {
            this.Loc = src.Loc;
        }

        [Qualenia.Xml.FromXml(PropertyName = "Loc")]
        public CardLocation Loc { get; set; }

        public override bool IsMet(GameCard card, GameState state)
        {
            return card.Location == this.Loc;
        }

        public override Condition Clone()
        {
            return new CardLocationCondition(this);
        }
    }
}

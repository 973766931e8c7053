/*
 * Two mirror conditions test whether a named property applies, either to the card being checked or
 * to a player chosen by Player. NotHasPropertyCondition returns the exact negation of the same
 * test. Both constructors set Player to None, so unless XML supplies a player, the test runs on
 * the card.
 */
using System;

namespace EpicServerCore
{
    [Serializable, System.Reflection.Obfuscation(Exclude = false, ApplyToMembers = true)]
    public class HasPropertyCondition : Condition
    {
        public HasPropertyCondition()
        {
            this.Player = TargetSelectorPlayerEnum.None;
        }

        public HasPropertyCondition(HasPropertyCondition src) :
            base(src)
        {
            this.Property = src.Property;
            this.Player = src.Player;
        }

        [Qualenia.Xml.FromXml(PropertyName = "Property")]
        public string Property { get; set; }

        [Qualenia.Xml.FromXml(PropertyName = "Player")]
        public TargetSelectorPlayerEnum Player { get; set; }

        public override bool IsMet(GameCard card, GameState state)
        {
            // With None, the card itself is asked. Otherwise
            // GameState_TargetSelectorPlayer.GetPlayer resolves a player and the property check
            // runs on that player, ignoring the card.
            if (this.Player == TargetSelectorPlayerEnum.None)
                return card.Is(state, Property);
            return GameState_TargetSelectorPlayer.GetPlayer(state, this.Player).Is(state, Property);
        }

        public override Condition Clone()
        {
            return new HasPropertyCondition(this);
        }

    }

    [Serializable, System.Reflection.Obfuscation(Exclude = false, ApplyToMembers = true)]
    public class NotHasPropertyCondition : Condition
    {
        public NotHasPropertyCondition()
        {
            this.Player = TargetSelectorPlayerEnum.None;
        }

        public NotHasPropertyCondition(NotHasPropertyCondition src) :
            base(src)
        {
            this.Property = src.Property;
            this.Player = src.Player;
        }

        [Qualenia.Xml.FromXml(PropertyName = "Property")]
        public string Property { get; set; }

        [Qualenia.Xml.FromXml(PropertyName = "Player")]
        public TargetSelectorPlayerEnum Player { get; set; }

        public override bool IsMet(GameCard card, GameState state)
        {
            // Uses the same lookup as HasPropertyCondition, with both branches negated.
            if (this.Player == TargetSelectorPlayerEnum.None)
                return !card.Is(state, Property);
            return !GameState_TargetSelectorPlayer.GetPlayer(state, this.Player).Is(state, Property);
        }

        public override Condition Clone()
        {
            return new NotHasPropertyCondition(this);
        }

    }
}

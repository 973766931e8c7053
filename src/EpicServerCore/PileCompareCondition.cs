/*
 * Compares the sizes of two card piles described by the selector strings One and Two. By shifts
 * the second size before the comparison chosen by Type.
 */
using System;
using System.Linq;

namespace EpicServerCore
{
    [Serializable, System.Reflection.Obfuscation(Exclude = false, ApplyToMembers = true)]
    public class PileCompareCondition : Condition
    {
        [Qualenia.Xml.FromXml(PropertyName = "One")]
        public string One;

        [Qualenia.Xml.FromXml(PropertyName = "Two")]
        public string Two;

        [Qualenia.Xml.FromXml(PropertyName = "By")]
        public int By;

        public PileCompareCondition() { }

        public PileCompareCondition(PileCompareCondition src) :
            base(src)
        {
            this.One = src.One;
            this.Two = src.Two;
            this.By = src.By;
            this.Type = src.Type;
        }
        
        [Qualenia.Xml.FromXml(PropertyName = "Type")]
        public PileCompareType Type { get; set; }

        public override bool IsMet(GameCard card, GameState state)
        {
            // Both selectors are parsed on every call and given the card, so piles defined
            // relative to that card are counted in the current state.
            var firstPileSize = CardRepository.ParseCardsTargetSelector(this.One).GetCardTargets(state, card).Count();
            var secondPileSize = CardRepository.ParseCardsTargetSelector(this.Two).GetCardTargets(state, card).Count();
            // The second size is offset by By. With piles of 5 and 3 and By 1, More gives 5 > 4,
            // which is true, and Less gives false. A Type not listed here throws
            // ArgumentOutOfRangeException.
            switch (this.Type)
            {
                case PileCompareType.More: return firstPileSize > secondPileSize + By;
                case PileCompareType.EqualOrMore: return firstPileSize >= secondPileSize + By;
                case PileCompareType.Less: return firstPileSize < secondPileSize + By;
                default: throw new ArgumentOutOfRangeException();
            }
        }

        public override Condition Clone()
        {
            return new PileCompareCondition(this);
        }
    }
}

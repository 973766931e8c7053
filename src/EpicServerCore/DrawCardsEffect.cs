/*
 * Makes a target player draw CardsToDraw cards. The count is read from XML or passed to the
 * constructor, and the copy constructor carries it over for Clone.
 */
using System;
using System.Xml.Serialization;
using Qualenia.Xml;

namespace EpicServerCore {
    [Serializable]
    public class DrawCardsEffect : TargetedEffect {
        public DrawCardsEffect() {
        }

        public DrawCardsEffect(int cardsNumber) {
            CardsToDraw = cardsNumber;
        }

        public DrawCardsEffect(DrawCardsEffect src) : base(src) {
            CardsToDraw = src.CardsToDraw;
        }

        [FromXml(PropertyName = "CardsToDraw")]
        public int CardsToDraw { get; set; }

        public override GameContext ApplyPlayerEffect(
            GamePlayer target, GameContext gameCtx, EffectContext effectCtx) {
            // All drawing work is left to DrawCards on the context, called with the player's id.
            return gameCtx.DrawCards(target.PlayerId, CardsToDraw);
        }

        /// <summary>
        /// The text always uses the plural, even for one card.
        /// </summary>
        public override string Description => $"Draw {CardsToDraw} cards";

        public override Effect Clone() {
            return new DrawCardsEffect(this);
        }
    }
}

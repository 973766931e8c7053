/*
 * Puts each target card into play with the Play reason. By default it passes IgnorePlayTriggers as
 * true, so the card's play triggers are skipped.
 */
using System;
using Qualenia.Xml;

namespace EpicServerCore
{
    [Serializable]
    public class PutIntoPlayEffect : TargetedEffect
    {
        public PutIntoPlayEffect()
        {
        }

        public PutIntoPlayEffect(PutIntoPlayEffect src) : base(src)
        {
            IgnorePlayTriggers = src.IgnorePlayTriggers;
        }

        /// <summary>
        /// Defaults to true; the XML must set it to false for play triggers to fire.
        /// </summary>
        [FromXml(PropertyName = "IgnorePlayTriggers")]
        public bool IgnorePlayTriggers = true;

        public override GameContext ApplyCardEffect(System.Collections.Generic.IEnumerable<GameCard> targets, GameContext gameCtx, EffectContext effectCtx)
        {
            foreach (GameCard targetCard in targets)
            {
                // The false fills the slot where MoveCardEffect passes its Bottom value.
                gameCtx = gameCtx.MoveCard(targetCard, CardLocation.InPlay, MoveCardReason.Play, false, IgnorePlayTriggers);
            }
            return gameCtx;
        }

        public override string Description
        {
            get
            {
                // Falls back to a fixed text when Text is null or empty.
                return string.IsNullOrEmpty(Text) ? "Return Target to Play" : Text;
            }
        }

        public override Effect Clone()
        {
            return new PutIntoPlayEffect(this);
        }
    }
}

/*
 * Moves each target card to Loc with the configured Reason, placing it at the top or the bottom as
 * Bottom says. A champion may first be given a new Position, and that change is written into the
 * state before the move. The repositioned instance is the one passed to MoveCard.
 */
using System;
using System.Collections.Generic;
using Qualenia.Xml;

namespace EpicServerCore
{
    [Serializable]
    public class MoveCardEffect : TargetedEffect
    {
        public MoveCardEffect()
        {
        }

        public MoveCardEffect(MoveCardEffect src) : base(src)
        {
            Loc = src.Loc;
            Player = src.Player;
            Bottom = src.Bottom;
            Reason = src.Reason;
            Position = src.Position;
        }

        [FromXml(PropertyName = "Loc")]
        public CardLocation Loc { get; set; }

        [FromXml(PropertyName = "Player")]
        public TargetSelectorPlayerEnum Player;

        [FromXml(PropertyName = "Bottom")]
        public bool Bottom { get; set; }

        /// <summary>
        /// Defaults to Move when the XML gives no reason.
        /// </summary>
        [FromXml(PropertyName = "Reason")]
        public MoveCardReason Reason = MoveCardReason.Move;

        /// <summary>
        /// When this is None, champions keep their current position.
        /// </summary>
        [FromXml(PropertyName = "Position")]
        public CardPosition Position;

        public override GameContext ApplyCardEffect(IEnumerable<GameCard> targets, GameContext gameCtx, EffectContext effectCtx)
        {
            foreach (GameCard target in targets)
            {
                GameCard card = target;

                // Only champions are written back to the state. This happens even when Position is
                // None, so MoveCard receives the same instance the state holds.
                if (target is Champion)
                {
                    if (Position != CardPosition.None)
                    {
                        // SetPosition returns a new champion, which is why the result is assigned
                        // to card and then stored with SetCard.
                        card = ((Champion)card).SetPosition(Position);
                    }

                    gameCtx = gameCtx.WithState(s => s.SetCard(card));
                }

                // Receives the possibly repositioned card, so the moved card carries the new
                // Position.
                gameCtx = gameCtx.MoveCard(card, Loc, Reason, Bottom);
            }
            return gameCtx;
        }

        public override Effect Clone()
        {
            return new MoveCardEffect(this);
        }
    }
}

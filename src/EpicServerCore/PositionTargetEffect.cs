/*
 * Sets each target champion to Position, skipping those already in it. Each change is stored in
 * the state, and all changed cards are reported in one SetCardsAction. Every target must be a
 * Champion.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Qualenia.Xml;

namespace EpicServerCore
{
    [Serializable]
    public class PositionTargetEffect : TargetedEffect
    {
        public PositionTargetEffect()
        {
        }

        public PositionTargetEffect(PositionTargetEffect src) : base(src)
        {
            Position = src.Position;
        }

        [FromXml(PropertyName = "Position")]
        public CardPosition Position;

        public override GameContext ApplyCardEffect(IEnumerable<GameCard> targets, GameContext gameCtx, EffectContext effectCtx)
        {
            List<GameCard> changedCards = new List<GameCard>();
            foreach (GameCard target in targets)
            {
                // The cast throws for a target that is not a Champion. Already matching champions
                // add no state change and no entry to the action.
                if (((Champion)target).Position == Position)
                    continue;

                Champion changedCard = ((Champion)target).SetPosition(Position);
                gameCtx = gameCtx.WithState(s => s.SetCard(changedCard));
                changedCards.Add(changedCard);
            }
            // The action is added even when no card changed, in which case it carries an empty
            // array. The card data is read from the state after all changes.
            return gameCtx.AddAction(new SetCardsAction(changedCards.Select(c => c.CardData(gameCtx.State)).ToArray()));
        }

        public override Effect Clone()
        {
            return new PositionTargetEffect(this);
        }
    }
}

/*
 * Returns the source card from the discard pile to its owner's hand. Its CardRecalled triggers
 * fire first, while the card is still in the discard. Nothing happens when the source card is not
 * in the discard.
 */
using System;
using System.Linq;

namespace EpicServerCore
{
    [Serializable]
    public class Recall : Effect
    {
        public Recall()
        {
        }

        public Recall(Effect src) : base(src)
        {
        }

        public override GameContext Execute(GameContext gameContext, EffectContext ctx)
        {
            // Matches both the source id and the Discard location, so a source in any other zone
            // yields null.
            GameCard targetCard = gameContext.State.AllCards.FirstOrDefault(c => c.Id == ctx.Source.Id && c.Location == CardLocation.Discard);

            if (targetCard == null)
                return gameContext;

            // Triggers fire before the move, on the card as it was found in the discard.
            gameContext = gameContext.DoTriggers(targetCard, TriggerTime.CardRecalled);
            // Moves the instance found before the triggers ran.
            gameContext = gameContext.MoveCard(targetCard, CardLocation.Hand, MoveCardReason.Recall);
            return gameContext;
        }

        public override string Description
        {
            get
            {
                return "Recall";
            }
        }

        public override Effect Clone()
        {
            return new Recall(this);
        }
    }
}

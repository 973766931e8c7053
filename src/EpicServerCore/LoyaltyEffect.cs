/*
 * Finds the cards in the queue player's hand that match the source card's factions, and offers
 * them as targets. Applying the effect reveals each chosen card through its own MoveCardsAction
 * with the Reveal reason. The description combines MaxTargets with the next effect's description.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace EpicServerCore
{
    [Serializable]
    public class LoyaltyEffect : TargetedEffect
    {
        public LoyaltyEffect()
        {
            // CanCancel is set here and again in the Loyalty2Effect constructor.
            CanCancel = true;
        }

        public LoyaltyEffect(LoyaltyEffect src) : base(src)
        {
        }

        public override GameContext ApplyCardEffect(IEnumerable<GameCard> targets, GameContext gameContext, EffectContext effectCtx)
        {
            foreach (GameCard targetCard in targets)
            {
                // Sends one reveal action per card, not one batch. Each card's data is read from
                // the current state.
                gameContext = gameContext.AddAction(new MoveCardsAction(new CardData[] { targetCard.CardData(gameContext.State) }, MoveCardReason.Reveal));
            }
            return gameContext;
        }

        public override List<EffectTarget> GetTargets(GameState state, GameCard source, int queuePlayerId)
        {
            List<EffectTarget> ret = new List<EffectTarget>();

            // Only hand cards of queuePlayerId for which Is holds against the source's factions
            // become card targets. Cards in other zones or of other players are never offered.
            ret.AddRange(state.GetCards(CardLocation.Hand, queuePlayerId).Where(c => c.Is(state, source.Factions(state))).Select(c => new EffectTarget(c.Id, TargetType.Card)));

            return ret;
        }

        public override string Description
        {
            get
            {
                // Reads NextEffect.Description, so a next effect must be set before this is
                // called. With MaxTargets 2 the result begins with "Loyalty 2: ".
                return $"Loyalty {MaxTargets}: {NextEffect.Description}";
            }
        }

        public override Effect Clone()
        {
            return new LoyaltyEffect(this);
        }
    }
}

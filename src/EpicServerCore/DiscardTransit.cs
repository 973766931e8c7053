/*
 * Runs CardLeavesDiscardPile triggers for each card moved from the discard pile, before it is
 * placed.
 */
namespace EpicServerCore
{
    public class DiscardTransit : CardTransit
    {
        protected override GameContext Leave(GameContext context, GameCard originalCard, ref GameCard newCard)
        {
            context = context.DoTriggers(newCard, TriggerTime.CardLeavesDiscardPile);

            return context;
        }
    }
}

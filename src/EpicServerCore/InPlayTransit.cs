/*
 * Cleans up a card that leaves play before CardTransit places it elsewhere. End-of-combat
 * properties always expire. When the card truly leaves, it is set back to prepared, and its
 * delayed end-of-turn effects, in-play and continuous properties, counters and buffs are dropped.
 */
using System.Linq;

namespace EpicServerCore
{
    public class InPlayTransit : CardTransit
    {
        protected override GameContext Leave(GameContext context, GameCard originalCard, ref GameCard newCard)
        {
            context = context.ExpireProperties(newCard.Id, BuffTiming.TillEndOfCombat, true);

            // A card staying in play keeps everything else; it is re-read so the version placed
            // includes the expiry just done.
            if (originalCard.Location == Destination)
            {
                newCard = context.State.GetCard<GameCard>(newCard.Id);
                return context;
            }

            newCard = ((Champion)newCard).SetPosition(CardPosition.Prepared);
            context = context.SetCard(newCard, false);

            var effectsToDelete =
                context.State.Effects.Where(
                    e =>
                        (e.Queue == EffectQueueEnum.DelayedEndOfTurnEffect || e.Queue == EffectQueueEnum.DelayedEndOfTurnTrigger) &&
                        e.Source.Id == originalCard.Id);

            foreach (var effectContext in effectsToDelete)
            {
                context = context.RemoveEffect(effectContext.Id);
            }

            context = context.ExpireLifeTime(newCard.Id, PropertyLifeTime.InPlay);
            context = context.ExpireProperties(newCard.Id, BuffTiming.Continuous, true);

            context = context.WithState(s => s.WithCounters(c => c.RemoveAll(originalCard.Id)));
            context = context.WithState(s => s.WithCardBuffs(l => l.RemoveAll(originalCard.Id)));
            return context;
        }
    }
}

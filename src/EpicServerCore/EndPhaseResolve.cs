/*
 * Resolves end-of-turn work in a fixed order before handing the turn over. While triggers are
 * resolving it only keeps resolving the effect queue. Otherwise it forces a discard down to seven
 * cards, readies flipped champions, expires till-end-of-turn buffs and moves delayed end-of-turn
 * effects into the normal queue. Each step that queues new work returns after resolving the queue
 * instead of going on. Only when nothing was queued does it pass the turn to the next player and
 * start a fresh main phase.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace EpicServerCore
{
    [Serializable]
    public class EndPhaseResolve : GamePhase
    {
        public EndPhaseResolve()
        {
        }

        public override GamePhaseEnum Name => GamePhaseEnum.EndPhase_ResolveEffects;


        public override GameContext Process(GameContext context)
        {
            if (context.State.ResolvingTriggers)
                return context.ResolveEffectsQueue();

            int handCount = context.State.CountCards(CardLocation.Hand, context.State.CurrentPlayerId);
            // The hand limit is seven. A hand of 10 gives count 3, which is passed as both numeric
            // arguments of the discard effect.
            if (handCount > 7)
            {
                // player needs to discard.

                int count = handCount - 7;
                // The discard has no real card behind it, so a synthetic "End of turn" event card
                // is used as its source, owned by the current player.
                context = context.AddEffect(new DiscardCardEffect(count, count, true), new EventCard("End of turn", 0), context.State.CurrentPlayer.PlayerId);
                return context.ResolveEffectsQueue();
            }

            // Only champions that are in play and flipped are changed; they are set back to
            // Prepared.
            context = context.WithState(s => s.WithCards(c => ((Champion)c).SetPosition(CardPosition.Prepared), c => c.Location == CardLocation.InPlay && ((Champion)c).Position == CardPosition.Flipped));
            context = context.ExpireProperties(BuffTiming.TillEndOfTurn);

            // The list is built first so that the loop can replace effects in the context without
            // changing the sequence it walks.
            List<EffectContext> delayedEffects = context.State.Effects.Where(e => e.Queue == EffectQueueEnum.DelayedEndOfTurnEffect).ToList();
            if (delayedEffects.Any())
            {
                foreach (EffectContext delayedEffect in delayedEffects)
                {
                    // Each delayed effect is removed and re-added with the Normal queue, which
                    // lets the next queue resolution run it.
                    context = context.RemoveEffect(delayedEffect).AddEffect(delayedEffect.WithQueue(EffectQueueEnum.Normal));
                }
                return context.ResolveEffectsQueue();
            }

            if (context.State.ResolvingTriggers)
                return context.ResolveEffectsQueue();


            context = context.WithState(s => s.WithPlayer(s.CurrentPlayer.SetPassType(PassEnum.Normal)));
            // The outgoing player's pass type is reset first; the current player is switched
            // before the turn number is raised, so the increment goes to the incoming player.
            context = context.WithState(s => s.SetCurrentPlayer(s.NextPlayer.PlayerId));
            context = context.WithState(s => s.WithPlayer(s.CurrentPlayer.SetTurnNumber(s.CurrentPlayer.TurnNumber + 1)));
            context = context.WithState(s => s.WithPlayer(s.CurrentPlayer.SetPassType(PassEnum.Normal)));


            context = context.SetPhase(new MainPhase());
            // The attacking flag is cleared so the new turn does not start mid-attack.
            return context.WithState(s =>
                s.SetAttacking(false)
            ).StartTurn();
        }
        

        public override ActionCard GetActionCard(GameCard card, GameState state, bool fast)
        {
            // No card offers any action during this phase.
            return new ActionCard { };
        }
    }
}

/*
 * Takes the targeted event card, moves it to the spell-cast area and queues its main effect. It
 * then removes one low-queue effect and banishes both the event and the source from the initiative
 * player's spell-cast area. The banish runs within this call, while the event's main effect only
 * waits in the queue.
 */
using System;
using System.Linq;

namespace EpicServerCore {
    /// <summary>
    /// • Play an event from your discard pile without paying its cost,
    /// then banish it and this card.
    /// </summary>
    [Serializable]
    public class LessonLearned : TargetedEffect {
        public LessonLearned() {}
        public LessonLearned(TargetedEffect src) : base(src) {}

        public override GameContext Execute(GameContext gameContext, EffectContext ctx) {
            gameContext.Logger.Log("Executing Lesson Learned effect {0}", GetType().Name);
            var effectCtx = ctx as TargetedEffectContext;
            var playerId = gameContext.State.InitiativePlayer.PlayerId;
            // First needs at least one card target; with none it throws instead of returning.
            var cardTarget = effectCtx.Targets.First(t => t.TargetType == TargetType.Card);
            // Comma-separated ids of the event and the source, fed to the Ids filter of the
            // selector below.
            var ids = $"{cardTarget.Id},{ctx.Source.Id}";
            var banishEffect = new SelectorEffect {
                FinalEffect = new BanishTargetEffect {
                    Shuffle = true, 
                    Mass = true
                },
                TargetSelector = CardRepository.ParseCardsTargetSelector($"Initiative.SpellCast.Ids(ids:{ids})")
            };
            var card = gameContext.State.AllCards.First(c => c.Id == cardTarget.Id);
            var eventCard = card as EventCard;
            // An event without a main effect is neither moved nor queued; only the banish below
            // still runs.
            if (eventCard.MainEffect != null) {
                // The executing player is resolved from the event's own ExecutingPlayer setting,
                // relative to the initiative player.
                GamePlayer player = gameContext.State.GetPlayer(eventCard.MainEffect.ExecutingPlayer, eventCard, effectCtx.State.InitiativePlayer.PlayerId);
                gameContext = gameContext.MoveCard(eventCard, CardLocation.SpellCast, MoveCardReason.Cast);
                gameContext =
                    gameContext.AddEffect(eventCard.MainEffect, eventCard, player.PlayerId);
            }

            // Only the first effect on the Low queue is removed, and only if one exists.
            var prepEffect =
                gameContext.State.Effects.FirstOrDefault(e => e.Queue == EffectQueueEnum.Low);
            if (prepEffect != null) {
                gameContext = gameContext.RemoveEffect(prepEffect.Id);
            }

            gameContext = banishEffect.Execute(gameContext, ctx);
            return gameContext;
        }

        public override string Description => "Play an event from your discard pile without paying its cost, then banish it and this card.";

        public override Effect Clone() {
            return new LessonLearned(this);
        }
    }
}

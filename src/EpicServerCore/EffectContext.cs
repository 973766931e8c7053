/*
 * Binds one effect to the card and player that triggered it, the queue it sits in and a game
 * state. Both constructors clone the effect and the source card. Only the main constructor also
 * copies the state, while the copy constructor shares the State reference. Execute passes this
 * context to the effect, and GetEffectInfo builds the summary sent to clients.
 */
using System;

namespace EpicServerCore
{
    [Serializable]
    public class EffectContext
    {
        public Effect Effect { get; set; }

        public GameCard Source { get; set; }

        public int PlayerId { get; set; }

        public EffectQueueEnum Queue { get; set; }

        public GameState State { get; set; }

        /// <summary>
        /// -1 until an id is assigned, as ContinuousAbility does through NextEffectId.
        /// </summary>
        public int Id = -1;

        /// <summary>
        /// Cloning here means later changes to the effect or source card do not reach this context.
        /// </summary>
        public EffectContext(int playerId, Effect effect, GameCard source, EffectQueueEnum queue, GameState state)
        {
            PlayerId = playerId;
            Effect = effect.Clone();
            Source = CardCloneFactory.CloneCard(source);
            Queue = queue;
            State = new GameState(state);
        }

        public EffectContext(EffectContext src)
        {
            Id = src.Id;
            Effect = src.Effect.Clone();
            Source = CardCloneFactory.CloneCard(src.Source);
            PlayerId = src.PlayerId;
            Queue = src.Queue;
            State = src.State;
        }

        /// <summary>
        /// The effect receives this context, so it can read Source, PlayerId and, in subclasses,
        /// targets or choices.
        /// </summary>
        public virtual GameContext Execute(GameContext rules)
        {
            return Effect.Execute(rules, this);
        }

        /// <summary>
        /// Subclasses override this so the copy keeps their own type and data.
        /// </summary>
        public virtual EffectContext WithQueue(EffectQueueEnum queue)
        {
            return new EffectContext(this) { Queue = queue };
        }

        public virtual EffectInfo GetEffectInfo(GameState state)
        {
            return new EffectInfo
            {
                Id = Id,
                Stackable = Effect.Stackable,
                Description = Effect.Description,
                SourceId = Source.Id,
                SourceName = Source.Name,
                SourceStringId = Source.StringId,
                StringId = Effect.StringId,
            };
        }
    }
}

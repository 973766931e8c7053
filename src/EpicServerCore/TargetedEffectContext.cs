/*
 * Holds a targeted effect together with its candidate targets and its min, max and cancel limits,
 * and turns them into a TargetedEffectInfo for the client. Targets are computed at construction
 * and computed again, from the passed state, in GetEffectInfo.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace EpicServerCore
{
    /// <summary>
    /// Store a selection of targets before being linearised to client
    /// </summary>
    [Serializable]
    public class TargetedEffectContext : EffectContext
    {
        /// <summary>
        /// Sets only the base fields; Effect, Targets and the limits keep their defaults.
        /// </summary>
        public TargetedEffectContext(int playerId, Effect eff, GameCard source, EffectQueueEnum queue, GameState state) :
            base(playerId, eff, source, queue, state) { }

        public TargetedEffectContext(int playerId, TargetedEffect effect, GameCard source, EffectQueueEnum queue, GameState state) :
            base(playerId, effect, source, queue, state)
        {
            // The context keeps its own clone of the effect, and Targets comes from the selector
            // run against the state at creation time.
            Effect = (TargetedEffect)effect.Clone();
            Targets = effect.GetTargets(state, source, playerId);
            MaxTargets = effect.MaxTargets;
            MinTargets = effect.MinTargets;
            CanCancel = effect.CanCancel;
        }

        public TargetedEffectContext(TargetedEffectContext src) : base(src)
        {
            Effect = (TargetedEffect)src.Effect.Clone();
            CanCancel = src.CanCancel;
            Targets = src.Targets.Select(t => new EffectTarget(t)).ToList();
            MaxTargets = src.MaxTargets;
            MinTargets = src.MinTargets;
        }

        [JsonProperty("TargetedEffect")] public TargetedEffect Effect { get; set; }
        public bool CanCancel { get; set; }
        public List<EffectTarget> Targets { get; set; }
        public int MaxTargets { get; set; }
        public int MinTargets { get; set; }

        public override EffectContext WithQueue(EffectQueueEnum queue)
        {
            // Goes through the copy constructor, which clones the effect and each target, so the
            // original context is left unchanged.
            return new TargetedEffectContext(this) { Queue = queue };
        }

        public override EffectInfo GetEffectInfo(GameState state)
        {
            var targets = Effect.GetTargets(state, Source, PlayerId);
            // MinTargets is lowered to the available count when it exceeds a non-zero number of
            // targets and cancelling is off; for example, MinTargets 3 with 2 targets gives 2.
            // Otherwise the effect's own MinTargets is sent.
            return new TargetedEffectInfo
            {
                Id = Id,
                Stackable = Effect.Stackable,
                CanCancel = CanCancel,
                Description = Effect.Description,
                StringId = Effect.StringId,
                MaxTargets = MaxTargets,
                MinTargets = MinTargets > targets.Count && targets.Count != 0 && !CanCancel ? targets.Count : Effect.MinTargets,
                SourceName = Source.Name,
                SourceStringId = Source.StringId,
                Targets = targets,
                AiTargetMode = Effect.AiTargetMode,
                SourceId = Source.Id
            };
        }
    }
}

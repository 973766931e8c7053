/*
 * Runs FinalEffect at once on targets that are either preset or resolved from TargetSelector. It
 * builds a fresh TargetedEffectContext with a newly allocated effect id. UnquenchableThirst and
 * Wither use it as a NextEffect to resolve targets at the moment it executes.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace EpicServerCore
{
    [Serializable]
    public class SelectorEffect : Effect
    {
        public SelectorEffect()
        {
        }

        public SelectorEffect(SelectorEffect src) : base(src)
        {
            // Deep copies the final effect, the selector and the target list, so a clone can be
            // changed without affecting the source. FinalEffect must be set.
            FinalEffect = (TargetedEffect)src.FinalEffect.Clone();
            TargetSelector = src.TargetSelector == null ? null : new TargetSelector(src.TargetSelector);
            Targets = src.Targets == null ? null : src.Targets.Select(t => new EffectTarget(t)).ToList();
        }

        public TargetedEffect FinalEffect { get; set; }

        public TargetSelector TargetSelector { get; set; }

        /// <summary>
        /// When non-null, these targets are used as they are and TargetSelector is not evaluated.
        /// </summary>
        public List<EffectTarget> Targets { get; set; }

        public override GameContext Execute(GameContext gameContext, EffectContext ctx)
        {
            // The context is built with player id 0 and the Normal queue. Targets come from the
            // selector only when Targets is null, which then requires TargetSelector to be set.
            TargetedEffectContext tgt = new TargetedEffectContext(0, FinalEffect, ctx.Source, EffectQueueEnum.Normal, gameContext.State)
            {
                Targets = Targets ?? TargetSelector.GetEffectTargets(gameContext.State, ctx.Source, false, ctx.PlayerId).ToList()
            };

            int effectId = 0;
            // The id is allocated from the state and stored in the context before FinalEffect
            // runs.
            gameContext = gameContext.WithState(s => s.NextEffectId(out effectId));
            tgt.Id = effectId;

            return FinalEffect.Execute(gameContext, tgt);
        }

        public override Effect Clone()
        {
            return new SelectorEffect(this);
        }
    }
}

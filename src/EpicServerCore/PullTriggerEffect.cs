/*
 * Fires the triggers registered for Trigger on each target card in turn. Each run receives the
 * context returned by the previous one, so the triggers of a later target see what earlier ones
 * changed.
 */
using System;
using System.Collections.Generic;
using Qualenia.Xml;

namespace EpicServerCore
{
    [Serializable]
    public class PullTriggerEffect : TargetedEffect
    {
        public PullTriggerEffect()
        {
        }

        public PullTriggerEffect(PullTriggerEffect src) : base(src)
        {
            Property = src.Property;
            Trigger = src.Trigger;
        }

        [FromXml(PropertyName = "Property")]
        public string Property { get; set; }

        [FromXml(PropertyName = "Trigger")]
        public TriggerTime Trigger { get; set; }

        public override GameContext ApplyCardEffect(IEnumerable<GameCard> targets, GameContext gameCtx, EffectContext effectCtx)
        {
            foreach (GameCard targetCard in targets)
            {
                // Triggers run in the order the targets are enumerated.
                gameCtx = gameCtx.DoTriggers(targetCard, Trigger);
            }
            return gameCtx;
        }

        public override Effect Clone()
        {
            return new PullTriggerEffect(this);
        }
    }
}

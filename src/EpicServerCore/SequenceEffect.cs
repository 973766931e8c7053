/*
 * Effect that runs a list of powers in order. On execution each power is checked against its costs
 * and conditions for the effect's source card, and every power that passes is enqueued by id on
 * the game context in list order.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace EpicServerCore
{
    /// <summary>
    /// Execute a multiple powers,
    /// Check every power availability
    /// </summary>
    [Serializable]
    public class SequenceEffect : Effect
    {
        public SequenceEffect()
        {
            Powers = new List<Power>();
        }
        public SequenceEffect(SequenceEffect src):
            base(src)
        {
            Powers = src.Powers.Select(p => new Power(p)).ToList();
        }
        public List<Power> Powers { get; set; }

        public override GameContext Execute(GameContext gameContext, EffectContext ctx)
        {
            foreach (var p in Powers)
            {
                // Available is written back onto the Power object itself; a power with no costs
                // and no conditions counts as available, because both checks are vacuously true.
                p.Available = p.Costs.TrueForAll(c => c.IsPayable(ctx.Source, gameContext.State)) &&
                              p.Conditions.All(c => c.IsMet(ctx.Source, gameContext.State));
                if (p.Available)
                    gameContext = gameContext.EnqueuePowerEffect(p.Id);
            }
            return gameContext;
        }

        public override Effect Clone()
        {
            return new SequenceEffect(this);
        }
    }
}

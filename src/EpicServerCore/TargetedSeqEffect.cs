/*
 * Targeted effect that fans out into a list of powers. Each power whose conditions hold for the
 * source is either run at once with this effect's context, or wrapped in a new effect context with
 * a fresh id and added to the game's effect queue. Only conditions are checked here, not costs.
 */
using System;
using System.Linq;
using Newtonsoft.Json;

namespace EpicServerCore
{
    [Serializable]
    public class TargetedSeqEffect : TargetedEffect
    {
        public TargetedSeqEffect()
        {
        }
        public TargetedSeqEffect(TargetedSeqEffect src): base(src)
        {
            Powers = src.Powers.Select(p => new Power(p)).ToArray();
        }

        public Power[] Powers;

        public override GameContext Execute(GameContext gameContext, EffectContext ctx)
        {
            var effectCtx = ctx as TargetedEffectContext;

            foreach (var p in Powers)
            {
                if (!p.Conditions.All(c => c.IsMet(ctx.Source, gameContext.State)))
                    continue;

                // Only powers timed atEndOfCurrentEffect run inline. Every other timing is queued:
                // on the low queue for EndOfTurnTrigger and on the normal queue otherwise.
                if ( p.Effect.Time != DelayedEffectTime.atEndOfCurrentEffect)
                {
                    EffectQueueEnum effectQueueEnum = (p.Effect.Time == DelayedEffectTime.EndOfTurnTrigger) ? EffectQueueEnum.Low : EffectQueueEnum.Normal;

                    int effectId = 0;
                    gameContext = gameContext.WithState(s => s.NextEffectId(out effectId));
                    EffectContext effect;

                    GamePlayer owner = GameState_TargetSelectorPlayer.GetPlayer(gameContext.State, p.Effect.ExecutingPlayer, ctx.Source,-1);
                    
                    // A SelectorEffect receives this effect's chosen targets. When that is exactly
                    // one card, the card becomes the new context's source; otherwise the original
                    // source is kept.
                    if (p.Effect is SelectorEffect)
                    {
                        (p.Effect as SelectorEffect).Targets = effectCtx.Targets;
                        if (effectCtx.Targets.Count == 1 && (effectCtx.Targets[0].TargetType == TargetType.Card))
                        {
                            effect = new EffectContext(owner.PlayerId, p.Effect, gameContext.State.GetCard<GameCard>(effectCtx.Targets[0].Id), effectQueueEnum, gameContext.State);
                        }
                        else
                        {
                            effect = new EffectContext(owner.PlayerId, p.Effect, ctx.Source, effectQueueEnum, gameContext.State);
                        }
                    }
                    else
                    {
                        (p.Effect as TargetedEffect).TargetSelector = TargetSelector;
                        // Any other power effect is treated as a TargetedEffect and given this
                        // effect's selector. It gets a new TargetedEffectContext whose targets are
                        // computed afresh from the current state. Targets and the selector are
                        // written onto the power's own effect object.
                        effect = new TargetedEffectContext(owner.PlayerId, p.Effect as TargetedEffect, ctx.Source, effectQueueEnum, gameContext.State);
                    }
                    effect.Id = effectId;
                    gameContext = gameContext.AddEffect(effect);
                }
                else
                    gameContext = p.Effect.Execute(gameContext, ctx);
            }
            return gameContext;
        }

        public override Effect Clone()
        {
            return new TargetedSeqEffect(this);
        }
    }
}

/*
 * Base effect that acts on targets held in its context. Execute re-checks the chosen targets
 * against the selector, applies the card part in one call and the player part one player at a
 * time, and may queue a follow-up effect. ApplyCardEffect and ApplyPlayerEffect return the context
 * unchanged here and are meant to be overridden.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Qualenia.Core;
using Qualenia.Xml;

namespace EpicServerCore
{
    /// <summary>
    /// Represente effect with targets,
    /// defined by target criterias,
    /// generated on server per state
    /// </summary>
    [Serializable]
    [Obfuscation(Exclude = false, ApplyToMembers = true)]
    public class TargetedEffect : Effect
    {
        public TargetedEffect()
        {
            Evals = new List<CardEval>();
        }
        public TargetedEffect(TargetedEffect src) : base(src)
        {
            MaxTargets = src.MaxTargets;
            MinTargets = src.MinTargets;
            CanCancel = src.CanCancel;
            Shuffle = src.Shuffle;
            Mass = src.Mass;
            // The selector is deep-copied and NextEffect is cloned, but Evals is assigned by
            // reference, so the copy shares that list with the source.
            TargetSelector = src.TargetSelector == null ? null : new TargetSelector(src.TargetSelector);
            NextEffect = src.NextEffect?.Clone();
            AiTargetMode = src.AiTargetMode;
            Evals = src.Evals;
            TargetEffectType = src.TargetEffectType;
        }

        [FromXml(PropertyName = "CanCancel")] public bool CanCancel { get; set; }
        /// <summary>
        /// MaxTargets and MinTargets both default to 1; MaxTargets also gates NextEffect in
        /// Execute.
        /// </summary>
        [FromXml(PropertyName = "MaxTargets")] public int MaxTargets = 1;
        [FromXml(PropertyName = "MinTargets")] public int MinTargets = 1;
        [FromXml(PropertyName = "Shuffle")] public bool Shuffle = false;
        [FromXml(PropertyName = "Mass")] public bool Mass = false;
        public TargetSelector TargetSelector { get; set; }
        public Effect NextEffect { get; set; }
        [FromXml(PropertyName = "AiTargetMode")] public AiTargetMode AiTargetMode;
        [JsonIgnore] public List<CardEval> Evals;
        [FromXml(PropertyName = "TargetEffectType")] public string TargetEffectType;

        public virtual GameContext ApplyPlayerEffect(GamePlayer target, GameContext gameCtx, EffectContext effectCtx)
        {
            return gameCtx;
        }

        public virtual GameContext ApplyCardEffect(IEnumerable<GameCard> targets, GameContext gameCtx, EffectContext effectCtx)
        {
            return gameCtx;
        }

        public override GameContext Execute(GameContext gameContext, EffectContext ctx)
        {
            var effectCtx = ctx as TargetedEffectContext;
            var playerTargets = effectCtx.Targets.Where(t => t.TargetType == TargetType.Player);
            if (TargetSelector != null)
            {
                // The selector is re-run against the current state. Every chosen target must match
                // one of its results by both Id and TargetType, otherwise the effect throws before
                // anything is applied.
                var selectorTargets = TargetSelector.GetEffectTargets(gameContext.State, ctx.Source, true, ctx.PlayerId);
                if (effectCtx.Targets.Any(effectTarget => !selectorTargets.Any(t => t.Id == effectTarget.Id && t.TargetType == effectTarget.TargetType)))
                    throw new Exception("Invalid target");
            }
            var cardTargets = effectCtx.Targets.Where(t => t.TargetType == TargetType.Card);
            // With Shuffle set, card targets are reordered using the state's random source. Ids
            // that no longer resolve to a card are dropped rather than passed on.
            var cards = (Shuffle ? cardTargets.ToList().ShuffleList(gameContext.State.Random) : cardTargets)
                .Select(c => gameContext.State.GetCard<GameCard>(c.Id)).Where(t => t != null).ToList();

            gameContext = ApplyCardEffect(cards, gameContext, ctx);
            foreach (var t in playerTargets)
            {
                gameContext = ApplyPlayerEffect(gameContext.State.GetPlayer(t.Id), gameContext, ctx);
            }
            // The follow-up runs only when the number of chosen targets equals MaxTargets, so with
            // MaxTargets 2 and one target chosen, NextEffect is skipped. It goes on the high queue
            // for the player that its ExecutingPlayer setting resolves to relative to the source.
            if (NextEffect != null && effectCtx.Targets.Count == MaxTargets)
            {
                GamePlayer player = GameState_TargetSelectorPlayer.GetPlayer(gameContext.State, NextEffect.ExecutingPlayer, ctx.Source, -1);
                gameContext = gameContext.AddEffect(NextEffect, ctx.Source, player.PlayerId, EffectQueueEnum.High);
            }
            return gameContext;
        }

        public virtual List<EffectTarget> GetTargets(GameState state, GameCard source, int queuePlayerId)
        {
            // Without a selector there are no legal targets, so callers get an empty list.
            return TargetSelector == null ? new List<EffectTarget>() : TargetSelector.GetEffectTargets(state, source, true, queuePlayerId);
        }

        public override Effect Clone()
        {
            return new TargetedEffect(this);
        }
    }
}

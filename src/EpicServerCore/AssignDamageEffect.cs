/*
 * Holds the data for an effect that turns damage sources into damage assignments, and applies
 * those assignments to the game. There are two setups: event-style, with fixed Sources values and
 * a TargetSelector, or preset DamageSources and DamageTargets lists. The effect's context computes
 * the assignments. Execute then commits them through GameContext and returns the new context.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using Qualenia.Xml;

namespace EpicServerCore
{
    [Serializable]
    [System.Reflection.Obfuscation(ApplyToMembers = true, Exclude = false)]
    public class AssignDamageEffect : Effect
    {
        public AssignDamageEffect()
        {
        }

        /// <summary>
        /// Deep-copies the nested selector, sources and targets so that the clone and the original
        /// can change independently. Evals is not copied and starts empty.
        /// </summary>
        public AssignDamageEffect(AssignDamageEffect src) : base(src)
        {
            Sources = src.Sources?.Select(s => s).ToArray();
            UiEffectId = src.UiEffectId;
            TargetSelector = src.TargetSelector == null ? null : new TargetSelector(src.TargetSelector);
            DamageSources = src.DamageSources?.Select(s => new DamageSource(s)).ToList();
            DamageTargets = src.DamageTargets?.Select(t => new DamageTarget(t)).ToList();
            TargetEffectType = src.TargetEffectType;
        }

        /// <summary>
        /// Fixed damage amounts for event-style damage. A null value means the effect uses the
        /// preset DamageSources and DamageTargets lists instead.
        /// </summary>
        [FromXml(PropertyName = "Sources")]
        public int[] Sources { get; set; }
        [FromXml(PropertyName = "UiEffectId")]
        public string UiEffectId { get; set; }
        public TargetSelector TargetSelector { get; set; }

        [FromXml(PropertyName = "TargetEffectType")]
        public string TargetEffectType;

        [JsonIgnore]
        public List<CardEval> Evals = new List<CardEval>();

        /// <summary>
        /// Used by the context only when Sources is null. The context takes these lists as they are
        /// instead of copying them.
        /// </summary>
        public List<DamageSource> DamageSources = new List<DamageSource>();
        public List<DamageTarget> DamageTargets = new List<DamageTarget>();

        /// <summary>
        /// Records the context's assignments first. Event-style effects, where Sources is set, also
        /// apply the damage under UiEffectId and resolve results for every champion in play.
        /// Preset-list effects stop after recording.
        /// </summary>
        public override GameContext Execute(GameContext gameContext, EffectContext ctx)
        {
            // The context must be an AssignDamageEffectContext; the code does not check the cast
            // before using it.
            var c = ctx as AssignDamageEffectContext;
            gameContext = gameContext.AssignDamage(c.Assignments);
            if (Sources == null) return gameContext;
            gameContext = gameContext.ApplyDamage(UiEffectId);
            gameContext = gameContext.ResolveDamageResults(gameContext.State.GetCards(CardLocation.InPlay).OfType<Champion>().ToList(), false);
            return gameContext;
        }

        public override string Description => "Assign damage effect";

        public override Effect Clone()
        {
            return new AssignDamageEffect(this);
        }
    }
}

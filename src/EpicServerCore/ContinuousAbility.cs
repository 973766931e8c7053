/*
 * Applies an ability's effects whenever it is activated, but only while all of its conditions
 * hold. Targets are selected once per activation and shared by every effect. Each effect then runs
 * in its own TargetedEffectContext, which gets a fresh id from the state before it executes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Qualenia.Xml;

namespace EpicServerCore
{   
    [Serializable]
    public class ContinuousAbility : Ability
    {
        public TargetSelector TargetSelector { get; set; }
        /// <summary>
        /// The copy constructor shares this list instead of copying it, so adding or removing
        /// effects on a copy also changes the source.
        /// </summary>
        public List<Effect> Effects { get; set; }
        [FromXml(PropertyName = "Property")]
        public string Property;
        [FromXml(PropertyName = "Offense")]
        public int Offense;
        [FromXml(PropertyName = "Defense")]
        public int Defense;

        /// <summary>
        /// TargetSelector stays null here and must be set before Activate is called.
        /// </summary>
        public ContinuousAbility()
        {
            Conditions = new List<Condition>();
            Effects = new List<Effect>();
        }

        public ContinuousAbility(ContinuousAbility src) : base(src)
        {
            TargetSelector = src.TargetSelector == null ? null : new TargetSelector(src.TargetSelector);
            Effects = src.Effects;
            Property = src.Property;
            Offense = src.Offense;
            Defense = src.Defense;
        }

        public override GameContext Activate(GameContext gameContext, GameCard source)
        {
            // If any condition fails, the context is returned unchanged and no targets are
            // selected.
            if (!Conditions.All(c => c.IsMet(source, gameContext.State)))
            {
                return gameContext;
            }
            var targets = TargetSelector.GetEffectTargets(gameContext.State, source, false);
            foreach (var effect in Effects)
            {
                // Player id 0 and the Normal queue are fixed for every effect this ability runs.
                var tgtEffectCtx = new TargetedEffectContext(0, effect, source, EffectQueueEnum.Normal, gameContext.State) { Targets = targets };
                // NextEffectId writes the new id straight into the context through the out
                // parameter before the effect executes.
                gameContext = gameContext.WithState(s => s.NextEffectId(out tgtEffectCtx.Id));
                gameContext = effect.Execute(gameContext, tgtEffectCtx);
            }
            return gameContext;
        }
    }
}

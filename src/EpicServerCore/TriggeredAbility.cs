/*
 * When activated, queues the ability's effect for the executing player if every condition holds
 * for the source card, and otherwise returns the context unchanged. TriggerTime is loaded from XML
 * and carried over by the copy constructor.
 */
using System;
using System.Linq;
using System.Reflection;

namespace EpicServerCore
{
    [Serializable]
    [ObfuscationAttribute(Exclude = false, ApplyToMembers = true)]
    public class TriggeredAbility : Ability
    {
        [Qualenia.Xml.FromXml(PropertyName = "TriggerTime")]
		public TriggerTime[] TriggerTime;

        public TriggeredAbility()
        {
            /* Needed for serialization */
        }

        public TriggeredAbility(TriggeredAbility src) : base(src)
        {
            Id = src.Id;
            // Select and ToArray build a new array, so the copy does not share the source's array.
            TriggerTime = src.TriggerTime.Select(t => t).ToArray();
        }
        public int Id { get; set; }
        public override GameContext Activate(GameContext context, GameCard source)
        {
            if (!Conditions.All(c => c.IsMet(source, context.State)))
            {
                return context;
            }
            // Effects raised while triggers are already resolving go to Trigger2 instead of
            // Trigger1.
            var queue = EffectQueueEnum.Trigger1;
            if (context.State.ResolvingTriggers)
            {
                queue = EffectQueueEnum.Trigger2;
            }
            var player = GameState_TargetSelectorPlayer.GetPlayer(context.State, Effect.ExecutingPlayer, source, -1);
            return context.AddEffect(Effect, source, player.PlayerId, queue);
        }
    }
}

/*
 * Holds the pending state of a choice effect: the list of powers a player may pick from, each
 * flagged as available or not. The constructor copies the effect's choices and computes
 * availability once. GetEffectInfo recomputes it against whatever state it is given and builds the
 * client-facing ChoiceEffectInfo. Execute then plays the power picked by index.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace EpicServerCore
{
    [Serializable]
    public class ChoiceEffectContext : EffectContext
    {
        /// <summary>
        /// Per-context copies of the powers, so setting Available here never touches the powers on
        /// the effect.
        /// </summary>
        public List<Power> Choices;

        /// <summary>
        /// Each power is copied so that the new context can change availability on its own; State
        /// is still shared through the base copy constructor.
        /// </summary>
        public ChoiceEffectContext(ChoiceEffectContext src) : base(src)
        {
            Choices = src.Choices.Select(c =>
            {
                var newChoice = new Power(c);
                return newChoice;
            }).ToList();
        }

        public ChoiceEffectContext(int playerId, ChoiceEffect effect, GameCard source, EffectQueueEnum queue, GameState state) : base(playerId, effect, source, queue, state)
        {
            Choices = effect.Choices.Select(c => new Power(c)).ToList();
            foreach (var power in Choices)
            {
                // A power is available only if every cost is payable and every condition is met;
                // an empty list counts as satisfied.
                power.Available = power.Costs.TrueForAll(c => c.IsPayable(source, state)) &&
                                  power.Conditions.All(c => c.IsMet(source, state));
            }
        }

        /// <summary>
        /// choiceIdx must be within Choices; an out-of-range index throws from the list indexer.
        /// </summary>
        public GameContext Execute(GameContext gameContext, int choiceIdx)
        {
            return gameContext.PlayPower(Choices[choiceIdx].Id);
        }

        /// <summary>
        /// Goes through the copy constructor, so the result stays a ChoiceEffectContext with copied
        /// choices.
        /// </summary>
        public override EffectContext WithQueue(EffectQueueEnum queue)
        {
            return new ChoiceEffectContext(this) { Queue = queue };
        }

        /// <summary>
        /// This also overwrites Available on the stored powers, so later reads see availability as
        /// of this state.
        /// </summary>
        public override EffectInfo GetEffectInfo(GameState state)
        {
            var effect = new ChoiceEffectInfo
            {
                Id = Id,
                Stackable = Effect.Stackable,
                Description = Effect.Description,
                StringId = Effect.StringId,
                SourceName = Source.Name,
                SourceStringId = Source.StringId,
                Choices = new List<ChoiceInfo>(),
                SourceId = Source.Id,
            };
            foreach (var power in Choices)
            {
                power.Available = power.Costs.TrueForAll(c => c.IsPayable(Source, state)) &&
                                  power.Conditions.All(c => c.IsMet(Source, state));
                var choice = new ChoiceInfo
                {
                    Available = power.Available,
                    Description = power.Effect.Description,
                    StringId = power.StringId,
                    Costs = new List<PowerCostEnum>()
                };
                // Only the cost types are sent to the client; cost amounts and other details are
                // left out.
                foreach (var cost in power.Costs)
                {
                    choice.Costs.Add(cost.CostType);
                }

                effect.Choices.Add(choice);
            }

            return effect;
        }
    }
}

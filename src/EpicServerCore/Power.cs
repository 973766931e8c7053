/*
 * An ability that, when all its conditions hold, pays each cost in list order and then adds its
 * effect for the executing player. Every step returns a new GameContext that the next step builds
 * on.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace EpicServerCore
{
    [Serializable, System.Reflection.Obfuscation(Exclude = false, ApplyToMembers = true)]
    public class Power : Ability
    {
        public int Id;

        public Power()
        {
            this.Costs = new List<PowerCost>();
        }

        public Power(Power src) :
            base(src)
        {
            this.Id = src.Id;
            // Costs are cloned one by one through PowerCostCloneFactory, so a copy does not share
            // cost objects with its source.
            this.Costs = src.Costs.Select(PowerCostCloneFactory.Clone).ToList();
            this.Available = src.Available;
            this.StringId = src.StringId;
        }

        #region " XML properties "
        public List<PowerCost> Costs { get; set; }

        #endregion " XML properties

        public bool Available { get; set; }

        [Qualenia.Xml.FromXml(PropertyName = "StringId")]
        public string StringId { get; set; }

        public override GameContext Activate(GameContext context, GameCard source)
        {
            // If any condition is unmet, the context is returned unchanged, so no cost is paid and
            // no effect is added.
            if (! Conditions.All(c => c.IsMet(source, context.State)))
                return context;

            var a = GameState_TargetSelectorPlayer.GetPlayer(context.State, this.Effect.ExecutingPlayer, source);

            // An earlier payment can replace the card in the state, so it is found again by Id
            // before each cost. First throws InvalidOperationException when no card with that Id
            // remains in that location.
            foreach (var cost in Costs)
            {
                // make sure cards are always updated for each cost
                source = context.State.GetCards(source.Location, source.ControllerId(context.State)).First(c => c.Id == source.Id);
                context = cost.Pay(context, source);
            }

            // The effect is added to the context produced after all costs are paid, so it sees
            // their results.
            context = context.AddEffect(this.Effect, source, a.PlayerId);
            
            return context;
        }
    }
}

/*
 * Two CountCondition variants that sum the Defense of the opponent's in-play champions. One sums
 * those with the Attacker property and the other those with the Blocker property, and both compare
 * the sum using the thresholds inherited from CountCondition. Each IsMet call overwrites Property
 * and TargetSelector on the instance with fixed values, so anything set there beforehand is
 * replaced at the first evaluation.
 */
using System;
using System.Linq;

namespace EpicServerCore
{
    [Serializable, System.Reflection.Obfuscation(Exclude = false, ApplyToMembers = true)]
    public class OppAttackersDefenseCondition : CountCondition
    {
        public OppAttackersDefenseCondition() { }

        public OppAttackersDefenseCondition(OppAttackersDefenseCondition src) :
            base(src)
        { }

        public override bool IsMet(GameCard card, GameState state)
        {
            this.Property = "Defense";
            this.TargetSelector = CardRepository.ParseCardsTargetSelector("Opponent.InPlay.Is(Property:Attacker)");
            // Cast<Champion> throws InvalidCastException if the selector yields a non-champion
            // card. Defense is evaluated against the current state, so attackers with 2 and 3
            // defense give 5.
            int result = this.TargetSelector.GetCardTargets(state).Cast<Champion>().Sum(c => c.Defense(state));

            // Same order as CountCondition: the first non-empty threshold of Gt, Gte, Lt, Lte, Eq,
            // NotEq decides. Each value may be a plain number or a Player.Property reference.
            if (!String.IsNullOrEmpty(this.Gt))
                return result > this.GetComparisonValue(Gt, state);
            if (!String.IsNullOrEmpty(this.Gte))
                return result >= this.GetComparisonValue(Gte, state);
            if (!String.IsNullOrEmpty(this.Lt))
                return result < this.GetComparisonValue(Lt, state);
            if (!String.IsNullOrEmpty(this.Lte))
                return result <= this.GetComparisonValue(Lte, state);
            if (!String.IsNullOrEmpty(this.Eq))
                return result == this.GetComparisonValue(Eq, state);
            if (!String.IsNullOrEmpty(this.NotEq))
                return result != this.GetComparisonValue(NotEq, state);

            // With no threshold set, any positive total defense is enough.
            return result > 0;
        }

        public override Condition Clone()
        {
            return new OppAttackersDefenseCondition(this);
        }
    }

    [Serializable, System.Reflection.Obfuscation(Exclude = false, ApplyToMembers = true)]
    public class OppDefendersDefenseCondition : CountCondition
    {
        public OppDefendersDefenseCondition() { }

        public OppDefendersDefenseCondition(OppDefendersDefenseCondition src) :
            base(src)
        { }

        public override bool IsMet(GameCard card, GameState state)
        {
            this.Property = "Defense";
            // Same as the attacker variant, but selects opposing champions that have the Blocker
            // property.
            this.TargetSelector = CardRepository.ParseCardsTargetSelector("Opponent.InPlay.Is(Property:Blocker)");
            int result = this.TargetSelector.GetCardTargets(state).Cast<Champion>().Sum(c => c.Defense(state));

            if (!String.IsNullOrEmpty(this.Gt))
                return result > this.GetComparisonValue(Gt, state);
            if (!String.IsNullOrEmpty(this.Gte))
                return result >= this.GetComparisonValue(Gte, state);
            if (!String.IsNullOrEmpty(this.Lt))
                return result < this.GetComparisonValue(Lt, state);
            if (!String.IsNullOrEmpty(this.Lte))
                return result <= this.GetComparisonValue(Lte, state);
            if (!String.IsNullOrEmpty(this.Eq))
                return result == this.GetComparisonValue(Eq, state);
            if (!String.IsNullOrEmpty(this.NotEq))
                return result != this.GetComparisonValue(NotEq, state);

            return result > 0;
        }

        public override Condition Clone()
        {
            return new OppDefendersDefenseCondition(this);
        }
    }

}

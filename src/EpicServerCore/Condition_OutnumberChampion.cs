/*
 * Compares how many champions each side can bring into combat. The attackers are the current
 * player's in-play champions that can attack, and the blockers are the next player's in-play
 * champions in the Prepared position. OutnumberChampionCondition tests how far blockers exceed
 * attackers. OutnumberDamageCondition takes how far attackers exceed blockers, picks that many of
 * the current player's attackers and sums their Offense.
 */
using System;
using System.Linq;

namespace EpicServerCore
{
    [Serializable, System.Reflection.Obfuscation(Exclude = false, ApplyToMembers = true)]
    public class OutnumberChampionCondition : CountCondition
    {
        public OutnumberChampionCondition() { }

        public OutnumberChampionCondition(OutnumberChampionCondition src) :
            base(src)
        { }

        public override bool IsMet(GameCard card, GameState state)
        {
            // The selectors are parsed from fixed strings on every call, so the counts always come
            // from the state passed in.
            TargetSelector currentSelector = CardRepository.ParseCardsTargetSelector("Current.InPlay.CanAttack");
            TargetSelector nextSelector = CardRepository.ParseCardsTargetSelector("Next.InPlay.Position(Position:Prepared)");

            var attackers = currentSelector.GetCardTargets(state).Count();

            var blockers = nextSelector.GetCardTargets(state).Count();

            // Does defender have more available champions than attack
            var champDif = blockers - attackers;

            // If blockers do not outnumber attackers, the condition fails before any threshold is
            // looked at. For example, 2 attackers against 2 blockers give 0 and return false.
            if (champDif <= 0)
                return false;

            // Thresholds are compared with the surplus: 2 attackers and 5 blockers give 3, so Gte
            // "3" passes and Gt "3" fails.
            if (!String.IsNullOrEmpty(this.Gt))
                return champDif > this.GetComparisonValue(Gt, state);
            if (!String.IsNullOrEmpty(this.Gte))
                return champDif >= this.GetComparisonValue(Gte, state);
            if (!String.IsNullOrEmpty(this.Lt))
                return champDif < this.GetComparisonValue(Lt, state);
            if (!String.IsNullOrEmpty(this.Lte))
                return champDif <= this.GetComparisonValue(Lte, state);
            if (!String.IsNullOrEmpty(this.Eq))
                return champDif == this.GetComparisonValue(Eq, state);
            if (!String.IsNullOrEmpty(this.NotEq))
                return champDif != this.GetComparisonValue(NotEq, state);

            return champDif > 0;
        }

        public override Condition Clone()
        {
            return new OutnumberChampionCondition(this);
        }
    }
    
    [Serializable, System.Reflection.Obfuscation(Exclude = false, ApplyToMembers = true)]
    public class OutnumberDamageCondition : CountCondition
    {
        public OutnumberDamageCondition() { }

        public OutnumberDamageCondition(OutnumberDamageCondition src) :
            base(src)
        { }

        public override bool IsMet(GameCard card, GameState state)
        {
            // This must be assigned before GetPropertyValue runs, because that method reads
            // Property to choose which value to sum.
            Property = "Offense";

            TargetSelector currentSelector = CardRepository.ParseCardsTargetSelector("Current.InPlay.CanAttack");
            TargetSelector nextSelector    = CardRepository.ParseCardsTargetSelector("Next.InPlay.Position(Position:Prepared)");

            var attackers = currentSelector.GetCardTargets(state).Count();

            var blockers = nextSelector.GetCardTargets(state).Count();

            // Here the surplus runs the other way: 4 attackers against 1 blocker give 3.
            var champDif = attackers - blockers;

            if (champDif <= 0)
                return false;

            // This is stored on the instance because GetPropertyValue reads TargetSelector. The
            // selector keeps champDif attackers after ordering by Offense, so with champDif 3 it
            // sums the Offense of three attackers, each plus Constant.
            this.TargetSelector = CardRepository.ParseCardsTargetSelector(String.Format("Current.InPlay.CanAttack.OrderBy(Offense).Take({0})", champDif));
            
            int result = GetPropertyValue(card, state);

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

            // With no threshold set, any positive summed Offense is enough.
            return result > 0;
        }

        public override Condition Clone()
        {
            return new OutnumberDamageCondition(this);
        }
    }

}

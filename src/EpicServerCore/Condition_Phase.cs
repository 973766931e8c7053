/*
 * PhaseCondition is met when the name of the state's current phase equals Phase from XML.
 * CombatCondition is met in every phase except the two it lists.
 */
using System;
using System.Linq;

namespace EpicServerCore
{
    [Serializable, System.Reflection.Obfuscation(Exclude = false, ApplyToMembers = true)]
    public class PhaseCondition : Condition
    {
        [Qualenia.Xml.FromXml(PropertyName = "Phase")]
        public GamePhaseEnum Phase;

        public PhaseCondition() { }

        public PhaseCondition(PhaseCondition src) :
            base(src)
        {
            this.Phase = src.Phase;
        }

        public override bool IsMet(GameCard card, GameState state)
        {
            return state.Phase.Name == this.Phase;
        }

        public override Condition Clone()
        {
            return new PhaseCondition(this);
        }
    }

    [Serializable, System.Reflection.Obfuscation(Exclude = false, ApplyToMembers = true)]
    public class CombatCondition : Condition
    {
        public CombatCondition() { }

        public CombatCondition(CombatCondition src) :
            base(src)
        { }

        public override bool IsMet(GameCard card, GameState state)
        {
            // Any phase other than Cur_MainPhase and Opp_EndPhase passes. A value added to
            // GamePhaseEnum therefore counts here unless it is also put in this array.
            return ! new GamePhaseEnum[] { GamePhaseEnum.Cur_MainPhase, GamePhaseEnum.Opp_EndPhase }.Contains(state.Phase.Name);
        }

        public override Condition Clone()
        {
            return new CombatCondition(this);
        }
    }
}

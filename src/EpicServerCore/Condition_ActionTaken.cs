/*
 * Two flag conditions that read only state.ActionTaken and ignore the card. ActionTakenCondition
 * is met when the flag is set, and NoActionTakenCondition is met when it is not.
 */
using System;

namespace EpicServerCore
{
    [Serializable, System.Reflection.Obfuscation(Exclude = false, ApplyToMembers = true)]
    public class ActionTakenCondition : Condition
    {
        public ActionTakenCondition() { }

        /// <summary>
        /// This constructor is private, so copies of this type can only be made through Clone.
        /// </summary>
        private ActionTakenCondition(ActionTakenCondition src) :
            base(src)
        { }

        public override bool IsMet(GameCard card, GameState state) { return state.ActionTaken; }

        public override Condition Clone()
        {
            return new ActionTakenCondition(this);
        }
    }

    [Serializable, System.Reflection.Obfuscation(Exclude = false, ApplyToMembers = true)]
    public class NoActionTakenCondition : Condition
    {
        public NoActionTakenCondition() { }

        public NoActionTakenCondition(NoActionTakenCondition src) :
            base(src)
        { }

        public override bool IsMet(GameCard card, GameState state) { return ! state.ActionTaken; }

        public override Condition Clone()
        {
            return new NoActionTakenCondition(this);
        }
    }
}

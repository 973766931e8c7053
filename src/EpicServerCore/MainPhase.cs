/*
 * Decides which phase follows the main phase and whether it is passed through at once. If an
 * attack is under way it moves to the attack phase with the current player. Otherwise it moves to
 * the end phase with the next player and passes when the turn went by with no action or a pass
 * applies. ResolveRighteous runs on every path before returning. GetActionCard reports what a card
 * may do in this phase.
 */
using System;

namespace EpicServerCore
{
    [Serializable]
    public class MainPhase : GamePhase
    {
        public MainPhase()
        {

        }

        public override GamePhaseEnum Name => GamePhaseEnum.Cur_MainPhase;

        public override GameContext Process(GameContext context)
        {
            // This relies on enum order: pass types below PassedAfterUsingPower are reset to
            // Normal, but only while no attackers are present.
            if (context.State.NextPlayer.PassType < PassEnum.PassedAfterUsingPower && !context.State.HasAttackers)
            {
                context = context.WithState(s => s.WithPlayer(context.State.NextPlayer.SetPassType(PassEnum.Normal)));
            }

            if (context.State.IsAttacking)
            {
                context = context.SetPhase(new AttackCurrent(), context.State.CurrentPlayer.PlayerId);
                if (AutoPass(context) || context.State.CurrentPlayer.PassType > PassEnum.Normal)
                    return context.ResolveRighteous().Pass();
            }
            else
            {
                // When the last phase was the opponent's end phase and no action was taken since,
                // the turn is passed.
                bool passTurn = context.State.LastGamePhase == GamePhaseEnum.Opp_EndPhase && !context.State.ActionTaken;

                context = context.SetPhase(new EndPhase(), context.State.NextPlayer.PlayerId);
                passTurn = passTurn || AutoPass(context) || context.State.InitiativePlayer.PassType > PassEnum.Normal;

                if (passTurn)
                {
                    return context.ResolveRighteous().Pass();
                }
            }

            return context.ResolveRighteous();
        }

        public override ActionCard GetActionCard(GameCard card, GameState state, bool fast)
        {
            ActionCard c = base.GetActionCard(card, state, fast);
            c.CanPlay = CanPlay(card, state, false);
            c.CanUsePowers = CanUsePowers(card, state);
            // Powers are looked up only when the card can use them.
            if (c.CanUsePowers)
            {
                c.Powers = GetCardPowers(card, state);
            }
            if (card.Location == CardLocation.InPlay)
            {
                c.CanAttack = CanAttack(card, state);
            }
            // A fast query skips the effect lookup even for a playable card.
            if (c.CanPlay && !fast)
            {
                c.Effect = GetEffects(card, state);
            }
            return c;
        }
    }
}

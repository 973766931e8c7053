/*
 * Scores champions for a buff. A champion controlled by the player that OtherPlayer returns for
 * the resolving player gets -25, and every other card scores 0.
 */
using System;

namespace EpicServerCore
{
    public class BuffTargetEvaluator : BaseTargetEvaluator 
    {
        protected override int EvaluateCard(GameCard card, GameState state)
        {
            var num = 0;

            if (!(card is Champion))
            {
                return num;
            }

            var champ = card as Champion;

            // always buff own cards
            if (champ.ControllerId(state) == state.OtherPlayer(state.ResolvingPlayerId).PlayerId)
            {
                num -= 25;
            }

            return num;
        }

        protected override int EvaluatePlayer(GamePlayer player, GameState state)
        {
            throw new NotSupportedException();
        }

    }
}

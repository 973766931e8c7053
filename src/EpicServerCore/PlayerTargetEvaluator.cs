/*
 * Scores only players: 10 for any player other than the resolving player and 0 for the resolving
 * player, while card targets throw NotSupportedException.
 */
using System;

namespace EpicServerCore
{
    public class PlayerTargetEvaluator : BaseTargetEvaluator 
    {
        protected override int EvaluateCard(GameCard card, GameState state)
        {
            throw new NotSupportedException();
        }

        protected override int EvaluatePlayer(GamePlayer player, GameState state)
        {
            var num = 0;
            
            if (player.PlayerId != state.ResolvingPlayerId)
            {
                num += 10;
            }

            return num;
        }
    }
}

/*
 * Holds a draft game's shared card pool and its two players, with a one-based lookup for the
 * player.
 */
using System;
using System.Collections.Immutable;

namespace epicgameserver.Models
{
    public class DarkDraftGameState
    {
        public DarkDraftGameState()
        {
        }

        public DarkDraftGameState(ImmutableList<string> cards, DarkDraftPlayer p1, DarkDraftPlayer p2)
        {
            CardPool = cards;
            Player1 = p1;
            Player2 = p2;
        }

        public ImmutableList<string> CardPool { get; set; }
        public DarkDraftPlayer Player1 { get; set; }
        public DarkDraftPlayer Player2 { get; set; }
        /// <summary>
        /// Accepts only 1 or 2; any other index throws InvalidOperationException.
        /// </summary>
        public DarkDraftPlayer GetPlayerFromIdx(int idx)
        {
            switch(idx)
            {
                case 1:return Player1;
                case 2:return Player2;
                default: throw new InvalidOperationException(idx.ToString());
            }
        }
    }
}

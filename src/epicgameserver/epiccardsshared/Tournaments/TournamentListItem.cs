/*
 * Has the same fields as TournamentDetails plus IsSignedUp, so each row in a tournament list also
 * carries a signup flag.
 */
using System;

namespace epicgameserver.epiccardsshared.Tournaments
{
    public class TournamentListItem
    {
        public TournamentListItem()
        {
        }

        public int TournamentId { get; set; }
        public string Name { get; set; }
        public string MatchFormat { get; set; }
        public string TournamentFormat { get; set; }
        public int NumberOfRounds { get; set; }
        public DateTime StartDate { get; set; }
        public string GameType { get; set; }
        public string TournamentState { get; set; }
        /// <summary>
        /// A per-row boolean, set independently of the player counts below it.
        /// </summary>
        public bool IsSignedUp { get; set; }
        public int MinimumPlayersCount { get; set; }
        public int MaximumPlayersCount { get; set; }
        public int SignedUpPlayersCount { get; set; }
    }
}

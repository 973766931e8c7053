/*
 * A plain settable record of one tournament: id and name, match and tournament formats, number of
 * rounds, start time, game type, current state as text, and the player-count limits with the
 * current signup total.
 */
using System;

namespace epicgameserver.epiccardsshared.Tournaments
{
    public class TournamentDetails
    {
        public TournamentDetails()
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
        public int MinimumPlayersCount { get; set; }
        public int MaximumPlayersCount { get; set; }
        public int SignedUpPlayersCount { get; set; }
    }
}

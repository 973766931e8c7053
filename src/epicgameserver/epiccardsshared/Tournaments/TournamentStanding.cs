/*
 * One player's place in a tournament round: rank, total wins and score, plus the player's own game
 * win percentage and the opponents' match and game win percentages, stored as doubles.
 */
namespace epicgameserver.epiccardsshared.Tournaments
{
    public class TournamentStanding
    {
        public TournamentStanding()
        {
        }

        public int RoundNumber { get; set; }
        public int Rank { get; set; }
        public string PlayerName { get; set; }
        public int TotalWins { get; set; }
        public int TotalScore { get; set; }
        public double OwnGameWinPct { get; set; }
        public double OppMatchWinPct { get; set; }
        public double OppGameWinPct { get; set; }
    }
}

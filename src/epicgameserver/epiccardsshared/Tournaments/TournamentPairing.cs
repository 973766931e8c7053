/*
 * One match in a tournament round: both players' ids, names and scores. The second player's id and
 * the winner's id are nullable, so a pairing can have neither.
 */
namespace epicgameserver.epiccardsshared.Tournaments
{
    public class TournamentPairing
    {
        public TournamentPairing()
        {
        }

        public int RoundNumber { get; set; }
        public int Player1Id { get; set; }
        public string Player1Name { get; set; }
        public int? Player2Id { get; set; }
        public string Player2Name { get; set; }
        public int? WinnerId { get; set; }
        public int Player1Score { get; set; }
        public int Player2Score { get; set; }
    }
}

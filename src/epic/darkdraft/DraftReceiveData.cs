/*
 * Pairs a received draft move with the id of its game, held as an optional value; the one-argument
 * constructor leaves GameId unset.
 */
using qualenia.Functional;

namespace epic.darkdraft
{
    public class DraftReceiveData
    {
        public DraftReceiveData(epicgameserver.Models.DarkDraftMoveData move)
        {
            Move = move;
        }
        public DraftReceiveData(epicgameserver.Models.DarkDraftMoveData move, string gameId)
        {
            Move = move; GameId = Option.Some(gameId);
        }

        public epicgameserver.Models.DarkDraftMoveData Move { get; private set; }

        public Option<string> GameId { get; private set; }
    }
}

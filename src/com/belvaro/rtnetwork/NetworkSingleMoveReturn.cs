using Newtonsoft.Json.Linq;

namespace com.belvaro.rtnetwork
{
    /// <summary>
    /// One game move as the server returns it (to its sender and over the game's websocket):
    /// the move's order, the game's row version after it, the move, the clocks (-1 when not timed)
    /// and the one-based index of the player who sent it.
    /// </summary>
    public class NetworkSingleMoveReturn
    {
        public int moveorder;
        public string rowversion;
        public JToken movedata;
        public float player1secondsleft;
        public float player2secondsleft;
        public int senderidx;
    }
}

/*
 * Holds one move received from the server. The constructor deserializes the move JSON into a
 * GameMove, stamps it with the sender index, and keeps both clocks and the message type beside it.
 * ToString joins them for logging.
 */
using EpicServerCore;
using Newtonsoft.Json.Linq;

namespace com.belvaro.rtnetwork
{
    /// <summary>
    /// A game move received from the server, with the clocks it reported (-1 when not timed).
    /// </summary>
    public class EpicNetworkReceiveMessage
    {
        public EpicNetworkReceiveMessage(JToken movedata, float p1Seconds, float p2Seconds, NetworkMessageType type, int senderidx)
        {
            Move = GameMove.Deserialize(movedata.ToString());
            // Set after deserializing, so it replaces any value Deserialize left on the move.
            Move.SenderIdx = senderidx;
            this.p1Seconds = p1Seconds;
            this.p2Seconds = p2Seconds;
            NetworkMessageType = type;
        }

        public GameMove Move { get; private set; }

        public float p1Seconds { get; private set; }

        public float p2Seconds { get; private set; }

        public NetworkMessageType NetworkMessageType { get; private set; }

        public override string ToString()
        {
            return string.Format("{0} {1} {2}/{3}", NetworkMessageType, Move, p1Seconds, p2Seconds);
        }
    }
}

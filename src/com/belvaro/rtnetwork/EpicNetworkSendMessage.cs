namespace com.belvaro.rtnetwork
{
    /// <summary>
    /// A game move to send: MoveData and ClientData are JSON object text, MoveType is
    /// "nextplayerN" or "winN".
    /// </summary>
    public class EpicNetworkSendMessage
    {
        public int GameId;
        public string MoveType;
        public string ClientData;
        public string MoveData;
    }
}

namespace com.belvaro.rtnetwork
{
    /// <summary>
    /// A draft pick to send: the cards kept and passed as JSON objects of card id to count, for
    /// one round, against the draft's row version.
    /// </summary>
    public class EpicDarkDraftSendMessage
    {
        public int DraftId;
        public int RoundNumber;
        public string CardsToKeep;
        public string CardsToPass;
        public string RowVersion;
    }
}

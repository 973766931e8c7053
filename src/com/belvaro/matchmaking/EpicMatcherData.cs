namespace com.belvaro.matchmaking
{
    /// <summary>
    /// Matchmaking progress as the server reports it; EstimatedTime is in seconds, 0 or less when
    /// unknown.
    /// </summary>
    public class EpicMatcherData
    {
        public MatcherStatus Status;
        public float EstimatedTime;
        public string ErrorMessage;
    }
}

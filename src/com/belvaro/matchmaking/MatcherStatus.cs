namespace com.belvaro.matchmaking
{
    /// <summary>
    /// Where matchmaking stands: looking, opponent found, game ready, or failed.
    /// </summary>
    public enum MatcherStatus
    {
        Polling,
        Matched,
        GameIsReady,
        Error
    }
}

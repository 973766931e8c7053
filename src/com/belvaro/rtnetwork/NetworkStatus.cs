namespace com.belvaro.rtnetwork
{
    /// <summary>
    /// State of a network request or connection: still going (or to be retried), done, or failed
    /// for good.
    /// </summary>
    public enum NetworkStatus
    {
        InProgress,
        Done,
        FatalError
    }
}

namespace com.belvaro.rtnetwork
{
    /// <summary>
    /// normal: a move or state to apply; timerOnly: the server's answer to our own move, which
    /// only carries the clocks.
    /// </summary>
    public enum NetworkMessageType
    {
        normal,
        timerOnly
    }
}

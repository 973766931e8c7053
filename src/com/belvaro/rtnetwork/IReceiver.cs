namespace com.belvaro.rtnetwork
{
    /// <summary>
    /// A live connection that buffers what the server pushes.
    /// </summary>
    public interface IReceiver
    {
        NetworkStatus Status { get; }

        void OpenConnection(string url);

        /// <summary>
        /// What arrived since the last call, or null.
        /// </summary>
        NetworkResponse[] Receive();
    }
}

using System;

namespace com.belvaro.rtnetwork
{
    /// <summary>
    /// A network failure with the status it leaves the request in: InProgress ones are retried.
    /// </summary>
    public class NetworkException : Exception
    {
        public NetworkStatus status;

        public NetworkException(NetworkStatus status, string message) : base(message)
        {
            this.status = status;
        }
    }
}

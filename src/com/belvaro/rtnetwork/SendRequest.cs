namespace com.belvaro.rtnetwork
{
    /// <summary>
    /// One message being sent by an ISender: what to send and under which eTag, and how it went.
    /// </summary>
    public class SendRequest
    {
        public object message;
        public string eTag;
        public NetworkStatus status;
        public NetworkResponse response;
        public string errorMessage;

        public SendRequest(object message, string eTag)
        {
            this.message = message;
            this.eTag = eTag;
        }
    }
}

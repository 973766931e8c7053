namespace com.belvaro.rtnetwork
{
    /// <summary>
    /// One message from the server, with its place in the sequence and the row version (eTag) of
    /// the server state after it.
    /// </summary>
    public class NetworkResponse
    {
        public int sequenceNum;
        public string eTag;
        public object message;

        public NetworkResponse(int sequenceNum, string eTag, object message)
        {
            this.sequenceNum = sequenceNum;
            this.eTag = eTag;
            this.message = message;
        }

        public override string ToString()
        {
            return string.Format("#{0} {1} {2}", sequenceNum, eTag, message);
        }
    }
}

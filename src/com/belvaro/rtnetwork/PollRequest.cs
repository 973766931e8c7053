namespace com.belvaro.rtnetwork
{
    /// <summary>
    /// One poll by an IPoller, asked after sequenceNum, and what it brought.
    /// </summary>
    public class PollRequest
    {
        public int sequenceNum;
        public NetworkStatus status;
        public NetworkResponse[] response;
        public string errorMessage;

        public PollRequest(int sequenceNum)
        {
            this.sequenceNum = sequenceNum;
        }
    }
}

using System.Collections;

namespace com.belvaro.rtnetwork
{
    /// <summary>
    /// Asks the server for its current state; the coroutine ends with the request's status,
    /// response and error set.
    /// </summary>
    public interface IPoller
    {
        IEnumerator Poll(PollRequest request);
    }
}

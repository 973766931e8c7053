using System.Collections;

namespace com.belvaro.rtnetwork
{
    /// <summary>
    /// Sends one message; the coroutine ends with the request's status, response and error set.
    /// </summary>
    public interface ISender
    {
        IEnumerator Send(SendRequest request);
    }
}

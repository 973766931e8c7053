using Newtonsoft.Json.Linq;

namespace com.belvaro.rtnetwork
{
    /// <summary>
    /// The draft's state as the server returned it.
    /// </summary>
    public class EpicDarkDraftReceiveMessage
    {
        public JObject jsonData;

        public NetworkMessageType NetworkMessageType { get; set; }

        public override string ToString()
        {
            return string.Format("{0} draft {1}", NetworkMessageType, jsonData != null ? jsonData["rowversion"] : null);
        }
    }
}

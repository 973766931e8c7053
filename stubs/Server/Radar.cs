// Stand-in for the radar, the announcement server the lobby's ticker listens to: clients connect to
// the "radar" channel (/ws?channel=radar&token=TOKEN); each announcement an operator posts to
// radar/announce (field "message") goes to every connected client as {"Message": ...}.
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace GameServer
{
    public partial class World
    {
        /// <summary>
        /// The answer says how many clients the announcement reached.
        /// </summary>
        public JObject Announce(Request r)
        {
            var message = r.Field("message");
            if (string.IsNullOrWhiteSpace(message))
            {
                throw new ServerError("No message to announce");
            }
            var clients = Channels.SendToChannel("radar", new JObject { ["Message"] = message }.ToString(Formatting.None));
            return Ok(new { clients });
        }
    }
}

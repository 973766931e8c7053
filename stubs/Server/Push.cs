// Stand-in for the platform's push notification service (WNS, the client's "wsa" platform): a
// device's channel is an address under /push/channel/ that the device keeps open as a websocket and
// hands the client as its token; the client registers it for its player (push/register). What the
// game server sends a player goes out on each channel registered for them, as JSON
// {"message", "ShowAlert", "userData": {"gameid" | "draftid" | "challengeid": ID}}.
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace GameServer
{
    public partial class World
    {
        /// <summary>
        /// Sends a notification to every device the player registered; userData names what it is
        /// about (e.g. new { gameid = 5 }).
        /// </summary>
        private void Notify(Account to, string message, object userData)
        {
            var text = new JObject { ["message"] = message, ["ShowAlert"] = true, ["userData"] = JObject.FromObject(userData) }.ToString(Formatting.None);
            foreach (var token in to.PushTokens)
            {
                Uri channel;
                if (Uri.TryCreate(token.Substring(token.IndexOf(':') + 1), UriKind.Absolute, out channel))
                {
                    Channels.SendToChannel(Channels.DeviceChannel(channel.AbsolutePath), text);
                }
            }
        }
    }
}

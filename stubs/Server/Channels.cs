// Stand-in for the game's server: the websocket channels a game's and a draft's moves are pushed on,
// the radar's announcements (Radar.cs) and the devices' push channels (Push.cs).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.WebSockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;

namespace GameServer
{
    /// <summary>
    /// Sockets open at /ws?channel=NAME&amp;token=TOKEN. A channel is named "epic-game-ID" or
    /// "epic-darkdraft-ID" ("epicdev-" on development builds, the same channel here), or "radar".
    /// A device's push channel opens at its own path under /push/channel/.
    /// </summary>
    public class Channels
    {
        private class Connection
        {
            public string Channel;
            public Account User;
            public WebSocket Socket;
            public readonly SemaphoreSlim Sending = new SemaphoreSlim(1, 1);

            public async Task Send(string text)
            {
                await Sending.WaitAsync();
                try
                {
                    if (Socket.State == WebSocketState.Open)
                    {
                        await Socket.SendAsync(new ArraySegment<byte>(Encoding.UTF8.GetBytes(text)), WebSocketMessageType.Text, true, CancellationToken.None);
                    }
                }
                catch (WebSocketException)
                {
                }
                finally
                {
                    Sending.Release();
                }
            }
        }

        private readonly World _world;
        private readonly List<Connection> _connections = new List<Connection>();

        public Channels(World world)
        {
            _world = world;
        }

        private static string ChannelKey(string channel)
        {
            var name = channel ?? string.Empty;
            var dash = name.IndexOf('-');
            return dash >= 0 ? name.Substring(dash + 1) : name;
        }

        public async Task Serve(HttpContext context)
        {
            var user = _world.UserOfToken(context.Request.Query["token"].ToString());
            if (user == null)
            {
                context.Response.StatusCode = 401;
                return;
            }
            await Serve(context, ChannelKey(context.Request.Query["channel"].ToString()), user);
        }

        /// <summary>
        /// A device's push channel (Push.cs), opened before any log-in: named by its path.
        /// </summary>
        public Task ServeDevice(HttpContext context) => Serve(context, DeviceChannel(context.Request.Path), null);

        public static string DeviceChannel(string path) => "device:" + path.TrimStart('/');

        private async Task Serve(HttpContext context, string channel, Account user)
        {
            if (!context.WebSockets.IsWebSocketRequest)
            {
                context.Response.StatusCode = 400;
                return;
            }
            var connection = new Connection
            {
                Channel = channel,
                User = user,
                Socket = await context.WebSockets.AcceptWebSocketAsync()
            };
            lock (_connections)
            {
                _connections.Add(connection);
            }
            var buffer = new byte[4096];
            try
            {
                while (connection.Socket.State == WebSocketState.Open)
                {
                    var received = await connection.Socket.ReceiveAsync(new ArraySegment<byte>(buffer), CancellationToken.None);
                    if (received.MessageType == WebSocketMessageType.Close)
                    {
                        await connection.Socket.CloseAsync(WebSocketCloseStatus.NormalClosure, string.Empty, CancellationToken.None);
                    }
                }
            }
            catch (WebSocketException)
            {
            }
            finally
            {
                lock (_connections)
                {
                    _connections.Remove(connection);
                }
            }
        }

        /// <summary>
        /// Sends to every socket open on the channel; returns how many.
        /// </summary>
        public int SendToChannel(string channel, string text)
        {
            var open = Open(c => c.Channel == channel);
            foreach (var c in open)
            {
                _ = c.Send(text);
            }
            return open.Count;
        }

        public void SendToUser(string channel, Account user, string text)
        {
            foreach (var c in Open(c => c.Channel == channel && c.User == user))
            {
                _ = c.Send(text);
            }
        }

        private List<Connection> Open(Func<Connection, bool> which)
        {
            lock (_connections)
            {
                return _connections.Where(which).ToList();
            }
        }
    }
}

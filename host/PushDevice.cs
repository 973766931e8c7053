// The device's part of the push service (the platform's notification client, beside the engine
// player): at start it opens a channel of its own on the push service's stand-in
// (stubs/Server/Push.cs, at the server address the ServerUrl setting gives), hands its address to
// the game as the device token, and hands each notification that arrives on it to the
// notification manager the game keeps across loads.
using System;
using System.Net.WebSockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using com.belvaro.notifications;
using Newtonsoft.Json;
using UniRx;

namespace Host
{
    public static class PushDevice
    {
        private static CancellationTokenSource _running;

        /// <summary>
        /// Opens a new channel (closing the one opened before) and hands it to the game.
        /// </summary>
        public static void Start()
        {
            _running?.Cancel();
            _running = new CancellationTokenSource();
            var channel = WwwCallSettings.ServerUrl + "push/channel/" + Guid.NewGuid().ToString("N");
            WinStoreNotificationsClientConnector.SetToken(channel);
            var arrived = new Subject<string>();
            arrived.ObserveOnMainThread().Subscribe(Deliver);
            var stop = _running.Token;
            Task.Run(() => Listen(new Uri(channel.Replace("http", "ws")), arrived, stop));
        }

        /// <summary>
        /// Keeps the channel open, opening it again a moment after it fails or closes.
        /// </summary>
        private static async Task Listen(Uri channel, IObserver<string> arrived, CancellationToken stop)
        {
            var buffer = new byte[8192];
            while (!stop.IsCancellationRequested)
            {
                using (var socket = new ClientWebSocket())
                {
                    try
                    {
                        await socket.ConnectAsync(channel, stop);
                        var text = new StringBuilder();
                        while (socket.State == WebSocketState.Open)
                        {
                            var received = await socket.ReceiveAsync(new ArraySegment<byte>(buffer), stop);
                            text.Append(Encoding.UTF8.GetString(buffer, 0, received.Count));
                            if (received.EndOfMessage && received.MessageType == WebSocketMessageType.Text)
                            {
                                arrived.OnNext(text.ToString());
                                text.Clear();
                            }
                        }
                    }
                    catch (Exception e) when (e is WebSocketException || e is OperationCanceledException)
                    {
                    }
                }
                await Task.Delay(1000);
            }
        }

        private static void Deliver(string text)
        {
            var manager = UnityEngine.Object.FindObjectOfType<QualeniaNotificationManager>();
            if (manager != null)
            {
                manager.Notify(JsonConvert.DeserializeObject<QualeniaNotification>(text));
            }
        }
    }
}

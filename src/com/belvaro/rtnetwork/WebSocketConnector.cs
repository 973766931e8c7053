using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.Events;
using WebSocketSharp;

namespace com.belvaro.rtnetwork
{
    /// <summary>
    /// A websocket whose events are raised on the main thread, in Update. It connects and closes
    /// on a worker thread (the library's own async calls don't run on this runtime). A connection closed by
    /// the server or lost is opened again after reconnectSeconds, until this object is destroyed.
    /// </summary>
    public class WebSocketConnector : MonoBehaviour
    {
        [Serializable]
        public class MessageEvent : UnityEvent<string>
        {
        }

        public MessageEvent onMessage = new MessageEvent();
        public UnityEvent onConnected = new UnityEvent();
        public UnityEvent onDisconnected = new UnityEvent();
        public UnityEvent onError = new UnityEvent();

        public float reconnectSeconds = 3f;

        /// <summary>
        /// What a subclass made of the messages, until it is read.
        /// </summary>
        protected List<NetworkResponse> _messagesBuffer = new List<NetworkResponse>();

        private readonly ConcurrentQueue<Action> _events = new ConcurrentQueue<Action>();
        private readonly QualeniaLog _log = QualeniaLogger.GetLog("WebSocketConnector");
        private WebSocket _socket;
        private float _reconnectAt = -1f;

        public void Connect(string url)
        {
            Close();
            var socket = new WebSocket(url);
            socket.OnOpen += (sender, e) => _events.Enqueue(() => onConnected.Invoke());
            socket.OnMessage += (sender, e) =>
            {
                if (e.IsText)
                {
                    _events.Enqueue(() => onMessage.Invoke(e.Data));
                }
            };
            socket.OnError += (sender, e) => _events.Enqueue(() =>
            {
                _log.LogWarning("Websocket error: " + e.Message);
                onError.Invoke();
            });
            socket.OnClose += (sender, e) => _events.Enqueue(() =>
            {
                if (socket != _socket)
                {
                    return;
                }
                onDisconnected.Invoke();
                _reconnectAt = Time.realtimeSinceStartup + reconnectSeconds;
            });
            _socket = socket;
            _log.Log("Connecting...");
            Task.Run(() => socket.Connect());
        }

        private void Update()
        {
            Action raise;
            while (_events.TryDequeue(out raise))
            {
                raise();
            }
            if (_reconnectAt >= 0 && Time.realtimeSinceStartup >= _reconnectAt && _socket != null)
            {
                _reconnectAt = -1f;
                _log.Log("Reconnecting...");
                var socket = _socket;
                Task.Run(() => socket.Connect());
            }
        }

        private void OnDestroy()
        {
            Close();
        }

        private void Close()
        {
            _reconnectAt = -1f;
            if (_socket != null)
            {
                var socket = _socket;
                _socket = null;
                Task.Run(() => socket.Close());
            }
        }
    }
}

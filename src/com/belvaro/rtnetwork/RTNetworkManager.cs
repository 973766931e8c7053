using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;

namespace com.belvaro.rtnetwork
{
    /// <summary>
    /// An ordered message channel with the server over the ISender, IReceiver and IPoller found on
    /// this object or its children. Messages are sent one at a time, each against the eTag of the
    /// last known server state; the answers, the receiver's pushes and the poller's new states come
    /// out of Receive in order. A send or poll that fails for good raises onFatalError and stops
    /// the channel.
    /// </summary>
    public class RTNetworkManager : MonoBehaviour
    {
        [Serializable]
        public class FatalErrorEvent : UnityEvent<string>
        {
        }

        public FatalErrorEvent onFatalError = new FatalErrorEvent();

        public float retrySeconds = 3f;
        public float pollSeconds = 5f;

        private readonly Queue<object> _sendQueue = new Queue<object>();
        private readonly Queue<object> _receivedQueue = new Queue<object>();
        private readonly List<NetworkResponse> _pending = new List<NetworkResponse>();
        private readonly QualeniaLog _log = QualeniaLogger.GetLog("RTNetworkManager");
        private ISender _sender;
        private IReceiver _receiver;
        private IPoller _poller;
        private bool _running;

        public ISender sender => _sender ?? (_sender = GetComponentInChildren<ISender>(true));

        public IReceiver receiver => _receiver ?? (_receiver = GetComponentInChildren<IReceiver>(true));

        public IPoller poller => _poller ?? (_poller = GetComponentInChildren<IPoller>(true));

        /// <summary>
        /// The row version of the last server state known here.
        /// </summary>
        public string NextEtag { get; private set; }

        public int LastSequenceNum { get; private set; }

        public int SendingMessagesQueue => _sendQueue.Count;

        public int ReceivedMessagesQueue => _receivedQueue.Count;

        /// <summary>
        /// The send under way, or null.
        /// </summary>
        public SendRequest SendRequest { get; private set; }

        /// <summary>
        /// The last poll, or null.
        /// </summary>
        public PollRequest PollRequest { get; private set; }

        public float LastMessagesFromReceiverTime { get; private set; }

        public bool IsAllSent => _sendQueue.Count == 0 && SendRequest == null;

        public bool IsRunning => _running;

        public void StartNetwork(string eTag, int lastSequenceNum)
        {
            NextEtag = eTag;
            LastSequenceNum = lastSequenceNum;
            _running = true;
            StartCoroutine(SendLoop());
            if (poller != null)
            {
                StartCoroutine(PollLoop());
            }
        }

        public void Send(object message)
        {
            _sendQueue.Enqueue(message);
        }

        /// <summary>
        /// The next message received, or null.
        /// </summary>
        public object Receive()
        {
            return _receivedQueue.Count > 0 ? _receivedQueue.Dequeue() : null;
        }

        public IEnumerator WaitForAllSent()
        {
            while (!IsAllSent)
            {
                yield return null;
            }
        }

        /// <summary>
        /// Pushes are read only between sends, so the echo of a move being sent is taken as
        /// already known once its answer has come.
        /// </summary>
        private void Update()
        {
            if (!_running || SendRequest != null || receiver == null)
            {
                return;
            }
            var responses = receiver.Receive();
            if (responses != null)
            {
                LastMessagesFromReceiverTime = Time.time;
                _pending.AddRange(responses);
            }
            DeliverInOrder();
            if (receiver.Status == NetworkStatus.FatalError)
            {
                Fail("Connection error");
            }
        }

        /// <summary>
        /// Hands on the next messages of the sequence; older ones are dropped, later ones wait for
        /// the gap to fill.
        /// </summary>
        private void DeliverInOrder()
        {
            _pending.RemoveAll(r => r.sequenceNum <= LastSequenceNum);
            NetworkResponse next;
            while ((next = _pending.FirstOrDefault(r => r.sequenceNum == LastSequenceNum + 1)) != null)
            {
                _pending.Remove(next);
                Accept(next);
            }
        }

        private void Accept(NetworkResponse response)
        {
            LastSequenceNum = Math.Max(LastSequenceNum, response.sequenceNum);
            NextEtag = response.eTag;
            _receivedQueue.Enqueue(response.message);
        }

        private IEnumerator SendLoop()
        {
            while (_running)
            {
                if (_sendQueue.Count == 0)
                {
                    yield return null;
                    continue;
                }
                var request = new SendRequest(_sendQueue.Peek(), NextEtag);
                SendRequest = request;
                yield return sender.Send(request);
                if (request.status == NetworkStatus.Done)
                {
                    _sendQueue.Dequeue();
                    if (request.response != null)
                    {
                        Accept(request.response);
                    }
                    SendRequest = null;
                }
                else if (request.status == NetworkStatus.FatalError)
                {
                    Fail(request.errorMessage);
                }
                else
                {
                    _log.LogWarning("Send failed, retrying: " + request.errorMessage);
                    yield return new WaitForSecondsRealtime(retrySeconds);
                }
            }
        }

        /// <summary>
        /// Polls while nothing is being sent; a state whose eTag differs from the last known one is
        /// new and is handed on.
        /// </summary>
        private IEnumerator PollLoop()
        {
            while (_running)
            {
                yield return new WaitForSecondsRealtime(pollSeconds);
                if (!_running || !IsAllSent)
                {
                    continue;
                }
                var request = new PollRequest(LastSequenceNum);
                PollRequest = request;
                yield return poller.Poll(request);
                if (request.status == NetworkStatus.FatalError)
                {
                    Fail(request.errorMessage);
                }
                else if (request.status == NetworkStatus.Done && request.response != null && IsAllSent)
                {
                    foreach (var response in request.response.Where(r => r.eTag != NextEtag))
                    {
                        Accept(response);
                    }
                }
            }
        }

        private void Fail(string message)
        {
            if (!_running)
            {
                return;
            }
            _running = false;
            _log.LogError("Fatal network error: " + message);
            onFatalError.Invoke(message);
        }
    }
}

/*
 * Keeps an ordered, move-numbered exchange with a remote game service and exposes it as a queue
 * that callers poll. RTNet2 takes a push stream of messages, a poll function used when that stream
 * stays quiet, and a send function. Incoming payloads are accepted only in move order and queued
 * as payload, status or exception items, which callers drain with Receive. Sends are queued and
 * issued one at a time, each reserving the next move number before it goes out. After the first
 * error, the instance stops sending and accepting messages. RtWebsocket supplies a text stream
 * from a WebSocket that pings and reconnects on close.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;
using UniRx;
using WebSocketSharp;
using com.belvaro;
using qualenia.Functional;

namespace qualenia.rtnet2
{
    /// <summary>
    /// One batch from the service: a status and, optionally, consecutive payloads whose first one
    /// has move order FirstPayloadMoveOrder, plus the etag to use after them.
    /// </summary>
    public class RTNetMessage<T, TStatus>
    {
        public RTNetMessage(int firstorder, TStatus status, T[] payloads, string nextEtag = null)
        {
            NextEtag = nextEtag;
            FirstPayloadMoveOrder = firstorder;
            Status = status;
            Payload = Option.Some(payloads);
        }

        /// <summary>
        /// Status-only message: FirstPayloadMoveOrder is -1 and Payload is None, so HandleMessage
        /// queues just the status.
        /// </summary>
        public RTNetMessage(TStatus status, string nextEtag = null)
        {
            NextEtag = nextEtag;
            Status = status;
            FirstPayloadMoveOrder = -1;
            Payload = Option.None<T[]>();
        }

        public int FirstPayloadMoveOrder { get; private set; }
        public string NextEtag { get; private set; }
        public TStatus Status { get; private set; }
        public Option<T[]> Payload { get; private set; }
    }

    public class RTNetSendReturn<TStatus>
    {
        public RTNetSendReturn(TStatus status, string etag = null)
        {
            ETag = etag;
            Status = status;
        }

        public string ETag { get; private set; }
        public TStatus Status { get; private set; }
    }

    public class RTNet2<T, TSend, TStatus> : IDisposable
    {
        /// <summary>
        /// True while one Sender call is in flight; SendNext uses it to keep at most one send
        /// outstanding.
        /// </summary>
        private bool mSending = false;

        private QualeniaLog mLog = QualeniaLogger.GetLog("rtnet2");

        /// <summary>
        /// The move order and etag expected next. Accepted payloads and each send advance it, and
        /// it is passed to Sender and Poller.
        /// </summary>
        public RTNetState NextCoreState { get; private set; }

        public RTNet2(Func<RTNetState, TSend, IObservable<RTNetSendReturn<TStatus>>> asender, Func<RTNetState, IObservable<RTNetMessage<T, TStatus>>> apoller, IObservable<RTNetMessage<T, TStatus>> rcv)
        {
            NextCoreState = new RTNetState(0, string.Empty);
            Sender = asender;
            Poller = apoller;
            Receiver = rcv;
        }

        public Func<RTNetState, TSend, IObservable<RTNetSendReturn<TStatus>>> Sender { get; set; }

        public Func<RTNetState, IObservable<RTNetMessage<T, TStatus>>> Poller { get; private set; }

        public IObservable<RTNetMessage<T, TStatus>> Receiver { get; private set; }

        public float PollWaitTimeSecs { get; private set; }

        public Option<Exception> LastError { get; private set; }

        private Queue<TSend> mSendQueue = new Queue<TSend>();
        private Queue<RTNetRcv<T,TStatus>> mRcvQueue = new Queue<RTNetRcv<T,TStatus>>();
        
        private IDisposable mDispose = Disposable.Empty;
        
        /// <summary>
        /// Resets the expected move order and etag, then subscribes to the push stream and the poll
        /// timer; Receive gets nothing from the network until this has run.
        /// </summary>
        public void StartReceive(int nextMoveOrder, float pollwaitsecs, string nextEtag = null)
        {
            NextCoreState = new RTNetState(nextMoveOrder, nextEtag);

            PollWaitTimeSecs = pollwaitsecs;

            mLastInTime = Time.time;

            CompositeDisposable c = new CompositeDisposable();

            // Share lets both subscriptions below use one underlying subscription to Receiver
            // instead of opening it twice.
            var receiver = Receiver.Share();

            // Pushed messages are buffered in windows of pollwaitsecs. Only a window with no
            // pushed messages triggers a Poller call with the current state, so polling fills gaps
            // while the push stream is silent.
            receiver.Buffer(TimeSpan.FromSeconds(pollwaitsecs))
                .Where((l) => l.Count == 0)
                .SelectMany((l) =>
                {
                    return Poller(NextCoreState);
                })
                .Subscribe(HandleMessage, HandleError)
                .AddTo(c);

            receiver
                .Subscribe(HandleMessage,
                            HandleError)
                                .AddTo(c);

            // Both subscriptions live in one CompositeDisposable, so Dispose stops pushing and
            // polling together.
            mDispose = c;
        }

        public void Dispose()
        {
            mDispose.Dispose();
            mDispose = Disposable.Empty;
        }

        public bool IsError
        {
            get
            {
                return LastError.IsSome;
            }
        }

        private float mLastInTime;

        /// <summary>
        /// The status is queued before any payload of the same message. Example: while expecting 5,
        /// a message starting at 4 with three payloads discards 4, queues 5 and 6, and leaves the
        /// expected order at 7 with the message's etag.
        /// </summary>
        private void HandleMessage(RTNetMessage<T,TStatus> message)
        {
            if (IsError)
            {
                return;
            }

            mLastInTime = Time.time;

            mRcvQueue.Enqueue(new RTNetRcvStatus<T, TStatus>(message.Status));
            message.Payload.MatchAction((payload) => {

                for (int i = 0; i < payload.Length; i++)
                {
                    int porder = message.FirstPayloadMoveOrder + i;
                    // Duplicates and gaps both fail this test, so a payload is queued only when it
                    // is exactly the next move.
                    if (porder == NextCoreState.MoveOrder)
                    {
                        mRcvQueue.Enqueue(new RTNetRcvPayload<T, TStatus>(payload[i]));
                        NextCoreState = new RTNetState(porder + 1, message.NextEtag);
                    }
                    else
                    {
                        mLog.LogWarning($"Discarding message as order={porder} != {NextCoreState.MoveOrder}");
                    }
                }
            });
        }
        
        /// <summary>
        /// Reserves the current move order for this send by advancing NextCoreState before calling
        /// Sender. Example: with A and B queued and 3 expected, A goes out with 3 and the expected
        /// order becomes 4; B waits until A's reply arrives, then goes out with 4.
        /// </summary>
        private void SendNext()
        {
            if (IsError)
            {
                return;
            }

            bool needsSend = !mSending && (mSendQueue.Count > 0);
            if (needsSend)
            {
                mSending = true;
                TSend s = mSendQueue.Dequeue();

                var sendCore = NextCoreState;
                NextCoreState = new RTNetState(sendCore.MoveOrder + 1, sendCore.ETag);

                Sender(sendCore, s)
                    .Subscribe((m) =>
                    {
                        HandleSendReturn(sendCore, m);

                        mSending = false;
                        SendNext();
                    }, 
                    (err) => {
                        // A failed send records the error through HandleError, after which IsError
                        // blocks further sends.
                        HandleError(err);
                    });
            }
        }

        public void Send (TSend payload)
        {
            if(IsError)
            {
                return;
            }

            mSendQueue.Enqueue(payload);
            SendNext();
        }

        /// <summary>
        /// Returns EMPTY_RECEIVE when nothing is queued. Once an error is recorded, each call
        /// returns a new exception item and leaves the queue untouched, so the error keeps being
        /// reported.
        /// </summary>
        public RTNetRcv<T,TStatus> Receive()
        {
            if(mRcvQueue.Count == 0)
            {
                return EMPTY_RECEIVE;
            }
            
            return LastError.Match<RTNetRcv<T, TStatus>>((ex) =>
            {
                return new RTNetRcvException<T, TStatus>(ex);
            },
            () =>
            {
                return mRcvQueue.Dequeue();
            });
        }

        
        /// <summary>
        /// The send's status is queued only if neither a received payload nor another send has
        /// advanced the move order since. Example: a send at 3 sets the expected order to 4; if a
        /// payload at 4 then moved it to 5, the status is dropped.
        /// </summary>
        private void HandleSendReturn(RTNetState sendState, RTNetSendReturn<TStatus> m)
        {
            if (IsError)
            {
                return;
            }

            if (NextCoreState.MoveOrder == sendState.MoveOrder + 1)
            {
                    mRcvQueue.Enqueue(new RTNetRcvStatus<T, TStatus>(m.Status));
            }
        }

        /// <summary>
        /// Only the first error is kept and queued; later errors are ignored.
        /// </summary>
        private void HandleError(Exception ex)
        {
            if (LastError.IsNone)
            {
                LastError = Option.Some(ex);
                mRcvQueue.Enqueue(new RTNetRcvException<T, TStatus>(ex));
            }
        }

        
        /// <summary>
        /// One shared empty item that Receive returns whenever the queue is empty.
        /// </summary>
        public RTNetRcv<T,TStatus> EMPTY_RECEIVE = new RTNetRcvEmpty<T, TStatus>() ;

        private RTNetMessage<T, TStatus> mLastPollReturn;
        private RTNetMessage<T, TStatus> mLastRcv;
        private bool mPolling;

        /// <summary>
        /// Counts the queued sends plus the one in flight.
        /// </summary>
        public int SendQueueLength
        {
            get
            {
                return mSendQueue.Count + (mSending ? 1 : 0);
            }
        }

        /// <summary>
        /// Builds a multi-line status dump of the move order, etag, queue sizes, seconds since the
        /// last input, and the last error message.
        /// </summary>
        public string DebugText()
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine($"CoreState: {NextCoreState.MoveOrder} {NextCoreState.ETag}");
            sb.AppendLine($"Polling:{mPolling} Sending:{mSending} SendQueue:{SendQueueLength} RcvQueue:{mRcvQueue.Count}");
            sb.AppendLine($"LastPoll:{(mLastPollReturn == null ? string.Empty : mLastPollReturn.FirstPayloadMoveOrder.ToString())} {(mLastPollReturn == null ? string.Empty : mLastPollReturn.NextEtag)}");
            sb.AppendLine($"LastRcv:{(mLastRcv == null ? string.Empty : mLastRcv.FirstPayloadMoveOrder.ToString())} {(mLastRcv == null ? string.Empty : mLastRcv.NextEtag)}");
            sb.AppendLine($"LastIn -{Time.time - mLastInTime}s");
            string lastErr = LastError.Match((ex) =>
            {
                return ex.Message;
            },()=>string.Empty);
            sb.AppendLine($"LastErr {lastErr}");
            return sb.ToString();
        }
    }


    /// <summary>
    /// The kinds of item Receive can return; Match calls only the function for the concrete kind.
    /// </summary>
    public abstract class RTNetRcv<T, TStatus>
    {
        public abstract R Match<R>(Func<T, R> payloadAction, Func<TStatus, R> statusAction, Func<Exception, R> exAction, Func<R> emptyAction);

        protected RTNetRcv() { }

        /// <summary>
        /// These helpers run the action only for the matching kind and return whether it ran.
        /// </summary>
        public bool MatchPayload(Action<T> act)
        {
            return Match((p) => { act(p); return true; }, (s) => false, (e) => false, () => false);
        }

        public bool MatchStatus(Action<TStatus> act)
        {
            return Match((p) => false, (s) => {act(s);return true;}, (e) => false, () => false);
        }

        public bool MatchException(Action<Exception> act)
        {
            return Match((p) => false, (s) => false, (e) => {act(e);return true;}, () => false);
        }

    }

    public class RTNetRcvPayload<T, TStatus> : RTNetRcv<T, TStatus>
    {
        T mPayload;

        public RTNetRcvPayload(T payload)
        {
            mPayload = payload;
        }

        public override R Match<R>(Func<T, R> payloadAction, Func<TStatus, R> statusAction, Func<Exception, R> exAction, Func<R> emptyAction)
        {
            return payloadAction(mPayload);
        }
    }

    public class RTNetRcvStatus<T, TStatus> : RTNetRcv<T, TStatus>
    {
        TStatus mStatus;

        public RTNetRcvStatus(TStatus status)
        {
            mStatus = status;
        }

        public override R Match<R>(Func<T, R> payloadAction, Func<TStatus, R> statusAction, Func<Exception, R> exAction, Func<R> emptyAction)
        {
            return statusAction(mStatus);
        }
    }

    public class RTNetRcvException<T, TStatus> : RTNetRcv<T, TStatus>
    {
        Exception mException;

        public RTNetRcvException(Exception ex)
        {
            mException = ex;
        }

        public override R Match<R>(Func<T, R> payloadAction, Func<TStatus, R> statusAction, Func<Exception, R> exAction, Func<R> emptyAction)
        {
            return exAction(mException);
        }
    }

    public class RTNetRcvEmpty<T, TStatus> : RTNetRcv<T, TStatus>
    {
        public RTNetRcvEmpty()
        {
        }

        public override R Match<R>(Func<T, R> payloadAction, Func<TStatus, R> statusAction, Func<Exception, R> exAction, Func<R> emptyAction)
        {
            return emptyAction();
        }
    }



    public class RtWebsocket
    {
        /// <summary>
        /// The socket object is created here, but handlers are attached and the connection is
        /// opened only on subscription. Messages are delivered on the Unity main thread through
        /// ObserveOnMainThread. Disposing the subscription stops pinging and reconnecting, then
        /// closes the socket.
        /// </summary>
        public static IObservable<String> Connect(string url, float pingTimeSecs = 5.0f)
        {
            var pingTime = TimeSpan.FromSeconds(pingTimeSecs);

            var log = QualeniaLogger.GetLog("RtWebsocket " + url);
            var ws = new WebSocketSharp.WebSocket(url);

            ws.OnError += (sender, e) => {
                log.LogException(e.Exception);
                return;
            };

            var astream = Observable.Create<string>((obs) =>
            {
                ws.OnOpen += (sender, e) => {
                    log.Log("Connected");
                };

                var completeDispose = new CompositeDisposable();

                // Reconnect is registered before the close action, so on dispose its OnClose
                // handler is removed first and the close does not schedule a reconnect.
                ReconnectOnClose(ws, pingTime, log).AddTo(completeDispose);

                ping(ws, pingTime, log).AddTo(completeDispose);

                // Close on dispose
                Disposable.Create(() => {
                    // Close and Connect run on Task.Run, so these socket calls are made on a
                    // background task instead of the calling thread.
                    System.Threading.Tasks.Task.Run(() => ws.Close());
                }).AddTo(completeDispose);

                ws.OnMessage += (sender, e) =>
                {
                    obs.OnNext(e.Data);
                };

                log.Log("Connecting...");
                System.Threading.Tasks.Task.Run(() => ws.Connect());

                return completeDispose;

            });

            return astream.ObserveOnMainThread();
        }

        /// <summary>
        /// Pings every pingTime; a failed ping closes the socket, which raises OnClose and so
        /// triggers ReconnectOnClose.
        /// </summary>
        private static IDisposable ping(WebSocket ws, TimeSpan pingTime, QualeniaLog log)
        {
            return Observable.Interval(pingTime)
                .Subscribe((_) =>
            {
                if (!ws.Ping())
                {
                    log.Log("Ping failed");
                    System.Threading.Tasks.Task.Run(() => ws.Close());
                }
            });
        }

        /// <summary>
        /// After each close event and a delay of pingTime, starts a new connection attempt on a
        /// background task; this repeats on every close until disposed.
        /// </summary>
        private static IDisposable ReconnectOnClose(WebSocket ws, TimeSpan pingTime, QualeniaLog log)
        {
            var closeObservable = Observable.FromEventPattern<EventHandler<CloseEventArgs>, CloseEventArgs>((h) => h, (h) =>
                {
                    ws.OnClose += h;
                },
                (h) =>
                {
                    ws.OnClose -= h;
                });

            return closeObservable.Delay(pingTime).Subscribe((e) =>
            {
                log.Log("Reconnecting...");
                System.Threading.Tasks.Task.Run(() => ws.Connect());
            });
        }

    }
}

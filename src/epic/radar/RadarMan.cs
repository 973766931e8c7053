/*
 * Shows server announcements in an animated ticker. On Start, if the build's URL is set and the
 * user is logged in, it opens a websocket carrying the user's token. Each incoming JSON message is
 * parsed and queued, so announcements play one after another. Playing one sets the text, fires
 * playEvent, and waits until the animator enters and then leaves the named state.
 */
using UnityEngine;
using System;
using UniRx;
using System.Collections;
using TMPro;
using UnityEngine.Events;
using qualenia.rtnet2;
using Newtonsoft.Json;
using System.Collections.Generic;
using com.belvaro;

namespace epic.radar
{
    [Serializable]
    public class RadarMessage
    {
        public string Message
        {
            get;
            set;
        }
    }
    public class RadarMan : MonoBehaviour
    {
        public string devUrl;
        public string prodUrl;

        private ActionQueue _queue;
        private IDisposable _connection;
        [Header("Animation")]
        public TextMeshProUGUI text;
        public UnityEvent playEvent;
        public Animator animator;
        public string animationName;

        void Start()
        {
            _queue = new ActionQueue(this);
            // The dev or prod URL is chosen by PlatformSpecificObject.IsDevBuild. An empty choice
            // means no connection.
            string url = PlatformSpecificObject.IsDevBuild ? devUrl : prodUrl;

            if (!string.IsNullOrEmpty(url) && LoginInfo.Instance.IsLoggedIn)
            {
                // The token is appended with "&", so the configured URL must already contain a
                // query string. The token is escaped for use in a URL.
                string urlL = string.Format("{0}&token={1}", url, Uri.EscapeDataString(LoginInfo.Instance.UserToken));
                _connection = RtWebsocket.Connect(urlL, 5f)
                .Subscribe(ReceiveMessage);

            }
        }

        /// <summary>
        /// Closes the socket, so that announcements stop going to a ticker that is gone.
        /// </summary>
        void OnDestroy()
        {
            if (_connection != null)
            {
                _connection.Dispose();
            }
        }

        void ReceiveMessage(string s)
        {
            // Unparseable text is logged along with the raw message and dropped, not thrown back
            // into the socket subscription.
            try
            {
                RadarMessage rm = JsonConvert.DeserializeObject<RadarMessage>(s);
                QueueMessage(rm);
            }
            catch (Exception ex)
            {
                QualeniaLogger.LogError("Error ReceiveMessage() " + s + ".");
                QualeniaLogger.LogException(ex);
            }
        }

        void QueueMessage(RadarMessage msg)
        {
            // PlayMessage is an iterator, so no text changes until whatever runs the returned
            // enumerator steps it.
            _queue.Add(() =>
            {
                return PlayMessage(msg);
            });
        }

        private IEnumerator PlayMessage(RadarMessage msg)
        {
            text.text = msg.Message;
            playEvent.Invoke();
            // Waits frame by frame on animator layer 0, first for animationName to start, then for
            // it to end. If playEvent never leads to that state, the first loop never finishes.
            while (true)
            {
                yield return null;
                var cs = animator.GetCurrentAnimatorStateInfo(0);
                if (cs.IsName(animationName))
                    break;
            }
            while (true)
            {
                yield return null;
                var cs = animator.GetCurrentAnimatorStateInfo(0);
                if (!cs.IsName(animationName))
                    break;
            }
        }

        /// <summary>
        /// Editor context-menu entry that queues a sample message stamped with the current time.
        /// </summary>
        [ContextMenu("Test Message")]
        void TestMessage()
        {
            QueueMessage(new RadarMessage()
            {
                Message = "Hello world " + DateTime.Now,
            });
        }
    }
}

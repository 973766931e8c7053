using System;
using UnityEngine;
using UnityEngine.Events;

namespace com.belvaro.notifications
{
    /// <summary>
    /// Hands each notification to the loaded screens' handlers; one no handler takes goes to
    /// onNotification (the alert). A click on an alert goes the same way, to onClick.
    /// </summary>
    public class QualeniaNotificationManager : MonoBehaviour
    {
        [Serializable]
        public class NotificationEvent : UnityEvent<QualeniaNotification>
        {
        }

        public NotificationEvent onNotification = new NotificationEvent();
        public NotificationEvent onClick = new NotificationEvent();

        public void Notify(QualeniaNotification notification)
        {
            foreach (var handler in FindObjectsOfType<QualeniaNotificationHandler>())
            {
                if (handler.ReceiveNotification(notification))
                {
                    return;
                }
            }
            onNotification.Invoke(notification);
        }

        public void Click(QualeniaNotification notification)
        {
            foreach (var handler in FindObjectsOfType<QualeniaNotificationHandler>())
            {
                if (handler.ClickNotification(notification))
                {
                    return;
                }
            }
            onClick.Invoke(notification);
        }
    }
}

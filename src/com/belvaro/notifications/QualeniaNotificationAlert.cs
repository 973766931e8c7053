using TMPro;
using UnityEngine;

namespace com.belvaro.notifications
{
    /// <summary>
    /// The bar that shows a notification; clicking it hands the notification back to the manager.
    /// </summary>
    public class QualeniaNotificationAlert : MonoBehaviour
    {
        public QualeniaNotification notification;
        public TextMeshProUGUI text;
        public QualeniaNotificationManager manager;

        public void OnClick()
        {
            manager.Click(notification);
        }
    }
}

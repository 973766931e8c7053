/*
 * Refreshes the online games list on every notification, returning false each time.
 */
using UnityEngine;

using UnityEngine.UI;
using Newtonsoft.Json.Linq;

using com.belvaro;

public class OnlineScreenNotificationsFilter : QualeniaNotificationHandler {

  public PlayOnlineManager playOnlineManager;

  public override bool ReceiveNotification(QualeniaNotification notification) {
    playOnlineManager.RefreshGamesList();

    return false;
  }
}

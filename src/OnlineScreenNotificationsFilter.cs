using UnityEngine;

using UnityEngine.UI;
using TMPro;
using Newtonsoft.Json.Linq;

using epicgameserver.epiccardsshared.Play;
using com.belvaro;

public class OnlineScreenNotificationsFilter : QualeniaNotificationHandler {

  public PlayOnlineManager playOnlineManager;

  /// <summary>
  /// Every notification refreshes the games list; returning false lets other handlers receive it
  /// too.
  /// </summary>
  public override bool ReceiveNotification(QualeniaNotification notification) {
    playOnlineManager.RefreshGamesList();

    return false;
  }
}

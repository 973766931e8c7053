/*
 * Decides whether a notification belongs to the open draft board and what a click on it does.
 */
using UnityEngine;
using EpicServerCore;

public class DarkDraftNotificationHandler : QualeniaNotificationHandler
{
    public override bool ReceiveNotification(QualeniaNotification notification)
    {
        if (notification == null)
        {
            return false;
        }

        // Accepted only while a board exists and the draftid in userData, compared as text, equals
        // the board's draftId.
        if (DarkDraftBoard.Instance != null && notification.userData != null && 
            notification.userData["draftid"] != null && notification.userData["draftid"].ToString() == DarkDraftBoard.Instance.draftId.ToString())
        {
            return true;
        }
        return false;
    }

    public override bool ClickNotification(QualeniaNotification notification)
    {
        if (notification == null || notification.userData == null || !notification.userData.Contains("gameid"))
        {
            return false;
        }
        int gameId;
        // A gameid that does not parse as an integer leaves the click unhandled.
        if (int.TryParse(notification.userData["gameid"].ToString(), out gameId))
        {
            DarkDraftBoardUIController.Instance.StartGameId(gameId);
            return true;
        }
        return false;
    }
}

/*
 * Claims platform notifications that belong to the battleboard. A notification is received only
 * when its gameid text equals the id of the game now open. Clicking one opens the game whose id it
 * carries.
 */
using UnityEngine;
using System.Linq;

public class BattleboardNotificationHandler : QualeniaNotificationHandler
{
    public override bool ReceiveNotification(QualeniaNotification notification)
    {
        if (notification == null)
            return false;

        if(notification.userData!=null && notification.userData["gameid"]!=null && notification.userData["gameid"].ToString() == NetworkBattleBoard.Instance.GetGameId())
        {
            return true;
        }
        return false;
    }

    public override bool ClickNotification(QualeniaNotification notification)
    {
        if (notification == null || notification.userData == null || !notification.userData.Contains("gameid"))
            return false;

        var gameid = 0;
        // A gameid that is not a whole number leaves the click unhandled and returns false.
        if(int.TryParse(notification.userData["gameid"].ToString(), out gameid))
        {
            BattleboardUIController.Instance.StartGameId(gameid);

            return true; 
        }
        return false;
    }
}

/*
 * On left click, first tries to zoom the clicked card list, hiding it unless the local player
 * holds initiative and no opponent's triggers are resolving. Only when zoom declines is LeftClick
 * raised.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using EpicServerCore;

public class EpicClickHandler : ClickHandler {
    public override void OnLeftClick(PointerEventData eventData)
    {
        bool hide = Battleboard.Instance.lastPhaseInfo.InitiativePlayerId == Battleboard.Instance.myPlayer.Player.Id ? false : true;

        if (Battleboard.Instance.lastPhaseInfo.ResolvingTriggers && Battleboard.Instance.lastPhaseInfo.ResolvingTriggersPlayerId != Battleboard.Instance.myPlayer.Player.Id)
        {
            hide = true;
        }

        if (BattleboardUIController.Instance.ZoomCardsList(eventData.pointerPress, hide))
            return;
        LeftClick.Invoke(eventData.pointerPress);
    }
}

/*
 * Handles clicks on cards and player avatars in the AI debug view and opens the AI debug actions
 * panel for the clicked object. CardClick does nothing while BattleboardUIController input is off.
 * A card whose action has a card opens the panel in action mode. A card or player without one
 * opens it only if it appears among the targets of Battleboard's debugTargetedEffectInfo. For
 * action cards, ShowCardZoomPanel gives the swipe manager a callback, so swiping to a neighbouring
 * card refills the same panel.
 */
using UnityEngine;
using com.belvaro;
using EpicServerCore;
using System.Linq;

public class AIDebugCardActionsManager : MonoBehaviour
{
    // Components
    public CardSwipeManager cardSwipeManager;

    public void CardClick(GameObject o)
    {
        Battleboard.Instance.Logger.Log("[CardActionsManager] [CardClick] " + o.name);

        if (!BattleboardUIController.Instance.InputStatus)
        {
            return;
        }

        // A null view card means the clicked object is not a card, so it is then tried as a player
        // avatar.
        var viewCard = Battleboard.Instance.GetViewCardByGameObject(o);

        if (viewCard == null)
        {
            var viewPlayer = o.GetComponent<ViewPlayer>();

            if (viewPlayer == null)
            {
                QualeniaLogger.LogWarning("[AIDebugCardActionsManager] [CardClick] object '{0}' is not card and player???", o.name);
                return;
            }

            if (Battleboard.Instance.debugTargetedEffectInfo != null)
            {
                // Both TargetType and Id must match, so a card target that happens to share the
                // player's Id is not picked up here.
                var et = Battleboard.Instance.debugTargetedEffectInfo.Targets.FirstOrDefault(t => t.TargetType == TargetType.Player && t.Id == viewPlayer.Player.Id);

                if (et != null)
                {
                    ShowAvatarZoomPanel(viewPlayer, et);
                }
            }

            return;
        }

        var action = viewCard.ActionCard;

        // A card with an action opens the panel for that action with no effect target. Otherwise
        // the card is shown only when the debug effect lists it as a target.
        if (action != null && action.Card != null)
        {
            ShowCardZoomPanel(o, null);
        }
        else
        {
            if (Battleboard.Instance.debugTargetedEffectInfo != null)
            {
                var et = Battleboard.Instance.debugTargetedEffectInfo.Targets.FirstOrDefault(t => t.TargetType == TargetType.Card && t.Id == viewCard.Card.Id);

                if (et != null)
                {
                    ShowCardZoomPanel(o, et);
                }
            }
        }
    }

    void ShowCardZoomPanel(GameObject o, EffectTarget et = null)
    {
        // One callback serves both the first click and every card the swipe manager later lands
        // on, so the panel is refilled for whichever card object it receives.
        var callBack = new System.Action<GameObject>((cardObject) =>
        {
            var viewCard = Battleboard.Instance.GetViewCardByGameObject(cardObject);
            var action = viewCard.ActionCard;

            if (et != null)
                BattleboardUIController.Instance.panels.aiDebugCardActionsPanel.SetEffectTarget(et, viewCard.Card.StringId);
            else
                BattleboardUIController.Instance.panels.aiDebugCardActionsPanel.SetAction(action);

            BattleboardUIController.Instance.panels.aiDebugCardActionsPanel.ShowInstantly();

            // Прокрутка & начало свайпа.
            if (et == null && cardSwipeManager != null)
                cardSwipeManager.Init(cardObject, cardObject.transform.parent.gameObject.GetComponent<QualeniaBaseScroller>());
        }
        );

        // Начало свайпа.
        if (et == null && cardSwipeManager != null)
            cardSwipeManager.Init(o, o.transform.parent.gameObject.GetComponent<QualeniaBaseScroller>(), callBack);

        // Нажатие на карту. Отображение панели действий над картой.
        callBack.Invoke(o);
    }

    /// <summary>
    /// With et null no target is set, and the panel is only shown.
    /// </summary>
    void ShowAvatarZoomPanel(ViewPlayer vp, EffectTarget et = null)
    {
        if (et != null)
            BattleboardUIController.Instance.panels.aiDebugCardActionsPanel.SetEffectTarget(et, vp.Player.Avatar);

        BattleboardUIController.Instance.panels.aiDebugCardActionsPanel.ShowInstantly();
    }
}

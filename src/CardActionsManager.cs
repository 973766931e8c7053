/*
 * Decides what a card click opens on the battle board: the card powers panel or the zoom/actions
 * panel. Clicks are ignored while input is off. An in-play card whose action allows powers and has
 * at least one opens the powers panel; every other case zooms. The filter string is passed to both
 * panels, and the value "declareOnly" forces the zoom path. ShowZoomPanel shares one callback
 * between the click and the swipe manager, so swiping refills the actions panel for each card.
 */
using UnityEngine;
using com.belvaro;

public class CardActionsManager : MonoBehaviour
{
    // Attributes
    public string filter; // For UpgradesOnly

    // Components
    public CardSwipeManager cardSwipeManager;

    // Actions
    public void CardClick(GameObject o)
    {
        Battleboard.Instance.Logger.Log("[CardActionsManager] [CardClick] " + o.name + " | BattleboardUIController.Instance.InputStatus = " + BattleboardUIController.Instance.InputStatus);

        if (!BattleboardUIController.Instance.InputStatus)
        {
            return;
        }

        var v = Battleboard.Instance.GetViewCardByGameObject(o);
        var action = v.ActionCard;

        if (action != null && action.Card != null && filter != "declareOnly")
        {
            if (action.CanUsePowers && action.Powers.Count > 0 && action.Card.Location == EpicServerCore.CardLocation.InPlay)
            {
                // Example: the first click on an in-play card with powers opens the powers panel.
                // Clicking the same card again while that panel is active switches to zoom.
                // Clicking a different such card swaps the powers panel over to it.
                if (BattleboardUIController.Instance.panels.cardPowersPanel.gameObject.activeInHierarchy)
                {
                    if (BattleboardUIController.Instance.panels.cardPowersPanel.IsSameCard(action))
                        ShowZoomPanel(o);
                    else
                    {
                        ShowCardPowerPanel(action);
                    }
                }
                else
                {
                    ShowCardPowerPanel(action);
                }
            }
            else
            {
                ShowZoomPanel(o);
            }
        }
        else
        {
            ShowZoomPanel(o);
        }
    }

    void ShowCardPowerPanel(EpicServerCore.ActionCard action)
    {
        // Does nothing while the card list is open.
        if (BattleboardUIController.Instance.listCardsManager.IsOpened)
        {
            return;
        }

        // Filling and showing the panel are queued as a DelegateAnim on the card system's
        // animation controller instead of running at once.
        Battleboard.Instance.cardSystem.animController.Add(
            new DelegateAnim(() =>
                {
                    BattleboardUIController.Instance.panels.cardPowersPanel.SetAction(action, filter);
                    BattleboardUIController.Instance.panels.cardPowersPanel.ShowInstantly();
                })
        );
    }

    void ShowZoomPanel(GameObject o)
    {
        System.Action<GameObject> callBack = new System.Action<GameObject>((cardObject) =>
            {
                var viewCard = Battleboard.Instance.GetViewCardByGameObject(cardObject);
                var action = viewCard.ActionCard;

                // The powers panel is hidden first so that only the actions panel stays visible
                // after a zoom.
                BattleboardUIController.Instance.panels.cardPowersPanel.HideInstantly();

                // Cards without an action, or whose action has no card, fall back to a
                // properties-only view of the card data.
                if (action != null && action.Card != null)
                {
                    BattleboardUIController.Instance.panels.cardActionsPanel.SetAction(action, filter);
                    BattleboardUIController.Instance.panels.cardActionsPanel.ShowInstantly();
                }
                else
                {
                    BattleboardUIController.Instance.panels.cardActionsPanel.SetPropertiesCard(viewCard.Card);
                    BattleboardUIController.Instance.panels.cardActionsPanel.ShowInstantly();
                }

                // Prokrutka & swipe
                if (cardSwipeManager != null)
                    cardSwipeManager.Init(cardObject, cardObject.transform.parent.gameObject.GetComponent<QualeniaBaseScroller>());
            }
            );

        // Nachalo swipe-a
        if (cardSwipeManager != null)
            cardSwipeManager.Init(o, o.transform.parent.gameObject.GetComponent<QualeniaBaseScroller>(), callBack);

        // Nazhatie na kartu. Otobrazhenie paneli akcij na karte
        callBack.Invoke(o);
    }
}

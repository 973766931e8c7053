/*
 * Opens a read-only card view on click. It hides the powers panel and lets an active tutorial veto
 * the click. It then shows the card's properties in the actions panel and hooks up the swipe
 * manager so neighbouring cards can be browsed. ShowPanel is virtual, so subclasses can change
 * what is shown for a card.
 */
using UnityEngine;
using com.belvaro;
using EpicTutorial;

public class CardZoomManager : MonoBehaviour
{
    // Attributes
    public string filter; // For UpgradesOnly

    // Components
    public CardSwipeManager cardSwipeManager;

    // Actions
    public void CardClick(GameObject o)
    {
        Battleboard.Instance.Logger.Log("[CardZoomManager] [CardClick] " + o.name);

        BattleboardUIController.Instance.panels.cardPowersPanel.HideInstantly();

        //Obuchenie. Tradishnaja proverka.
        if (TutorialController.Instance.IsActive)
        {
            // While a tutorial is active, the click goes on only if the tutorial accepts a
            // card-click step start. On a false return the method stops, with the powers panel
            // already hidden.
            if (!TutorialController.Instance.NextStepStartInput(null, StepStartType.cardclick))
            {
                return;
            }
        }

        System.Action<GameObject> callBack = new System.Action<GameObject>((cardObject) =>
            {
                ViewCard viewCard = Battleboard.Instance.GetViewCardByGameObject(cardObject);

                if (viewCard == null)
                {
                    return;
                }

                ShowPanel(viewCard);

                if (cardSwipeManager != null)
                {
                    cardSwipeManager.Init(cardObject, cardObject.transform.parent.gameObject.GetComponent<QualeniaBaseScroller>());
                }
            }
            );

        // Swipe is set up only for objects that map to a view card, matching the early return in
        // the callback above.
        if (cardSwipeManager != null && Battleboard.Instance.GetViewCardByGameObject(o) != null)
        {
            cardSwipeManager.Init(o, o.transform.parent.gameObject.GetComponent<QualeniaBaseScroller>(), callBack);
        }

        callBack.Invoke(o);
    }

    public virtual void ShowPanel(ViewCard viewcard)
    {
        BattleboardUIController.Instance.panels.cardActionsPanel.SetPropertiesCard(viewcard.Card);
        BattleboardUIController.Instance.panels.cardActionsPanel.ShowInstantly();
    }
}

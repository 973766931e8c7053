/*
 * Opens a clicked card in the card view panel and sets up swiping through the other cards in that
 * card's scroller.
 */
using UnityEngine;
using System;
using EpicServerCore;

public class DarkDraftCardZoomManager : MonoBehaviour {

    public CardSwipeManager cardSwipeManager;

    /// <summary>
    /// The card's parent must carry a QualeniaBaseScroller. func is handed to the swipe manager and
    /// is also run once right away for the clicked card.
    /// </summary>
    public void CardClick(GameObject o) {
        Action<GameObject> func = (cardObject) => {
            DarkDraftViewCard card = cardObject.GetComponent<DarkDraftViewCard>();

            DarkDraftBoardUIController.Instance.cardViewPanel.SetCard(card.Card);
            DarkDraftBoardUIController.Instance.cardViewPanel.ShowInstantly();

            // The card's parent must carry a QualeniaBaseScroller, which is used as the swipe
            // range.
            this.cardSwipeManager.Init(cardObject, cardObject.transform.parent.gameObject.GetComponent<QualeniaBaseScroller>(), null);
        };

        cardSwipeManager.Init(o, o.transform.parent.gameObject.GetComponent<QualeniaBaseScroller>(), func);
        func(o);
    }
}

/*
 * Decides what a card drag ends in, based on the panel the drag started from and the object under
 * the pointer on release. A drag from the pool onto "DeckDragPanel" adds the card to the deck, and
 * a drag from the deck onto "PoolDragPanel" removes it. Any other drop calls the caller's cancel
 * action.
 */
using EpicCardsShared;
using UnityEngine;
using UnityEngine.EventSystems;

namespace DeckBuilder {
    /// <summary>
    /// 	Simple script attached to all panels used in drag system
    /// </summary>
    public class DeckBuilderCardsPanelManager : MonoBehaviour {

        public PanelType panelType;

        public void OnCardDropped(PointerEventData eventData, DeckBuilderDragCardManager dragCard, DbCard card,
            System.Action cancel) {
            // A drop with no object under the pointer cannot match either target panel, so the
            // drag is cancelled before the name is read.
            if (eventData.pointerCurrentRaycast.gameObject == null) {
                cancel();
                return;
            }
            com.belvaro.QualeniaLogger.Log("[OnCardDropped] eventData.pointerCurrentRaycast.gameObject.name = " +
                              eventData.pointerCurrentRaycast.gameObject.name);

            if (panelType == PanelType.pool &&
                eventData.pointerCurrentRaycast.gameObject.name == "DeckDragPanel") {
                // AddCardToDeck calls the failure callback when every copy in the pool is already
                // in the deck, for example 2 of 2, and that cancels the drag.
                DeckBuilderManager.Instance.AddCardToDeck(card,
                    (go) => {
                        dragCard.AddToDeckAnim(go);
                    },
                    () => {
                        cancel();
                    });

                return;
            }

            if (panelType == PanelType.deck && eventData.pointerCurrentRaycast.gameObject.name == ("PoolDragPanel")) {
                // Removal has no failure callback. If nothing is removed, neither the animation
                // nor cancel runs from here.
                DeckBuilderManager.Instance.RemoveCardFromDeck(card,
                    () => {
                        dragCard.RemoveFromDeckAnim();
                    });
                return;
            }

            cancel();
        }
    }
}

/*
 * Drives the floating card image that follows the pointer while a card is dragged between
 * deck-builder panels. Init sets the card art and the holder rectangle used for positioning, and
 * SetPosition then keeps the image under the pointer. Each of the three end animations flies the
 * image to a target over 0.25 seconds while shrinking it, then returns the object to the pool
 * through DestroyAPS.
 */
using DG.Tweening;
using EpicCardsShared;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace DeckBuilder {
    /// <summary>
    /// Class used for drag one card from panel to panel in Deck Builder
    /// </summary>
    public class DeckBuilderDragCardManager : MonoBehaviour {
        public RawImage cardSprite;

        /// <summary>
        /// The rectangle whose local space SetPosition converts screen points into. Init must set
        /// it before SetPosition is called.
        /// </summary>
        private RectTransform _dragCardHolder;

        public void Init(DbCard c, RectTransform dragCardHolder) {
            _dragCardHolder = dragCardHolder;
            cardSprite.texture = ArtResources.Instance.GetCardFace(c.stringId);
            // The image starts at 0.4 scale and grows to full size over 0.25 seconds, matching the
            // scale the end animations shrink back to.
            transform.localScale = new Vector3(0.4f, 0.4f, 1f);
            transform.DOScale(Vector3.one, 0.25f);
        }

        public void SetPosition(PointerEventData eventData, ScrollRect scrollRect) {
            Vector2 p;
            // If the screen point cannot be mapped into the holder's plane, the card keeps its
            // last position for this event.
            if (!RectTransformUtility.ScreenPointToLocalPointInRectangle(_dragCardHolder, eventData.position,
                eventData.pressEventCamera, out p)) {
                return;
            }

            transform.localPosition = p;
        }

        public void AddToDeckAnim(GameObject go) {
            transform.DOMove(go.transform.position, 0.25f);
            transform.DOScale(new Vector3(0.4f, 0.4f, 1), 0.25f).OnComplete(() => {
                Destroy();
            });
        }

        public void RemoveFromDeckAnim() {
            // Slides off horizontally to local x = -800 at its current height, instead of flying
            // to a list entry.
            transform.DOLocalMove(new Vector3(-800, transform.localPosition.y, 0), 0.25f);
            transform.DOScale(new Vector3(0.4f, 0.4f, 1), 0.25f).OnComplete(() => {
                Destroy();
            });
        }

        public void Cancel(CardListElementManager cardListElement) {
            transform.DOMove(cardListElement.transform.position, 0.25f);
            transform.DOScale(new Vector3(0.4f, 0.4f, 1), 0.25f).OnComplete(() => {
                Destroy();
            });
        }

        public void Destroy() {
            PoolingSystemExtensions.DestroyAPS(gameObject);
        }
    }
}

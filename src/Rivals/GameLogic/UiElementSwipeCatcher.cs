using UnityEngine;
using UnityEngine.EventSystems;

namespace Rivals.GameLogic
{
    /// <summary>
    /// Passes swipes made on a panel to the card swipe manager behind it.
    /// </summary>
    public class UiElementSwipeCatcher : MonoBehaviour, IBeginDragHandler, IEndDragHandler
    {
        public CardSwipeManager swipeManager;

        public void OnBeginDrag(PointerEventData eventData)
        {
            if (swipeManager != null) swipeManager.OnBeginDrag(eventData);
        }

        public void OnEndDrag(PointerEventData eventData)
        {
            if (swipeManager != null) swipeManager.OnEndDrag(eventData);
        }
    }
}

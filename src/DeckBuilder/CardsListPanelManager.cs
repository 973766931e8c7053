/*
 * Shows the card collection as a grid of pooled card elements, opens the card panel when an
 * element is clicked, and toggles the panel's width. ShowCardsList rebuilds the grid and then
 * calls NewScrollPosition. That method caches the grid components and marks only the elements near
 * the current rows as in view. NewScrollPosition can be called again to update which elements
 * count as in view. SetMode uses the grid cached by NewScrollPosition, so it needs a ShowCardsList
 * or NewScrollPosition call first.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using EpicCardsShared;
using EpicServerCore;
using com.belvaro;

namespace DeckBuilder
{
    [System.Serializable]
    public class UnityEventWithCardListElement : UnityEvent<CardListElementManager> { }
    
    public class CardsListPanelManager : DeckBuilderCardsPanelManager
    {
        public GameObject listHolder;
        public ScrollRect scrollRect;
        public RectTransform scrollViewRect;
        
        public RectTransform dragCardHolder;
        
        public string cardListElementName;

        [SerializeField]
        private LayoutElement layout;

        private DeckRepository _deckRepository;

        private List<CardListElementManager> _cardsElements;

        private DbCard _lastSelectedCard;

        private GridLayoutGroup _gridLayoutGroup;
        private RectTransform _gridLayoutRect;

        /// <summary>
        /// Width the layout element is tweened to when the panel opens.
        /// </summary>
        private const float Panelwidth = 380f;

        public void ShowCardsList(List<DbCard> cardsList, bool setCount = false)
        {
            // OrderBy is stable, so the second OrderBy leaves cards sorted by expansion and,
            // within an expansion, by alignment.
            var list = cardsList.OrderBy(c => c.alignment).OrderBy(c => c.expansion).ToList();
            
            QualeniaLogger.Log("[ShowCardsList] cardsList count " + list.Count);
            
            // Previous elements are released here, and _cardsElements is then replaced by a new
            // list.
            ClearList();

            if (_deckRepository == null) {
                _deckRepository = new DeckRepository(new UnityXmlLoader());
            }

            _cardsElements = new List<CardListElementManager>();

            for (var i = 0; i < list.Count; i++)
            {
                // create card for 'i' position
                var obj = PoolingSystem.Instance.InstantiateAPS(cardListElementName, Vector3.zero, Quaternion.identity, listHolder);

                var cardManager = obj.GetComponent<CardListElementManager>();
                cardManager.clickEvent.RemoveAllListeners();
                cardManager.clickEvent.AddListener(CarListElementClicked);
                cardManager.scrollRect = scrollRect;
                cardManager.dragCardHolder = dragCardHolder;

                // An element is flagged as in the deck when the repository's card list holds the
                // card's stringId.
                bool inDeck = _deckRepository.CardsList.Contains(list[i].stringId);
                cardManager.Init(this, list[i], inDeck);

                // Counts are drawn only when setCount is true.
                if (setCount)
                {
                    cardManager.UpdateCardCountVisual(list[i].inDeckQuantity);
                }

                _cardsElements.Add(cardManager);
            }

            // Zero is passed in, but the method reads the grid's own local position.
            NewScrollPosition(Vector2.zero);
        }

        public void SetMode(CardsListPanelMode mode)
        {
            Vector2 viewminpos = scrollViewRect.offsetMin;
            // With the filter panel shown, the view leaves the wider left inset and two columns. Otherwise the grid gets three
            // columns.
            viewminpos.x = mode == CardsListPanelMode.WithFilterPanel ? 632 : 172;
            _gridLayoutGroup.constraintCount = mode == CardsListPanelMode.WithFilterPanel ? 2 : 3;
            scrollViewRect.offsetMin = viewminpos;
        }
        
        public void CarListElementClicked(CardListElementManager cle)
        {
            DeckBuilderUIController.Instance.ShowCardPanel(cle.card);
        }
        
        public void NewScrollPosition(Vector2 pos)
        {
            if (_gridLayoutGroup == null)
            {
                _gridLayoutGroup = listHolder.GetComponent<GridLayoutGroup>();
                _gridLayoutRect = listHolder.GetComponent<RectTransform>();
            }

            // Layout is rebuilt first so the cell positions and the content position include newly
            // added elements.
            LayoutRebuilder.ForceRebuildLayoutImmediate(_gridLayoutRect);

            var cellYSpacing = _gridLayoutGroup.cellSize.y + _gridLayoutGroup.spacing.y;
            var content = _gridLayoutRect.localPosition.y;

            // Example: a cell height of 300 with spacing 20 gives 320 per row. A content y of 960
            // gives round(3 - 1) = 2 rows, times 3 columns, so element 6 starts the range. The
            // stop line then puts element 24 at its end, both inclusive.
            var startViewElement = Mathf.RoundToInt((content / cellYSpacing) - 1) * _gridLayoutGroup.constraintCount;
            var stopViewElement = startViewElement + 6 * _gridLayoutGroup.constraintCount;

            for (var i = 0; i < _cardsElements.Count; i++)
            {
                _cardsElements[i].SetScrollStatus((i >= startViewElement && i <= stopViewElement));
            }
        }
        
        private void ClearList()
        {
            if (_cardsElements != null && _cardsElements.Count > 0)
            {
                for (var i = 0; i < _cardsElements.Count; i++)
                {
                    _cardsElements[i].gameObject.DestroyAPS();
                }
            }
        }

        public void ViewButtonClick()
        {
            // Finishing any running tween on layout first means the width check below sees the
            // final width, so quick repeated clicks toggle cleanly.
            DOTween.Complete(layout);
            // A minimum width under 10 counts as closed, and the panel opens to Panelwidth over
            // 0.3 seconds. Otherwise it closes to 0.
            if (layout.minWidth < 10)
            {
                var value = DOTween.To(() => layout.minWidth, v => layout.minWidth = v, Panelwidth, 0.3f).SetTarget(layout);
            }
            else
            {
                var value = DOTween.To(() => layout.minWidth, v => layout.minWidth = v, 0, 0.3f).SetTarget(layout);
            }
        }
    }
}

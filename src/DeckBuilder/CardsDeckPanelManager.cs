/*
 * Builds the deck view as a column of subpanels, one for each group that the current DeckViewSort
 * names. Each subpanel holds pooled elements for the cards its CardFilter accepts that have a
 * positive inDeckQuantity. InitCardsList tears down all subpanels and rebuilds them. AddCard and
 * RemoveCard rebuild only the subpanel the changed card belongs to, and AddCard also scrolls to
 * that card. Group names feed both GetListOfSubpanelsForSortType and GetCardFilterForSubpanel, so
 * a name in one list needs a matching case in the filter switch, or it falls back to an accept-all
 * filter. Layout refresh and scrolling are coroutines that wait for the end of the frame so the
 * new elements have been laid out.
 */
using System;
using System.Collections;
using System.Globalization;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using EpicCardsShared;
using com.belvaro;

namespace DeckBuilder
{
    public class CardsDeckPanelManager : DeckBuilderCardsPanelManager
    {
        public VerticalLayoutGroup scrollerLayoutGroup;
        public GameObject listHolder;
        public ScrollRect scrollRect;
        
        public RectTransform dragCardHolder;

        public string subpanelElementName;
        public string cardListElementName;

        /// <summary>
        /// Alignment order that OrderGroup uses inside every subpanel, whatever the sort type.
        /// </summary>
        private readonly List<string> _alignmentsOrder = new List<string>
        {
            "good", "evil", "wild", "sage"
        };

        private DbCard _lastSelectedCard;

        /// <summary>
        /// Subpanels in creation order. The list is null before the first InitCardsList, and
        /// AddCard and RemoveCard need that call to have run.
        /// </summary>
        private List<DeckBuilderSubpanelManager> _subPanels;
        
        public void InitCardsList(List<DbCard> cardsList)
        {
            QualeniaLogger.Log("[InitCardsList] cardsList count = " + cardsList.Count);
            
            // Old subpanels and their elements are released before the list is replaced, so
            // repeated calls don't stack panels.
            ClearPanels(_subPanels);

            _subPanels = new List<DeckBuilderSubpanelManager>();

            // Every group for the sort type gets a subpanel, even when no card falls in it.
            var orderedCards = OrderCardsList(cardsList);

            foreach (var pair in orderedCards)
            {
                // create subpanel
                var panel = AddNewSubpanel(pair.Key);
                
                UpdateSubpanelCards(panel, pair.Value);
            }
        }
        
        private DeckBuilderSubpanelManager AddNewSubpanel(string type)
        {
            var subpanelObj = PoolingSystem.Instance.InstantiateAPS(subpanelElementName, Vector3.zero, Quaternion.identity, listHolder);
            subpanelObj.SetActive(true);
            var panel = subpanelObj.GetComponent<DeckBuilderSubpanelManager>();

            // The header is the title-cased type, e.g. "gold champions" becomes "Gold Champions".
            panel.InitPanel(type, GetPanelName(type));

            // Registered here so AddCard and RemoveCard can find it by subpanelType.
            _subPanels.Add(panel);

            return panel;
        }

        private void UpdateSubpanelCards(DeckBuilderSubpanelManager panel, List<DbCard> cards)
        {
            // Existing elements are released first, so the subpanel always ends with exactly one
            // element per card in cards.
            ClearElementsList(panel.cardsElements);
            
            // The header counts copies, not distinct cards: two cards at 3 and 1 show 4.
            panel.UpdateQuantity(cards.Sum(c => c.inDeckQuantity));

            cards.ForEach(c =>
            {
                // create element
                var elementObj = PoolingSystem.Instance.InstantiateAPS(cardListElementName, Vector3.zero, Quaternion.identity, panel.contentHolder);

                var element = elementObj.GetComponent<CardListElementManager>();
                // Listeners added earlier at runtime are dropped, so a reused pooled element fires
                // this handler only once per click.
                element.clickEvent.RemoveAllListeners();
                element.clickEvent.AddListener(CarListElementClicked);
                element.scrollRect = scrollRect;
                element.dragCardHolder = dragCardHolder;
                element.Init(this, c, true);
                element.UpdateCardCountVisual(c.inDeckQuantity);

                panel.cardsElements.Add(element);
            });

            // Started once per rebuilt subpanel.
            StartCoroutine(RefreshLayout());
        }
        
        private IEnumerator RefreshLayout()
        {
            // Changing the spacing and changing it back a frame later marks the layout group dirty
            // twice, forcing it to lay out the newly added children.
            scrollerLayoutGroup.spacing += 1;
            yield return new WaitForEndOfFrame();
            scrollerLayoutGroup.spacing -= 1;
        }

        public void CarListElementClicked(CardListElementManager cle)
        {
            DeckBuilderUIController.Instance.ShowCardPanel(cle.card);
        }

        public GameObject AddCard(DbCard c, List<DbCard> cardsList)
        {
            var type = DeterminePanelType(c);
            // Null when no subpanel of that type has been created yet, in which case one is made
            // below.
            var panelManager = _subPanels.FirstOrDefault(p => p.subpanelType == type);

            QualeniaLogger.Log("[CardsDeckPanelManager] [AddCard] " + c.name);
            
            if (panelManager == null)
            {
                panelManager = AddNewSubpanel(type);

                if (panelManager == null)
                    throw new Exception("[CardsDeckPanelManager] [AddCard] sub-panel not found by type " + type + " and cannot create new");
            }

            // cardsList must already hold c with its new quantity. Only the entry for this
            // subpanel's type is used to rebuild it.
            var orderedCards = OrderCardsList(cardsList);

            foreach (var pair in orderedCards)
            {
                if (pair.Key != panelManager.subpanelType)
                    continue;
                
                UpdateSubpanelCards(panelManager, pair.Value);
            }

            // The element is matched with == against c. If c is missing from cardsList or its
            // quantity is zero, no element exists and the exception below is thrown.
            var element = panelManager.cardsElements.Where(e => e.card == c).FirstOrDefault();

            if (element != null)
            {
                // Scrolling waits for layout, but the GameObject is returned at once.
                StartCoroutine(ScrollTo(panelManager, element));
                return element.gameObject;
            }
            
            throw new Exception("[CardsDeckPanelManager] [AddCard] element is not found in updated sub-panel");
        }

        public void RemoveCard(DbCard c, List<DbCard> cardsList)
        {
            var type = DeterminePanelType(c);
            // A subpanel emptied by the removal stays in place, rebuilt with no elements and a
            // quantity of 0.
            var panelManager = _subPanels.FirstOrDefault(p => p.subpanelType == type);
            
            if (panelManager == null)
                throw new Exception("[CardsDeckPanelManager] [RemoveCard] sub-panel is not found for " + c.name);
            
            var orderedCards = OrderCardsList(cardsList);

            foreach (var pair in orderedCards)
            {
                if (pair.Key != panelManager.subpanelType)
                    continue;
                
                UpdateSubpanelCards(panelManager, pair.Value);
            }
        }

        private void ClearPanels(List<DeckBuilderSubpanelManager> panels)
        {
            if (panels == null)
                return;
            
            panels.ForEach(p =>
            {
                ClearElementsList(p.cardsElements);
                
                // The subpanel object is released and its elements list replaced, so the entry no
                // longer refers to released elements.
                p.gameObject.DestroyAPS();
                
                p.cardsElements = new List<CardListElementManager>();
            });
        }
        
        private void ClearElementsList(List<CardListElementManager> elements)
        {
            if (elements == null)
                return;

            elements.ForEach(e => e.gameObject.DestroyAPS());

            elements.Clear();
        }
        
        private IEnumerator ScrollTo(DeckBuilderSubpanelManager panel, CardListElementManager card)
        {
            // Waits so anchored positions and the content size reflect the rebuilt elements.
            yield return new WaitForEndOfFrame();

            var content = listHolder.GetComponent<RectTransform>();
            var contentHeight = content.sizeDelta.y;
            
            var panelRectTransform = panel.gameObject.GetComponent<RectTransform>();
            var panelPos = panelRectTransform.anchoredPosition;
            
            var elementRectTransform = card.gameObject.GetComponent<RectTransform>();
            var elementPos = elementRectTransform.anchoredPosition;

            // Fraction of the content height from the top down to the element, using the absolute
            // offsets of panel and element. Example: a panel at y -400 and an element at y -200 in
            // content 2000 high give 600 / 2000 = 0.3. That is inverted to 0.7 because a
            // ScrollRect's normalized position 1 is the top.
            float normPos = (Mathf.Abs(panelPos.y) + Mathf.Abs(elementPos.y)) / contentHeight;
            normPos = CommonUtils.RealClamp(1 - normPos, 0f, 1f);
            
            // The view moves only when it is more than about 0.05 away from the target, so it
            // doesn't jump when the card is already near.
            if (!CommonUtils.IsBetween(scrollRect.verticalNormalizedPosition, normPos - 0.05f, normPos + 0.05f, false))
            {
                scrollRect.verticalNormalizedPosition = normPos;
            }
            
            Debug.LogWarning("this.scrollRect.verticalNormalizedPosition = " + scrollRect.verticalNormalizedPosition);
        }
        
        private Dictionary<string, List<DbCard>> OrderCardsList(List<DbCard> cardsList)
        {
            var orderedCards = new Dictionary<string, List<DbCard>>();
            
            // The keys and their insertion order follow the current DeckViewSort.
            var order = GetListOfSubpanelsForSortType(DeckBuilderUIController.Instance.DeckViewSort);

            order.ForEach(k => orderedCards.Add(k, FilterCardsForSubpanel(cardsList, k)));

            return orderedCards;
        }

        private string DeterminePanelType(DbCard card)
        {
            var order = GetListOfSubpanelsForSortType(DeckBuilderUIController.Instance.DeckViewSort);

            // The first group whose filter accepts the card wins. First throws
            // InvalidOperationException when no group's filter accepts it.
            var panel = order.First(sp =>
            {
                var filter = GetCardFilterForSubpanel(sp);
                return filter.FilterCard(card);
            });
            
            return panel;
        }

        private List<DbCard> FilterCardsForSubpanel(List<DbCard> cardsList, string panelType)
        {
            var filter = GetCardFilterForSubpanel(panelType);

            // Cards not in the deck, with a quantity of 0 or less, are excluded before filtering.
            return OrderGroup(cardsList.Where(c => c.inDeckQuantity > 0 && filter.FilterCard(c)).ToList());
        }

        private List<DbCard> OrderGroup(List<DbCard> cardsList)
        {
            // The result groups cards by alignment in _alignmentsOrder order. Within each
            // alignment it lists champions, then events, each sorted by name. A card that no
            // alignment filter accepts, or that is neither champion nor event, is left out.
            var orderedCards = _alignmentsOrder.Select(a =>
            {
                var filter = GetCardFilterForSubpanel(a);
                return cardsList.Where(c => filter.FilterCard(c)).ToList();
            }).Select((a) =>
            {
                // then champions and events respectfully
                var champions = a.Where(c => GetCardFilterForSubpanel("champions").FilterCard(c)).OrderBy(c => c.name).ToList();
                champions.AddRange(a.Where(c => GetCardFilterForSubpanel("events").FilterCard(c)).OrderBy(c => c.name));
                return champions;
            }).SelectMany(g => g).ToList();

            return orderedCards;
        }

        private List<string> GetListOfSubpanelsForSortType(string sortType)
        {
            switch (sortType)
            {
                case "default":
                    return new List<string>
                    {
                        "gold champions", "free champions", "gold events", "free events"
                    };
                case "alignment":
                    return new List<string>
                    {
                        "gold good", "free good",
                        "gold evil", "free evil",
                        "gold wild", "free wild",
                        "gold sage", "free sage",
                    };
                case "speed":
                    return new List<string>
                    {
                        "fast", "slow", "free"
                    };
            }

            QualeniaLogger.LogWarning("[GetListOfSubpanelsForSortType] unknown sortType '" + sortType + "'");
            
            // An unknown sort type falls back to a single "all" group, whose empty filter is used
            // for every card.
            return new List<string>{"all"};
        }
        
        private CardFilter GetCardFilterForSubpanel(string panelType)
        {
            switch (panelType)
            {
                case "gold champions":
                    // cost 1 marks the gold groups and cost 0 the free groups, matching the
                    // subpanel names.
                    return new CardFilter{ types = new List<string>{"champion"}, cost = 1 };
                case "free champions":
                    return new CardFilter{ types = new List<string>{"champion"}, cost = 0 };
                case "gold events":
                    return new CardFilter{ types = new List<string>{"event"}, cost = 1 };
                case "free events":
                    return new CardFilter{ types = new List<string>{"event"}, cost = 0 };
                case "gold good":
                    return new CardFilter{ alignments = new List<string>{ "good" }, cost = 1};
                case "free good":
                    return new CardFilter{ alignments = new List<string>{ "good" }, cost = 0};
                case "gold evil":
                    return new CardFilter{ alignments = new List<string>{ "evil" }, cost = 1};
                case "free evil":
                    return new CardFilter{ alignments = new List<string>{ "evil" }, cost = 0};
                case "gold wild":
                    return new CardFilter{ alignments = new List<string>{ "wild" }, cost = 1};
                case "free wild":
                    return new CardFilter{ alignments = new List<string>{ "wild" }, cost = 0};
                case "gold sage":
                    return new CardFilter{ alignments = new List<string>{ "sage" }, cost = 1};
                case "free sage":
                    return new CardFilter{ alignments = new List<string>{ "sage" }, cost = 0};
                case "good":
                    return new CardFilter{ alignments = new List<string>{ "good" }};
                case "evil":
                    return new CardFilter{ alignments = new List<string>{ "evil" }};
                case "wild":
                    return new CardFilter{ alignments = new List<string>{ "wild" }};
                case "sage":
                    return new CardFilter{ alignments = new List<string>{ "sage" }};
                case "fast":
                    // Speed groups split gold cards by the fast or slow flag, and put free cards
                    // in a single group.
                    return new CardFilter { cost = 1, fast = true};
                case "slow":
                    return new CardFilter { cost = 1, slow = true};
                case "free":
                    return new CardFilter { cost = 0};
                case "champions":
                    return new CardFilter { types = new List<string> { "champion" }};
                case "events":
                    return new CardFilter { types = new List<string> { "event" }};
                case "all":
                    return new CardFilter();
            }
            
            QualeniaLogger.LogWarning("[GetCardFilterForSubpanel] unknown panelType '" + panelType + "'");
            
            // An unknown type gets an empty filter, the same as "all".
            return new CardFilter();
        }

        private string GetPanelName(string type)
        {
            return CultureInfo.CurrentCulture.TextInfo.ToTitleCase(type);
        }
    }
}

/*
 * Splits a list of RectTransforms into pages and places each page into the slot rects of a chosen
 * layout. FillPaginator cuts the elements into pages no larger than the biggest layout, puts the
 * first page into its slots and parks the rest under nextElementsStorage. The next and previous
 * clicks tween the current page into prevElementsStorage or nextElementsStorage and the target
 * page into its layout slots. Both buttons stay hidden until the last tween finishes. All of these
 * read _currentPage and _pagesElements.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;

public class RectPaginator : MonoBehaviour {

    [SerializeField]
    PageLayout[] layouts;

    [SerializeField]
    RectTransform prevElementsStorage;
    [SerializeField]
    RectTransform nextElementsStorage;

    [SerializeField]
    Button nextPage;
    [SerializeField]
    Button prevPage;

    [SerializeField]
    float animTime;


    [System.Serializable]
    public struct PageLayout {
        public RectTransform[] rects;
    }

    public struct PageElements {
        public RectTransform[] elements;
        public PageElements(IEnumerable<RectTransform> els) {
            elements = els.ToArray();
        }
    }

    List<PageElements> _pagesElements = new List<PageElements>();

    int _currentPage = 0;

    /// <summary>
    /// This is the largest slot count of any layout, recomputed on every read, and it serves as the
    /// page size.
    /// </summary>
    int _maxElementsOnPage
    {
        get
        {
            return layouts.Max((l) => l.rects.Length);
        }
    }

    public void FillPaginator(IEnumerable<RectTransform> elements) {
        _currentPage = 0;
        _pagesElements = new List<PageElements>();

        // Clearing the listeners first keeps repeated fills from stacking duplicate click
        // handlers.
        nextPage.onClick.RemoveAllListeners();
        nextPage.onClick.AddListener(NextPageClick);
        prevPage.onClick.RemoveAllListeners();
        prevPage.onClick.AddListener(PrevPageClick);
        var elementsCount = elements.Count();

        if (elementsCount <= _maxElementsOnPage) {
            _pagesElements.Add(new PageElements(elements));
        } else {
            // Seven elements with a page size of three give pages of 3, 3 and 1.
            for (var i = 0; i < elementsCount; i += _maxElementsOnPage) {
                _pagesElements.Add(new PageElements(elements.Skip(i).Take(_maxElementsOnPage)));
            }
        }

        SpreadElements();
    }

    void SpreadElements() {
        if (_pagesElements.Count > 0) {
            var bestLayout = GetBestLayout(_pagesElements[0].elements.Length);
            for (var i = 0; i < _pagesElements[0].elements.Length; i++) {
                MoveImmediate(_pagesElements[0].elements[i], bestLayout.rects[i]);
            }
            for (var i = 1; i < _pagesElements.Count; i++) {
                foreach (RectTransform el in _pagesElements[i].elements) {
                    MoveImmediate(el, nextElementsStorage);
                }
            }
        }

        UpdateButtonsState();
    }

    void MoveImmediate(RectTransform el, RectTransform dest) {
        el.SetParent(dest);
        el.localScale = Vector3.one;
        el.localPosition = Vector3.zero;
        // Zero offsets make the rect match its anchors inside the new parent.
        el.offsetMin = Vector2.zero;
        el.offsetMax = Vector2.zero;
    }

    Tweener MoveWithAnim(RectTransform el, RectTransform dest) {
        // SetParent keeps the world position by default, so the tweens below move the element from
        // where it was to its slot.
        el.SetParent(dest);
        el.localScale = Vector3.one;
        el.DOSizeDelta(Vector2.zero, animTime);
        return el.DOAnchorPos(Vector3.zero, animTime);
    }

    void UpdateButtonsState(bool forceDisable = false) {
        nextPage.gameObject.SetActive(forceDisable == true ? false : _currentPage < _pagesElements.Count - 1);
        prevPage.gameObject.SetActive(forceDisable == true ? false : _currentPage > 0);
    }

    PageLayout GetBestLayout(int rects) {
        if (_maxElementsOnPage < 1) throw new System.Exception("Page layout not set");
        // Picks the layout with the fewest spare slots that still fits: with layouts of 2, 4 and 6
        // rects and 3 elements, the 4-rect layout is chosen. Pages never exceed the page size, so
        // the largest layout always qualifies.
        return layouts.Where((l) => l.rects.Length >= rects).OrderBy((layout) => layout.rects.Length - rects).First();
    }

    void NextPageClick() {
        // The buttons stay hidden during the tweens. The OnComplete of the last target element
        // shows them again based on the new _currentPage, which is updated as soon as the tweens
        // have started.
        UpdateButtonsState(true);
        foreach (RectTransform el in _pagesElements[_currentPage].elements) {
            MoveWithAnim(el, prevElementsStorage);
        }

        var nextPageElements = _pagesElements[_currentPage + 1].elements;
        var layout = GetBestLayout(nextPageElements.Length);
        for (var i = 0; i < nextPageElements.Length; i++) {
            var tweener = MoveWithAnim(nextPageElements[i], layout.rects[i]);
            if (i == nextPageElements.Length - 1) {
                tweener.OnComplete(() => UpdateButtonsState());
            }
        }

        _currentPage++;
    }

    void PrevPageClick() {
        UpdateButtonsState(true);
        foreach (RectTransform el in _pagesElements[_currentPage].elements) {
            MoveWithAnim(el, nextElementsStorage);
        }

        var prevPageElements = _pagesElements[_currentPage - 1].elements;
        var layout = GetBestLayout(prevPageElements.Length);
        for (var i = 0; i < prevPageElements.Length; i++) {
            var tweener = MoveWithAnim(prevPageElements[i], layout.rects[i]);
            if (i == prevPageElements.Length - 1) {
                tweener.OnComplete(() => UpdateButtonsState());
            }
        }

        _currentPage--;
    }

}

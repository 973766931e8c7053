/*
 * Builds the card filter from the filter panel's checkboxes and search box, and pushes the
 * filtered card pool to the list view. Checkbox state is kept in a dictionary keyed by lower-case
 * option names, and each key maps to a Toggle whose GameObject name is that key plus "toggle".
 * InitDefaults must create the dictionary before any checkbox event or filter can use it. Each
 * change ends in FilterUpdated, which asks DeckBuilderManager to filter and
 * DeckBuilderUIController to show the result. Typing is debounced by one second, and the panel
 * opens and closes by tweening its width.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using EpicCardsShared;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace DeckBuilder {
    /// <summary>
    /// Used for manage Filter panel UI - cards filtering also implemented there
    /// </summary>
    public class DeckBuilderFilterPanelManager : MonoBehaviour {
        /// <summary>
        /// Sets a button's image to white when on, and to a fixed semi-transparent tint when off.
        /// </summary>
        public static Action<Button, bool> ButtonColorUpdate = (Button b, bool isOn) => {
            b.image.color = isOn ? Color.white : new Color(0.5f, 0.5f, 0.05f, 0.5f);
        };


        public float animationTime = 0.15f;

        // references to UI elements
        public TMP_InputField searchText;

        public Toggle[] checkboxes;

        public GameObject resetTextSearchButton;

        public GameObject titleButton;

        // Static filter options
        List<string> _alignments;
        /// <summary>
        /// These lists choose which checkbox keys GetFilter collects into each list-type filter
        /// field.
        /// </summary>
        List<string> _cardTypes;
        List<string> _expansions;

        //private
        private Dictionary<string, bool> _checkboxesStatuses;

        private List<DbCard> _cardsList;

        /// <summary>
        /// The sizes are captured in Awake and used as the open sizes when the panel and title are
        /// expanded again after collapsing to zero width.
        /// </summary>
        private RectTransform _panelRectTransform;
        private Vector2 _panelSize;
        private Tween _panelAnimTween;

        private RectTransform _titleRectTransform;
        private Vector2 _titleSize;
        private Tween _titleAnimTween;

        /// <summary>
        /// The pending debounced search. It is kept so the next keystroke or a reset can stop it.
        /// </summary>
        private IEnumerator _startSearchCoroutine;

        private void Awake() {
            _panelRectTransform = gameObject.GetComponent<RectTransform>();
            _panelSize = _panelRectTransform.sizeDelta;
            _titleRectTransform = titleButton.GetComponent<RectTransform>();
            _titleSize = _titleRectTransform.sizeDelta;
        }

        private IEnumerator Start() {
            // Waits one frame before the first filtering pass.
            yield return null;
            FilterUpdated();
        }

        /// <summary>
        /// Every option starts unchecked and the toggles are synced to that, so clicking reset
        /// clears all filter choices.
        /// </summary>
        public void InitDefaults() {
            com.belvaro.QualeniaLogger.Log("[DeckBuilderFilterPanelManager][Init]");
            _alignments = new List<string> {"good", "evil", "wild", "sage"};
            _cardTypes = new List<string> {"champion", "event"};
            _expansions = new List<string> {"coreset", "tyrants", "uprising"};
            _checkboxesStatuses = new Dictionary<string, bool>();

            _checkboxesStatuses.Add("good", false);
            _checkboxesStatuses.Add("evil", false);
            _checkboxesStatuses.Add("wild", false);
            _checkboxesStatuses.Add("sage", false);

            _checkboxesStatuses.Add("gold", false);
            _checkboxesStatuses.Add("free", false);

            _checkboxesStatuses.Add("champion", false);
            _checkboxesStatuses.Add("event", false);

            _checkboxesStatuses.Add("fast", false);
            _checkboxesStatuses.Add("slow", false);

            _checkboxesStatuses.Add("owned", false);
            _checkboxesStatuses.Add("unowned", false);

            _checkboxesStatuses.Add("coreset", false);
            _checkboxesStatuses.Add("tyrants", false);
            _checkboxesStatuses.Add("uprising", false);

            UpdateCheckboxes();
        }

        public void ResetSearch() {
            searchText.text = string.Empty;
            StopSearchWait();
            FilterUpdated();
            resetTextSearchButton.SetActive(false);
        }

        /// <summary>
        /// Wait before search after input into searchText has changed
        /// </summary>
        /// <param name="waitTime"></param>
        private IEnumerator WaitAndSearch(float waitTime) {
            yield return new WaitForSeconds(waitTime);
            FilterUpdated();
        }

        private void StopSearchWait() {
            if (_startSearchCoroutine != null) {
                StopCoroutine(_startSearchCoroutine);
                _startSearchCoroutine = null;
            }
        }

        public void OnSearchInputChange() {
            // Each keystroke restarts the one-second wait, so a burst of typing runs a single
            // search one second after the last change.
            StopSearchWait();
            _startSearchCoroutine = WaitAndSearch(1f);
            StartCoroutine(_startSearchCoroutine);
            resetTextSearchButton.SetActive(!string.IsNullOrEmpty(searchText.text));
        }

        #region UI_events

        public void ResetClick() {
            InitDefaults();
            ResetSearch();
        }

        public void FilterButtonClick() {
            // Running tweens are killed first. Otherwise a collapse still in progress could finish
            // after a re-open and its OnComplete would deactivate the panel again.
            _panelAnimTween.Kill();
            _titleAnimTween.Kill();
            if (gameObject.activeInHierarchy) {
                DeckBuilderUIController.Instance.SetCardsPoolPanelMode(CardsListPanelMode.WithoutFilterPanel);

                // Both widths go to zero while heights are kept. The objects are deactivated only
                // when the tween completes.
                _panelAnimTween = _panelRectTransform.DOSizeDelta(new Vector2(0, _panelSize.y), animationTime)
                    .OnComplete(() => gameObject.SetActive(false));
                _titleAnimTween = _titleRectTransform.DOSizeDelta(new Vector2(0, _titleSize.y), animationTime)
                    .OnComplete(() => { titleButton.SetActive(false); });
                return;
            }

            gameObject.SetActive(true);
            _panelAnimTween = _panelRectTransform.DOSizeDelta(_panelSize, animationTime);
            titleButton.SetActive(true);
            _titleAnimTween = _titleRectTransform.DOSizeDelta(_titleSize, animationTime);
            DeckBuilderUIController.Instance.SetCardsPoolPanelMode(CardsListPanelMode.WithFilterPanel);
        }

        public void FilterCheckboxUpdate(string name) {
            com.belvaro.QualeniaLogger.Log($"[FilterCheckboxUpdate] name = {name} | this._checkboxesStatuses = {_checkboxesStatuses}");
            // Toggle events that arrive before InitDefaults find no dictionary and are ignored.
            if (_checkboxesStatuses == null) {
                return;
            }

            if (string.IsNullOrEmpty(name)) {
                com.belvaro.QualeniaLogger.LogWarning("[FilterCheckboxUpdate] name value is empty");
                return;
            }

            // The name must match a dictionary key after lower-casing and trimming. An unknown
            // name throws on the lookup below.
            name = name.ToLowerInvariant().Trim();
            com.belvaro.QualeniaLogger.Log("[FilterCheckboxUpdate] name = '" + name + "' | this._checkboxesStatuses count = " + _checkboxesStatuses.Count);
            bool oldVal = _checkboxesStatuses[name];
            // Reads the Toggle whose lower-cased GameObject name is the key plus "toggle", so
            // "good" reads "goodtoggle".
            _checkboxesStatuses[name] = GetCheckboxStatus(name + "toggle");
            // Filtering runs again only when the value really changed, which skips events raised
            // by UpdateCheckboxes re-setting the same value.
            if (oldVal != _checkboxesStatuses[name]) {
                FilterUpdated();
            }

            UpdateCheckboxes();
        }
        #endregion
        #region Filtering
        /// <summary>
        /// Event invoked after something has changed in any filtering option in filtering panel
        /// </summary>
        public void FilterUpdated() {
            com.belvaro.QualeniaLogger.Log("[FilterUpdated]");
            _cardsList = DeckBuilderManager.Instance.FilterCards(GetFilter());
            DeckBuilderUIController.Instance.ShowCardsPoolList(_cardsList);
        }

        /// <summary>
        /// Update checkboxes statuses
        /// </summary>
        private void UpdateCheckboxes() {
            // Maps each toggle back to its key by lower-casing its name and removing "toggle", so
            // "GoodToggle" maps to "good".
            checkboxes.ToList()
                .ForEach(c => c.isOn =
                    _checkboxesStatuses[c.gameObject.name.ToLowerInvariant().Replace("toggle", string.Empty)]);
        }

        /// <summary>
        /// Return checkbox status
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        private bool GetCheckboxStatus(string name) {
            // First throws if no toggle has that name, so each key checked here needs a matching
            // toggle.
            return checkboxes
                .ToList()
                .First(c => c.gameObject.name.ToLowerInvariant() == name)
                .isOn;
        }

        /// <summary>
        /// Translate select option in UI to CardFilter parameteres
        /// </summary>
        /// <returns></returns>
        private CardFilter GetFilter() {
            CardFilter filter = new CardFilter();

            // An empty search box leaves searchText at the CardFilter default. Other text is
            // trimmed and lower-cased.
            if (!string.IsNullOrEmpty(searchText.text)) {
                filter.searchText = searchText.text.Trim().ToLowerInvariant();
            }

            // Each list holds only the checked options of its group, and it is empty when none are
            // checked.
            filter.alignments = _alignments.Where((a) => _checkboxesStatuses[a] == true).ToList();
            filter.types = _cardTypes.Where((a) => _checkboxesStatuses[a] == true).ToList();
            filter.expansions = _expansions.Where((a) => _checkboxesStatuses[a] == true).ToList();

            /** card cost */
            if ((_checkboxesStatuses["gold"] && _checkboxesStatuses["free"]) ||
                (!_checkboxesStatuses["gold"] && !_checkboxesStatuses["free"])) {
                filter.cost = -1;
            } else {
                filter.cost = _checkboxesStatuses["gold"] ? 1 : 0; // 1- gold 0 - free
            }

            /** card speed */
            filter.fast = _checkboxesStatuses["fast"];
            filter.slow = _checkboxesStatuses["slow"];

            return filter;
        }
        #endregion
    }
}

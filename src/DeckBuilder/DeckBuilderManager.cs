/*
 * Runs the deck builder screen: it loads the card pool, builds the working deck from saved JSON,
 * applies add and remove edits, and validates and saves the result. InitDeckBuilder opens the
 * scene and hands the data to the manager, which loads the repository and then sets up the UI in
 * InitUI. Each edit sets DeckChanged, which updates the save and back-button status and, when set
 * to true, starts a debounced validation and, with autosave on, a debounced save. Per-card counts
 * live on the DbCard objects as inDeckQuantity, and _currentDeckList tracks which cards take part.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using EpicCardsShared;
using qualenia.cardsystem;
using qualenia.Functional;
using EpicServerCore;
using UnityEngine;
using qualenia;

namespace DeckBuilder {
    /// <summary>
    /// DeckBuilder core class
    /// </summary>
    public class DeckBuilderManager : MonoBehaviour {
        public com.belvaro.QualeniaLog Logger = com.belvaro.QualeniaLogger.GetLog("deckbuilder");

        public DeckStorageManager deckStorageManager;

        /// <summary>
        /// Holds every card added since the list was built, including cards whose count has dropped
        /// back to zero. Count-based methods skip those.
        /// </summary>
        private List<DbCard> _currentDeckList;

        private bool _deckChanged;

        private DeckBuilderData _deckBuilderData;

        public List<DbCard> CardsInDeck {
            get {
                return _currentDeckList;
            }
        }

        [HideInInspector]
        public bool DeckChanged {
            get {
                return _deckChanged;
            }
            // With autosave on, a dirty deck shows "Saving..." and disables the back button until
            // a save clears the flag. A clean deck shows "Saved" and enables it again. Without
            // autosave, the button reads "Save Deck" and the back button stays enabled.
            set {
                this._deckChanged = value;

                if (AutoSave) {
                    if (_deckChanged) {
                        DeckBuilderUIController.Instance.SetDeckSavedStatus(!_deckChanged, false, "Saving...");
                        DeckBuilderUIController.Instance.SetBackButtonStatus(false);
                    } else {
                        DeckBuilderUIController.Instance.SetDeckSavedStatus(!_deckChanged, false, "Saved");
                        DeckBuilderUIController.Instance.SetBackButtonStatus(true);
                    }
                } else {
                    DeckBuilderUIController.Instance.SetDeckSavedStatus(!_deckChanged, true, "Save Deck");
                    DeckBuilderUIController.Instance.SetBackButtonStatus(true);
                }


                // Only a change to true schedules validation and saving. Setting it to false
                // updates the status without starting either.
                if (_deckChanged) {
                    OnDeckChanged();
                }
            }
        }
        /// <summary>
        /// Card data repository
        /// </summary>
        private DeckCardsRepository _deckCardsRepository;

        private string _cardValidationData;

        /// <summary>
        /// Auto saving deck property and PlayerPrefs value mapping
        /// </summary>
        public bool AutoSave {
            get {
                // A missing key is written as 1, so autosave is on by default. The getter does not
                // call PlayerPrefs.Save.
                if (!PlayerPrefs.HasKey("Settings.DeckAutosave")) {
                    PlayerPrefs.SetInt("Settings.DeckAutosave", 1);
                }

                return (PlayerPrefs.GetInt("Settings.DeckAutosave") == 1) ? true : false;
            }
            set {
                PlayerPrefs.SetInt("Settings.DeckAutosave", value ? 1 : 0);
                PlayerPrefs.Save();
            }
        }

        #region Singleton

        private static DeckBuilderManager _instance;

        public static DeckBuilderManager Instance {
            get {
                // The instance is looked up once in the loaded scenes and cached. It is null when
                // no manager exists.
                if (_instance == null) {
                    _instance = FindObjectOfType<DeckBuilderManager>();
                }

                return _instance;
            }
        }
        #endregion

        /// <summary>
        /// Start DeckBuilder screen
        /// </summary>
        /// <param name="screen"></param>
        /// <param name="deckBuilderData"></param>
        /// <param name="screensToPop"></param>
        public static void InitDeckBuilder(Nav2Screen screen, DeckBuilderData deckBuilderData, int screensToPop = 0) {
            // The callback runs once the level is pushed. The data must be assigned before
            // InitCardsRepository, which reads DeckCardsPoll from it.
            screen.NavManager.PopAndPushLevel("DeckBuilderTest", screensToPop, (s) => {
                var deckBuilderManager = FindObjectOfType<DeckBuilderManager>();
                deckBuilderManager._deckBuilderData = deckBuilderData;
                deckBuilderManager.InitCardsRepository();
            }, true);
        }

        private void Start() {

        }

        /// <summary>
        /// Initialize card data
        /// </summary>
        private void InitCardsRepository() {
            // On failure the user sees an error popup and OK leaves the screen, so InitUI never
            // runs without a repository.
            Option<DeckCardsRepository> res = DeckCardsRepository.Of(_deckBuilderData.DeckCardsPoll, new UnityXmlLoader());
            res.MatchAction((data) => {
                _deckCardsRepository = data;
                InitUI();
            }, () => {
                DeckBuilderUIController.Instance.infoPopup.Show(string.Empty, "Cannot get cards data - internal error!", "OK", () => {
                    DeckBuilderUIController.Instance.screen.NavManager.PopScreen();
                });
            });
        }

        /// <summary>
        /// Initialize all UI components after successfully loaded cards data
        /// </summary>
        private void InitUI() {
            // The order matters. The filter dictionary must exist before any filtering, and the
            // deck list must exist before the deck panel, the flag setter and validation read it.
            DeckBuilderUIController.Instance.panels.filterPanelManager.InitDefaults();
            InitDeckList();
            // A null filter is passed here for the first pool list.
            DeckBuilderUIController.Instance.ShowCardsPoolList(FilterCards(null));
            DeckBuilderUIController.Instance.InitDeckCardsList();
            // Marks the freshly loaded deck as clean, which sets the save and back-button status
            // without scheduling validation or a save.
            DeckChanged = false;
            DeckBuilderUIController.Instance.SetDeckValidStatus(IsDeckCorrect().Ok);
            DeckBuilderUIController.Instance.deckBuilderMenuPopup.SetAutosaveCheckboxStatus(AutoSave);
        }

        #region UI_Events

        /// <summary>
        /// Filter loaded cards
        /// </summary>
        /// <param name="filter"></param>
        /// <returns></returns>
        public List<DbCard> FilterCards(CardFilter filter) {
            return _deckCardsRepository.FilterCards(filter);
        }

        /// <summary>
        /// Released by LoadDeck Button - check if deck has changed and if yes ask about save
        /// </summary>
        public void LoadDeck() {
            Nav2Screen listOfDecksScreen = DeckBuilderUIController.Instance.screen;
            System.Action loadDeckAction = () => {
                ListDecksV2.SelectDeck(listOfDecksScreen, (data) => {
                    DeckBuilderUIController.Instance.panels.cardsListPoolPanelManager.listHolder.gameObject
                        .SetActive(false);
                    DeckBuilderUIController.Instance.panels.cardsInDeckPanelManager.listHolder.gameObject
                        .SetActive(false);
                    // Passing 1 pops the current builder screen, so the newly selected deck
                    // replaces it instead of stacking on top.
                    InitDeckBuilder(listOfDecksScreen, data, 1);
                }, false);
            };
            if (!DeckChanged) {
                loadDeckAction();
                return;
            }

            var warningPopup = DeckBuilderUIController.Instance.infoPopup;
            warningPopup.Show(string.Empty, "Your latest changes to this deck are not saved.\n\nLoad new deck anyway?",
                "Load Deck", () => {
                    warningPopup.Close();
                    loadDeckAction();
                },"Back",warningPopup.Close);
        }

        public void SaveDeck(bool silent = true) {
            System.Action saveAction = () => {
                _deckBuilderData.DeckCards = GetDeckJsonString();
                StartCoroutine(deckStorageManager.SaveDeck(_deckBuilderData,
                    null,
                    null,
                    silent));
            };
            // A deck that fails validation can still be saved after confirmation. The popup lists
            // each validation error on its own line.
            DeckValidationResult deckValidationResult = IsDeckCorrect();
            if (deckValidationResult.Ok) {
                saveAction();
            } else {
                StringBuilder s = new StringBuilder();
                foreach (string line in deckValidationResult.Errors) {
                    s.AppendLine(line);
                }

                var warningPopup = DeckBuilderUIController.Instance.infoPopup;
                warningPopup.Show(string.Empty,
                    $"You will not be able to play this deck in Constructed.\n\nAre you sure you want to save this deck?\n\nProblem(s):\n{s}",
                    "Save", () => {
                        warningPopup.Close();
                        saveAction();
                    }, "Back", () => { warningPopup.Close(); });
            }
        }

        public string GetDeckName() {
            return _deckBuilderData.DeckName;
        }

        public void SetNewName(string name) {
            // The change flag follows the raw input, while the stored name goes through the
            // DeckName setter's trimming, length limit and empty-name rules.
            if (_deckBuilderData.DeckName != name) {
                DeckChanged = true;
            }

            _deckBuilderData.DeckName = name;
            DeckBuilderUIController.Instance.deckNameText.text = GetDeckName();
        }

        #endregion

        #region CurrentDeck

        /// <summary>
        /// Add card to current deck
        /// </summary>
        /// <param name="c">Card object</param>
        /// <param name="onSuccess">Success event</param>
        /// <param name="onFail">Fail event</param>
        /// <returns>Number of copies of the card in current deck after adding card</returns>
        public int AddCardToDeck(DbCard c,
            System.Action<GameObject> onSuccess = null,
            System.Action onFail = null) {

            Logger.Log($"[AddCardToDeck] c = {c} | c.poolQuantity = {c.poolQuantity}");

            if (c == null) {
                throw new Exception("[AddCardToDeck] DbCard is NULL");
            }
            
            // A card not yet in the list counts as 0 copies. Otherwise its current inDeckQuantity
            // is compared with the pool.
            int cardsCount = 0;
            if (!_currentDeckList.Contains(c)) {
                _currentDeckList.Add(c);
            } else {
                cardsCount = c.inDeckQuantity;
            }

            // Example: with poolQuantity 3 and 1 copy in the deck, the count goes to 2. With 3 of
            // 3 the add fails and onFail runs.
            if (cardsCount < c.poolQuantity) {
                c.inDeckQuantity++;
                DeckChanged = true;
                GameObject go = DeckBuilderUIController.Instance.panels.cardsInDeckPanelManager.AddCard(c,_currentDeckList);
                // onSuccess is delayed to the end of the frame, so it runs after the deck panel
                // has added the entry it receives.
                StartCoroutine(InvokeSuccess(onSuccess, go));
            } else {
                if (onFail != null) {
                    onFail();
                }
            }

            DeckBuilderUIController.Instance.UpdateDeckCardsQuantity();
            return c.inDeckQuantity;
        }

        private IEnumerator InvokeSuccess(System.Action<GameObject> onSuccess, GameObject go) {
            yield return new WaitForEndOfFrame();
            if (onSuccess != null) {
                onSuccess(go);
            }
        }

        /// <summary>
        /// Remove card from current deck
        /// </summary>
        /// <param name="c">Card object</param>
        /// <param name="onSuccess">Success event</param>
        /// <returns>Number of copies of the card in current deck after removing card</returns>
        public int RemoveCardFromDeck(DbCard c, System.Action onSuccess = null) {
            // At zero copies nothing changes and onSuccess is not called. The card stays in
            // _currentDeckList with a count of 0.
            if (c.inDeckQuantity > 0) {
                c.inDeckQuantity--;
                DeckBuilderUIController.Instance.panels.cardsInDeckPanelManager.RemoveCard(c,_currentDeckList);
                DeckChanged = true;
                if (onSuccess != null) {
                    onSuccess();
                }
            }

            DeckBuilderUIController.Instance.UpdateDeckCardsQuantity();
            return c.inDeckQuantity;
        }

        public void ResetCurrentDeck() {
            DeckChanged = true;
            // Counts are zeroed on the card objects before the list is replaced. Otherwise a card
            // added again later would start from its old inDeckQuantity.
            _currentDeckList.ForEach((c) => c.inDeckQuantity = 0);
            _currentDeckList = new List<DbCard>();
            DeckBuilderUIController.Instance.InitDeckCardsList();
        }

        private void OnDeckChanged() {
            // Pending validation and save runs are cancelled and restarted, so a burst of edits
            // gives one validation 0.3 seconds and one save 3 seconds after the last edit.
            if (_startValidateCoroutine != null) {
                StopCoroutine(_startValidateCoroutine);
                _startValidateCoroutine = null;
            }

            if (_startSaveCoroutine != null) {
                StopCoroutine(_startSaveCoroutine);
                _startSaveCoroutine = null;
            }

            _startValidateCoroutine = WaitAndAction(0.3f,
                () => {
                    DeckBuilderUIController.Instance.SetDeckValidStatus(IsDeckCorrect().Ok);
                });
            StartCoroutine(_startValidateCoroutine);

            if (AutoSave) {
                _startSaveCoroutine = WaitAndAction(3f,
                    () => {
                        _deckBuilderData.DeckCards = GetDeckJsonString();
                        // A completed autosave clears DeckChanged, which sets the status back to
                        // "Saved" and re-enables the back button.
                        StartCoroutine(deckStorageManager.SaveDeck(_deckBuilderData, null, () => {
                            this.DeckChanged = false;
                            DeckBuilderUIController.Instance.infoPopup.Close();
                        }, true));
                    });
                StartCoroutine(_startSaveCoroutine);
            }

        }

        private IEnumerator _startValidateCoroutine;

        private IEnumerator _startSaveCoroutine;



        /// <summary>
        /// Validate current deck
        /// </summary>
        /// <returns></returns>
        public DeckValidationResult IsDeckCorrect() {
            // The "CardsDB" text asset is loaded on first use and cached for later validations.
            if (string.IsNullOrEmpty(_cardValidationData)) {
                _cardValidationData = Resources.Load<TextAsset>("CardsDB").text;
            }

            return DeckValidator.Validate(GetDeckJsonString(), _cardValidationData);
        }

        /// <summary>
        /// Return number of cards in current deck 
        /// </summary>
        /// <returns></returns>
        public int GetTotalCardsInDeck() {
            return _currentDeckList.Sum((c) => c.inDeckQuantity);
        }

        /// <summary>
        /// Return current deck as Json 
        /// </summary>
        /// <returns>List of all cards in current deck as Json</returns>
        public string GetDeckJsonString() {
            var deck = new Deck();
            // Cards whose count dropped to zero are left out, so removed cards do not appear in
            // the saved JSON.
            var currentDeck = _currentDeckList
                .Where(c => c.inDeckQuantity > 0)
                .ToList();

            currentDeck.ForEach((c) => {
                deck.AddItem(new DeckItem(c));
            });

            string deckJsonString = Deck.ToJson(deck);
            Logger.Log("[GetDeckJsonString] deckJsonString = " + deckJsonString);
            return deckJsonString;
        }
        #endregion

        /// <summary>
        /// Generic helper action event with waiting
        /// </summary>
        /// <param name="waitTime">Waiting time in seconds</param>
        /// <param name="act">Action to execute</param>
        private IEnumerator WaitAndAction(float waitTime, System.Action act) {
            yield return new WaitForSeconds(waitTime);
            act();
        }

        /// <summary>
        /// Initialize _currentDeckList field
        /// </summary>
        private void InitDeckList() {
            _currentDeckList = new List<DbCard>();
            // A null cards string is parsed as an empty string.
            string currentDeckJsonString = string.Empty;
            if (_deckBuilderData.DeckCards != null) {
                currentDeckJsonString = _deckBuilderData.DeckCards;
            }

            Deck currentDeck = DeckValidator.DeckFromString(currentDeckJsonString);
            if (currentDeck != null && currentDeck.Items.Count > 0) {
                foreach (var item in currentDeck.Items) {
                    // Entries with a zero count are skipped. Every other entry is looked up by
                    // name in the repository and its count is copied onto the card.
                    if (item.Count > 0) {
                        var card = _deckCardsRepository.GetCardById(item.Name);
                        card.inDeckQuantity = item.Count;
                        _currentDeckList.Add(card);
                    }
                }
            } else {
                // An empty or unparsable deck leaves the list empty, so the builder starts with no
                // cards in the deck.
                Logger.LogWarning("[InitCurrentDeckList] deck is empty or error in Json parsing");
            }
        }
    }
}

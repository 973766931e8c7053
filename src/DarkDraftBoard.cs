/*
 * Runs the client side of a two-player draft: it builds every card pile from the game JSON, lets
 * the player pick a fixed number of cards from their hand, sends the pick, and animates the state
 * that comes back. Init must run first; it reads the game, starts the network and creates the
 * first DarkDraftGameContext. Each frame Update polls the network, and UpdateEvent turns every
 * received state into a new context, letting the old context generate board actions against it.
 * Those actions, and timer setup, are queued on the card system's animation controller rather than
 * run at once, so they play one after another.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using com.belvaro;
using com.belvaro.rtnetwork;
using Newtonsoft.Json.Linq;
using EpicServerCore;

public class DarkDraftBoard : MonoBehaviour {

    private static DarkDraftBoard _instance;
    
    /// <summary>
    /// Found lazily with FindObjectOfType and cached; while no board exists in the scene the result
    /// is null and the search repeats on the next access.
    /// </summary>
    public static DarkDraftBoard Instance {
        get {
            if (_instance == null) {
                _instance = GameObject.FindObjectOfType<DarkDraftBoard>();
            }
            return _instance;
        }
    }

    public TMPro.TextMeshProUGUI myName;
    public TMPro.TextMeshProUGUI oppName;
    
    public TMPro.TextMeshProUGUI roundCounter;
    public TMPro.TextMeshProUGUI submittingText;
    public ButtonWithTextMesh submitButton;
    public GameObject submitHolder;

    public ButtonWithTextMesh passedButton;
    public ButtonWithTextMesh burnedButton;
    public ButtonWithTextMesh draftedButton;
    public TMPro.TextMeshProUGUI draftedCounter;
    public ButtonWithTextMesh openGameButton;

    public DarkDraftInputMode nullInputMode;
    public DarkDraftInputMode mainInputMode;

    public GameObject cardPrefab;
    public QualeniaCardSystem cardSystem;

    public CardTextAnimator textAnimator;
    public GameObject roundTextAnim;

    public TextMeshValueManagerUI opponentsDeckCounter;

    public RTNetworkManager networkManager;

    public EpicServerCore.CardLocation debugCardLocation;

    public DarkDraftTimer timer;

    public BattleboardTransition[] transitions;

    /// <summary>
    /// Read from the game's "draftid" in Init and sent with every pick.
    /// </summary>
    [HideInInspector]
    public int draftId;
    [HideInInspector]
    public int sequenceNum;

    /// <summary>
    /// Game JSON parsed once in Init; later states arrive through UpdateEvent and are not stored
    /// here.
    /// </summary>
    private JToken _game;
    /// <summary>
    /// 1 when this user is player 1, 2 when player 2; compared with CardData.ControllerId to tell
    /// the player's cards from the opponent's.
    /// </summary>
    private int _myIdx;
    /// <summary>
    /// View cards keyed by StringId; GetViewCard looks cards up here, so a card must have been
    /// registered by InitCardsForScroller before any move or burn action names it.
    /// </summary>
    private Dictionary<string, DarkDraftViewCard> _visibleCards = new Dictionary<string, DarkDraftViewCard>();

    private GameTiming _gameTiming;
    private DarkDraftGameContext _currentContext;

    /// <summary>
    /// StringIds the player has picked this round, in click order; its length is held at or below
    /// the context's selectionLimit.
    /// </summary>
    private List<string> _selectedCards;

    protected QualeniaLog Logger = QualeniaLogger.GetLog("DarkDraftBoard");


    /// <summary>
    /// Called once at scene start. It needs DarkDraftBoardUIController to already hold a "game"
    /// argument; its fields draftid, rowversion, player1name, player2id, player2name and timing
    /// must all exist.
    /// </summary>
    public void Init() {
        // An absent argument falls back to an empty string, which JToken.Parse cannot turn into a
        // game.
        _game = JToken.Parse(DarkDraftBoardUIController.Instance.GetStringArg("game", string.Empty));
        draftId = _game["draftid"].Value<int>();

        networkManager.StartNetwork(_game["rowversion"].Value<string>(), this.sequenceNum);

        this.myName.text = LoginInfo.Instance.Username;
        // The user is player 2 only when player2id equals their UserId as text; in every other
        // case they are treated as player 1.
        _myIdx = 1;
        if (_game["player2id"].Value<string>() == LoginInfo.Instance.UserId.ToString()) {
            _myIdx = 2;
            this.oppName.text = _game["player1name"].Value<string>();
        } else {
            this.oppName.text = _game["player2name"].Value<string>();
        }

        // Replaces any transitions assigned in the inspector with those found under this board;
        // HandleMoveCards picks from them.
        transitions = GetComponentsInChildren<BattleboardTransition>();

        // The first context builds the whole board; from then on, UpdateEvent replaces it with
        // each new state.
        _currentContext = new DarkDraftGameContext(_game, _myIdx);
        InitUi(_currentContext);

        _selectedCards = new List<string>();

        cardSystem.SetInputMode(mainInputMode);

        // Any timing value other than "realtime" is treated as async, and InitTimer then keeps the
        // countdown hidden.
        if (_game["timing"].Value<string>() == "realtime") {
            _gameTiming = GameTiming.RealTime;
        } else {
            _gameTiming = GameTiming.Async;
        }

        // Initialze timer in case of new data
        cardSystem.animController.Add(new DelegateAnim(() => {
            InitTimer(_gameTiming, _game, _currentContext);
        }));
    }


    /// <summary>
    /// Sends the pick only when exactly selectionLimit cards are selected. Every card in the hand
    /// goes either to keep or to pass, each as a StringId key with value 1. With a hand of A, B, C,
    /// D, E and B, D selected, keep is {B:1, D:1} and pass is {A:1, C:1, E:1}.
    /// </summary>
    public void SubmitClick() {
        if (this._selectedCards.Count != this._currentContext.selectionLimit) {
            QualeniaLogger.LogWarning(string.Format("Player has to select {0} cards", this._currentContext.selectionLimit));
            return;
        }

        JObject keep = new JObject();
        JObject pass = new JObject();

        // JObject.Add throws when a key is already present, so this loop needs every StringId in
        // the hand to be distinct.
        foreach (CardData c in _currentContext.myHand) {
            if (_selectedCards.Contains(c.StringId)) {
                keep.Add(c.StringId, 1);
            } else {
                pass.Add(c.StringId, 1);
            }
        }


        EpicDarkDraftSendMessage darkDraftSendMessage = new EpicDarkDraftSendMessage() {
            DraftId = draftId,
            RoundNumber = _currentContext.roundNumber,
            CardsToKeep = keep.ToString(),
            CardsToPass = pass.ToString()
        };

        networkManager.Send(darkDraftSendMessage);
        // Counts sent picks; the same counter is handed to StartNetwork in Init.
        this.sequenceNum++;

        // After sending, the selection is cleared and the null input mode blocks further picks;
        // SetMainInputAction restores input, and the "submitting" text stays until the next state
        // arrives.
        this._selectedCards = new List<string>();
        cardSystem.SetInputMode(nullInputMode);
        submittingText.enabled = true;
        this.timer.gameObject.SetActive(false);
    }

    /// <summary>
    /// Polls once per frame. Only dark-draft receive messages are handled; anything else fails the
    /// cast and is ignored.
    /// </summary>
    void Update () {
        EpicDarkDraftReceiveMessage receiveMessage = networkManager.Receive() as EpicDarkDraftReceiveMessage;
        if (receiveMessage != null) {
            this.UpdateEvent(receiveMessage.jsonData);
        }
    }

    #region Event handling
    /// <summary>
    /// Order matters here: passed cards are diffed and GenerateActions is called while
    /// _currentContext still holds the previous state, and only after that is the context replaced.
    /// </summary>
    void UpdateEvent(JToken gameData) {
        this.Logger.Log(string.Format("[UpdateEvent] data = {0}", gameData.ToString()));

        // Example: if the old context lists passed cards A and B and the new one lists A, B and C,
        // only C is added to the player's AllPassed pile.
        DarkDraftGameContext newContext = new DarkDraftGameContext(gameData, _myIdx);

        // Passed cards are compared by StringId, the key the draft state lists them by.
        List<CardData> notSavedPassedCards = newContext.myAllPassed.Where(c1 => !this._currentContext.myAllPassed.Any(c2 => c2.StringId == c1.StringId)).ToList();

        // Receives this board and the new state, and is called on the old context before it is
        // replaced.
        _currentContext.GenerateActions(this, newContext);
        _currentContext = newContext;

        // Added after GenerateActions has run, so the passed-pile update goes behind whatever that
        // call queued.
        if (notSavedPassedCards.Count > 0) {
            cardSystem.animController.Add(new DelegateAnim(() => {
                this.AddCardsToPassed(notSavedPassedCards.ToArray(), _myIdx);
            }));
        }

        this.submittingText.enabled = false;

        // Initialze timer in case of new data
        cardSystem.animController.Add(new DelegateAnim(() => {
            InitTimer(_gameTiming, gameData, _currentContext);
        }));
    }

    /// <summary>
    /// Shows the countdown only for realtime games whose state carries "roundsecondsleft"; when it
    /// runs out, AutoSubmit makes the pick.
    /// </summary>
    void InitTimer(GameTiming timing, JToken gameData, DarkDraftGameContext gameContext) {
        QualeniaLogger.Log("[InitTimer] timing = {0} | gameData = {1}", timing, gameData);

        if (timing != GameTiming.RealTime) {
            this.timer.gameObject.SetActive(false);
            return;
        }

        if (gameData["roundsecondsleft"] == null) {
            QualeniaLogger.LogError("[InitTimer] Cannot find key 'roundsecondsleft' in gameData.");
            return;
        }

        float secondsLeft = gameData["roundsecondsleft"].Value<float>();

        // A five-card hand uses darkDraftTimer1 and any other size uses darkDraftTimer2. In round
        // 1 with five cards, -1 is passed instead.
        float cdTime = (gameContext.myHand.Count == 5 ? EpicConfig.darkDraftTimer1 : EpicConfig.darkDraftTimer2);
        if (gameContext.roundNumber == 1 && gameContext.myHand.Count == 5) {
            cdTime = -1;
        }
        QualeniaLogger.LogWarning("[InitTimer] secondsLeft = {0}", secondsLeft);
        this.timer.Init(secondsLeft, cdTime, () => {
            AutoSubmit();
        });
        this.timer.gameObject.SetActive(true);
    }

    /// <summary>
    /// Fills the selection up to the limit with the first unselected hand cards, then submits.
    /// Example: limit 2, hand A to E, A already selected. The unselected cards taken are B and C,
    /// the list becomes A, B, C, trimming leaves A, B, and SubmitClick then passes its count check.
    /// </summary>
    void AutoSubmit() {
        if (_currentContext.myHand.Count > 0) {
            List<string> unSelectedCards = _currentContext.myHand.Where(
                cd => !_selectedCards.Any(cs => cs == cd.StringId)).Select(cd => cd.StringId).Take(_currentContext.selectionLimit).ToList();
            _selectedCards.AddRange(unSelectedCards);
            _selectedCards = _selectedCards.Take(_currentContext.selectionLimit).ToList();
            SubmitClick();
        }
    }

    public void OnAbnormalSituation() {
        Logger.LogWarning("[OnAbnormalSituation]");
    }
    #endregion

    #region CardActions

    public bool IsCardSelected(string stringId) {
        if (this._selectedCards.Contains(stringId)) {
            return true;
        }
        return false;
    }

	/// <summary>
	/// Toggles the clicked card. Picking past the limit drops the oldest pick: with limit 2 and A,
	/// B selected, clicking C gives B, C.
	/// </summary>
	public void SelectCard(GameObject go) {
        QualeniaLogger.Log(string.Format("[SelectCard] go = {0} | this._currentContext.selectionLimit = {1} | selected = {2}", go.name, this._currentContext.selectionLimit, this._selectedCards.Count));

        DarkDraftViewCard viewCard = go.GetComponent<DarkDraftViewCard>();

        if (IsCardSelected(viewCard.Card.StringId)) {
            this._selectedCards.Remove(viewCard.Card.StringId);
        } else {
            this._selectedCards.Add(viewCard.Card.StringId);
            if (this._selectedCards.Count > this._currentContext.selectionLimit) {
                this._selectedCards.RemoveAt(0);
            }
        }

        cardSystem.SetInputMode(mainInputMode);
        this.UpdateSubmitButton();
    }

	/// <summary>
	/// With limit 2 and one card picked, the button is disabled and reads "Pick 2 cards"; a limit
	/// of 1 reads "Pick 1 card".
	/// </summary>
	private void UpdateSubmitButton() {
		if (this._selectedCards.Count == this._currentContext.selectionLimit) {
			submitButton.interactable = true;
			submitButton.SetText("Submit");
		} else {
			submitButton.interactable = false;
			string cardText = this._currentContext.selectionLimit > 1 ? " cards" : " card";
			submitButton.SetText("Pick " + this._currentContext.selectionLimit.ToString() + cardText);
		}
        // A limit of 0 hides the whole submit area, so its disabled or enabled state is not
        // visible.
        if (this._currentContext.selectionLimit == 0) {
            this.submitHolder.gameObject.SetActive(false);
        } else {
            this.submitHolder.gameObject.SetActive(true);
        }
    }

    #endregion

    /// <summary>
    /// Refreshes controls from the current context each time input becomes active; the passed,
    /// burned and drafted buttons work only when their pile is non-empty.
    /// </summary>
    public void OnInputActivated() {
        this.UpdateSubmitButton();

        this.burnedButton.interactable = (this._currentContext.myBurned.Count > 0 ? true : false);
         this.passedButton.interactable = (this._currentContext.myAllPassed.Count > 0 ? true : false);
         this.draftedButton.interactable = (this._currentContext.myDeck.Count > 0 ? true : false);

         // The drafted counter is blank rather than "0" when the deck is empty.
         this.draftedCounter.text = this._currentContext.myDeck.Count > 0 ? this._currentContext.myDeck.Count.ToString() : string.Empty;

        // The open-game button appears only once the context carries a game id above 0.
        this.openGameButton.gameObject.SetActive(this._currentContext.gameId > 0 ? true : false);
        this.roundCounter.text = this._currentContext.roundNumber.ToString();
	}

    #region "Actions"
    /// <summary>
    /// Rebuilds every pile from a context. AllBurned and AllPassed cards are not registered as
    /// visible cards, so later actions look up the card views from the other piles by StringId.
    /// </summary>
    public void InitUi(DarkDraftGameContext context) {
        Logger.Log(">>>>>> InitUi! <<<<<< context.myHand = " + context.myHand.Count);

        context.cardPoll.Reverse();
        this.InitCardsForScroller(context.cardPoll.ToArray(), cardSystem.GetScroller("Poll"));

        this.InitCardsForScroller(context.myHand.ToArray(), cardSystem.GetScroller("Player.Hand"));
        this.InitCardsForScroller(context.myPassed.ToArray(), cardSystem.GetScroller("Player.InPlay"));
        this.InitCardsForScroller(context.myDeck.ToArray(), cardSystem.GetScroller("Player.Deck"));
        this.InitCardsForScroller(context.myBurned.ToArray(), cardSystem.GetScroller("Player.AllBurned"), false);
        this.InitCardsForScroller(context.myAllPassed.ToArray(), cardSystem.GetScroller("Player.AllPassed"), false);

        this.InitCardsForScroller(context.oppHand.ToArray(), cardSystem.GetScroller("Opp.Hand"));
        this.InitCardsForScroller(context.oppPassed.ToArray(), cardSystem.GetScroller("Opp.InPlay"));
        this.InitCardsForScroller(context.oppDeck.ToArray(), cardSystem.GetScroller("Opp.Deck"));
        this.InitCardsForScroller(context.oppBurned.ToArray(), cardSystem.GetScroller("Opp.AllBurned"), false);
        this.InitCardsForScroller(context.oppAllPassed.ToArray(), cardSystem.GetScroller("Opp.AllPassed"), false);

        this.UpdateCounters();
    }

    /// <summary>
    /// Creates one prefab instance per card and replaces the scroller's elements with them. When
    /// two piles hold the same StringId, the last registered view wins.
    /// </summary>
    private void InitCardsForScroller(CardData[] cards, QualeniaBaseScroller scroller, bool addToVisible = true) {
        List<GameObject> elements = new List<GameObject>();
        for (int i = 0; i < cards.Length; i++) {
            GameObject viewCard = GameObject.Instantiate(cardPrefab);
            elements.Add(viewCard);

            DarkDraftViewCard visibleCard = viewCard.GetComponentInChildren<DarkDraftViewCard>();
            visibleCard.Card = cards[i];

            if (addToVisible) { 
                _visibleCards[cards[i].StringId] = visibleCard;
            }
        }
        scroller.ResetElements(elements.ToArray());
    }

    /// <summary>
    /// The dictionary indexer throws KeyNotFoundException for a StringId that was never registered.
    /// </summary>
    private DarkDraftViewCard GetViewCard(CardData c) {
        return _visibleCards[c.StringId];
    }

    public void DebugCardAction(string cardStringId) {
        QualeniaLogger.Log("[DebugCardAction] " + cardStringId);
    }

    #endregion

    /// <summary>
    /// Adds copies of existing view cards to a pile, so each original stays in its current
    /// scroller; copies start 100 units up in local space.
    /// </summary>
    private void AddCardsToPassed(CardData[] cards, int controllerId) {
        string playerPostfix = (controllerId == _myIdx ? "Player" : "Opp");
        string scrollerKey = string.Format("{0}.AllPassed", playerPostfix);
        QualeniaBaseScroller scroller = cardSystem.GetScroller(scrollerKey);

        foreach (CardData newCard in cards) {
            QualeniaLogger.Log("[AddCardsTo ALL Passed] " + newCard.StringId);

            DarkDraftViewCard visibleCard = GetViewCard(newCard);

            GameObject go = GameObject.Instantiate(visibleCard.gameObject);
            go.transform.localPosition = new Vector3(0, 100, 0);

            scroller.AddElement(go);
        }

        scroller.Refresh();
    }

    /// <summary>
    /// All cards are routed by the first card's controller and location, so a batch must share
    /// both. For example, the player's cards at Deck go to "Player.Deck", and Discard maps to the
    /// "AllBurned" pile instead of a scroller named after the location.
    /// </summary>
    public void MoveCardsAction(CardData[] cards) {
        if (cards == null || cards.Length == 0) {
            QualeniaLogger.Log("[MoveCardsAction] empty");
            return;
        }
        string playerPostfix = (cards[0].ControllerId == _myIdx ? "Player" : "Opp");
        QualeniaLogger.Log("[MoveCardsAction] " + cards[0].StringId + " to " + playerPostfix + "." + cards[0].Location);

        string scrollerKey = string.Format("{0}.{1}", playerPostfix, cards[0].Location.ToString());
        if (cards[0].Location == CardLocation.Discard) {
            scrollerKey = string.Format("{0}.AllBurned", playerPostfix);
        }
        HandleMoveCards(cards, cardSystem.GetScroller(scrollerKey));
    }

    /// <summary>
    /// Chooses a move reason, filters the transitions that apply to it, and queues one move
    /// animation for all cards, followed by a counter refresh.
    /// </summary>
    private void HandleMoveCards(CardData[] cards, QualeniaBaseScroller to, int destidx = -1)
    {
        MoveCardAnim anim = new MoveCardAnim();
        anim.delay = 0.05f;
        anim.timeMultiplier = EpicGameController.Instance.AnimationsSpeed;

        TransitionPlayer trPlayer = (cards[0].ControllerId == _myIdx ? TransitionPlayer.Me : TransitionPlayer.Opponent);

        // Traced: three cards into Hand give Play. Five cards into Hand become Discard, then fall
        // back to Draw because Hand is not InPlay. Cards into InPlay start as Draw and become
        // Play, and cards into Deck stay Draw.
        MoveCardReason moveReason = (cards[0].Location == CardLocation.Hand ? MoveCardReason.Play : MoveCardReason.Draw);
        if (moveReason == MoveCardReason.Play && cards.Length > 4) {
            moveReason = MoveCardReason.Discard;
        }
        if (moveReason != MoveCardReason.Play) {
            moveReason = (cards[0].Location == CardLocation.InPlay ? MoveCardReason.Play : MoveCardReason.Draw);
        }

        BattleboardTransition[] trans = transitions.Where(t => t.IsApplicable(to, moveReason, trPlayer, cards.Length)).ToArray();

        // Cards entering the opponent's hand are moved in random order rather than in the order
        // received.
        if (cards[0].Location == CardLocation.Hand && cards[0].ControllerId != _myIdx) {
            System.Random rnd = new System.Random();
            CardData[] shuffledCards = cards.OrderBy(x => rnd.Next()).ToArray();
            cards = shuffledCards;
        }

        foreach (CardData card in cards) {
            DarkDraftViewCard dbCard = GetViewCard(card);
            dbCard.Card.Location = card.Location;
            dbCard.Card.ControllerId = card.ControllerId;
            // If card already in scroller
            if (to.elements.Contains(dbCard.gameObject) && trans == null) {
                return;
            }
            if (trans != null) {
                for (int i = 0; i < trans.Length; i++) {
                    QualeniaLogger.Log(string.Format("[HandleMoveCards] TRANSITION | card = {0} | trans[{1}] {2}", card.ToString(), i, trans[i].name));
                }
            }
            anim.AddMove(dbCard.gameObject, to, destidx, trans, cardSystem);
        }

        // The counter refresh runs only after the move animation it follows.
        cardSystem.animController.Add(anim);
        cardSystem.animController.Add(new DelegateAnim(() => {
            this.UpdateCounters();
        }));
    }

    /// <summary>
    /// Deferred through the animation queue, so input returns only after earlier queued animations.
    /// </summary>
    public void SetMainInputAction() {
        QualeniaLogger.Log("[SetMainInputAction]");
        cardSystem.animController.Add(new DelegateAnim(() => {
            cardSystem.SetInputMode(mainInputMode);
        }));
    }

    /// <summary>
    /// Shows a one-off "Round N" text, for example "Round 3", under the text animator.
    /// </summary>
    public void NewRoundAction(int num) {
        QualeniaLogger.Log("[NewRoundAction]");
        GameObject go = GameObject.Instantiate(this.roundTextAnim);
        // Passing false keeps the prefab's local layout relative to the animator instead of its
        // world position.
        go.transform.SetParent(textAnimator.transform, false);
        TMPro.TextMeshProUGUI text = go.GetComponent<TMPro.TextMeshProUGUI>();
        CardTextAnimation anim = go.GetComponent<CardTextAnimation>();
        text.text = "Round " + num;
        go.SetActive(true);
        textAnimator.StartAnim(anim.target, anim);
    }

    /// <summary>
    /// Animates the batch into the owner's AllBurned pile without transitions; ownership comes from
    /// the first card. Cards already in that pile are skipped.
    /// </summary>
    public void CardsBurnAction(CardData[] cards) {
        QualeniaLogger.Log("[CardsBurnAction]");
        if (cards.Length == 0) {
            return;
        }
        string player = (cards[0].ControllerId == _myIdx ? "Player" : "Opp");
        string scrollerKey = string.Format("{0}.AllBurned", player);
        QualeniaBaseScroller burnedScroller = cardSystem.GetScroller(scrollerKey);

        MoveCardAnim anim = new MoveCardAnim();
        QualeniaScrollerTransition[] trans = null;

        foreach (CardData card in cards) {
            DarkDraftViewCard dbCard = GetViewCard(card);
            if (burnedScroller.elements.Contains(dbCard.gameObject)) {
                continue;
            }
            anim.AddMove(dbCard.gameObject, burnedScroller, -1, trans);
        }

        cardSystem.animController.Add(anim);
    }

    /// <summary>
    /// Same as CardsBurnAction, but the target is the owner's AllPassed pile.
    /// </summary>
    public void CardsPassedAction(CardData[] cards) {
        QualeniaLogger.Log("[CardsPassedAction]");
        if (cards.Length == 0) {
            return;
        }
        string player = (cards[0].ControllerId == _myIdx ? "Player" : "Opp");
        string scrollerKey = string.Format("{0}.AllPassed", player);
        QualeniaBaseScroller passedScroller = cardSystem.GetScroller(scrollerKey);

        MoveCardAnim anim = new MoveCardAnim();
        QualeniaScrollerTransition[] trans = null;

        foreach (CardData card in cards) {
            DarkDraftViewCard dbCard = GetViewCard(card);
            if (passedScroller.elements.Contains(dbCard.gameObject)) {
                continue;
            }
            anim.AddMove(dbCard.gameObject, passedScroller, -1, trans);
        }

        cardSystem.animController.Add(anim);
    }

    /// <summary>
    /// Returns true only when it opened the deck list. That needs the list to be closed, the card
    /// to be at Deck and the owner's deck scroller to be non-empty; the list then opens at index 0.
    /// </summary>
    public bool ZoomCardsList(GameObject card) {
        DarkDraftViewCard dbCard = card.GetComponent<DarkDraftViewCard>();
        if (dbCard == null) {
            return false;
        }
        QualeniaLogger.Log("[ZoomCardsList] card location = " + dbCard.Card.Location);
        string player = (dbCard.Card.ControllerId == _myIdx ? "Player" : "Opp");
        QualeniaLogger.Log("[ZoomCardsList] cardOwner = " + player);

        if (!DarkDraftBoardUIController.Instance.deckListCardsManager.IsOpened && dbCard.Card.Location == CardLocation.Deck) {
            QualeniaBaseScroller scroller = cardSystem.GetScroller(player + ".Deck");

            if (scroller.elements != null && scroller.elements.Count > 0)
            {
                DarkDraftBoardUIController.Instance.deckListCardsManager.ShowCards(scroller, 0);
                return true;
            }
        }

        return false;
    }

    #region UI_Controller

    /// <summary>
    /// Opens the player's passed list only when the scroller holds at least two elements.
    /// </summary>
    public void ShowPassedCards() {
        QualeniaBaseScroller scroller = cardSystem.GetScroller("Player.AllPassed");

        if (scroller.elements != null && scroller.elements.Count > 1) {
            DarkDraftBoardUIController.Instance.passedListCardsManager.ShowCards(scroller, 0);
        }
    }

    public void ShowBurnedCards() {
        QualeniaBaseScroller scroller = cardSystem.GetScroller("Player.AllBurned");

        if (scroller.elements != null && scroller.elements.Count > 1) {
            DarkDraftBoardUIController.Instance.burnedListCardsManager.ShowCards(scroller, 3);
        }
    }

    /// <summary>
    /// Tries the deck list first. If ZoomCardsList declines, the first drafted card is shown alone
    /// in the card view panel.
    /// </summary>
    public void ShowDraftedCards() {
        QualeniaBaseScroller scroller = cardSystem.GetScroller("Player.Deck");
        if (scroller.elements.Count > 0) {
            GameObject go = scroller.elements[0];
            DarkDraftViewCard card = go.GetComponent<DarkDraftViewCard>();
            if (this.ZoomCardsList(go)) {
                return;
            }

            DarkDraftBoardUIController.Instance.cardViewPanel.SetCard(card.Card);
            DarkDraftBoardUIController.Instance.cardViewPanel.ShowInstantly();
        }
    }

    #endregion

    /*
     * Open game to check the battle
     */
    public void OpenGame() {
        DarkDraftBoardUIController.Instance.StartGameId(_currentContext.gameId);
    }

    /// <summary>
    /// Shows the opponent's deck size, or hides the counter when it is zero.
    /// </summary>
    private void UpdateCounters() {
        if (_currentContext.oppDeck.Count > 0) {
            opponentsDeckCounter.Show(_currentContext.oppDeck.Count.ToString());
        } else {
            opponentsDeckCounter.Hide();
        }
    }
}

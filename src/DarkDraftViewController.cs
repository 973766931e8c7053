/*
 * Runs the draft screen. On start it picks a multiplayer draft when a "game" argument is present,
 * and a local AI draft otherwise. It fills card scrollers from repository data and starts the net
 * controller. Moves that arrive go through OnNetMoveReceived: five cards start a round, four
 * continue it, and "send" moves replay the player's own earlier picks. Picks collect in a capped
 * selection list, and submitting queues animations, sends the pick and asks for the next payload.
 * Visual changes and input-mode switches are queued on cardSystem.animController, so they run in
 * order after earlier animations.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using CielaSpike;
using com.belvaro;
using epicgameserver.Models;
using EpicServerCore;
using EpicCardsShared;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using qualenia.Functional;
using Debug = UnityEngine.Debug;
using Infrastructure;

/// <summary>
/// Unified: AI / MP
/// Modes: Sync / Async
/// </summary>
public class DarkDraftViewController: MonoBehaviour {
	/// <summary>
	/// Cached singleton, looked up with FindObjectOfType on first access and again whenever the
	/// cached reference compares equal to null.
	/// </summary>
	private static DarkDraftViewController _instance;
	public static DarkDraftViewController Instance {
		get {
			if (_instance == null)
				_instance = FindObjectOfType<DarkDraftViewController>();
			return _instance;
		}
	}

	/// <summary>
	/// Cleared by Init when a "game" argument exists; controls the concede popup, the next button
	/// and which game DraftEnded opens.
	/// </summary>
	bool _isVsAI = true;

	public int draftId { get; private set; }
	public GameTiming gameTiming { get; private set; }
	/// <summary>
	/// Set from nextMoveOrder when a multiplayer draft is restored, then raised by
	/// DisplayCurrentRoundEffect whenever five cards arrive; UpdateTimer reads it.
	/// </summary>
	public int round { get; private set; }
	public string gameUrl { get; private set; }

	[Header("Assignable")]
	public QualeniaCardSystem cardSystem;
	public GameObject cardPrefab;

	[Header("HUD Elements")]
	[SerializeField] ButtonWithTextMesh _submitBtn;
	[SerializeField] GameObject _submitHolder;
	[SerializeField] TextMeshProUGUI _oppName;
	[SerializeField] TextMeshProUGUI _draftedCounter;
	[SerializeField] TextMeshProUGUI _roundCounter;
	[SerializeField] GameObject _netStatus;
	[SerializeField] GameObject _nextButton;
	[SerializeField] ButtonWithTextMesh _openGameBtn;
	[SerializeField] DarkDraftTimer _timer;
	[SerializeField] ButtonWithTextMesh _burnedBtn;
	[SerializeField] ButtonWithTextMesh _passedBtn;
	[SerializeField] ButtonWithTextMesh _draftedBtn;

	[Header("New Round Animation")]
	[SerializeField] CardTextAnimator _textAnimator;
	[SerializeField] GameObject _roundTextAnim;

	[Header("Input Modes")]
	public DarkDraftInputMode nullInputMode;
	public DarkDraftInputMode mainInputMode;

	DarkDraftNetController _netController;
	/// <summary>
	/// Current picks in click order; SelectCard evicts index 0 when the cap is exceeded, and
	/// OnSubmitMove clears the list.
	/// </summary>
	List<DarkDraftViewCard> _selectedCards = new List<DarkDraftViewCard>();
	/// <summary>
	/// Last "receive" move. Its card count sets how many picks are required, and SelectCard and
	/// UpdateSubmitButton dereference it, so a receive move must come before any selection.
	/// </summary>
	DarkDraftMoveData _currentMoveData;
	CardRepository _cardsRepository;
	/// <summary>
	/// Set by the timer callback; while it is true, SetMainInputAction leaves input disabled in
	/// async games.
	/// </summary>
	bool _timeIsUp;

	void Start() {
		Init();
	}

	/// <summary>
	/// The repository and net controller are assigned first because both game-init paths use them.
	/// </summary>
	void Init() {
		gameTiming = GameTiming.Async;
		_cardsRepository = new CardRepository(new UnityXmlLoader());
		_netController = GetComponent<DarkDraftNetController>();

		if (!string.IsNullOrEmpty(DarkDraftBoardUIController.Instance.GetStringArg("game", string.Empty))) {
            _isVsAI = false;
			InitMultiplayerGame();
		}
		else {
			InitLocalGame();
		}

		// Refreshes the burned/passed/drafted viewer buttons each time main input resumes, after
		// queued moves have filled the scrollers.
		mainInputMode.OnActivated.AddListener(UpdateBurnPassDraftButtonsState);
		UpdateBurnPassDraftButtonsState();

		_passedBtn.onClick.AddListener(OnAllPassedBtnClick);
		_burnedBtn.onClick.AddListener(OnAllBurnedBtnClick);
		_draftedBtn.onClick.AddListener(OnAllDraftedBtnClick);
		_submitBtn.onClick.AddListener(() => OnSubmitMove());

		_netStatus.SetActive(false);
		_nextButton.SetActive(gameTiming == GameTiming.Async && !_isVsAI);
		_submitBtn.interactable = false;
	}

	void InitMultiplayerGame() {
		ListGameItem item = DarkDraftBoardUIController.Instance.Args["game"] as ListGameItem;
		draftId = item.DraftId;
		_oppName.text = item.OppName;

		// Any timing other than "realtime" is treated as async.
		if (item.Timing == "realtime") {
			gameTiming = GameTiming.RealTime;
		}
		else {
			gameTiming = GameTiming.Async;
		}

		JObject draftData = DarkDraftBoardUIController.Instance.Args["draft"] as JObject;
		var game = draftData["game"];

		// Restores the drafted deck, passed cards and burned cards from the saved draft into their
		// scrollers.
		var myDeck = game["deck"].Select(f => f.Value<string>()).ToList();
		AddCardsToScroller("Player.Deck", myDeck);

		var allPassed = game["passedCards"].Select(f => f.Value<string>()).ToList();
		AddCardsToScroller("Player.AllPassed", allPassed);

		var allBurned = game["burnedCards"].Select(f => f.Value<string>()).ToList();
		AddCardsToScroller("Player.AllBurned", allBurned);

		_draftedCounter.text = myDeck.Count.ToString();
		gameUrl = draftData["websocketgameurl"].Value<string>();

		int nextMoveOrder = draftData["nextMoveOrder"].Value<int>();
		// Example: nextMoveOrder 6 gives ceil(4/4) = 1, and 7 gives ceil(1.25) = 2. A negative
		// value means the draft is over and is handled next, so round is forced to 10.
		round = Mathf.CeilToInt((nextMoveOrder - 2f) / 4); ;

		Debug.Log(nextMoveOrder);
		if (nextMoveOrder < 0) {
			round = 10;
			_roundCounter.text = round.ToString();
			DraftEnded();
			return;
		}
		_roundCounter.text = round.ToString();

		// Replays the last received move to rebuild the hand. A "send" move goes through
		// OnSubmitMove without being sent again. Networking then resumes from nextMoveOrder.
		var lastRecievedMove = JsonConvert.DeserializeObject<DarkDraftMoveData>(game["lastReceiveMove"].ToString());
		OnNetMoveReceived(lastRecievedMove);
		_netController.StartNetwork(false, nextMoveOrder);

		if (!item.ActionNeeded) {
			// Queued after the restore animations, so it overrides the main input mode queued by
			// the replay.
			cardSystem.animController.Add(() => cardSystem.SetInputMode(nullInputMode));
		}

		UpdateTimer(draftData["secondsLeft"].Value<float>());
	}

	void InitLocalGame() {
		_oppName.text = "Draft AI";
		_draftedCounter.text = "0";
		_roundCounter.text = "0";
		// The AI draft starts at move order 1 with empty scrollers and zero counters.
		_netController.StartNetwork(true, 1);
	}

	//////////////////////////////////////
	/// NET ACTIONS ///

	public void OnNetMoveReceived(DarkDraftMoveData md) {
		Debug.Log(md.Cards?.Length);

		// YOUR MOVE | REPLAY CARDS
		if (md.MoveType == DarkDraftMoveType.send) {
			var handScroller = cardSystem.GetScroller("Player.Hand");
			// Null Cards is treated as an empty list, so it hits the empty check below.
			var cardsData = GetCardsDataFromRepository(md.Cards ?? Enumerable.Empty<string>()).ToList();
			if (cardsData == null || cardsData.Count == 0) {
				QualeniaLogger.Log("[MoveCardsAction] empty");
				return;
			}
			cardsData.ForEach(cSent => {
				handScroller.elements.ForEach(cHand => {
					// Matching is by Name, so every hand card with that name is selected. In
					// replay mode, a card that is already selected stays selected.
					if (cHand.GetComponent<DarkDraftViewCard>().Card.Name == cSent.Name) {
						SelectCardReplay(cHand);
					}
				});
			});
			// Passing the list marks this as a replay, so OnSubmitMove animates without sending
			// the move again.
			OnSubmitMove(cardsData);
		}
		// OTHER PLAYER'S MOVE | CONFIRMATION
		else if (md.MoveType == DarkDraftMoveType.receive) {
			if (md.Cards == null || md.Cards.Length == 0) {
				QualeniaLogger.Log("[MoveCardsAction] empty");
				return;
			}

			// Stored before UpdateSubmitButton, which reads its card count.
			_currentMoveData = md;
			UpdateSubmitButton();

			var receivedCards = GetCardsDataFromRepository(md.Cards);

			// Five cards open a new round, and four continue the current one. Any other count only
			// refreshes the submit button and input mode.
			if (receivedCards.Count == 5) {
				OnNewRoundStart(receivedCards);
			}
			else if (_currentMoveData.Cards.Length == 4) {
				OnRececivedMove(receivedCards);
			}

			// Queued after the round animations, so input opens only once the cards are in place.
			SetMainInputAction();
		}
	}

	/// <summary>
	/// Wires _openGameBtn and then shows it. The AI path builds a local battle from both drafted
	/// decks when clicked. The online path fetches game JSON, shuts the network down and opens the
	/// returned game id.
	/// </summary>
	public void DraftEnded() {
		Hashtable args = new Hashtable();
		if (_isVsAI) {
			_openGameBtn.onClick.AddListener(() => {
				args["start"] = CreateAiGame();
				FindObjectOfType<UiNavManagerHelper>().navManager.PopAndPushScreen("BattleBoard", args, 1);
			});
		}
		else {
            JsonDelegate getDataCallback = (JObject data) => {
                EndGameReturn newGame = data.ToObject<EndGameReturn>();
                _netController.OnDestroy();
                args["StartGameId"] = newGame.gameid;
                FindObjectOfType<UiNavManagerHelper>().navManager.PopAndPushScreen("PlayOnlineScreen", args, 2);
            };

			_openGameBtn.onClick.AddListener(() => {
				_netController.GetGameJson(getDataCallback);
			});
		}

		cardSystem.SetInputMode(nullInputMode);
		_openGameBtn.gameObject.SetActive(true);
	}

	public void OnSubmitMove(List<CardData> replayCards = null) {
		if (replayCards == null) {
			cardSystem.SetInputMode(nullInputMode);
		}
		cardSystem.SetInputMode(nullInputMode);

		// Relies on _draftedCounter holding integer text; both init paths set it.
		_draftedCounter.text = (int.Parse(_draftedCounter.text) + _selectedCards.Count).ToString();

		var selectedCardsIds = new List<string>();
		var selectedCardsAsGO = _selectedCards.Select(c => c.gameObject).ToList();


		// Built before the MoveCardAnim callback, so it captures the hand as it is at submit time,
		// minus the picked cards.
		var burnList = GenerateAnimationMoves(
			GetMyHandCards().Where(c => !selectedCardsAsGO.Contains(c)).ToList(),
			"Player.AllBurned");

		_selectedCards.ForEach(c => selectedCardsIds.Add(c.Card.StringId));

		MoveCardAnim anim = new MoveCardAnim(a => {
			var moveList = new List<MoveCardAnimItem>();
			moveList.AddRange(GenerateAnimationMoves(selectedCardsAsGO, "Player.Deck"));
			// With a single pick, the rest of the hand stays in Player.Hand; OnRececivedMove later
			// moves it to Opp.Hand.
			if (selectedCardsAsGO.Count > 1 || (replayCards != null && replayCards.Count > 1)) {
				moveList.AddRange(burnList);
			}
			return moveList;
		});
		cardSystem.animController.Add(anim);

		// Only a manual submit sends a move. Both paths then ask for the next payload and clear
		// the picks.
		if (replayCards == null) {
			var moveData = new DarkDraftMoveData(DarkDraftMoveType.send, selectedCardsIds.ToArray());
			_netController.SendAction(moveData);
		}
		_netController.ReceivePayload();
		_selectedCards.Clear();
	}

	void UpdateSubmitButton() {
		// An empty option becomes -1, which never equals the pick count, so Submit stays disabled.
		// The holder is hidden only when the required count is 0.
		var countOp = DarkDraftLogic.GetSelectCardsCount(_currentMoveData.Cards.Length);
		var countOfCardsToSelect = countOp.Match(v => v, () => -1);
		Debug.Log(countOfCardsToSelect);

		if (_selectedCards.Count == countOfCardsToSelect) {
			_submitBtn.interactable = true;
			_submitBtn.SetText("Submit");
		}
		else {
			_submitBtn.interactable = false;
			string s = countOfCardsToSelect > 1 ? " cards" : " card";
			_submitBtn.SetText("Pick " + countOfCardsToSelect + s);
		}

		if (countOfCardsToSelect == 0) {
			_submitHolder.gameObject.SetActive(false);
		}
		else {
			_submitHolder.gameObject.SetActive(true);
		}
	}

	void UpdateBurnPassDraftButtonsState() {
		// Each viewer button is enabled only while its scroller holds cards.
		_burnedBtn.interactable = cardSystem.GetScroller("Player.AllBurned").elements.Count > 0;
		_passedBtn.interactable = cardSystem.GetScroller("Player.AllPassed").elements.Count > 0;
		_draftedBtn.interactable = cardSystem.GetScroller("Player.Deck").elements.Count > 0;
	}

	void OnAllBurnedBtnClick() {
		var scroller = cardSystem.GetScroller("Player.AllBurned");
		// The burned and passed viewers open only with more than one card; the drafted viewer
		// opens with at least one.
		if (scroller.elements != null && scroller.elements.Count > 1) {
			DarkDraftBoardUIController.Instance.burnedListCardsManager.ShowCards(scroller, 0);
		}
	}

	void OnAllPassedBtnClick() {
		var scroller = cardSystem.GetScroller("Player.AllPassed");
		if (scroller.elements != null && scroller.elements.Count > 1) {
			DarkDraftBoardUIController.Instance.passedListCardsManager.ShowCards(scroller, 0);
		}
	}

	public void OnAllDraftedBtnClick() {
		var scroller = cardSystem.GetScroller("Player.Deck");
		if (scroller.elements != null && scroller.elements.Count > 0) {
			DarkDraftBoardUIController.Instance.deckListCardsManager.ShowCards(scroller, 0);
		}
	}

	/// <summary>
	/// Only async multiplayer drafts ask for concede confirmation first; other drafts navigate back
	/// at once.
	/// </summary>
	public void BackClick() {
		Action navigateCallback = () => DarkDraftBoardUIController.Instance.BackClick();

		if (gameTiming == GameTiming.Async && !_isVsAI)
		{
			PopupsManager popupManager = DarkDraftBoardUIController.Instance.popups;
			InfoMessagePopup infoPopup = popupManager.GetPopup<InfoMessagePopup>().Value;
			infoPopup.SetButton("Yes, Concede", navigateCallback);
			infoPopup.SetButton2("No, Go Back", () => popupManager.Close(infoPopup, true));
			infoPopup.SetTitle(string.Empty);
			infoPopup.SetDescription("Leaving the draft will cause you to forfeit this match");
			infoPopup.ShowInstantly();
		}
		else
		{
			navigateCallback();
		}
	}

	public void UpdateTimer(float secondsLeft) {
		QualeniaLogger.Log("[InitTimer] timing = {0} | secondsLeft = {1}", gameTiming, secondsLeft);

		// Real-time drafts hide the timer completely.
		if (gameTiming != GameTiming.Async) {
			_timer.gameObject.SetActive(false);
			return;
		}

		// _timeIsUp is cleared only for a positive secondsLeft other than exactly 1; otherwise it
		// keeps its previous value.
		if (secondsLeft > 0f && secondsLeft != 1f) {
			_timeIsUp = false;
		}

		int cardsNum = cardSystem.GetScroller("Player.Hand").elements.Count;
		// A full five-card hand uses darkDraftTimer1 and smaller hands use darkDraftTimer2. A full
		// hand in round 1 passes -1 instead.
		float seconds = cardsNum == 5 ? EpicConfig.darkDraftTimer1 : EpicConfig.darkDraftTimer2;

        // we dont have ability to set other time constraints at first round
        if (round == 1 && cardsNum == 5)
        {
            seconds = -1f;
        }

		QualeniaLogger.LogWarning("[InitTimer] secondsLeft = {0}", secondsLeft);
		_timer.Init(secondsLeft, seconds, () => NoTimeLeft());
		_timer.gameObject.SetActive(true);
	}

	/// <summary>
	/// The flag is set before the mode switch, so a SetMainInputAction already queued checks it
	/// when it runs and keeps input off.
	/// </summary>
	void NoTimeLeft() {
		QualeniaLogger.Log("Time is Up! Enabling null input mode!");
		_timeIsUp = true;
		cardSystem.SetInputMode(nullInputMode);
	}

	public void SelectCardManually(GameObject go) {
		SelectCard(go, false);
	}

	void SelectCardReplay(GameObject go) {
		SelectCard(go, true);
	}

	/// <summary>
	/// Toggles a card by StringId. A manual click on a selected card removes it, while a replay
	/// never removes picks. Adding past the cap evicts the oldest: with a cap of 2 and picks A,B,
	/// clicking C leaves B,C. Replays skip the button and input refresh.
	/// </summary>
	void SelectCard(GameObject go, bool isReplay) {
		var countOp = DarkDraftLogic.GetSelectCardsCount(_currentMoveData.Cards.Length);
		var countOfCardsToSelect = countOp.Match(v => v, () => -1);
		QualeniaLogger.Log("[SelectCard] go = " + go.name + " | countOfCardsToSelect = " + countOfCardsToSelect + " | selected = " + _selectedCards.Count);

		var card = go.GetComponent<DarkDraftViewCard>();
		if (IsCardSelected(card.Card.StringId)) {
			if (!isReplay) {
				_selectedCards.Remove(card);
			}
		}
		else {
			_selectedCards.Add(card);
			if (_selectedCards.Count > countOfCardsToSelect) {
				_selectedCards.RemoveAt(0);
			}
		}

		if (!isReplay) {
			SetMainInputAction();
			UpdateSubmitButton();
		}
	}

	public bool IsCardSelected(string stringId) {
		// The Unity object returned by FirstOrDefault converts to false when it is null.
		if (_selectedCards.FirstOrDefault(c => c.Card.StringId == stringId)) {
			return true;
		}
		return false;
	}

	/// <summary>
	/// The round banner plays immediately, while the opponent burn and the deal are queued. Ten
	/// blank cards replace "Poll". The first receivedCards.Count get card data and go to
	/// Player.Hand, and the rest stay blank for Opp.Hand; with five received, cards 0-4 go to the
	/// player and 5-9 to the opponent.
	/// </summary>
	void OnNewRoundStart(List<CardData> receivedCards) {
		DisplayCurrentRoundEffect();
		BurnOppCards();

		MoveCardAnim anim = new MoveCardAnim(a => {

			var moveList = new List<MoveCardAnimItem>();
			var cards = PopulateScrollerWithEmptyCards(10, cardSystem.GetScroller("Poll"));
			for (int i = 0; i < receivedCards.Count; i++) {
				cards[i].Card = receivedCards[i];
			}

			moveList.AddRange(GenerateAnimationMovesForTwoScrollers(
				cards.Select(c => c.gameObject).ToList(),
				"Player.Hand",
				"Opp.Hand",
				receivedCards.Count));

			return moveList;
		});
		cardSystem.animController.Add(anim);
	}

	/// <summary>
	/// The caller guarantees four received cards. With an empty hand, eight blanks are made: the
	/// first four get data and go to Player.Hand (8 / 2 = 4), and the last four go to Opp.Hand.
	/// Otherwise the opponent's last card goes to Opp.Deck and received data is written onto the
	/// opponent's hand cards. All but the last of those move to Player.Hand, this hand moves to
	/// Opp.Hand, and its card data is copied into Player.AllPassed.
	/// </summary>
	void OnRececivedMove(List<CardData> receivedCards) {
		MoveCardAnim anim = new MoveCardAnim(a => {
			var moveList = new List<MoveCardAnimItem>();

			if (GetMyHandCards().Count == 0) {
				var carDatas = PopulateScrollerWithEmptyCards(8, cardSystem.GetScroller("Poll"));
				for (int i = 0; i < 4; i++) {
					carDatas[i].Card = receivedCards[i];
				}

				moveList.AddRange(GenerateAnimationMovesForTwoScrollers(
					carDatas.Select(c => c.gameObject).ToList(),
					"Player.Hand",
					"Opp.Hand",
					carDatas.Count / 2));
				return moveList;
			}

			moveList.AddRange(GenerateAnimationMoves(new List<GameObject>() { GetOppHandCards().Last() }, "Opp.Deck"));
			for (int i = 0; i < receivedCards.Count; i++) {
				GetOppHandCards()[i].GetComponent<DarkDraftViewCard>().Card = receivedCards[i];
			}
			moveList.AddRange(GenerateAnimationMoves(GetOppHandCards().GetRange(0, GetOppHandCards().Count - 1), "Player.Hand"));
			moveList.AddRange(GenerateAnimationMoves(GetMyHandCards(), "Opp.Hand"));

			var byCards = GetMyHandCards()
					.Select(c => c.GetComponent<DarkDraftViewCard>())
					.Where(c => c != null && c.Card != null)
					.Select(c => c.Card)
					.ToList();
			AddCardsWithDataToScroller(byCards, cardSystem.GetScroller("Player.AllPassed"));

			return moveList;
		});
		cardSystem.animController.Add(anim);
	}

	/// <summary>
	/// The first two opponent hand cards go to Opp.Deck and the rest to Opp.AllBurned.
	/// </summary>
	void BurnOppCards() {
		MoveCardAnim burnAnim = new MoveCardAnim(a => {
			var moveList = new List<MoveCardAnimItem>();
			moveList.AddRange(GenerateAnimationMovesForTwoScrollers(
				GetOppHandCards(),
				"Opp.Deck",
				"Opp.AllBurned",
				2));
			return moveList;
		});
		cardSystem.animController.Add(burnAnim);
	}

	/// <summary>
	/// Sends both hands to their own burned piles in one queued animation.
	/// </summary>
	void OnCardsBurned() {
		MoveCardAnim anim = new MoveCardAnim(a => {
			var moveList = new List<MoveCardAnimItem>();
			moveList.AddRange(GenerateAnimationMoves(GetOppHandCards(), "Opp.AllBurned"));
			moveList.AddRange(GenerateAnimationMoves(GetMyHandCards(), "Player.AllBurned"));
			return moveList;
		});
		cardSystem.animController.Add(anim);
	}

	/// <summary>
	/// Queued as a DelegateAnim so the mode changes after pending animations. The condition lets
	/// real-time drafts always resume, and async drafts only while time remains.
	/// </summary>
	public void SetMainInputAction() {
		cardSystem.animController.Add(new DelegateAnim(delegate {
			if (gameTiming != GameTiming.Async || (gameTiming == GameTiming.Async && !_timeIsUp)) {
				cardSystem.SetInputMode(mainInputMode);
			}
		}));
	}

	void ProcessCardsAnimation(List<DarkDraftViewCard> forCards, QualeniaBaseScroller forScroller) {
		ProcessCardsAnimation(forCards.Select(c => c.gameObject).ToList(), forScroller);
	}

	/// <summary>
	/// Cards already in the target scroller are skipped. Playback is scaled by the global animation
	/// speed, with a 0.05 delay.
	/// </summary>
	void ProcessCardsAnimation(List<GameObject> forCards, QualeniaBaseScroller forScroller) {
		MoveCardAnim anim = new MoveCardAnim();
		anim.delay = 0.05f;
		anim.timeMultiplier = EpicGameController.Instance.AnimationsSpeed;
		forCards.ForEach(c => {
			if (forScroller.elements.Contains(c)) {
				return;
			}
			anim.AddMove(c, forScroller, -1, cardSystem);
		});

		cardSystem.animController.Add(anim);
	}

	/// <summary>
	/// Pre-increments round, so the banner shows the new number, and spawns the banner under the
	/// text animator.
	/// </summary>
	void DisplayCurrentRoundEffect() {
		_roundCounter.text = (++round).ToString();

		GameObject go = Instantiate(_roundTextAnim);
		go.transform.SetParent(_textAnimator.transform, false);
		TextMeshProUGUI tmp = go.GetComponent<TextMeshProUGUI>();
		CardTextAnimation anim = go.GetComponent<CardTextAnimation>();
		tmp.text = "Round " + _roundCounter.text;
		go.SetActive(true);
		_textAnimator.StartAnim(anim.target, anim);
	}

	void SaveGame(GameState state) {
		StartCoroutine(SaveGameRoutine(state));
	}

	/// <summary>
	/// Runs SaveGameState through StartCoroutineAsync, waits for the task and logs its exception if
	/// it failed.
	/// </summary>
	IEnumerator SaveGameRoutine(GameState state) {
		Task task;
		this.StartCoroutineAsync(SaveGameState(state), out task);
		yield return StartCoroutine(task.Wait());

		if (task.State == TaskState.Error) {
			QualeniaLogger.Log("[SaveGameRoutine] Message: " + task.Exception.Message);
			QualeniaLogger.LogException(task.Exception);
		}
	}

	IEnumerator SaveGameState(GameState state) {
		QualeniaLogger.Log("[SendMove] save state");
		string log = Battleboard.Instance.GetGameLog();
		SaveGameRepository repo = new SaveGameRepository();
		repo.gameState = state;
		repo.gameLog = log;
		// Saves the state and the battleboard log under the "draft"/"ai" keys.
		repo.Save("draft", "ai");
		yield break;
	}

	/// <summary>
	/// Reloads the card database from the "CardsDB" resource into the static CardDatabase.Cards. It
	/// keeps each database card whose stringId appears in a player's deck from the net controller's
	/// last move, so a repeated id yields that card once.
	/// </summary>
	StartAiApi CreateAiGame() {
		StartAiApi startAiGameInfo = null;
		Action<GameMove> saveMoveCallback = move =>
		{
			SaveGameRepository.SaveMove("draftaigame", move);
		};
		Action<int, EndGameReason> saveGameCallback = (winnerId, endReason) =>
		{
			SaveGameRepository.DeleteGame("draftaigame");
		};

		CardDatabase.Cards = JsonConvert.DeserializeObject<DbCard[]>(Resources.Load<TextAsset>("CardsDB").ToString());
		var p1Deck = CardDatabase.Cards.Where(c => _netController.lastMove.Player1.Deck.Any(cdb => cdb == c.stringId)).ToList();
		var p2Deck = CardDatabase.Cards.Where(c => _netController.lastMove.Player2.Deck.Any(cdb => cdb == c.stringId)).ToList();

		// The cast keeps only the low 32 bits of the tick count.
		int seed = (int)DateTime.Now.Ticks;
		string p1DeckJson = Deck.ToJson(Deck.FromSet(p1Deck));
		string p2DeckJson = Deck.ToJson(Deck.FromSet(p2Deck));

		// Human
		AiGamePlayer p1 = new AiGamePlayer(
			"Player",
			LoginInfo.Instance.IsLoggedIn ? LoginInfo.Instance.Profile.UserAvatar : "MurderousNecromancer",
			LoginInfo.Instance.IsLoggedIn ? LoginInfo.Instance.Profile.UserPlaymat : "good1",
			30,
			new DeckOptions(p1DeckJson), false);
		// AI
		AiGamePlayer p2 = new AiGamePlayer(
			"Ai", "Succubus",
			"good1",
			30,
			new DeckOptions(p2DeckJson), true);

		// Saved under "draftaigame" before the game starts. Each move is appended under that key,
		// and the save is deleted when the game ends.
		SaveGameRepository.SaveGame("draftaigame", new AiSaveGame() { Seed = seed, P1Deck = p1DeckJson, P2Deck = p2DeckJson });

		return startAiGameInfo = new StartAiApi(seed, p1, p2, saveMoveCallback, saveGameCallback, false);
	}

	List<MoveCardAnimItem> GenerateAnimationMoves(List<GameObject> forCards, string forScroller) {
		return forCards.Select(c => new MoveCardAnimItem() {
			card = c,
			destScroller = cardSystem.GetScroller(forScroller),
			destIdx = -1,
			system = cardSystem,
			transitions = null
		}).ToList();
	}

	/// <summary>
	/// Items with an index below separationIndex go to scroller1 and the rest to scroller2; for
	/// example, 10 cards split at 5 send 0-4 to scroller1.
	/// </summary>
	List<MoveCardAnimItem> GenerateAnimationMovesForTwoScrollers(List<GameObject> forCards, string scroller1, string scroller2, int separationIndex) {
		return forCards.Select((c, i) => new MoveCardAnimItem() {
			card = c,
			destScroller = cardSystem.GetScroller(i < separationIndex ? scroller1 : scroller2),
			destIdx = -1,
			system = cardSystem,
			transitions = null
		}).ToList(); ;
	}

	/// <summary>
	/// ResetElements makes the new blank cards the scroller's full element list.
	/// </summary>
	List<DarkDraftViewCard> PopulateScrollerWithEmptyCards(int cardsCount, QualeniaBaseScroller scroller) {
		List<DarkDraftViewCard> cards = Enumerable.Range(0, cardsCount).Select(i => {
			GameObject go = Instantiate(cardPrefab); ;
			return go.GetComponentInChildren<DarkDraftViewCard>();
		}).ToList();
		scroller.ResetElements(cards.Select(c => c.gameObject).ToArray());

		return cards;
	}

	/// <summary>
	/// Existing elements are copied first, so new cards are appended after them in order.
	/// </summary>
	void AddCardsWithDataToScroller(List<CardData> cards, QualeniaBaseScroller scroller) {
		var cardsGame = new List<GameObject>(scroller.elements);

		foreach (var cardData in cards) {
			GameObject go = Instantiate(cardPrefab);
			go.GetComponentInChildren<DarkDraftViewCard>().Card = cardData;
			cardsGame.Add(go);
		}

		scroller.ResetElements(cardsGame.ToArray());
	}

	List<CardData> GetCardsDataFromRepository(IEnumerable<string> cardNames) {
		// One repository lookup per name, keeping order and duplicates.
		return cardNames.Select(cn => _cardsRepository.LoadCardData(cn)).ToList();
	}

	List<GameObject> GetOppHandCards() {
		return cardSystem.GetScroller("Opp.Hand").elements;
	}

	List<GameObject> GetMyHandCards() {
		return cardSystem.GetScroller("Player.Hand").elements;
	}

	void AddCardsToScroller(string scroller, IEnumerable<string> cardsName) {
		List<CardData> cards = GetCardsDataFromRepository(cardsName);
		AddCardsWithDataToScroller(cards, cardSystem.GetScroller(scroller));
	}
}

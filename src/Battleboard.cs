/*
 * Drives the on-screen side of a card game match. StartBoard builds a ViewBase, subscribes this
 * component's handlers to its actions, and picks an AI, network or tutorial controller based on
 * the runtime type of the start object. Each callback from the game becomes work queued on
 * cardSystem.animController. That work covers moving card objects between named scrollers, damage
 * animations, phase updates and input mode changes, so everything plays in the order it arrived.
 * Player actions such as drag and drop, buttons and effect choices go back to the controller
 * through ExecuteMove. Two dictionaries link card data and game objects to ViewCards. They are
 * filled by InitUi and the allocate methods, and every later lookup by id depends on them.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using EpicCardsShared;
using Infrastructure;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using UnityEngine;
using UnityEngine.UI;
using Qualenia;
using Qualenia.Core;
using com.belvaro;
using epic.ui;
using UnityEngine.Events;
using qualenia.cardsystem;
using EpicServerCore;
using EpicTutorial;

/// <summary>
/// Other components reach this board through the static Instance property rather than through a
/// serialized reference.
/// </summary>
public class Battleboard : MonoBehaviour
{
    /// <summary>
    /// A concrete subclass is declared because Unity serializes and shows UnityEvent fields in the
    /// inspector only for non-generic types, and onPhaseChange needs a PhaseInfo argument.
    /// </summary>
    [Serializable] public class PhaseChangeEvent : UnityEvent<PhaseInfo>{}

    public QualeniaLog Logger = QualeniaLogger.GetLog("battleboard");

    /// <summary>
    /// Filled lazily by Instance on first access.
    /// </summary>
    private static Battleboard _instance;

    public GameObject cardPrefabMobile;
    public GameObject cardPrefabDesktop;
    /// <summary>
    /// Set in StartBoard: the mobile prefab when one is assigned, otherwise the desktop prefab.
    /// Every card and placeholder this class instantiates comes from it.
    /// </summary>
    private GameObject _cardPrefab;

    public QualeniaCardSystem cardSystem;
    public InputModesManager inputModes;

    public epic.ui.CameraManager cameraManager;
    public CardTextAnimator centerTextAnimator;
    public StatusText statusText;
    /// <summary>
    /// Invoked from a queued animation in PhaseChanged, so listeners see a phase only after earlier
    /// queued animations have run.
    /// </summary>
    public PhaseChangeEvent onPhaseChange;

    public ViewPlayer myPlayer;
    public ViewPlayer oppPlayer;

    public BattleboardTimerManager myTimer;
    public BattleboardTimerManager oppTimer;

    public ViewBase view;

    public ChoiceEffectsPopup choiceEffectsPopup;
    public EventCardPanel eventCardPanel;

    /// <summary>
    /// Both arrays are overwritten in StartBoard with the components found on this object's
    /// children, so inspector contents are replaced at start.
    /// </summary>
    public TurnPhaseManager[] turnPhases;
    public BattleboardTransition[] transitions;

    public BattleboardEffects effects;

    public string cardTestScript;
    public string editorTopEnv;
    public string editorBottomEnv;
    public string[] allEnvs;

    /// <summary>
    /// Made fully opaque in Awake and faded out, then destroyed, by CheckReplayMode once player
    /// data exists.
    /// </summary>
    public CanvasGroup envBlankOut;

    /// <summary>
    /// Lazy cache filled only by GetViewCardByGameObject, so it holds just the objects that were
    /// looked up that way.
    /// </summary>
    Dictionary<GameObject, ViewCard> _gameObjectToViewCard = new Dictionary<GameObject, ViewCard>();
    /// <summary>
    /// Registry of every card whose data is known, filled by InitCardsForScroller,
    /// AllocateDrawCards and AllocateTokenCards. Most lookups scan Keys comparing Id, so their cost
    /// grows linearly with the number of registered cards.
    /// </summary>
    Dictionary<CardData, ViewCard> _cardDataToViewCard = new Dictionary<CardData, ViewCard>();

    [HideInInspector] public StartGameBase startGame;

    [NonSerialized] public TargetedEffectInfo debugTargetedEffectInfo;

    /// <summary>
    /// The most recent phase received, kept so ResolveEffectsDo can re-apply it when an effect
    /// queue arrives empty.
    /// </summary>
    public PhaseInfo lastPhaseInfo;

    /// <summary>
    /// Returns the cached board or searches the scene once; the result is null when no Battleboard
    /// exists in the scene.
    /// </summary>
    public static Battleboard Instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = FindObjectOfType<Battleboard>();
            }
            return _instance;
        }
    }

    /// <summary>
    /// Forwards to view, so it only works after StartBoard has created view and assigned a
    /// controller.
    /// </summary>
    public IGameController GameController { get { return view.GameController; } set { view.GameController = value; } }

    /// <summary>
    /// Covers the scene at once so nothing behind the overlay is visible until environments and
    /// player data are ready.
    /// </summary>
    public void Awake()
    {
        envBlankOut.gameObject.SetActive(true);
        envBlankOut.alpha = 1;
    }

    /// <summary>
    /// Waits one second so another flow can call StartBoard first; only when running in the editor
    /// and no view exists yet does it start a local AI match itself.
    /// </summary>
    IEnumerator Start()
    {
        yield return new WaitForSeconds(1f);

        if (Application.isEditor && view == null)
        {

            var cardsJson = Resources.Load<TextAsset>("CardsDB").ToString();

            var cardsData = JsonConvert.DeserializeObject<DbCard[]>(cardsJson);

            // Takes 60 random cards from the "coreset" expansion: the first 30 form the player
            // deck and the next 30 the opponent deck. With, say, 45 matching cards the opponent
            // would get only 15.
            var myDbCards = cardsData.Where(c=>c.expansion == "coreset").ToList().ShuffleList(null).Take(60).ToList();

            var me = new AiGamePlayer("Player", "MurderousNecromancer", "good1", 30, new DeckOptions(Deck.FromSet(myDbCards.Take(30)), null),false);
            var opp = new AiGamePlayer("AI", "Succubus", "good1", 30, new DeckOptions(Deck.FromSet(myDbCards.Skip(30).Take(30)), null), true);

            // Debug = true makes StartBoard swap the opponent hand scroller for its debug variant;
            // the message and end-game callbacks do nothing here.
            StartGameBase start = new StartAiApi(QualeniaRandom.GenerateRandomSeed(), me, opp, m=>{},
                (winnerIdx, reason)=>{}, true) { Debug = true };

            StartBoard(start, false);
        }
    }

    /// <summary>
    /// Must run before any other callback arrives, since it sets _cardPrefab, cardSystem,
    /// turnPhases, transitions and view. Handlers are subscribed before the controller is created,
    /// so view actions raised during start.StartGame already reach them.
    /// </summary>
    public void StartBoard(StartGameBase start, bool allowLeaving)
    {
        if (Application.isEditor)
        {
            QualeniaLog.InitLogger();
        }

        // Card prefab choice happens here rather than in Awake, so it reflects whatever prefabs
        // are assigned when the match starts.
        if (cardPrefabMobile != null)
            _cardPrefab = cardPrefabMobile;
        else
            _cardPrefab = cardPrefabDesktop;

        cardSystem = FindObjectOfType<QualeniaCardSystem>();
        
        turnPhases = GetComponentsInChildren<TurnPhaseManager>();

        transitions = GetComponentsInChildren<BattleboardTransition>();

        // A fresh ViewBase per call, so handlers subscribed below belong only to this match's
        // view.
        view = new ViewBase();

        // Both handlers run on InitUiAction in subscription order: scrollers and player objects
        // first, then the playmat environments.
        view.InitUiAction += InitUi;
        view.InitUiAction += InstantiateEnvironments;

        // Each view action maps to one handler below; most of them queue their work on the
        // animation controller rather than acting immediately.
        view.ResolveTriggersAction += ResolveEffectsCoreCallback;
        view.MoveCardsAction += MoveCards;
        view.DealDamageAction += DealDamage;
        view.SetPlayerAction += SetPlayerData;
        view.SetCardsAction += SetCardsData;
        view.EndGameAction += EndGame;
        view.StatusTextAction += View_StatusTextAction;
        view.SetPhaseAction += SetPhaseCoreCallback;
        view.PhaseChangedAction += PhaseChanged;

        // The controller component must sit on this same GameObject; GetComponent returns null
        // when it is absent.
        if (start is StartAiApi)
        {
            if (((StartAiApi)start).Debug)
            {
                if (Application.isEditor || PlatformSpecificObject.IsDevBuild)
                {
                    // The debug scroller is registered under the "Opp.Hand" name, so every later
                    // lookup of "Opp.Hand" (InitUi, MoveCards) reaches it instead of the destroyed
                    // original.
                    var oldScroller = cardSystem.GetScroller("Opp.Hand");
                    var newScroller = cardSystem.GetScroller("Opp.HandDebug");
                    cardSystem.SetScroller("Opp.Hand", newScroller);
                    newScroller.gameObject.SetActive(true);

                    // The old scroller is destroyed only after the replacement is registered and
                    // activated.
                    Destroy(oldScroller.gameObject);

                    BattleboardUIController.Instance.AIDebugMode = true;
                }
            }
            // Added after Battleboard.EndGame, so on game end both handlers run, this board's
            // first.
            view.EndGameAction += ((StartAiApi) start).EndGame;
            view.GameController = start.StartGame(view, this.gameObject.GetComponent<AiScriptedGameController>());
        }
        else if (start is StartOnlineGame)
        {
            view.GameController = start.StartGame(view, this.gameObject.GetComponent<NetworkGameController>());
        }
        else if (start is StartTutorialGame)
        {
            view.GameController = start.StartGame(view, this.gameObject.GetComponent<TutorialGameController>());
            TutorialController.Instance.Init(((StartTutorialGame) start).chapter);
        }
        else
            throw new NullReferenceException("start is null");

        this.startGame = start;

        // Input stays disabled until the first SetPhaseDo chooses a mode for the current phase.
        cardSystem.SetInputMode(inputModes.nullInputMode);

        StartGame();
    }

    /// <summary>
    /// Starts the controller, then begins polling in CheckReplayMode until player data has arrived.
    /// </summary>
    void StartGame()
    {
        GameController.StartGame();
        CheckReplayMode();
    }

    /// <summary>
    /// Shows the message with a no-op completion callback.
    /// </summary>
    void View_StatusTextAction(string message)
    {
        statusText.BracketText(message, () => { });
    }

    #region Commands
    /// <summary>
    /// Matches the data to a side by player Id and queues the update, so the displayed values
    /// change only after earlier queued animations. An Id matching neither side is just logged.
    /// </summary>
    void SetPlayerData(PlayerData data)
    {
        if (myPlayer.Player.Id == data.Id)
        {
            cardSystem.animController.Add(new DelegateAnim((() =>
            {
                myPlayer.UpdatePlayerData(data);
            })));
        }
        else if (oppPlayer.Player.Id == data.Id)
        {
            cardSystem.animController.Add(new DelegateAnim((() =>
            {
                oppPlayer.UpdatePlayerData(data);
            })));
        }
        else
        {
            Logger.LogWarning("[SetPlayerData] cannot find player by Id " + data.Id);
        }
    }

    /// <summary>
    /// Applies each entry in order; an empty array only logs its length of zero.
    /// </summary>
    void SetCardsData(CardData[] cardsData)
    {
        QualeniaLogger.LogWarning("[SetCardsData] " + cardsData.Length);

        for (int i = 0; i < cardsData.Length; i++)
        {
            SetCardData(cardsData[i]);
        }
    }

    /// <summary>
    /// Returns the ViewCard it updated, or null when no registered card has the id.
    /// </summary>
    ViewCard SetCardData(CardData data)
    {
        var vc = GetViewCard(data.Id);
        if (vc != null)
        {
            // UI animations are prepared immediately from the new data, while the visible data
            // change is queued behind any pending animations.
            vc.ApplyUIAnims(data);
            cardSystem.animController.Add(new DelegateAnim((() =>
            {
                vc.UpdateCardData(data);
            })));
        }
        else
        {
            Logger.LogWarning("[SetCardData] cannot find view card by id " + data.Id);
        }

        return vc;
    }
    #endregion

    #region UI

    /// <summary>
    /// Creates one anonymous placeholder card per DeckCount. Placeholders stay out of
    /// _cardDataToViewCard until AllocateDrawCards binds them to drawn card data.
    /// </summary>
    void InitPlayer(ViewPlayer vp, PlayerData player, QualeniaBaseScroller scroller)
    {
        vp.Player = player;

        vp.UpdateAvatarImage();

        var cardGOs = new List<GameObject>();

        vp.DeckCards = new List<ViewCard>();

        // Example: DeckCount 30 gives 30 placeholders, and the last one added is the top of the
        // deck that RemoveTop takes first.
        for (int i = 0; i < vp.Player.DeckCount; i++)
        {
            GameObject go = Instantiate<GameObject>(_cardPrefab);
            cardGOs.Add(go);
            var vc = go.GetComponentInChildren<ViewCard>();
            vp.DeckCards.Add(vc);
        }

        // Replaces whatever the deck scroller held with the new placeholders.
        scroller.ResetElements(cardGOs.ToArray());

        // The player's own object is also placed in this scroller.
        cardSystem.GetScroller("FakeAvatarsScroller").AddElement(vp.gameObject);
    }

    /// <summary>
    /// Builds and registers a ViewCard for each card, then replaces the scroller contents. An empty
    /// array leaves the scroller empty.
    /// </summary>
    void InitCardsForScroller(CardData[] cards, QualeniaBaseScroller scroller)
    {
        var cardGOs = new List<GameObject>();

        for (int i = 0; i < cards.Length; i++)
        {
            GameObject go = Instantiate<GameObject>(_cardPrefab);
            cardGOs.Add(go);
            var vc = go.GetComponentInChildren<ViewCard>();
            vc.ApplyUIAnims(cards[i]);
            vc.Card = cards[i];
            // Registration here is what later id lookups such as GetViewCard and HandleMove depend
            // on.
            _cardDataToViewCard[cards[i]] = vc;
        }

        scroller.ResetElements(cardGOs.ToArray());
    }

    /// <summary>
    /// Rebuilds both sides from a full snapshot. Hand, discard and spell-cast map straight to
    /// scrollers, and in-play cards are split by IsInCombat.
    /// </summary>
    public void InitUi(PlayerData player, PlayerData opp)
    {
        Logger.Log(">>>>>> InitUi! <<<<<<");

        InitPlayer(myPlayer, player, cardSystem.GetScroller("Player.Deck"));
        InitPlayer(oppPlayer, opp, cardSystem.GetScroller("Opp.Deck"));

        InitCardsForScroller(player.Hand, cardSystem.GetScroller("Player.Hand"));
        // Example: three in-play cards with one in combat put one card in "Player.Combat" and two
        // in "Player.InPlay".
        InitCardsForScroller(player.InPlay.Where(c=> c.IsInCombat()).ToArray(), cardSystem.GetScroller("Player.Combat"));
        InitCardsForScroller(player.InPlay.Where(c=> !c.IsInCombat()).ToArray(), cardSystem.GetScroller("Player.InPlay"));
        InitCardsForScroller(player.DiscardPile, cardSystem.GetScroller("Player.Discard"));
        InitCardsForScroller(player.SpellCast, cardSystem.GetScroller("Player.SpellCast"));

        InitCardsForScroller(opp.Hand, cardSystem.GetScroller("Opp.Hand"));
        InitCardsForScroller(opp.InPlay.Where(c=> c.IsInCombat()).ToArray(), cardSystem.GetScroller("Opp.Combat"));
        InitCardsForScroller(opp.InPlay.Where(c=> !c.IsInCombat()).ToArray(), cardSystem.GetScroller("Opp.InPlay"));
        InitCardsForScroller(opp.DiscardPile, cardSystem.GetScroller("Opp.Discard"));
        InitCardsForScroller(opp.SpellCast, cardSystem.GetScroller("Opp.SpellCast"));
    }
    #endregion

    #region PhaseChanged

    /// <summary>
    /// Handles a phase change: hides the pass buttons and highlights whichever side holds
    /// initiative. It broadcasts the phase only when it differs from the last one and locks input
    /// while the opponent resolves triggers.
    /// </summary>
    public void PhaseChanged(PhaseInfo phaseInfo)
    {

        Logger.Log("[PhaseChanged] " + Time.realtimeSinceStartup + " | phaseInfo = " + phaseInfo.Phase
        + " | this.myPlayer.Player = " + myPlayer.Player);

        BattleboardUIController.Instance.passButtonsManager.HidePassesPanel();

        // Timers are updated only once InitPlayer has assigned player data and both timer
        // references are set.
        if (myPlayer.Player != null)
        {
            Logger.Log("[PhaseChanged] phaseInfo.InitiativePlayerId = " + phaseInfo.InitiativePlayerId 
                + " | this.myPlayer.Player.Id = " + myPlayer.Player.Id);

            if (myTimer != null && oppTimer != null)
            {
                myTimer.SetStatus(phaseInfo.InitiativePlayerId == myPlayer.Player.Id);
                oppTimer.SetStatus(phaseInfo.InitiativePlayerId == oppPlayer.Player.Id);
            }
        }

        // These two resolve-effects phases are recorded but not broadcast, and the trigger input
        // check below is skipped for them.
        if (phaseInfo.Phase == GamePhaseEnum.EndPhase_ResolveEffects
            || phaseInfo.Phase == GamePhaseEnum.Deal_Damage_ResolveEffects)
        {
            lastPhaseInfo = phaseInfo;
            return;
        }

        // Equality follows PhaseInfo.Equals, so a repeated identical phase does not re-fire
        // onPhaseChange.
        if (lastPhaseInfo == null || !lastPhaseInfo.Equals(phaseInfo))
        {
            cardSystem.animController.Add(new DelegateAnim((() =>
            {
                onPhaseChange.Invoke(phaseInfo);
            }), "Phase update"));
        }

        lastPhaseInfo = phaseInfo;

        // Only the opponent's trigger resolution disables input here; when this player resolves,
        // the mode is left unchanged.
        if (phaseInfo.ResolvingTriggers
            && phaseInfo.ResolvingTriggersPlayerId != myPlayer.Player.Id)
        {
            cardSystem.SetInputMode(inputModes.nullInputOppMode);
        }
    }
    #endregion

    #region Game End
    /// <summary>
    /// Everything runs as a queued action, so the end panel appears only after pending animations
    /// finish.
    /// </summary>
    public void EndGame(int winPlayerIdx, EndGameReason endGameReason)
    {
        cardSystem.animController.Add(new System.Action((() =>
        {
            Logger.Log("Winner - " + winPlayerIdx);
            cardSystem.SetInputMode(inputModes.winInputMode);
            // The result text compares myPlayer's Id with winPlayerIdx, so the index is treated as
            // a player Id here.
            BattleboardUIController.Instance.panels.gameEndPanel.SetText(myPlayer.Player.Id == winPlayerIdx ? "You have won!" : "You have lost...");
            BattleboardUIController.Instance.panels.gameEndPanel.ShowInstantly();

            // Advances the tutorial as if a panel had been closed.
            TutorialController.Instance.NextStepStartInput(null, StepStartType.panelclose);

            if (myTimer != null)
            {
                myTimer.gameObject.SetActive(false);
            }

            if (oppTimer != null)
            {
                oppTimer.gameObject.SetActive(false);
            }

        })));
    }
    #endregion

    #region Phase

    /// <summary>
    /// Linear search over registered cards by Id; returns null when none matches.
    /// </summary>
    public ViewCard GetViewCard(int id)
    {
        var key = _cardDataToViewCard.Keys.FirstOrDefault(k=>k.Id == id);
        return key != null ? _cardDataToViewCard[key] : null;
    }

    /// <summary>
    /// Uses First, so it throws InvalidOperationException when no registered card has the id.
    /// HandleMove relies on this and needs every moved card registered beforehand.
    /// </summary>
    public ViewCard GetViewCard(CardData c)
    {
        return _cardDataToViewCard[_cardDataToViewCard.Keys.First(k => k.Id == c.Id)];
    }

    /// <summary>
    /// Hides the pass panel immediately and defers the phase setup until pending animations have
    /// run.
    /// </summary>
    public void SetPhaseCoreCallback(PhaseInfo phaseInfo)
    {
        Logger.Log("[SetPhaseCoreCallback] " + Time.realtimeSinceStartup + " | phaseInfo = " + phaseInfo.Phase);

        BattleboardUIController.Instance.passButtonsManager.HidePassesPanel();

        cardSystem.animController.Add(new DelegateAnim((() =>
        {
            SetPhaseDo(phaseInfo);
        })));
    }

    /// <summary>
    /// Sets up input for a phase. It clears action cards, then disables input if the opponent is
    /// resolving triggers or lacks initiative. When this player has initiative, it assigns action
    /// cards and lets matching turn-phase managers configure input.
    /// </summary>
    public void SetPhaseDo(PhaseInfo phaseInfo)
    {
        Logger.Log("[SetPhaseDo] {0} | Phase: {1}, CurrentPlayer: {2}, InitiativePlayer {3}",
            Time.realtimeSinceStartup, phaseInfo.Phase, phaseInfo.CurrentPlayerId, phaseInfo.InitiativePlayerId);

        // Clears stale actions before the branches below decide whether new ones apply.
        ResetCardsActions();

        // The early return here also skips the restack and the EnableObjects call below.
        if (phaseInfo.ResolvingTriggers
            && phaseInfo.ResolvingTriggersPlayerId != myPlayer.Player.Id)
        {
            cardSystem.SetInputMode(inputModes.nullInputOppMode);
            return;
        }
        
        // Initiative, not the current player, decides who may act in this phase.
        if (phaseInfo.InitiativePlayerId == myPlayer.Player.Id)
        {
            UpdateCardsActions(phaseInfo.ActionCards);

            // Matching is by the phase enum's name string; every manager that reports itself
            // applicable is applied, in child order.
            var availableTurnPhases = turnPhases.Where(p => p.IsApplicable(phaseInfo.Phase.ToString()));
            foreach (var phase in availableTurnPhases)
            {
                phase.Apply(phaseInfo);
            }
        }
        else
        {
            cardSystem.SetInputMode(inputModes.nullInputOppMode);
        }

        // Rearranges card stacks after any moves that were queued before this phase.
        CardsStacker.Instance.ReStack();

        // Re-enables objects that MoveCards disabled, after the queued moves finish.
        cardSystem.animController.Add(new DelegateAnim((() =>
        {
            CardsSystemManager.Instance.EnableObjects(1f);
        })));
    }

    #endregion

    #region DeclareAttakers

    /// <summary>
    /// Every attacker after the first is moved visually now, while the move sent to the controller
    /// lists all attacker ids with the separate flag set. Example: attackers A, B, C move B and C
    /// and send [A, B, C].
    /// </summary>
    public void AttackSeparatelyExecute(IEnumerable<CardData> attakersCards)
    {
        Logger.Log("[AttackSeparatelyExecute] " + Time.realtimeSinceStartup);

        // MoveCards reads the first array entry to choose the side and destination.
        MoveCards(attakersCards.Skip(1).ToArray(), MoveCardReason.Move);

        ExecuteMove(new DeclareAttackersMove(attakersCards.Select(c => c.Id).ToList(), true));
    }

    /// <summary>
    /// The attack and block button handlers below only log and forward to the matching input mode.
    /// </summary>
    public void ApplyAttackSeparately()
    {
        Logger.Log("[ApplyAttackSeparately] " + Time.realtimeSinceStartup);

        inputModes.declareAttakersInput.ApplyAttackSeparately();
    }

    public void ApplyAttack()
    {
        Logger.Log("[ApplyAttack] " + Time.realtimeSinceStartup);

        inputModes.declareAttakersInput.ApplyAttack();
    }

    public void CancelAttack()
    {
        Logger.Log("[CancelAttack]");

        inputModes.declareAttakersInput.CancelAttack();
    }

    #endregion

    #region DeclareBlockers

    public void ApplyBlock()
    {
        Logger.Log("[ApplyBlock]");

        inputModes.declareBlockersInput.ApplyBlock();
    }

    public void CancelBlock()
    {
        Logger.Log("[CancelBlock]");

        inputModes.declareBlockersInput.CancelBlock();
    }

    #endregion

    /// <summary>
    /// Without an effect, or while the tutorial is active, the card is played straight away with no
    /// effect input. Otherwise the card moves to spell-cast, inputs are reset, and effect
    /// resolution is queued behind that move.
    /// </summary>
    public void PlayCard(ActionCard actionCard)
    {
        Debug.Log("actionCard.Effect = " + actionCard.Effect);

        // In the tutorial, any effect on the card is not resolved here, and the card is played
        // with null inputs.
        if (actionCard.Effect == null || TutorialController.Instance.IsActive)
        {
            ExecuteMove(new PlayCardMove(actionCard.Card.Id, null));
        }
        else
        {
            // Pushed rather than set, so CancelPlayCardEffectMove can pop back to the earlier
            // mode.
            cardSystem.animController.Add(new DelegateAnim((() =>
            {
                cardSystem.PushInputMode(inputModes.nullInputMode);
            }), "Null input delegate"));

            // MoveCards derives the destination from the card's Location, so this is set first to
            // send the card to the side's "SpellCast" scroller.
            actionCard.Card.Location = CardLocation.SpellCast;
            MoveCards(new CardData[] { actionCard.Card }, MoveCardReason.Move);

            // A fresh list per play; ResolveTargetedEffect and ResolveAssignDamageEffect append to
            // it as the player answers.
            actionCard.EffectInputs = new List<EffectInput>();

            // Queued so the effect prompt opens only after the move to spell-cast has animated.
            cardSystem.animController.Add(new DelegateAnim((() =>
            {
                ExecutePlayCardEffectMove(actionCard.Effect, actionCard);
            })));
        }
    }

    /// <summary>
    /// A null effect means all inputs are collected, so the play is submitted with
    /// actionCard.EffectInputs. The effect callbacks call back here with null after adding their
    /// input, which closes the loop started in PlayCard.
    /// </summary>
    public void ExecutePlayCardEffectMove(EffectInfo effect, ActionCard actionCard)
    {
        Logger.Log("[ExecutePlayCardEffectMove] effect = "
            + effect + " | actionCard.EffectInputs " + actionCard.EffectInputs.Count);

        if (effect == null)
        {
            ExecuteMove(new PlayCardMove(actionCard.Card.Id, actionCard.EffectInputs));
        }
        else
        {
            ResolveCancelableEffect(effect, actionCard);
        }
    }

    /// <summary>
    /// Reverses PlayCard: the card goes back to hand, the null mode pushed in PlayCard is popped,
    /// and standard input is pushed. Both steps are queued after the return move.
    /// </summary>
    public void CancelPlayCardEffectMove(ActionCard actionCard)
    {
        actionCard.Card.Location = CardLocation.Hand;

        MoveCards(new CardData[] { actionCard.Card }, MoveCardReason.Move);

        // Pops the mode pushed by PlayCard, keeping the input mode stack balanced.
        cardSystem.animController.Add(new DelegateAnim((() =>
        {
            cardSystem.PopInputMode();
        }), "Pop Input Mode delegate"));

        // The standard mode is pushed through a factory so it is initialized only when the queued
        // action runs.
        cardSystem.animController.Add(new DelegateAnim((() =>
        {
            cardSystem.PushInputMode(
            () => { return inputModes.standardInputMode.Initialize(cardSystem, null, null); }
            , "StandardInput");
        }), "Set Standard Input Mode delegate"));
    }

    /// <summary>
    /// Chooses the prompt for an effect raised while playing a card. Choice effects open the event
    /// panel with the card attached, while targeted and damage-assignment effects get cancelable
    /// inputs.
    /// </summary>
    public void ResolveCancelableEffect(EffectInfo effect, ActionCard actionCard)
    {
        if (effect is ChoiceEffectInfo)
        {
            eventCardPanel.InitPanel(effect as ChoiceEffectInfo, actionCard);
            eventCardPanel.ShowInstantly();
        }
        else if (effect is TargetedEffectInfo)
        {
            ResolveTargetedEffect(effect as TargetedEffectInfo, actionCard, true);
        }
        else if (effect is AssignDamageEffectInfo)
        {
            ResolveAssignDamageEffect(effect as AssignDamageEffectInfo, actionCard);
        }
        else
        {
            // Any other effect type is resolved at once by id, without player input.
            Logger.LogWarning("[ResolveCancelableEffect] autoresolve???");
            ExecuteMove(new ResolveEffectMove(effect.Id));
        }
    }

    /// <summary>
    /// Looks the power up by id on the action card; a missing power is logged and nothing is sent.
    /// </summary>
    public void PlayCardPower(ActionCard actionCard, int powerId)
    {
        PowerData powerData = actionCard.Powers.FirstOrDefault(p => p.Id == powerId);
        if (powerData == null)
        {
            Logger.LogError("[PlayCardPower] cannot find power by id " + powerId);
            return;
        }

        // Only powers with no effect or a targeted effect are handled; any other effect type is
        // logged as unsupported and ignored.
        if (powerData.Effect == null)
        {
            ExecuteMove(new PlayPowerMove(powerId, null));
        }
        else if (powerData.Effect is TargetedEffectInfo)
        {
            ResolveTargetedEffect(powerData.Effect as TargetedEffectInfo, null, true, powerId);
        }
        else
        {
            Logger.LogError("[PlayCardPower] effect is not supported yet "
                + powerData.Effect.GetType() + " | " + powerData.Effect.Description);
        }
    }

    /// <summary>
    /// Refreshes the card's parent scroller so a rejected drag returns to its slot; nothing happens
    /// if the parent has no scroller.
    /// </summary>
    void ResetDragAction(GameObject go)
    {
        var scroller = go.transform.parent.gameObject.GetComponent<QualeniaBaseScroller>();
        if (scroller != null)
        {
            scroller.Refresh(-1f);
        }
    }

    #region Drag&Drop
    /// <summary>
    /// Drops on the play area are ignored while a blocking panel is open, and the card returns to
    /// its scroller.
    /// </summary>
    public void DragAndDropInPlayCard(GameObject cardObject)
    {
        Logger.Log("[DragAndDropPlayCard] cardObject = " + cardObject);

        // Checked first so no play starts behind an open modal panel.
        if (BattleboardUIController.Instance.IsBlockPanelsOpened())
        {
            ResetDragAction(cardObject);
            return;
        }

        var viewCard = Instance.GetViewCardByGameObject(cardObject);
        if (viewCard != null)
        {
            PlayCard(viewCard.ActionCard);
        }
        else
        {
            Logger.LogWarning("[DragAndDropPlayCard] no ViewCard on '" + cardObject + "' object");
        }
    }

    /// <summary>
    /// Treats a drop on the discard pile as selecting that card for the pending discard effect.
    /// </summary>
    public void DragAndDropInDiscardPileCard(GameObject cardObject)
    {
        Logger.Log("[DragAndDropPlayCard] cardObject = " + cardObject);

        if (BattleboardUIController.Instance.IsBlockPanelsOpened())
        {
            ResetDragAction(cardObject);
            return;
        }

        var viewCard = Instance.GetViewCardByGameObject(cardObject);
        if (viewCard != null)
        {
            // The selection may fulfil the effect's requirement, which is why the Done button is
            // checked right after.
            inputModes.selectTargetForDiscardInput.SelectCard(cardObject);

            // When selection completes the requirement, pressing Done submits the discard.
            // Otherwise the card is animated into the player's discard scroller at index
            // elements.Count + 1 and its highlight is removed.
            if (inputModes.selectTargetForDiscardInput.targetedEffectPopup.buttonDone.IsInteractable())
            {
                inputModes.selectTargetForDiscardInput.targetedEffectPopup.buttonDone.onClick.Invoke();
            }
            else
            {
                // This animation is purely visual; no move is sent to the controller on this
                // branch.
                MoveCardAnim anim = new MoveCardAnim();

                var to = cardSystem.GetScroller("Player.Discard");

                anim.AddMove(cardObject, to, to.elements.Count + 1, cardSystem);

                cardSystem.animController.Add(anim);
                
                ViewCard discardedViewCard = cardObject.GetComponent<ViewCard>();

                discardedViewCard.HighlightOff();
            }

            

        }
        else
        {
            Logger.LogWarning("[DragAndDropPlayCard] no ViewCard on '" + cardObject + "' object");
        }
    }

    

    /// <summary>
    /// Dropping into combat declares the card as an attacker when it can attack, otherwise as a
    /// blocker when it can block. Attack takes precedence if both apply.
    /// </summary>
    public void DragAndDropInCombatCard(GameObject cardObject)
    {
        Logger.Log("[DragAndDropInCombatCard] cardObject = " + cardObject);
        // Hidden before the block-panel check, so the powers panel closes even when the drop is
        // rejected.
        BattleboardUIController.Instance.panels.cardPowersPanel.HideInstantly();

        if (BattleboardUIController.Instance.IsBlockPanelsOpened())
        {
            ResetDragAction(cardObject);
            return;
        }

        var viewCard = Instance.GetViewCardByGameObject(cardObject);
        if (viewCard != null)
        {
            // ActionCard is only set for cards listed in the current phase's actions, so CanAttack
            // and CanBlock reflect what SetPhaseDo assigned.
            if (viewCard.ActionCard.CanAttack)
            {
                inputModes.declareAttakersInput.DeclareCardAttack(viewCard.Card);
            }
            else if (viewCard.ActionCard.CanBlock)
            {
                inputModes.declareBlockersInput.DeclareCardBlock(viewCard.Card);
            }
            else
            {
                Logger.LogWarning("[DragAndDropInCombatCard] not allowed drag&drop");
            }
        }
        else
        {
            Logger.LogWarning("[DragAndDropInCombatCard] no ViewCard on '" + cardObject + "' object");
        }
    }

    /// <summary>
    /// Mirrors DragAndDropInCombatCard: dragging back out of combat cancels the attack or block
    /// declaration, with attack checked first.
    /// </summary>
    public void DragAndDropInPlayFromCombat(GameObject cardObject)
    {
        Logger.Log("[DragAndDropInPlayFromCombat] cardObject = " + cardObject);

        if (BattleboardUIController.Instance.IsBlockPanelsOpened())
        {
            ResetDragAction(cardObject);
            return;
        }

        var viewCard = Instance.GetViewCardByGameObject(cardObject);
        if (viewCard != null)
        {
            if (viewCard.ActionCard.CanAttack)
            {
                inputModes.declareAttakersInput.CancelCardAttack(viewCard.Card);
            }
            else if (viewCard.ActionCard.CanBlock)
            {
                inputModes.declareBlockersInput.CancelCardBlock(viewCard.Card);
            }
            else
            {
                Logger.LogWarning("[DragAndDropInPlayFromCombat] not allowed drag&drop");
            }
        }
        else
        {
            Logger.LogWarning("[DragAndDropInPlayFromCombat] no ViewCard on '" + cardObject + "' object");
        }
    }
    #endregion

    #region Actions
    /// <summary>
    /// Clears ActionCard on every ViewCard cached in _gameObjectToViewCard.
    /// </summary>
    void ResetCardsActions()
    {
        foreach (var entry in _gameObjectToViewCard)
        {
            entry.Value.ActionCard = null;
        }
    }

    /// <summary>
    /// Gives each registered card the first action whose card Id matches its own, or null. Example:
    /// actions for ids 5 and 9 leave every other registered card with no action.
    /// </summary>
    public void UpdateCardsActions(IList<ActionCard> cards)
    {
        foreach (var entry in _cardDataToViewCard)
        {
            // The filter is a deferred query, so Count and ToArray each evaluate it again over
            // cards.
            var foundCards = cards.Where(c => c.Card.Id == entry.Key.Id);
            if (foundCards != null && foundCards.Count() > 0)
            {
                entry.Value.ActionCard = foundCards.ToArray()[0];
            }
            else
            {
                entry.Value.ActionCard = null;
            }
        }
    }
    #endregion

    #region Input Modes

    /// <summary>
    /// Queued, so input turns off only after pending animations, not immediately.
    /// </summary>
    public void NullInput()
    {
        cardSystem.animController.Add(new DelegateAnim((() =>
        {
            cardSystem.SetInputMode(inputModes.nullInputMode);
        }), "Null input delegate"));
    }

    public void PopInput()
    {
        cardSystem.PopInputMode();
    }
    #endregion

    #region Move
    /// <summary>
    /// Every player move passes through here. Assignment highlights are cleared and input is queued
    /// off, and an open card list closes. The move then goes to the controller, and input stays off
    /// until the next SetPhaseDo picks a mode.
    /// </summary>
    public void ExecuteMove(GameMove move, bool isOpp = false)
    {
        // Clears player highlights left by a targeting input before the move is sent.
        Instance.ResetPlayersMode();

        NullInput();

        // The close is queued only when the list is open at call time.
        if (BattleboardUIController.Instance.listCardsManager.IsOpened)
        {
            cardSystem.animController.Add(new DelegateAnim((() =>
            {
                BattleboardUIController.Instance.listCardsManager.Close();
            }), "Close list cards panel delegate"));
        }

        // isOpp is passed through unchanged to the controller.
        view.GameController.ExecuteMove(move, isOpp);
    }

    /// <summary>
    /// The four pass handlers differ only in the PassEnum sent; each hides the pass panel after
    /// sending.
    /// </summary>
    public void NextTurn()
    {
        Logger.Log("[NextTurn]");

        ExecuteMove(new PassMove(PassEnum.Normal));
        BattleboardUIController.Instance.passButtonsManager.HidePassesPanel();
    }

    public void NextTurnForcePass()
    {
        Logger.Log("[NextTurnForcePass]");

        ExecuteMove(new PassMove(PassEnum.Turn));
        BattleboardUIController.Instance.passButtonsManager.HidePassesPanel();
    }

    public void NextTurnAutoPass()
    {
        Logger.Log("[NextTurnAutoPass]");

        ExecuteMove(new PassMove(PassEnum.Auto));
        BattleboardUIController.Instance.passButtonsManager.HidePassesPanel();
    }

    public void NextTurnCombatPass()
    {
        Logger.Log("[NextTurnCombatPass]");

        ExecuteMove(new PassMove(PassEnum.Combat));
        BattleboardUIController.Instance.passButtonsManager.HidePassesPanel();
    }

    #endregion

    #region Resolve Effects

    /// <summary>
    /// Defers effect resolution until pending animations finish, so prompts appear after the moves
    /// that caused them.
    /// </summary>
    public void ResolveEffectsCoreCallback(List<EffectInfo> queue, EffectQueueEnum queueEnum)
    {
        Logger.Log("[ResolveEffectsCoreCallback] queue = " + (queue != null ? queue.Count : 0));

        cardSystem.animController.Add(new DelegateAnim((() =>
        {
            ResolveEffectsDo(queue, queueEnum);
        })
        ));
    }

    /// <summary>
    /// Decides how queued effects are shown. An empty (null) queue replays the last phase. A single
    /// effect, or a Normal, Unknown or Low queue, resolves only queue[0]. Other multi-effect queues
    /// fill the choice popup so the player picks an order.
    /// </summary>
    public void ResolveEffectsDo(List<EffectInfo> queue, EffectQueueEnum queueEnum)
    {
        Logger.Log("[ResolveEffectsDo] Effects resolve | queue = " + (queue != null ? queue.Count : 0) + " | queueEnum = " + queueEnum);

        // A null queue means there is nothing to choose, so the last known phase is set again to
        // restore its input state.
        if (queue == null)
        {
            if(lastPhaseInfo != null)
                view.SetPhase(lastPhaseInfo);
            return;
        }

        // On this branch only queue[0] is handled, even when the queue holds several effects.
        if (queue.Count == 1 || queueEnum == EffectQueueEnum.Normal || queueEnum == EffectQueueEnum.Unknown || queueEnum == EffectQueueEnum.Low)
        {
            var effectInfo = queue[0];
            if (effectInfo is ChoiceEffectInfo)
            {
                // Normal, Unknown and Low queues show the event card panel; a single choice effect
                // from any other queue type becomes buttons in the choice popup instead.
                if (queueEnum == EffectQueueEnum.Normal || queueEnum == EffectQueueEnum.Unknown || queueEnum == EffectQueueEnum.Low)
                {
                    eventCardPanel.InitPanel(effectInfo as ChoiceEffectInfo, null);
                    eventCardPanel.ShowInstantly();
                }
                else
                {
                    choiceEffectsPopup.Reset();
                    choiceEffectsPopup.AddButtonsPack(effectInfo as ChoiceEffectInfo);
                    choiceEffectsPopup.ShowInstantly();
                }
            }
            else if (effectInfo is TargetedEffectInfo)
            {
                ResolveTargetedEffect(effectInfo as TargetedEffectInfo);
            }
            else if (effectInfo is AssignDamageEffectInfo)
            {
                ResolveAssignDamageEffect(effectInfo as AssignDamageEffectInfo);
            }
            else
            {
                ExecuteMove(new ResolveEffectMove(effectInfo.Id));
            }
        }
        else
        {
            // Builds one button per effect, grouping stackable effects that share a
            // SourceStringId. Example: stackable X1 and X2 from source a plus Y from source b give
            // one stack button for X1 and X2, then a button for Y.
            choiceEffectsPopup.Reset();

            var stackedEffectList = new List<string>();

            foreach (var effectInfo in queue)
            {
                UnityEngine.Debug.Log("[effectInfo] id - " + effectInfo.Id + " | effectInfo.Stackable = " + effectInfo.Stackable);

                // Later members of an already grouped source are skipped because the stack button
                // covers them.
                if (effectInfo.Stackable && stackedEffectList.Contains(effectInfo.SourceStringId))
                {
                    continue;
                }

                // A stackable effect alone for its source falls through and gets an ordinary
                // button.
                if (effectInfo.Stackable)
                {
                    stackedEffectList.Add(effectInfo.SourceStringId);
                    var foundEffects = queue.Where(ei => ei.SourceStringId == effectInfo.SourceStringId).ToList();

                    if (foundEffects.Count > 1)
                    {
                        choiceEffectsPopup.AddButtonsStack(foundEffects);
                        continue;
                    }
                }

                if (effectInfo is ChoiceEffectInfo)
                {
                    choiceEffectsPopup.AddButtonsPack(effectInfo as ChoiceEffectInfo);
                }
                else
                {
                    choiceEffectsPopup.AddButton(effectInfo);
                }
            }

            // The choice input mode takes over until the player picks an effect from the popup.
            cardSystem.PushInputMode(inputModes.choiceEffectInput);
        }
    }

    /// <summary>
    /// Opens a target-selection input. By default, apply and skip submit ResolveTargetedEffectMove,
    /// skip with an empty target list. An action card redirects both into its EffectInputs and
    /// makes cancel return the card to hand, while a power id redirects only apply into a
    /// PlayPowerMove.
    /// </summary>
    public void ResolveTargetedEffect(TargetedEffectInfo effect, ActionCard actionCard = null, bool canCancel = false, int powerId = -1)
    {
        // The discard input is chosen when the description contains "Discard", a case-sensitive
        // substring check.
        bool needDiscard = effect.Description.Contains("Discard");

        Logger.Log("[ResolveTargetedEffect] {0} | powerId = {1} ", effect.SourceName, powerId);

        // Default skip resolves the effect with no targets.
        Action skipAction = () =>
        {
            ExecuteMove(new ResolveTargetedEffectMove(effect.Id, new List<EffectTarget>()));
        };

        Action cancelAction = null;

        Action<IEnumerable<EffectTarget>> applyAction = (selectedTargets) =>
        {
            ExecuteMove(new ResolveTargetedEffectMove(effect.Id, selectedTargets.ToList()));
        };

        // Without canCancel and without an action card, cancelAction stays null and is passed as
        // such.
        if (canCancel)
        {
            cancelAction = () =>
            {
                cardSystem.PopInputMode();
            };
        }

        // While playing a card, answers are collected into EffectInputs and submitted through
        // ExecutePlayCardEffectMove(null, ...) instead of being sent one by one.
        if (actionCard != null)
        {
            applyAction = (selectedTargets) =>
            {
                actionCard.EffectInputs.Add(new TargetedEffectInput(selectedTargets.ToList()));
                ExecutePlayCardEffectMove(null, actionCard);
            };

            skipAction = () =>
            {
                actionCard.EffectInputs.Add(new TargetedEffectInput(new List<EffectTarget>()));
                ExecutePlayCardEffectMove(null, actionCard);
            };

            canCancel = true;
            cancelAction = () =>
            {
                CancelPlayCardEffectMove(actionCard);
            };
        }

        // Assigned last, so with both a power id and an action card the power's apply wins; skip
        // is left unchanged by this branch.
        if (powerId != -1)
        {
            applyAction = (selectedTargets) =>
            {
                ExecuteMove(new PlayPowerMove(powerId, new TargetedEffectInput(selectedTargets.ToList())));
            };
        }

        // Both inputs get the same callbacks and an empty initial selection; the factory defers
        // Initialize until the mode is pushed.
        if (!needDiscard)
        {
            cardSystem.PushInputMode(() => { return inputModes.selectTargetForEffectInput.Initialize(cardSystem,
                effect, new GameObject[0], onApply: applyAction, onSkip: skipAction, onCancel: cancelAction); }, "SelectTargetForEffectInput");
        }
        else
        {
            cardSystem.PushInputMode(() => { return inputModes.selectTargetForDiscardInput.Initialize(cardSystem,
                effect, new GameObject[0], onApply: applyAction, onSkip: skipAction, onCancel: cancelAction); }, "SelectTargetForDiscardInput");
        }
    }

    /// <summary>
    /// Auto effects are submitted with their precomputed assignments. Otherwise a damage-assignment
    /// input opens whose apply either submits the move or, for an action card, appends to its
    /// inputs. Cancel is offered only when an action card is given.
    /// </summary>
    void ResolveAssignDamageEffect(AssignDamageEffectInfo effect, ActionCard actionCard = null, int powerId = -1)
    {
        Logger.Log("[ResolveAssignDamageEffect] {0} | effect.Auto = {1} | powerId = {2}", effect.SourceName, effect.Auto, powerId);

        // Auto effects need no player input.
        if (effect.Auto)
        {
            ExecuteMove(new ResolveAssignDamageEffectMove(effect.Id, effect.Assignments));
            return;
        }

        Action cancelAction = null;

        if (actionCard != null)
        {
            cancelAction = () =>
            {
                CancelPlayCardEffectMove(actionCard);
            };
        }

        Action<IEnumerable<DamageAssignment>> applyAction = (assigmentList) =>
        {
            ExecuteMove(new ResolveAssignDamageEffectMove(effect.Id, assigmentList.ToList()));
        };

        if (actionCard != null)
        {
            applyAction = (assigmentList) =>
            {
                actionCard.EffectInputs.Add(new AssignDamageEffectInput(assigmentList.ToList()));
                ExecutePlayCardEffectMove(null, actionCard);
            };
        }

        // Event damage can target cards both in combat and in play, so all four of those scrollers
        // are unstacked; ordinary damage unstacks only the combat scrollers.
        if (effect.EventEffect)
        {
            CardsStacker.Instance.UnStackInScroller(new List<QualeniaBaseScroller>(){
                Instance.cardSystem.GetScroller("Player.Combat"),
                Instance.cardSystem.GetScroller("Player.InPlay"),
                Instance.cardSystem.GetScroller("Opp.Combat"),
                Instance.cardSystem.GetScroller("Opp.InPlay")}, false);

            cardSystem.PushInputMode(() => { return inputModes.assignDamageEventInput.Initialize(cardSystem,
                effect, new AssignDamageState(), onApply: applyAction, onCancel: cancelAction); }, "AssignDamageEventInput");
        }
        else
        {
            CardsStacker.Instance.UnStackInScroller(new List<QualeniaBaseScroller>(){
                Instance.cardSystem.GetScroller("Player.Combat"),
                Instance.cardSystem.GetScroller("Opp.Combat")}, false);

            cardSystem.PushInputMode(() => { return inputModes.assignDamageInput.Initialize(cardSystem,
                effect, new AssignDamageState(), onApply: applyAction, onCancel: cancelAction); }, "AssignDamageInput");
        }
    }

    /// <summary>
    /// Passing null clears both players' assignment highlights.
    /// </summary>
    public void ResetPlayersMode()
    {
        oppPlayer.ApplyAssignments(null);
        myPlayer.ApplyAssignments(null);
    }

    /// <summary>
    /// Highlights each player named in the effect's targets. A player target whose Id is not the
    /// opponent's is applied to myPlayer.
    /// </summary>
    public void UpdatePlayersEffectMode(TargetedEffectInfo effect, QualeniaInputAssignment assignment)
    {
        for (int i = 0; i < effect.Targets.Count; i++)
        {
            if (effect.Targets[i].TargetType == TargetType.Player)
            {
                if (oppPlayer.Player.Id == effect.Targets[i].Id)
                {
                    oppPlayer.ApplyAssignments(assignment);
                }
                else
                {
                    myPlayer.ApplyAssignments(assignment);
                }
            }
        }
    }

    #endregion

    #region Cards Data

    /// <summary>
    /// Caches the ViewCard found directly on the object, not on its children. When the object has
    /// none, null is returned and nothing is cached, so a later call checks again.
    /// </summary>
    public ViewCard GetViewCardByGameObject(GameObject o)
    {
        if (!_gameObjectToViewCard.ContainsKey(o))
        {
            var viewCard = o.GetComponent<ViewCard>();
            if (viewCard == null)
            {
                return null;
            }
            _gameObjectToViewCard.Add(o, viewCard);
        }
        return _gameObjectToViewCard[o];
    }

    /// <summary>
    /// Returns the registered CardData instance itself, not a copy, so changes to it affect the
    /// view's data.
    /// </summary>
    public CardData GetCardById(int id)
    {
            foreach (var entry in _cardDataToViewCard)
            {
                if (entry.Key.Id == id)
                {
                    return entry.Key;
                }
            }

        Logger.LogWarning("[Battleboard] [GetCardById] cannot find card in 'mVisibleCards' by id " + id);
        return null;
    }

    /// <summary>
    /// Treats the last list element as the top of the deck; callers check Count &gt; 0 first
    /// because an empty list would throw.
    /// </summary>
    ViewCard RemoveTop(List<ViewCard> dc)
    {
        var vc = dc[dc.Count - 1];
        dc.RemoveAt(dc.Count - 1);
        return vc;
    }

    #endregion

    #region Card Services

    /// <summary>
    /// Binds drawn card data to the top placeholder of its controller's deck.
    /// </summary>
    public void AllocateDrawCards(CardData[] cards)
    {
        foreach (var card in cards)
        {
            var owner = card.ControllerId == view.Me.Id ? myPlayer : oppPlayer;

            // When the owner has no placeholders left, the card is skipped and stays unregistered.
            if (owner.DeckCards.Count > 0)
            {
                // If already drawn, skip it
                if (_cardDataToViewCard.Keys.Any(c => c.Id == card.Id))
                {
                    continue;
                }

                // The placeholder becomes a real card: its data is set and it joins the registry
                // under this CardData.
                var viewTopOfDeck = RemoveTop(owner.DeckCards);
                viewTopOfDeck.Card = card;
                _cardDataToViewCard[card] = viewTopOfDeck;
            }
        }
    }

    /// <summary>
    /// Creates and registers a ViewCard per token, all placed in the "TokenStart" scroller of the
    /// side that controls the first card. MoveCards then moves them to their destination.
    /// </summary>
    public void AllocateTokenCards(CardData[] cards)
    {
        CardData firstCard = cards[0];
        string playerOrOpp = firstCard.ControllerId == view.Me.Id ? "Player" : "Opp";

        // The side comes from the first card only, so all cards in one call are placed on that
        // side.
        var start = cardSystem.GetScroller(playerOrOpp + ".TokenStart");

        var tokensGOs = new List<GameObject>();
        foreach (CardData data in cards)
        {
            GameObject go = Instantiate<GameObject>(_cardPrefab);
            tokensGOs.Add(go);
            var vc = go.GetComponentInChildren<ViewCard>();
            vc.Card = data;

            Logger.Log("TOKEN card " + data + " is added to mVisibleCards");
            _cardDataToViewCard[data] = vc;
        }

        start.ResetElements(tokensGOs.ToArray());
    }

    /// <summary>
    /// Removes tokens by dictionary key, so matching follows CardData's equality rather than the Id
    /// scans used elsewhere. Each removed view is destroyed after one second.
    /// </summary>
    public void DeductTokenCards(CardData[] cards)
    {
        foreach (var tokenCard in cards)
        {
            if (_cardDataToViewCard.ContainsKey(tokenCard))
            {
                _cardDataToViewCard[tokenCard].DestroyWithDelay(1f);
                _cardDataToViewCard.Remove(tokenCard);
            }
        }
    }

    /// <summary>
    /// Filters by OwnerId, not ControllerId, so cards controlled by the other side but owned by
    /// ownerId are included.
    /// </summary>
    public List<CardData> GetCardDataByLocations(int ownerId, List<CardLocation> locations)
    {
        return _cardDataToViewCard.Values.Where(vc => vc.Card.OwnerId == ownerId
            && locations.Contains(vc.Card.Location)).Select(vc => vc.Card).ToList();
    }

    /// <summary>
    /// Needs the controller to be a GameController; for any other type the cast yields null.
    /// </summary>
    public string GetGameLog()
    {
        GameController gameController = GameController as GameController;
        return gameController.gameLogger.GetLog();
    }

    #endregion

    #region Test Main Function

    public void TestDamage(string fx)
    {
        GameObject target = cardSystem.GetScroller("Opp.InPlay").elements[0];

        var tvc = Instance.GetViewCardByGameObject(target);
        CardData c = tvc.Card;
        QualeniaLogger.LogWarning("Test deal damage requires update");
    }
    #endregion

    #region Animations
    /// <summary>
    /// Instantiates a copy of the damage animation template, points it at the target, and sets the
    /// damage number as its text. A SelfDestruct with selfdestruct_in of 5 is attached so the copy
    /// removes itself.
    /// </summary>
    QualeniaAnim CreateDamageAnim(GameObject target, int damage, string uiEffectId=null)
    {
        QualeniaSeqAnim a = effects.GetDamageAnim(uiEffectId);
        // The template from effects stays untouched; only the instance gets parameters.
        GameObject animGo = Instantiate(a.gameObject);
        a = animGo.GetComponent<QualeniaSeqAnim>();
        a.SetTargetParameter(target);
        a.SetStringValueParameter(damage.ToString());
        SelfDestruct sd = animGo.AddComponent<SelfDestruct>();
        sd.selfdestruct_in = 5;
        return a;
    }

    /// <summary>
    /// Returns null for an unregistered card, an unknown player id, or any target type other than
    /// Card or Player.
    /// </summary>
    private QualeniaAnim GenerateDealDamageAnim(EffectTarget target, int damage, string uiEffectId)
    {
        QualeniaLogger.Log("[GenerateDealDamageAnim] target = " + target);

        if (target.TargetType == TargetType.Card)
        {
            var viewCard = GetViewCard(target.Id);
            if (viewCard != null)
            {
                return CreateDamageAnim(viewCard.gameObject, damage, uiEffectId);
            }
            else
            {
                Logger.LogWarning("[DealDamage] canot find card by id {0}", target.Id);
            }
        }
        else if (target.TargetType == TargetType.Player)
        {
            if (myPlayer.Player.Id == target.Id)
            {
                return CreateDamageAnim(myPlayer.gameObject, damage, uiEffectId);
            }
            else if (oppPlayer.Player.Id == target.Id)
            {
                return CreateDamageAnim(oppPlayer.gameObject, damage, uiEffectId);
            }
            else
            {
                Logger.LogWarning("[DealDamage] canot find player by id {0}", target.Id);
            }
        }

        return null;
    }

    /// <summary>
    /// Plays all damage numbers at once in a parallel sequence, staggered by 0.05, and unstacks
    /// every scroller holding a damaged card first.
    /// </summary>
    void DealDamage(Dictionary<EffectTarget, int> damageData, string uiEffectId)
    {
        QualeniaLogger.Log("[DealMultipleDamageAction] damageData = " + damageData.Count);

        // The empty sequence from effects is configured directly and filled with the per-target
        // animations below.
        QualeniaSeqAnim s = effects.GetDamageAnim("emptySeqAnim");
        s.animMode = SeqAnim.Mode.Parallel;
        s.delay = 0.05f;
        List<QualeniaAnim> animGos = new List<QualeniaAnim>();

        // Each scroller is added once even when several damaged cards share it.
        List<QualeniaBaseScroller> scrollerToUnStack = new List<QualeniaBaseScroller>();

        foreach (var effectTarget in damageData.Keys)
        {
            animGos.Add(GenerateDealDamageAnim(effectTarget, damageData[effectTarget], uiEffectId));

            if (effectTarget.TargetType == TargetType.Card)
            {
                var viewCard = GetViewCard(effectTarget.Id);
                if (viewCard != null)
                {
                    var scroller = viewCard.transform.parent.gameObject.GetComponent<QualeniaBaseScroller>();
                    if(!scrollerToUnStack.Contains(scroller))
                    {
                        scrollerToUnStack.Add(scroller);
                    }
                }
            }
        }

        // Unstacking happens before the damage sequence is queued.
        CardsStacker.Instance.UnStackInScroller(scrollerToUnStack, false);

        s.anims = animGos.ToArray();

        cardSystem.animController.Add(s.CreateAnim());
    }
    #endregion

    /// <summary>
    /// Moves a batch of cards to one scroller. Its name is built from the first card's side and
    /// Location, with overrides for combat, removed-from-game and deck reveals. Example: an
    /// opponent card in InPlay moved for Attack goes to "Opp.Combat".
    /// </summary>
    public void MoveCards(CardData[] cards, MoveCardReason reason)
    {
        Logger.Log("[MoveCards] MoveCardReason = {0}, cards {1}", reason, cards.Length);

        // Objects stay disabled until SetPhaseDo queues EnableObjects after the moves.
        CardsSystemManager.Instance.DisableObjects();

        // Only the first card decides side and destination, so a batch is assumed to share both.
        CardData firstCard = cards[0];
        string playerOrOpp = firstCard.ControllerId == view.Me.Id ? "Player" : "Opp";

        if (reason == MoveCardReason.Draw)
        {
            // Draw allocation must happen before HandleMove, which looks every card up with
            // GetViewCard(CardData).
            AllocateDrawCards(cards);
        }

        if (reason == MoveCardReason.AddToken || reason == MoveCardReason.AddCard)
        {
            AllocateTokenCards(cards);
        }

        // Default destination is "<side>.<Location>", for example "Player.Hand".
        string to = string.Format("{0}.{1}", playerOrOpp, firstCard.Location.ToString());
        if (reason == MoveCardReason.Attack || reason == MoveCardReason.Block)
        {
            to = string.Format("{0}.{1}", playerOrOpp, "Combat");
        }

        // Checked after the combat override, so a card removed from the game goes to "TokenEnd"
        // even for Attack or Block.
        if (firstCard.Location == CardLocation.RemovedFromGame)
        {
            to = string.Format("{0}.{1}", playerOrOpp, "TokenEnd");
        }

        // A reveal both allocates deck placeholders and sends the cards to the side's "RevealDeck"
        // scroller.
        if (reason == MoveCardReason.RevealDeck)
        {
            AllocateDrawCards(cards);
            to = string.Format("{0}.{1}", playerOrOpp, "RevealDeck");
        }

        HandleMove(cards, cardSystem.GetScroller(to), reason);
    }

    /// <summary>
    /// Builds one MoveCardAnim for all cards, using every transition that applies to the
    /// destination, reason, side and batch size. It then queues the animation and resets the
    /// camera.
    /// </summary>
    void HandleMove(CardData[] cards, QualeniaBaseScroller to, MoveCardReason reason, int destidx = -1)
    {
        Logger.Log("[HandleMove] " + Time.realtimeSinceStartup + " | reason = " + reason + " | cards = " + cards.Length);

        // For draws and reveals during a networked game, the queue first waits until the network
        // manager has sent everything.
        if (reason == MoveCardReason.RevealDeck || reason == MoveCardReason.Draw)
        {
            if (NetworkBattleBoard.Instance.gameItem != null)
            {
                Logger.Log("[HandleMove] reason = " + reason + " >>>> add network wait!");
                cardSystem.animController.Add(NetworkBattleBoard.Instance.networkManager, NetworkBattleBoard.Instance.networkManager.WaitForAllSent());
            }
        }
        // The side for transition matching comes from the first card's controller.
        TransitionPlayer player = cards[0].ControllerId == view.Me.Id ? TransitionPlayer.Me : TransitionPlayer.Opponent;

        MoveCardAnim anim = new MoveCardAnim();
        anim.timeMultiplier = EpicGameController.Instance.AnimationsSpeed;
        // Transitions are matched by destination scroller, reason, side and the number of cards.
        var myTransitions = transitions.Where(t => t.IsApplicable(to, reason, player, cards.Length)).ToArray();
        if (myTransitions != null)
        {
            foreach (var trans in myTransitions)
            {
                Logger.Log("HandleMove trans = " + trans.name);
            }
        }

        // Multi-card banishes are staggered by 0.07 and exclude the single-card banish
        // transitions.
        if (reason == MoveCardReason.Banish && cards.Length > 1)
        {
            anim.delay = 0.07f;
            myTransitions = myTransitions.Where(t => t.gameObject.name != "BanishOneOpp"
                && t.gameObject.name != "BanishOnePlayer").ToArray();
        }

        QualeniaScrollerTransition[] emptyTransitions = null;

        var elements = to.elements;
        foreach (CardData data in cards)
        {
            // Throws if the card is not registered, since GetViewCard(CardData) uses First.
            var viewCard = GetViewCard(data);
            var prevLocation = viewCard.Card.Location;

            // The previous location is read before this update so the unstack check below can see
            // where the card came from.
            viewCard.SetLocation(data.Location);

            if (elements.Contains(viewCard.gameObject) && myTransitions == null)
            {
                Logger.Log("[HandleMove] element " + viewCard.gameObject.name
                    + " is already in scroller");
                continue;
            }

            // A card already in the destination is left in place for Attack and Block.
            if (elements.Contains(viewCard.gameObject))
            {
                if (reason == MoveCardReason.Attack || reason == MoveCardReason.Block)
                {
                    Logger.Log("[HandleMove] element " + viewCard.gameObject.name
                    + " is already in scroller (attack or block)");
                    continue;
                }

            }

            // Once destidx is non-negative it keeps that value for the remaining cards in this
            // call.
            if (elements.Contains(viewCard.gameObject) && destidx < 0)
            {
                destidx = elements.IndexOf(viewCard.gameObject);
            }

            // "Player.Combat" never asks the card for a scroller-specific index, so its index
            // stays -1 unless the card is already there.
            if (destidx < 0 && to.gameObject.name != "Player.Combat")
            {
                destidx = viewCard.ScrollerItem.GetIndexForScroller(to.gameObject.name);
            }

            Logger.Log("[HandleMove] HandleMove card = " + data +
                                " | viewCard = " + viewCard +
                                " to scroller " + to.gameObject.name +
                                " at position " + destidx);

            // A card leaving play that is part of a stack, as parent or child, has its scroller
            // unstacked first.
            if (prevLocation == CardLocation.InPlay)
            {
                if (viewCard.cardStacking.GetStackChilds() != null && viewCard.cardStacking.GetStackChilds().Count > 0)
                {
                    CardsStacker.Instance.UnStackInScroller(new List<QualeniaBaseScroller>(){
                        viewCard.transform.parent.gameObject.GetComponent<QualeniaBaseScroller>()}, false);
                }
                else if (viewCard.cardStacking.GetStackMaster() != null)
                {
                    CardsStacker.Instance.UnStackInScroller(new List<QualeniaBaseScroller>(){
                        viewCard.transform.parent.gameObject.GetComponent<QualeniaBaseScroller>()}, false);
                }
            }

            // All per-card moves go into the single animation queued below.
            anim.AddMove(viewCard.gameObject, to, destidx,
                transitions:myTransitions ==null? emptyTransitions: myTransitions);
        }

        cardSystem.animController.Add(anim);

        // Opponent reveals add a three-second empty animation so the revealed cards stay visible
        // before later queued work.
        if (reason == MoveCardReason.RevealDeck && player == TransitionPlayer.Opponent)
        {
            cardSystem.animController.Add(Animations.Animate(3f, t => { }));
        }
        
        // Runs right away, not queued with the animation.
        cameraManager.ResetToDefault();
        Logger.Log("[HandleMove] end | " + Time.realtimeSinceStartup);
    }
    

    //playmat

    void InstantiateEnvironments(PlayerData player, PlayerData opp)
    {
        // An empty playmat name is replaced by "good1" on the PlayerData itself, so later readers
        // see the default.
        if (string.IsNullOrEmpty(player.Playmat))
        {
            player.Playmat = "good1";
            Logger.LogWarning("Empty playmat string for player: " + player.Name);
        }
        if (string.IsNullOrEmpty(opp.Playmat))
        {
            opp.Playmat = "good1";
            Logger.LogWarning("Empty playmat string for player: " + opp.Name);
        }

        // Prefabs are loaded from this bundle as "<playmat>_bottom" for the player and
        // "<playmat>_top" for the opponent.
        string bundleName = "environments";

        GameObject playerEnvPrefab = BundleManager.Instance.LoadAsset<GameObject>(bundleName, player.Playmat+"_bottom");
        GameObject oppEnvPrefab = BundleManager.Instance.LoadAsset<GameObject>(bundleName, opp.Playmat + "_top");

        // A missing prefab falls back to the default "good1" asset for that half.
        if (playerEnvPrefab == null)
        {
            playerEnvPrefab = BundleManager.Instance.LoadAsset<GameObject>(bundleName, "good1_bottom");
        }

        if (oppEnvPrefab == null)
        {
            oppEnvPrefab = BundleManager.Instance.LoadAsset<GameObject>(bundleName, "good1_top");
        }

        // If either half is still missing, neither environment is created.
        if (playerEnvPrefab == null || oppEnvPrefab == null)
        {
            Logger.LogWarning("[InstantiateEnvironmentByName] cannot get environment prefab by {0}/{1}/{2}",
                bundleName, player.Playmat, opp.Playmat);
            return;
        }

        // The instances are not stored; they remain in the scene as top-level objects.
        var playerGo = Instantiate<GameObject>(playerEnvPrefab);
        var oppGo = Instantiate<GameObject>(oppEnvPrefab);
    }

    void InstantiateEnvironmentByName(string name)
    {
    }

    /// <summary>
    /// Polls until InitPlayer has assigned myPlayer's data, then fades envBlankOut from its current
    /// alpha to 0 over one second and destroys it.
    /// </summary>
    void CheckReplayMode()
    {
        if (myPlayer.Player == null)
        {
            // Invoke calls by method name, so renaming this method also requires changing the
            // string.
            Invoke("CheckReplayMode", 0.1f);
            return;
        }

        // Starting from the alpha of 1 set in Awake, the overlay fades linearly in one second
        // unless a different ease is configured elsewhere.
        DOTween.To((() => { return envBlankOut.alpha; })
            , (c => { envBlankOut.alpha = c; }), 0f, 1f)
            .OnComplete(() =>
            {
                Destroy(envBlankOut.gameObject);
            });
    }
}

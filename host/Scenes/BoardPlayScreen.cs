/*
 * Assembles the battleboard level in code, with no saved scene behind it: Build makes the board,
 * card table, players, network objects, tutorial, panels and input modes, and wires their fields
 * and button listeners. Components that other fields should point at are registered with the
 * BoardKit as shared. Each shared component must be registered before kit.FillAll runs, because
 * FillAll fills every empty reference with the first shared component of the field's type and only
 * otherwise creates a new child object. Objects built outside the shared trees, such as the
 * players, timers and prefabs, are filled by explicit Fill calls and listed for CompleteAll.
 * CloseAtStart runs last, so it switches off objects that filling has already finished.
 */
using System;
using System.Linq;
using com.belvaro.rtnetwork;
using EpicServerCore;
using EpicTutorial;
using qualenia.cardsystem;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using static Host.SceneKit;

namespace Host
{
    /// <summary>
    /// "PlayScreen", the battleboard level: the board with its game controllers, the card table
    /// (piles by name), the two players, the input modes with what a click does in each state, the
    /// panels and popups, and the online-game network objects.
    /// </summary>
    public static class BoardPlayScreen
    {
        /// <summary>
        /// Parallel to PileLabels: entry i of one array goes with entry i of the other, so both
        /// need the same length and order. Each name is prefixed with a side, giving 18 piles in
        /// all.
        /// </summary>
        private static readonly string[] Piles =
            { "Hand", "InPlay", "Combat", "SpellCast", "Discard", "Deck", "RevealDeck", "TokenStart", "TokenEnd" };

        /// <summary>
        /// An empty label means the pile gets no caption object; here that holds for TokenStart and
        /// TokenEnd. For example, i = 4 on the "Opp" side gives an object named "Opp.Discard" with
        /// the caption "Opponent: discard pile".
        /// </summary>
        private static readonly string[] PileLabels =
            { "hand", "in play", "in combat", "cast", "discard pile", "deck", "revealed", "", "" };

        /// <summary>
        /// Ties the scene name "PlayScreen" to Build, which creates every object of the level each
        /// time it runs.
        /// </summary>
        public static void Register()
        {
            SceneManager.RegisterScene("PlayScreen", Build);
        }

        /// <summary>
        /// The order of steps matters. The players must exist before PassButtons, because it writes
        /// the pass buttons into board.myPlayer. BuildPanels must run before BuildInputModes,
        /// because that method reads board.choiceEffectsPopup. Everything must be shared before
        /// FillAll, and CloseAtStart needs the fields that FillAll supplies.
        /// </summary>
        public static void Build()
        {
            // The kit keeps this build's shared components and its unset field lists; a new kit is
            // made on each build.
            var kit = new BoardKit();
            // Adds the event system, the tagged main camera and the shared Nav2Screen. Make never
            // creates a child for a Nav2Screen field, so every such field resolves to this one
            // through the shared lookup.
            var screen = kit.Screen("PlayScreen", Nav2ScreenType.Level);

            // The board, its game controllers and its console commands.
            var board = kit.Shared<Battleboard>("Battleboard");
            // Keeps cardPrefabMobile null through FillAll; only the desktop prefab is assigned
            // below. LeaveUnset replaces any earlier list for the same component, so all of a
            // component's unset fields must go in one call.
            kit.LeaveUnset(board, "cardPrefabMobile");
            // These controllers are added to the board but not registered as shared. Fill
            // therefore never points another field at them; netController is kept in a variable so
            // it can be handed to the network board by hand.
            board.gameObject.AddComponent<AiScriptedGameController>();
            board.gameObject.AddComponent<TutorialGameController>();
            var netController = board.gameObject.AddComponent<NetworkGameController>();
            board.gameObject.AddComponent<BattleboardConsole>();
            board.gameObject.AddComponent<EpicBugReporterBattleboard>();
            board.gameObject.AddComponent<EpicBugReporterProdLogsBattleboard>();
            // Developer accounts get the debug console here too; its lines go to the board's console commands.
            var console = Resources.NewPrefab("Console");
            console.AddComponent<qualenia.cardsystem.Console>();
            board.gameObject.AddComponent<ConsoleStarter>().consolePrefab = console;
            // A child CanvasGroup under the board, assigned directly so Fill leaves it alone.
            board.envBlankOut = Add<CanvasGroup>("BlankOut", board.transform);

            // Made with no parent and not shared, so FillAll never reaches it; its tree gets its
            // lists and events only from the CompleteAll call at the end of Build.
            var phase = Add<PhaseChangeText>("PhaseText");
            phase.staticInfoText = Text("Phase", phase.transform);
            phase.textAnimation = Resources.NewPrefab("PhaseAnnouncement");
            phase.textAnimation.AddComponent<TextMeshProUGUI>();
            phase.textAnimation.AddComponent<UITextAnimation>();
            // The event is created here before the listener is added, because a null event cannot
            // take a listener. Fill only touches null fields, so this instance and its listener
            // survive FillAll.
            board.onPhaseChange = new Battleboard.PhaseChangeEvent();
            board.onPhaseChange.AddPersistentListener(phase.OnPhaseChange);

            // The card table: a pile per side and place, named as the board looks them up.
            var table = kit.Shared<QualeniaCardSystem>("Table");
            // Shared so that any field of this type on other shared components resolves to this
            // controller, and also assigned directly on the table.
            kit.Shared(table.gameObject.AddComponent<com.belvaro.QualeniaAnimController>());
            table.animController = table.GetComponent<com.belvaro.QualeniaAnimController>();
            // Builds 2 × 9 = 18 piles. For example, side "Player" with i = 0 gives "Player.Hand"
            // with the caption "You: hand".
            foreach (var side in new[] { "Opp", "Player" })
            {
                for (var i = 0; i < Piles.Length; i++)
                {
                    var pile = Add<QualeniaBaseScroller>(side + "." + Piles[i], table.transform);
                    if (PileLabels[i].Length > 0)
                    {
                        pile.gameObject.AddComponent<TextMeshProUGUI>().text = (side == "Opp" ? "Opponent: " : "You: ") + PileLabels[i];
                    }
                }
            }
            // An extra pile for the opponent's hand, created inactive and not listed in Piles.
            var aiHand = Add<QualeniaBaseScroller>("Opp.HandDebug", table.transform);
            aiHand.gameObject.SetActive(false);
            Add<QualeniaBaseScroller>("FakeAvatarsScroller", table.transform).reparent = false;
            // The table is assigned directly; Fill would also have resolved it through the shared
            // list, but only later.
            board.cardSystem = table;

            var ui = kit.Shared<BattleboardUIController>("BattleboardUI");
            ui.Set("screen", screen);
            // Leaves the UI controller's camera button and property info popup null; this must be
            // a single call because a second LeaveUnset call on ui would replace the list.
            kit.LeaveUnset(ui, "cameraButton", "cardPropertyInfoPopup");
            var modes = kit.Shared<InputModesManager>("InputModes");
            board.inputModes = modes;
            kit.Shared<CardsStacker>("CardsStacker");
            // An empty array set here, so Fill and Complete skip the field.
            kit.Shared<CardsSystemManager>("CardsSystemManager").buttons = new Button[0];
            var camera = kit.Shared<epic.ui.CameraManager>("CameraManager");
            // One camera point, a child named "Default".
            camera.Set("_cameraPoints", new[] { Add<epic.ui.CameraManagerPoint>("Default", camera.transform) });
            var effects = kit.Shared<BattleboardEffects>("Effects");
            effects.damageAnim = Add<QualeniaSeqAnim>("damage", effects.transform);
            effects.healAnim = Add<QualeniaSeqAnim>("heal", effects.transform);
            Add<QualeniaSeqAnim>("emptySeqAnim", effects.transform);

            // The players (name, health, gold and silver, deck size) and the pass buttons.
            board.myPlayer = Player(kit, "MyPlayer");
            board.oppPlayer = Player(kit, "OppPlayer");
            var passButtons = PassButtons(kit, board, ui);
            // The timers are top-level objects that are not shared, so they are listed for
            // CompleteAll below.
            board.myTimer = Timer("MyTimer");
            board.oppTimer = Timer("OppTimer");
            board.cardPrefabDesktop = CardPrefab(kit);

            // The network side of online games (needed offline too).
            var net = kit.Shared<NetworkBattleBoard>("Network");
            net.board = board;
            net.underlyingGameController = netController;
            net.networkManager = kit.Shared(net.gameObject.AddComponent<RTNetworkManager>());
            kit.Shared(net.gameObject.AddComponent<EpicSender>()).wwwCall = Assets.Call("games/send");
            kit.Shared(net.gameObject.AddComponent<EpicReceiver>());
            net.Set("cheaterReport", Assets.Call("games/report"));
            kit.Shared(net.gameObject.AddComponent<BattleboardNotificationHandler>());
            kit.Shared(net.gameObject.AddComponent<RTNetworkStatusInformer>());

            var tutorial = kit.Shared<TutorialController>("Tutorial");
            tutorial.Set("screen", screen);
            tutorial.chapters = TutorialChapterSteps.LoadAll();
            // The step popups are not shared, so FillAll never reaches them; they are filled here
            // at depth 1. That depth creates a child for each empty component reference but fills
            // that child's own references only with shared components, lists, arrays and events.
            tutorial.tutorialStepPopupLayer1 = kit.Fill(TutorialPopup("TutorialStep", tutorial.transform), 1);
            tutorial.tutorialStepPopupLayer2 = kit.Fill(TutorialPopup("TutorialStep2", tutorial.transform), 1);
            // The pass buttons' holder is the only UI manager the tutorial gets here.
            tutorial.uiManagers = new[] { passButtons };

            // Must come before BuildInputModes, which reads board.choiceEffectsPopup and adds a
            // listener that opens it.
            BuildPanels(kit, ui, board);
            BuildInputModes(kit, modes, board, ui, tutorial);

            // Depth 4 by default. FillAll walks a copy of the shared list, so components created
            // while filling are never shared and are never handed to other fields.
            kit.FillAll();
            // Completes the root tree of each shared component together with the root trees of
            // objects built outside them: the phase text, players, timers and the prefabs.
            // Distinct keeps a root that is reached twice from being completed twice.
            kit.CompleteAll(phase.gameObject, board.myPlayer.gameObject, board.oppPlayer.gameObject, board.myTimer.gameObject, board.oppTimer.gameObject,
                board.cardPrefabDesktop, phase.textAnimation, ui.panels.cardActionsPanel.propertyManagerPrefab,
                board.choiceEffectsPopup.standartChoiceButtonPrefab, board.choiceEffectsPopup.horisontalChoiceHolderPrefab);
            // Runs after filling, because it reads ui.passButtonsManager, which is not assigned
            // anywhere in Build and is left to FillAll's shared lookup to the PassButtonsManager
            // registered in PassButtons.
            CloseAtStart(ui, board, tutorial);
        }

        /// <summary>
        /// A top-level player object that is not shared; it is completed by its own Fill calls and
        /// by CompleteAll.
        /// </summary>
        private static ViewPlayer Player(BoardKit kit, string name)
        {
            var player = Add<ViewPlayer>(name);
            player.gameObject.AddComponent<Renderer>();
            player.flexEventTrigger = player.gameObject.AddComponent<FlexEventTrigger>();
            player.playerName = Text("Name", player.transform);
            var status = Add<PlayerStatusManager>("Status", player.transform);
            // Each value gets a caption child and a text child through BoardKit.Value; for
            // example, "Health" gets "HealthCaption" with the text "health" and "HealthText".
            status.defenceCouter = BoardKit.Value("Health", status.transform, "health");
            status.goldCouter = BoardKit.Value("Gold", status.transform, "gold");
            status.silverCouter = BoardKit.Value("Silver", status.transform, "silver");
            // Runs after the three counters are set, so Fill keeps them and only fills the
            // status's other empty fields, to depth 2.
            kit.Fill(status, 2);
            player.playerStatus = status;
            player.deckCounter = BoardKit.Value("DeckCount", player.transform, "deck");
            player.defaultAssignment = Add<EPICInputAssignment>("NoInput", player.transform);
            // The four pass button fields are skipped. PassButtons later sets three of them on my
            // player; forcePassButton stays null for both players, and all four stay null for the
            // opponent.
            kit.Fill(player, 2, "forcePassButton", "passButton", "endturnButton", "combatPassButton");
            return player;
        }

        /// <summary>
        /// Pass; a long press (or right click) on it slides in the other passes. Their holder is
        /// the one a tutorial step's UI filter turns off.
        /// </summary>
        private static TutorialUIManager PassButtons(BoardKit kit, Battleboard board, BattleboardUIController ui)
        {
            // Needs board.myPlayer to be set already, since its pass button fields are written
            // here.
            var me = board.myPlayer;
            var holder = Add<TutorialUIManager>("PassButtons", ui.transform);
            var pass = PassButton("Pass", holder.transform, board.NextTurn, "Pass");
            me.passButton = pass;
            // The manager sits on the Pass button's own object; its hostButton is Pass itself,
            // which is not in its buttons list.
            var passes = pass.gameObject.AddComponent<PassButtonsManager>();
            passes.hostButton = pass.button;
            // The other passes live under this CanvasGroup; CloseAtStart sets its alpha to 0
            // rather than deactivating it.
            passes.passesButtonsCanvas = Add<CanvasGroup>("MorePasses", holder.transform);
            passes.passesButtonsCanvas.gameObject.AddComponent<RectTransform>();
            me.endturnButton = PassButton("EndTurn", passes.passesButtonsCanvas.transform, board.NextTurnForcePass, "End turn");
            me.combatPassButton = PassButton("PassCombat", passes.passesButtonsCanvas.transform, board.NextTurnCombatPass, "Pass combat");
            var auto = PassButton("AutoPass", passes.passesButtonsCanvas.transform, board.NextTurnAutoPass, "Auto pass");
            // The order of the slid-in buttons is end turn, combat pass, then auto pass.
            passes.buttons = new[] { me.endturnButton.button, me.combatPassButton.button, auto.button };
            // The long press takes 0.5 seconds, and the buttons move in over 0.2 seconds.
            passes.LongPressTiming = 0.5f;
            passes.buttonsMoveTime = 0.2f;
            // Registered last, but still before FillAll, which is all the shared lookup needs.
            kit.Shared(passes);
            return holder;
        }

        /// <summary>
        /// Builds a manager object named "&lt;name&gt;Manager" that holds a text button
        /// "&lt;name&gt;" with its label "&lt;name&gt;Label". For example, "Pass" gives
        /// "PassManager" &gt; "Pass" &gt; "PassLabel" with the text "Pass".
        /// </summary>
        private static PassButtonManager PassButton(string name, Transform parent, UnityAction onClick, string label)
        {
            var manager = Add<PassButtonManager>(name + "Manager", parent);
            manager.button = BoardKit.TextButton(name, manager.transform, onClick, label);
            return manager;
        }

        private static BattleboardTimerManager Timer(string name)
        {
            var timer = Add<BattleboardTimerManager>(name);
            timer.mainTimer = Text(name + "Time", timer.transform);
            // The frame Image sits on the timer's own object.
            timer.frameImage = timer.gameObject.AddComponent<Image>();
            return timer;
        }

        /// <summary>
        /// The card as the board instantiates it: its face, the stat values shown on it, the
        /// canvas that damage assignment draws on, and the effect prefabs it adds by name.
        /// </summary>
        private static GameObject CardPrefab(BoardKit kit)
        {
            // The stat values are built with hideOnStart set to true, so they start hidden; the
            // stack count has no caption.
            var prefab = Resources.NewPrefab("Card");
            var card = prefab.AddComponent<ViewCard>();
            prefab.AddComponent<ScrollerItem>();
            prefab.AddComponent<FlexEventTrigger>();
            card.cardStacking = prefab.AddComponent<ViewCardStacking>();
            card.cardObject = Obj("Face", prefab.transform, typeof(Renderer));
            card.goldCostVal = BoardKit.Value("GoldCost", prefab.transform, "gold", true);
            card.silverCostVal = BoardKit.Value("SilverCost", prefab.transform, "silver", true);
            card.offenceText = BoardKit.Value("Attack", prefab.transform, "atk", true);
            card.currentDefenseText = BoardKit.Value("Defense", prefab.transform, "def", true);
            card.currentDamageText = BoardKit.Value("Damage", prefab.transform, "dmg", true);
            card.quantityVal = BoardKit.Value("Quantity", prefab.transform, "qty", true);
            card.cardStacking.stackedVal = BoardKit.Value("Stacked", prefab.transform, null, true);
            card.aiEvalDebugValue = BoardKit.Value("AiEval", prefab.transform, "ai", true);
            // The info canvas is a child of the card.
            card.cardInfoCanvas = Add<Canvas>("Info", prefab.transform);
            card.countersManager = Add<CardCountersManager>("Counters", prefab.transform);
            // The counter prefab holds a caption child and a count text child bound to its
            // textValue.
            card.countersManager.counterPrefab = Resources.NewPrefab("Counter");
            var counter = card.countersManager.counterPrefab.AddComponent<CounterManager>();
            Text("CounterCaption", counter.transform, "counter");
            counter.textValue = Text("Count", counter.transform);

            var source = Resources.NewPrefab("SourceDamageAssignmentCardCanvas");
            var sourceManager = source.AddComponent<SourceDamageAssignmentManager>();
            sourceManager.currentOffenceValue = BoardKit.Value("DamageLeft", source.transform);
            var target = Resources.NewPrefab("TargetDamageAssignmentCardCanvas");
            var targetManager = target.AddComponent<TargetDamageAssignmentManager>();
            targetManager.canvasGroup = target.AddComponent<CanvasGroup>();
            targetManager.currentDamageValue = BoardKit.Value("DamageAssigned", target.transform);
            // The damage assignment canvases are kept in the order source, then target.
            card.prefabs = new[] { source, target };
            // The two managers are filled before the card, and the card is filled last at depth 2.
            // Its fields set above are not null, so Fill leaves them as they are and only creates
            // the rest.
            kit.Fill(sourceManager, 1);
            kit.Fill(targetManager, 1);
            kit.Fill(card, 2);
            return prefab;
        }

        private static TutorialStepPopup TutorialPopup(string name, Transform parent)
        {
            var popup = Add<TutorialStepPopup>(name, parent);
            popup.popupRectTransform = popup.gameObject.AddComponent<RectTransform>();
            popup.description = Text("Text", popup.transform);
            // No label is given, so TextButton uses the name and the button reads "Next".
            popup.button = BoardKit.TextButton("Next", popup.transform, popup.ButtonClick);
            popup.doneButtons = Obj("ChapterDone", popup.transform);
            popup.nextButton = BoardKit.TextButton("NextChapter", popup.doneButtons.transform, popup.NextButtonClick, "Next chapter").gameObject;
            BoardKit.TextButton("Leave", popup.doneButtons.transform, popup.BackButtonClick, "Leave");
            // The chapter-done buttons (next chapter and leave) start hidden inside the popup.
            popup.doneButtons.SetActive(false);
            return popup;
        }

        /// <summary>
        /// The panels and popups of the board's UI, each with its buttons wired as the scene wires
        /// them.
        /// </summary>
        private static void BuildPanels(BoardKit kit, BattleboardUIController ui, Battleboard board)
        {
            // A plain button on the UI object that calls ui.SettingsClick.
            Button("Menu", ui.transform, ui.SettingsClick, "Menu");
            // Shared and also assigned directly, so every PanelsManager field on other shared
            // components resolves to it.
            var panels = kit.Shared(ui.gameObject.AddComponent<BattleboardPanelsManager>());
            ui.panels = panels;

            // Clicking a card opens its actions: play, attack, block, its powers.
            var actions = kit.Popup<CardActionsPanel>("CardActions", ui.transform);
            actions.propertiesListHolder = Obj("Properties", actions.transform);
            actions.propertyManagerPrefab = Resources.NewPrefab("Property");
            var property = actions.propertyManagerPrefab.AddComponent<CardPropertyElementManager>();
            property.button = Add<Button>("Info", property.transform);
            property.text = Text("Name", property.button.transform);
            // The Info button's click calls the property's OnClick; the prefab is filled at depth
            // 1 only.
            property.button.onClick.AddPersistentListener(property.OnClick);
            kit.Fill(property, 1);
            actions.buttonsHolder = Obj("Buttons", actions.transform);
            // Each ActionButton call captures its own index, so each button passes a fixed value.
            // For example, "Action3Slot" holds the button "Action3", whose click calls
            // actions.OnClick(2).
            actions.buttons = Enumerable.Range(0, 4).Select(i => ActionButton(kit, "Action" + (i + 1), actions.buttonsHolder.transform, actions.OnClick, i)).ToArray();
            Button("CloseCard", actions.transform, actions.Close, "Close");
            panels.cardActionsPanel = actions;

            var powers = kit.Popup<CardPowersPanel>("CardPowers", ui.transform);
            // Three power slots, indexed 0 to 2, passed to powers.OnClick.
            powers.buttons = Enumerable.Range(0, 3).Select(i => ActionButton(kit, "Power" + (i + 1), powers.transform, powers.OnClick, i)).ToArray();
            Button("ClosePowers", powers.transform, powers.Close, "Close");
            panels.cardPowersPanel = powers;
            // The card view panel gets only its object and CanvasGroup here; its other fields are
            // left to FillAll.
            panels.cardViewPanel = kit.Popup<CardViewPanel>("CardView", ui.transform);

            var end = kit.Popup<GameEndPanel>("GameEnd", ui.transform);
            end.title = Text("Result", end.transform);
            Button("Continue", end.transform, ui.BackClick, "Continue");
            // Starts hidden; Continue goes through ui.BackClick.
            ui.nextGameButton = Button("NextGame", end.transform, ui.NextGameClick, "Next online game").gameObject;
            ui.nextGameButton.SetActive(false);
            panels.gameEndPanel = end;

            var menu = kit.Popup<SettingsPopup>("GameMenu", ui.transform);
            // Each menu button passes an action name to menu.DoAction; only Exit is kept in a
            // field.
            menu.exitButton = Button("Exit", menu.transform, () => menu.DoAction("exit"), "Leave the game");
            Button("Concede", menu.transform, () => menu.DoAction("concede"), "Concede");
            Button("GameLog", menu.transform, () => menu.DoAction("gamelog"), "Game log");
            Button("BugReport", menu.transform, menu.ShowBugReporter, "Report a bug");
            var reporter = Resources.NewPrefab("BugReporter").AddComponent<BugReporting.BugReporter>();
            // The bug report address is the server address with "bugreport" appended.
            reporter.url = WwwCallSettings.ServerUrl + "bugreport";
            menu.bugReporterPrefab = reporter.gameObject;
            Button("CloseMenu", menu.transform, menu.HideInstantly, "Back to the game");
            ui.settingsPopup = menu;

            var log = kit.Popup<GameLogPopup>("GameLogPopup", ui.transform);
            log.title = Text("LogTitle", log.transform, "Game log");
            log.listHolder = Obj("Lines", log.transform);
            // The line template starts inactive and serves as the list element prefab for the log.
            var line = Add<GameLogListElementManager>("Line", log.transform);
            line.title = Text("Text", line.transform);
            line.gameObject.SetActive(false);
            log.listElement = line.gameObject;
            Button("CloseLog", log.transform, log.HideInstantly, "Close");
            ui.gameLogPopup = log;

            var confirm = kit.Popup<ConfirmPopup>("Confirm", ui.transform);
            confirm.description = Text("Question", confirm.transform);
            confirm.buttonOk = Button("Yes", confirm.transform, () => confirm.DoAction("ok"), "Yes");
            confirm.buttonCancel = Button("No", confirm.transform, () => confirm.DoAction("cancel"), "No");
            ui.confirmPopup = confirm;

            // Made with Add rather than Popup, so it has no CanvasGroup and is not shared. Its
            // private fields are set by name.
            var info = Add<InfoPopupV2>("Info", ui.transform);
            info.Set("_title", Text("InfoTitle", info.transform));
            info.Set("_message", Text("Message", info.transform));
            info.Set("_button1", BoardKit.TextButton("Button1", info.transform, null));
            info.Set("_button2", BoardKit.TextButton("Button2", info.transform, null));
            ui.infoPopup = info;
            ui.WwwPopup = MenuKit.WwwPopup(ui.transform, info);

            // A pile opened as a list (the discard piles).
            var list = Add<BattleboardListCardsManager>("PileList", ui.transform);
            // The manager itself is not shared, but its popup is shared through Popup.
            list.gridScroller = Add<GridScroller>("ListedCards", list.transform);
            list.cardsListPopup = kit.Popup<CardsListPopup>("PileListPopup", list.transform);
            list.cardsListPopup.title = Text("PileTitle", list.cardsListPopup.transform);
            Button("ClosePile", list.cardsListPopup.transform, list.Close, "Close");
            ui.listCardsManager = list;

            // A choice between effects (several triggered at once).
            var choice = kit.Popup<ChoiceEffectsPopup>("Choices", ui.transform);
            choice.buttonsHolder = Obj("ChoiceButtons", choice.transform).transform;
            // The window RectTransform is on the popup's own object.
            choice.Set("window", choice.gameObject.AddComponent<RectTransform>());
            choice.horisontalChoiceHolderPrefab = Resources.NewPrefab("ChoiceRow");
            var choiceButton = Resources.NewPrefab("Choice");
            // The manager, its button and the button's text all sit on the prefab's root object.
            var choiceManager = choiceButton.AddComponent<ButtonWithCostsManager>();
            choiceManager.button = choiceButton.AddComponent<ButtonWithTextMesh>();
            choiceManager.button.textMesh = choiceButton.AddComponent<TextMeshProUGUI>();
            choiceManager.multyInfo = Text("Times", choiceButton.transform);
            kit.Fill(choiceManager, 1);
            choice.standartChoiceButtonPrefab = choiceButton;
            board.choiceEffectsPopup = choice;

            // A card's modes (choose one of).
            var modes = kit.Popup<EventCardPanel>("CardModes", ui.transform);
            // The three arrays are sized to the four mode groups built below.
            modes.selectButtons = new ButtonWithCostsManager[4];
            modes.descriptions = new TextMeshProUGUI[4];
            modes.groups = new LayoutElement[4];
            for (var i = 0; i < 4; i++)
            {
                modes.groups[i] = Add<LayoutElement>("Mode" + (i + 1), modes.transform);
                modes.descriptions[i] = Text("Text", modes.groups[i].transform);
                // onClick is null, so no listener is added; the index is passed but nothing uses
                // it in this case.
                modes.selectButtons[i] = ActionButton(kit, "Choose" + (i + 1), modes.groups[i].transform, null, i, "Choose");
            }
            modes.cancelButton = Button("CancelModes", modes.transform, modes.OnCancel, "Cancel");
            board.eventCardPanel = modes;
        }

        /// <summary>
        /// Creates "&lt;name&gt;Slot" with a button "&lt;name&gt;". When onClick is given, a click
        /// calls it with index; the slot is filled at depth 1.
        /// </summary>
        private static ButtonWithCostsManager ActionButton(BoardKit kit, string name, Transform parent, Action<int> onClick, int index, string label = "")
        {
            var manager = Add<ButtonWithCostsManager>(name + "Slot", parent);
            manager.button = BoardKit.TextButton(name, manager.transform, onClick == null ? null : () => onClick(index), label);
            kit.Fill(manager, 1);
            return manager;
        }

        /// <summary>
        /// Each input mode, with the assignments (by state name) that say what a click on a card or
        /// player does in it, and the popup that shows while it is active.
        /// </summary>
        private static void BuildInputModes(BoardKit kit, InputModesManager modes, Battleboard board, BattleboardUIController ui, TutorialController tutorial)
        {
            var cardActions = Add<CardActionsManager>("CardActionsManager", modes.transform);
            var declareActions = Add<CardActionsManager>("DeclareActionsManager", modes.transform);
            // The attack and block modes use this second manager, whose filter is set to
            // "declareOnly"; the other modes use the unfiltered one.
            declareActions.filter = "declareOnly";

            modes.nullInputMode = Mode<NullInputEpic>("NullInput", modes.transform);
            modes.nullInputOppMode = Mode<NullInputEpic>("NullInputOpp", modes.transform);
            modes.viewInputMode = Mode<QualeniaInputMode>("ViewInput", modes.transform);
            modes.winInputMode = Mode<WinInputMode>("WinInput", modes.transform);
            modes.choiceEffectInput = Mode<QualeniaInputMode>("ChoiceEffectInput", modes.transform);
            // Works only because Mode has already created OnActivated; activating this mode shows
            // the choice popup built in BuildPanels.
            modes.choiceEffectInput.OnActivated.AddPersistentListener(board.choiceEffectsPopup.ShowInstantly);
            // In these five modes a click in the default state goes through the zoom-checking
            // handler to cardActions.CardClick, and the NotViewable state gets no click at all.
            foreach (var view in new[] { modes.nullInputMode, modes.nullInputOppMode, modes.viewInputMode, modes.winInputMode, modes.choiceEffectInput })
            {
                Assign(view, "Default", cardActions.CardClick, true);
                Assign(view, "NotViewable", null, false);
            }

            var standard = Mode<QualeniaInputMode>("StandardInput", modes.transform);
            // The StandardInput component sits on the mode's own object and points back at it; the
            // other input components follow the same pattern.
            modes.standardInputMode = standard.gameObject.AddComponent<StandardInput>();
            modes.standardInputMode.inputMode = standard;
            Assign(standard, "Default", cardActions.CardClick, true);
            // Deck, TokenStart and TokenEnd are left out, so cards there fall back to the mode's
            // Default assignment. For example, "Hand" gives the state "Player.Hand.ActionCard".
            foreach (var pile in new[] { "Hand", "InPlay", "Combat", "SpellCast", "Discard", "RevealDeck" })
            {
                Assign(standard, "Player." + pile + ".ActionCard", cardActions.CardClick, true, "can act");
            }
            Assign(standard, "Player.InPlay.ActionCard.CanDrag", cardActions.CardClick, true, "can act");
            Assign(standard, "NotViewable", null, false);

            var attack = Mode<QualeniaInputMode>("DeclareAttackersInput", modes.transform);
            modes.declareAttakersInput = attack.gameObject.AddComponent<DeclareAttakersInput>();
            modes.declareAttakersInput.inputMode = attack;
            Assign(attack, "Default", declareActions.CardClick, true);
            Assign(attack, "Attack", declareActions.CardClick, true, "can attack");
            // A click on an attacking card goes straight to the board's move back to play, with no
            // zoom check.
            Assign(attack, "AttackCancel", board.DragAndDropInPlayFromCombat, false, "attacking");
            Assign(attack, "NotViewable", null, false);
            var attackPanel = Obj("AttackPanel", ui.transform);
            Button("ConfirmAttack", attackPanel.transform, board.ApplyAttack, "Attack");
            modes.declareAttakersInput.attackSeparatelyButton = Button("AttackSeparately", attackPanel.transform, board.ApplyAttackSeparately, "Attack separately").gameObject;
            Button("CancelAttack", attackPanel.transform, board.CancelAttack, "Cancel attack");

            var block = Mode<QualeniaInputMode>("DeclareBlockersInput", modes.transform);
            modes.declareBlockersInput = block.gameObject.AddComponent<DeclareBlockersInput>();
            modes.declareBlockersInput.inputMode = block;
            Assign(block, "Default", declareActions.CardClick, true);
            Assign(block, "Block", declareActions.CardClick, true, "can block");
            Assign(block, "BlockCancel", board.DragAndDropInPlayFromCombat, false, "blocking");
            Assign(block, "NotViewable", null, false);
            var blockPanel = Obj("BlockPanel", ui.transform);
            Button("ConfirmBlock", blockPanel.transform, board.ApplyBlock, "Block");
            Button("CancelBlock", blockPanel.transform, board.CancelBlock, "Cancel block");

            // One target popup is shared by the effect and discard selection modes; only the
            // isDiscard flag set in SelectMode differs between them.
            var targetPopup = TargetPopup(kit, "ChooseTargets", ui.transform);
            modes.selectTargetForEffectInput = SelectMode("SelectTargetInput", modes.transform, targetPopup, false);
            modes.selectTargetForDiscardInput = SelectMode("SelectDiscardInput", modes.transform, targetPopup, true);

            var damagePopup = kit.Popup<AssignDamagePhasePopup>("AssignDamage", ui.transform);
            damagePopup.title = Text("DamageTitle", damagePopup.transform);
            damagePopup.description = Text("DamageText", damagePopup.transform);
            damagePopup.buttonApply = Button("ApplyDamage", damagePopup.transform, () => damagePopup.DoAction("apply"), "Apply");
            damagePopup.buttonReset = Button("ResetDamage", damagePopup.transform, () => damagePopup.DoAction("reset"), "Reset");
            damagePopup.buttonCancel = Button("CancelDamage", damagePopup.transform, () => damagePopup.DoAction("cancel"), "Cancel");
            var cardDamage = kit.Popup<CardAssignDamagePopup>("CardDamage", ui.transform);
            cardDamage.damageValue = Text("Assigned", cardDamage.transform);
            cardDamage.buttonPlus = Button("MoreDamage", cardDamage.transform, () => cardDamage.DoAction("plus"), "+");
            cardDamage.buttonMinus = Button("LessDamage", cardDamage.transform, () => cardDamage.DoAction("minus"), "-");
            Button("DamageDone", cardDamage.transform, () => cardDamage.DoAction("done"), "Done");
            // Both damage modes share the same phase popup and card popup.
            modes.assignDamageInput = DamageMode<AssignDamageInput>("AssignDamageInput", modes.transform, damagePopup, cardDamage);
            modes.assignDamageEventInput = DamageMode<AssignDamageEventInput>("AssignDamageEventInput", modes.transform, damagePopup, cardDamage);

            var aiDebug = Mode<QualeniaInputMode>("AIDebugInput", modes.transform);
            modes.aiDebugInputMode = aiDebug.gameObject.AddComponent<AIDebugInput>();
            modes.aiDebugInputMode.inputMode = aiDebug;

            var tutorialMode = Mode<QualeniaInputMode>("TutorialInput", modes.transform);
            tutorial.tutorialInput = tutorialMode.gameObject.AddComponent<TutorialInput>();
            tutorial.tutorialInput.inputMode = tutorialMode;
            Assign(tutorialMode, "Default", tutorial.CardClick, true);
            Assign(tutorialMode, "NotViewable", null, false);
            // The tutorial is given the same mode objects that the manager holds, not copies.
            tutorial.standardInput = modes.standardInputMode;
            tutorial.selectTargetForEffectInput = modes.selectTargetForEffectInput;
            tutorial.declareAttakersInput = modes.declareAttakersInput;
            tutorial.declareBlockersInput = modes.declareBlockersInput;
            tutorial.assignDamageInput = modes.assignDamageInput;

            // The turn's phases: in each, the player holding the initiative takes standard input.
            foreach (GamePhaseEnum phase in Enum.GetValues(typeof(GamePhaseEnum)))
            {
                // One TurnPhaseManager per GamePhaseEnum value, named after the value; every one
                // of them uses the standard mode.
                Add<TurnPhaseManager>(phase.ToString(), board.transform).inputMode = standard;
            }

            // The popup of each mode shows while that mode is active, and only then.
            var popups = new[] { attackPanel, blockPanel, targetPopup.gameObject, damagePopup.gameObject, cardDamage.gameObject };
            ShowsOnly(attack, popups, attackPanel);
            ShowsOnly(block, popups, blockPanel);
            ShowsOnly(modes.selectTargetForEffectInput.inputMode, popups, targetPopup.gameObject);
            ShowsOnly(modes.selectTargetForDiscardInput.inputMode, popups, targetPopup.gameObject);
            // Take(3) holds only the attack panel, block panel and target popup. These listeners
            // hide those three and never touch the two damage popups.
            ShowsOnly(modes.assignDamageInput.inputMode, popups.Take(3).ToArray(), null);
            ShowsOnly(modes.assignDamageEventInput.inputMode, popups.Take(3).ToArray(), null);
            foreach (var other in new[] { modes.nullInputMode, modes.nullInputOppMode, modes.viewInputMode, modes.winInputMode, modes.choiceEffectInput, standard, aiDebug, tutorialMode })
            {
                ShowsOnly(other, popups, null);
            }
            // All five popups start inactive until a mode shows one.
            foreach (var popup in popups)
            {
                popup.SetActive(false);
            }

            // Pass is not offered while a mode waits for a target, a choice or damage, while a move
            // is on its way or the other player holds the initiative, nor in the AI's debug view;
            // that view's Done shows only with it.
            var waiting = new[] { modes.selectTargetForEffectInput.inputMode, modes.selectTargetForDiscardInput.inputMode, modes.assignDamageInput.inputMode, modes.assignDamageEventInput.inputMode, modes.choiceEffectInput, modes.nullInputMode, modes.nullInputOppMode, aiDebug };
            var aiDone = Button("AIDone", ui.transform, modes.aiDebugInputMode.DoneClick, "Done").gameObject;
            // The search includes inactive objects. Each iteration's lambda captures its own mode,
            // so the pass button shows in the attack, block, standard, view, win and tutorial
            // modes and hides in the waiting ones.
            foreach (var mode in modes.GetComponentsInChildren<QualeniaInputMode>(true))
            {
                mode.OnActivated.AddPersistentListener(() => board.myPlayer.passButton.gameObject.SetActive(!waiting.Contains(mode)));
                mode.OnActivated.AddPersistentListener(() => aiDone.SetActive(mode == aiDebug));
            }
            // The AI's Done button starts hidden until the AI debug mode activates.
            aiDone.SetActive(false);
        }

        /// <summary>
        /// Starts with an empty assignments array, a new OnActivated and a new activer. Assign can
        /// then append to the array, and listeners can be added at once.
        /// </summary>
        private static T Mode<T>(string name, Transform parent) where T : QualeniaInputMode
        {
            var mode = Add<T>(name, parent);
            mode.assignments = new QualeniaInputAssignment[0];
            mode.OnActivated = new UnityEvent();
            mode.activer = new QualeniaInputMode.ModeActiver();
            return mode;
        }

        /// <summary>
        /// The assignment named after a state: a click on an object in that state calls onClick
        /// with the object (through the board's zoom check when zoom is true); glow is the
        /// highlight an object in that state shows.
        /// </summary>
        private static void Assign(QualeniaInputMode mode, string state, UnityAction<GameObject> onClick, bool zoom, string glow = null)
        {
            // The assignment object is a child of the mode, named after the state.
            var assignment = Add<EPICInputAssignment>(state, mode.transform);
            if (onClick != null)
            {
                // With zoom set, the click goes through EpicClickHandler; otherwise it goes
                // through a plain ClickHandler.
                var click = zoom ? assignment.gameObject.AddComponent<EpicClickHandler>() : assignment.gameObject.AddComponent<ClickHandler>();
                click.LeftClick.AddPersistentListener(onClick);
            }
            if (glow != null)
            {
                // The same glow object serves both cards and avatars.
                assignment.glowEffect = Glow(glow);
                assignment.glowEffectAvatar = assignment.glowEffect;
            }
            // Default becomes the mode's fallback and is not put in the array. The other states
            // are appended in call order; SelectMode, for example, leaves [Selectable, Selected,
            // NotViewable].
            if (state == "Default")
            {
                mode.defaultAssignment = assignment;
            }
            else
            {
                mode.assignments = mode.assignments.Concat(new QualeniaInputAssignment[] { assignment }).ToArray();
            }
        }

        /// <summary>
        /// A highlight shown on a card or player: its text says what the highlight means.
        /// </summary>
        private static GameObject Glow(string meaning)
        {
            // Each call makes a new glow prefab, so no two states share one.
            var glow = Resources.NewPrefab("Glow");
            glow.AddComponent<TextMeshProUGUI>().text = meaning;
            return glow;
        }

        /// <summary>
        /// The hide listeners are added before the show listener, so they run first. A null shown
        /// adds only the hide listeners.
        /// </summary>
        private static void ShowsOnly(QualeniaInputMode mode, GameObject[] popups, GameObject shown)
        {
            foreach (var popup in popups.Where(p => p != shown))
            {
                mode.OnActivated.AddPersistentListener(() => popup.SetActive(false));
            }
            if (shown != null)
            {
                mode.OnActivated.AddPersistentListener(() => shown.SetActive(true));
            }
        }

        private static TargetedEffectPopup TargetPopup(BoardKit kit, string name, Transform parent)
        {
            var popup = kit.Popup<TargetedEffectPopup>(name, parent);
            // The popup's RectTransform is on its own object.
            popup.popupRect = popup.gameObject.AddComponent<RectTransform>();
            popup.title = Text("Effect", popup.transform);
            popup.description = Text("EffectText", popup.transform);
            popup.status = Text("Selected", popup.transform);
            popup.buttonDone = Add<Button>("Done", popup.transform);
            popup.buttonDone.onClick.AddPersistentListener(() => popup.DoAction("done"));
            // The button labels are legacy UI Text components; only the cancel label gets its text
            // here.
            popup.buttonDoneText = Add<Text>("DoneLabel", popup.buttonDone.transform);
            popup.buttonCancel = Add<Button>("CancelTargets", popup.transform);
            popup.buttonCancel.onClick.AddPersistentListener(() => popup.DoAction("cancel"));
            popup.buttonCancelText = Add<Text>("CancelLabel", popup.buttonCancel.transform);
            popup.buttonCancelText.text = "Cancel";
            popup.descriptionLayout = popup.gameObject.AddComponent<LayoutElement>();
            popup.anchorsReparenter = popup.gameObject.AddComponent<ConditionalPopupReparenter>();
            // Not shared, so FillAll never reaches it; it is filled here at depth 1.
            kit.Fill(popup, 1);
            return popup;
        }

        private static SelectTargetForEffectInput SelectMode(string name, Transform parent, TargetedEffectPopup popup, bool discard)
        {
            var mode = Mode<QualeniaInputMode>(name, parent);
            var select = mode.gameObject.AddComponent<SelectTargetForEffectInput>();
            select.inputMode = mode;
            select.targetedEffectPopup = popup;
            select.isDiscard = discard;
            // Default and NotViewable take no clicks; only Selectable and Selected call
            // SelectCard.
            Assign(mode, "Default", null, false);
            Assign(mode, "Selectable", select.SelectCard, false, "can target");
            Assign(mode, "Selected", select.SelectCard, false, "targeted");
            Assign(mode, "NotViewable", null, false);
            return select;
        }

        /// <summary>
        /// T must derive from AssignDamageInput, so both damage mode types share these fields.
        /// </summary>
        private static T DamageMode<T>(string name, Transform parent, AssignDamagePhasePopup popup, CardAssignDamagePopup cardPopup) where T : AssignDamageInput
        {
            var mode = Mode<QualeniaInputMode>(name, parent);
            var input = mode.gameObject.AddComponent<T>();
            input.inputMode = mode;
            input.assignDamagePhasePopup = popup;
            input.cardAssignDamagePopup = cardPopup;
            input.dragAssignDamage = Add<DragHandler>("Drag", mode.transform);
            // Dropping a drag on this handler calls the input's DragAndDropAssignDamage.
            input.dragAssignDamage.Dropped.AddPersistentListener(input.DragAndDropAssignDamage);
            Assign(mode, "Default", null, false);
            // Source and SelectedSource go to SourceClick; the three target states go to
            // TargetClick.
            Assign(mode, "Source", input.SourceClick, false, "deals damage");
            Assign(mode, "SelectedSource", input.SourceClick, false, "assigning its damage");
            Assign(mode, "Target", input.TargetClick, false, "can take damage");
            Assign(mode, "TargetHasDamage", input.TargetClick, false, "takes damage");
            Assign(mode, "SelectedTarget", input.TargetClick, false, "chosen to take damage");
            Assign(mode, "NotViewable", null, false);
            return input;
        }

        /// <summary>
        /// Panels and popups are closed when the level opens.
        /// </summary>
        private static void CloseAtStart(BattleboardUIController ui, Battleboard board, TutorialController tutorial)
        {
            // Runs after FillAll and CompleteAll, so every panel listed here exists. Deactivating
            // one does not remove its listeners or references.
            foreach (var panel in new Component[] { ui.panels.cardActionsPanel, ui.panels.cardPowersPanel, ui.panels.cardViewPanel,
                ui.panels.gameEndPanel, ui.settingsPopup, ui.gameLogPopup, ui.confirmPopup, ui.infoPopup, ui.listCardsManager, ui.listCardsManager.cardsListPopup,
                board.choiceEffectsPopup, board.eventCardPanel, tutorial.tutorialStepPopupLayer1, tutorial.tutorialStepPopupLayer2 })
            {
                panel.gameObject.SetActive(false);
            }
            // The more-passes canvas stays active but is made invisible; its passesButtonsCanvas
            // was set in PassButtons.
            ui.passButtonsManager.passesButtonsCanvas.alpha = 0f;
            board.myTimer.gameObject.SetActive(false);
            board.oppTimer.gameObject.SetActive(false);
        }
    }
}

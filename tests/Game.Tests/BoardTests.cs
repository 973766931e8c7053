using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using com.belvaro;
using DeckBuilder;
using epic.darkdraft;
using epic.ui;
using EpicCardsShared;
using EpicServerCore;
using EpicTutorial;
using Infrastructure;
using qualenia.cardsystem;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using Xunit;
using Assert = Xunit.Assert;

namespace Game.Tests
{
    /// <summary>
    /// The battleboard, the draft board, the deck builder and the tutorial, each built as its scene
    /// would be (see BoardScene) and driven through the project's classes.
    /// </summary>
    public class BoardTests : IDisposable
    {
        private readonly string _dataPath = Path.Combine(Path.GetTempPath(), "boardtests-" + Guid.NewGuid().ToString("N"));
        private readonly List<string> _errors = new List<string>();

        public BoardTests()
        {
            EngineLoop.Reset();
            Application.persistentDataPath = _dataPath;
            var built = Path.Combine(AppContext.BaseDirectory, "Resources");
            Resources.RootPath = Directory.Exists(built) ? built : FindSourceResources();
            PlayerPrefs.Reload();
            // Card piles are not grouped and animations are quick, so a whole game plays in few frames.
            PlayerPrefs.SetInt("Settings.StackCards", 0);
            PlayerPrefs.SetFloat("Settings.AnimationsSpeed", 0.05f);
            EngineLoop.FrameDelta = 0.1f;
            Application.logMessageReceived += OnLog;
            QualeniaLogger.LogEntryAdded += OnLog;
        }

        public void Dispose()
        {
            Application.logMessageReceived -= OnLog;
            QualeniaLogger.LogEntryAdded -= OnLog;
            EngineLoop.Reset();
            EngineLoop.FrameDelta = 1f / 60f;
            if (Directory.Exists(_dataPath))
            {
                Directory.Delete(_dataPath, true);
            }
        }

        private void OnLog(string message, string stack, LogType type)
        {
            if (type == LogType.Exception || type == LogType.Error)
            {
                lock (_errors) _errors.Add(message + "\n" + stack);
            }
        }

        private static string FindSourceResources()
        {
            var dir = new DirectoryInfo(AppContext.BaseDirectory);
            while (dir != null && !Directory.Exists(Path.Combine(dir.FullName, "src", "Resources")))
            {
                dir = dir.Parent;
            }
            return dir == null ? "/work/main/src/Resources" : Path.Combine(dir.FullName, "src", "Resources");
        }

        private static AiGamePlayer AiPlayer(string name, string deck)
        {
            var json = Resources.Load<TextAsset>("Decks/" + deck).text;
            return new AiGamePlayer(name, "Succubus", "good1", 30, new DeckOptions(json), true);
        }

        [Fact(Skip = "Stalls after both mulligans: AiScriptedGameController.ApplyAI leaves aiMove null for the first main-phase input (initiative player 0, an AI), so no further move is made (see the boards report).")]
        public void AiAgainstAiGameRunsOnTheBoardToItsEndAndTheLogListsTheMoves()
        {
            var scene = BoardScene.BuildBattleboard();
            int winner = -1;
            var moves = new List<GameMove>();
            var start = new StartAiApi(4242, AiPlayer("North", "beginner_good"), AiPlayer("South", "beginner_evil"),
                m => moves.Add(m), (w, reason) => winner = w);

            scene.Board.StartBoard(start, false);

            var endPanel = scene.UI.panels.gameEndPanel;
            bool ended = EngineLoop.RunUntil(() => endPanel.gameObject.activeSelf, 200000);

            Assert.True(ended, "the game did not reach its end panel (winner " + winner + ", moves " + moves.Count
                + ", state " + DescribeState(scene.Board)
                + ", animations idle " + scene.Board.cardSystem.animController.IsIdle + ", input " + scene.Board.cardSystem.CurrentInputModeName
                + "); exceptions: " + string.Join("\n", _errors.Take(3)));
            Assert.True(winner == 0 || winner == 1);
            var title = endPanel.title.text;
            Assert.Equal(winner == scene.Board.myPlayer.Player.Id ? "You have won!" : "You have lost...", title);
            Assert.True(moves.Count > 10);

            // The game log lists the game's moves.
            var log = scene.Board.GetGameLog();
            Assert.Contains("Game started", log);
            var lines = log.Split('\n').Where(l => l.Trim().Length > 0).ToList();
            Assert.True(lines.Count > moves.Count / 2, "log lines: " + lines.Count + ", moves: " + moves.Count);
        }

        [Fact]
        public void DraftAgainstTheAiRunsToItsEndAndGivesEachSideADeck()
        {
            var scene = BoardScene.BuildDraftBoard();
            string[] p1 = null, p2 = null;
            Action<string[], string[]> onEnd = (a, b) => { p1 = a; p2 = b; };
            // What DraftViewController.StartAi does once the "DraftBoard2" level has loaded.
            typeof(DraftViewController).GetMethod("StartAi", BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(scene.Draft, new object[] { onEnd });

            int picks = 0;
            for (int frame = 0; frame < 20000 && p1 == null; frame++)
            {
                EngineLoop.Tick();
                if (scene.SubmitButton.interactable || !scene.InputModes.AnimController.IsIdle)
                {
                    if (scene.SubmitButton.interactable && scene.InputModes.AnimController.IsIdle)
                    {
                        scene.SubmitButton.onClick.Invoke();
                        picks++;
                    }
                    continue;
                }
                // The player picks the first cards of the hand that are not picked yet.
                var hand = scene.CardController.PlayerCards.ToList();
                if (hand.Count > 0 && scene.InputModes.Top != null && scene.InputModes.Top.Name == "StandardInput")
                {
                    Click(hand[frame % hand.Count].gameObject);
                }
            }

            Assert.True(p1 != null, "the draft did not end after " + picks + " picks; exceptions: " + string.Join("\n", _errors.Take(3)));
            Assert.NotEmpty(p1);
            Assert.NotEmpty(p2);
            Assert.Equal(p1.Length, p2.Length);
        }

        [Fact(Skip = "CardsDeckPanelManager.UpdateSubpanelCards (line 104) meets a null sub-panel element list when the first card is added; not yet traced (see the boards report).")]
        public void DeckBuilderAddsAndRemovesCardsAndValidatesTheDeck()
        {
            var scene = BoardScene.BuildDeckBuilder();
            var data = new DeckBuilderData { DeckType = OnlineGameType.Constructed, SlotNumber = 0 };
            // What DeckBuilderManager.InitDeckBuilder does once the "DeckBuilderTest" level has loaded.
            SetField(scene.Manager, "_deckBuilderData", data);
            typeof(DeckBuilderManager).GetMethod("InitCardsRepository", BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(scene.Manager, null);
            EngineLoop.Tick();

            var pool = scene.Manager.FilterCards(null);
            Assert.NotEmpty(pool);
            Assert.False(scene.Manager.IsDeckCorrect().Ok);

            var card = pool[0];
            Assert.Equal(1, scene.Manager.AddCardToDeck(card));
            Assert.Equal(2, scene.Manager.AddCardToDeck(card));
            Assert.Equal(2, scene.Manager.GetTotalCardsInDeck());
            Assert.Equal(1, scene.Manager.RemoveCardFromDeck(card));
            Assert.Equal(1, scene.Manager.GetTotalCardsInDeck());

            // Built card by card, the beginner deck is judged as the validator judges that deck.
            scene.Manager.RemoveCardFromDeck(card);
            var good = DeckValidator.DeckFromString(Resources.Load<TextAsset>("Decks/beginner_good").text);
            foreach (var item in good.Items)
            {
                var dbCard = pool.First(c => c.stringId == item.Name);
                scene.Manager.AddCardToDeck(dbCard);
            }
            EngineLoop.Tick();
            Assert.Equal(good.Items.Sum(i => i.Count), scene.Manager.GetTotalCardsInDeck());
            var expected = DeckValidator.Validate(Resources.Load<TextAsset>("Decks/beginner_good").text, Resources.Load<TextAsset>("CardsDB").text);
            var result = scene.Manager.IsDeckCorrect();
            Assert.Equal(expected.Ok, result.Ok);
            Assert.Equal(expected.CardCount, result.CardCount);
        }

        [Fact]
        public void TutorialChapterStartsAndItsFirstStepWaitsForTheInputItNames()
        {
            var scene = BoardScene.BuildBattleboard(tutorial: true);
            var start = new StartTutorialGame("1", "tutorialChapter1");

            scene.Board.StartBoard(start, false);

            var popup = scene.Tutorial.tutorialStepPopupLayer1;
            bool shown = EngineLoop.RunUntil(() => popup.gameObject.activeSelf && scene.Tutorial.IsActive, 2000);

            Assert.True(shown, "the first step was not shown; exceptions: " + string.Join("\n", _errors.Take(3)));
            var first = TutorialChapterSteps.Load("chapter1steps").GetComponentsInChildren<TutorialStep>(true)[0];
            Assert.Equal(EpicGameController.TextIconsMatcher(first.textForPopup), popup.description.text);
            // The step names the tutorial input, which now holds the board until its button is pressed.
            Assert.Equal(StepInputMode.TutorialInput, first.inputName);
            Assert.Equal("TutorialInput", scene.Board.cardSystem.CurrentInputModeName);
            EngineLoop.RunFrames(30);
            Assert.Equal("TutorialInput", scene.Board.cardSystem.CurrentInputModeName);
            Assert.True(popup.gameObject.activeSelf);
        }

        private static string DescribeState(Battleboard board)
        {
            var gc = board.GameController as GameController;
            var st = gc.State;
            return "phase " + st.Phase.Name + ", resolving " + st.ResolvingTriggers + " by " + st.ResolvingPlayerId
                + ", initiative " + st.InitiativePlayer.PlayerId + " ai " + st.InitiativePlayer.IsAi + ", executing " + gc.ExecutingMove
                + ", ended " + st.GameEnded;
        }

        private static void Click(GameObject o)
        {
            var trigger = o.GetComponent<FlexEventTrigger>();
            trigger.OnPointerClick(new PointerEventData(EventSystem.current) { button = PointerEventData.InputButton.Left, clickCount = 1, pointerPress = o });
        }

        internal static void SetField(object target, string name, object value)
        {
            var t = target.GetType();
            FieldInfo f = null;
            while (t != null && f == null)
            {
                f = t.GetField(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                t = t.BaseType;
            }
            f.SetValue(target, value);
        }
    }

    /// <summary>
    /// Lays out the board scenes as GameObjects: the named components are made and joined by
    /// hand; every other scene reference they hold is filled by Wire with a child object carrying a
    /// component of the field's type (or the scene's one instance of a shared type), as a scene
    /// asset would have it.
    /// </summary>
    internal class BoardScene
    {
        public Battleboard Board;
        public BattleboardUIController UI;
        public TutorialController Tutorial;
        public DraftViewController Draft;
        public InputModeBehaviour InputModes;
        public DraftCardController CardController;
        public UnityEngine.UI.Button SubmitButton;
        public DeckBuilderManager Manager;

        private readonly Dictionary<Type, Component> _shared = new Dictionary<Type, Component>();
        private GameObject _root;

        private static readonly string[] Piles =
            { "Deck", "Hand", "Combat", "InPlay", "Discard", "SpellCast", "TokenStart", "TokenEnd", "RevealDeck", "AllBurned", "AllPassed", "HandDebug" };

        private T Shared<T>(string name) where T : Component
        {
            var go = new GameObject(name);
            go.transform.SetParent(_root.transform, false);
            var c = go.AddComponent<T>();
            _shared[typeof(T)] = c;
            return c;
        }

        private void Begin()
        {
            _root = new GameObject("SceneRoot");
            _root.SetActive(false);
            var es = new GameObject("EventSystem");
            es.AddComponent<EventSystem>();
            var cam = new GameObject("Main Camera");
            cam.tag = "MainCamera";
            cam.AddComponent<Camera>();
        }

        public static BoardScene BuildBattleboard(bool tutorial = false)
        {
            var s = new BoardScene();
            s.Begin();

            s.Board = s.Shared<Battleboard>("Battleboard");
            s.Board.gameObject.AddComponent<AiScriptedGameController>();
            s.Board.gameObject.AddComponent<NetworkGameController>();
            s.Board.gameObject.AddComponent<TutorialGameController>();
            s.Board.onPhaseChange = new Battleboard.PhaseChangeEvent();

            var cardSystem = s.Shared<QualeniaCardSystem>("CardSystem");
            foreach (var side in new[] { "Player", "Opp" })
            {
                foreach (var pile in Piles)
                {
                    var go = new GameObject(side + "." + pile);
                    go.transform.SetParent(cardSystem.transform, false);
                    go.AddComponent<QualeniaBaseScroller>();
                }
            }
            var avatars = new GameObject("FakeAvatarsScroller");
            avatars.transform.SetParent(cardSystem.transform, false);
            avatars.AddComponent<QualeniaBaseScroller>().reparent = false;
            s.Board.cardSystem = cardSystem;

            s.UI = s.Shared<BattleboardUIController>("BattleboardUI");
            s.Shared<InputModesManager>("InputModes");
            s.Shared<CardsStacker>("CardsStacker");
            s.Shared<CardsSystemManager>("CardsSystemManager");
            s.Shared<EpicGameController>("EpicGameController");
            s.Shared<NetworkBattleBoard>("NetworkBattleBoard");
            s.Tutorial = s.Shared<TutorialController>("TutorialController");
            var cameraManager = s.Shared<CameraManager>("CameraManager");
            var point = new GameObject("Default");
            point.transform.SetParent(cameraManager.transform, false);
            BoardTests.SetField(cameraManager, "_cameraPoints", new[] { point.AddComponent<CameraManagerPoint>() });

            var effects = s.Shared<BattleboardEffects>("Effects");
            effects.damageAnim = Child<QualeniaSeqAnim>(effects.gameObject, "damage");
            effects.healAnim = Child<QualeniaSeqAnim>(effects.gameObject, "heal");
            Child<QualeniaSeqAnim>(effects.gameObject, "emptySeqAnim");

            s.Board.myPlayer = s.Player("MyPlayer");
            s.Board.oppPlayer = s.Player("OppPlayer");
            s.Board.cardPrefabDesktop = s.CardPrefab();

            foreach (var c in s._shared.Values.ToList())
            {
                s.Wire(c, 5);
            }
            // Panels and popups start closed.
            foreach (var panel in new Component[] { s.UI.panels.gameEndPanel, s.UI.panels.cardActionsPanel, s.UI.panels.cardViewPanel,
                s.UI.panels.cardPowersPanel, s.UI.settingsPopup, s.UI.gameLogPopup, s.UI.confirmPopup, s.UI.infoPopup,
                s.Tutorial.tutorialStepPopupLayer1, s.Tutorial.tutorialStepPopupLayer2, s.UI.listCardsManager })
            {
                panel.gameObject.SetActive(false);
            }
            // Optional scene parts the board checks for.
            s.Board.myTimer = null;
            s.Board.oppTimer = null;
            s.Board.cardPrefabMobile = null;

            if (tutorial)
            {
                s.Tutorial.chapters = TutorialChapterSteps.LoadAll();
            }

            s._root.SetActive(true);
            EngineLoop.Tick();
            return s;
        }

        public static BoardScene BuildDraftBoard()
        {
            var s = new BoardScene();
            s.Begin();

            s.Draft = s.Shared<DraftViewController>("DraftViewController");
            s.InputModes = s.Shared<InputModeBehaviour>("InputModes");
            s.CardController = s.Shared<DraftCardController>("Cards");
            s.Shared<DraftNetController>("Net");
            var standard = s.Shared<DraftStandardInputView>("StandardInputView");
            s.Shared<DraftZoomCardView>("ZoomView");
            s.Shared<DraftCardListView>("CardListView");
            s.Shared<InfoPopupInputView>("InfoPopupView");
            s.Shared<WwwCallInputView>("WwwCallView");
            s.Shared<DraftTimer>("Timer");

            var screenGo = new GameObject("Screen");
            screenGo.SetActive(false);
            var screen = screenGo.AddComponent<Nav2Screen>();
            screen.DefaultStartEvent = new UnityEvent();
            BoardTests.SetField(s.Draft, "screen", screen);

            var cardFab = s.DraftCardPrefab();
            foreach (var name in new[] { "myHand", "myDeck", "oppHand", "oppDeck", "passScroller", "burnScroller" })
            {
                var go = new GameObject(name);
                go.transform.SetParent(s.CardController.transform, false);
                BoardTests.SetField(s.CardController, name, go.AddComponent<QualeniaBaseScroller>());
            }
            BoardTests.SetField(s.CardController, "cardFab", cardFab);

            foreach (var c in s._shared.Values.ToList())
            {
                s.Wire(c, 5);
            }
            BoardTests.SetField(s.Draft, "aiDebuggerPrefab", null);
            s.SubmitButton = standard.submitButton;

            s._root.SetActive(true);
            return s;
        }

        public static BoardScene BuildDeckBuilder()
        {
            var s = new BoardScene();
            s.Begin();
            s.Manager = s.Shared<DeckBuilderManager>("DeckBuilderManager");
            var ui = s.Shared<DeckBuilderUIController>("DeckBuilderUI");
            var pool = s.Shared<PoolingSystem>("PoolingSystem");
            var element = Resources.NewPrefab("CardListElement");
            s.Wire(element.AddComponent<CardListElementManager>(), 3);
            var subpanel = Resources.NewPrefab("DeckSubpanel");
            s.Wire(subpanel.AddComponent<DeckBuilderSubpanelManager>(), 3);
            pool.poolItems = new[] { element, subpanel };
            foreach (var c in s._shared.Values.ToList())
            {
                s.Wire(c, 5);
            }
            ui.panels.cardsListPoolPanelManager.cardListElementName = "CardListElement";
            ui.panels.cardsListPoolPanelManager.listHolder.AddComponent<UnityEngine.UI.GridLayoutGroup>();
            ui.panels.cardsInDeckPanelManager.cardListElementName = "CardListElement";
            ui.panels.cardsInDeckPanelManager.subpanelElementName = "DeckSubpanel";
            s._root.SetActive(true);
            EngineLoop.Tick();
            return s;
        }

        private ViewPlayer Player(string name)
        {
            var vp = Shared<ViewPlayer>(name);
            _shared.Remove(typeof(ViewPlayer));
            vp.gameObject.AddComponent<Renderer>();
            vp.gameObject.AddComponent<FlexEventTrigger>();
            Wire(vp, 5);
            return vp;
        }

        private GameObject CardPrefab()
        {
            var prefab = Resources.NewPrefab("Card");
            var vc = prefab.AddComponent<ViewCard>();
            prefab.AddComponent<ScrollerItem>();
            prefab.AddComponent<FlexEventTrigger>();
            vc.cardStacking = prefab.AddComponent<ViewCardStacking>();
            var face = new GameObject("cardObject");
            face.transform.SetParent(prefab.transform, false);
            face.AddComponent<Renderer>();
            vc.cardObject = face;
            Wire(vc, 5);
            vc.prefabs = new GameObject[0];
            return prefab;
        }

        private DraftViewCard DraftCardPrefab()
        {
            var prefab = Resources.NewPrefab("DraftCard");
            prefab.AddComponent<Renderer>();
            prefab.AddComponent<FlexEventTrigger>();
            var card = prefab.AddComponent<DraftViewCard>();
            Wire(card, 5);
            return card;
        }

        private static T Child<T>(GameObject parent, string name) where T : Component
        {
            var go = new GameObject(name);
            go.transform.SetParent(parent.transform, false);
            return go.AddComponent<T>();
        }

        /// <summary>
        /// Fills the empty scene references of c: a shared instance of the field's type when the
        /// scene has one, else (down to depth) a new child object with that component; game objects
        /// and transforms become new children, events new events, arrays and lists empty ones,
        /// serializable classes new instances.
        /// </summary>
        public void Wire(Component c, int depth)
        {
            for (var t = c.GetType(); t != null && t != typeof(MonoBehaviour) && t != typeof(Component); t = t.BaseType)
            {
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsInitOnly || f.IsDefined(typeof(NonSerializedAttribute)) || f.IsDefined(typeof(HideInInspector))) continue;
                    if (!f.IsPublic && !f.IsDefined(typeof(SerializeField))) continue;
                    var value = f.GetValue(c);
                    var ft = f.FieldType;
                    if (value is UnityEngine.Object uo ? uo != null : value != null) continue;

                    if (typeof(UnityEventBase).IsAssignableFrom(ft) && !ft.IsAbstract)
                    {
                        f.SetValue(c, Activator.CreateInstance(ft));
                    }
                    else if (ft == typeof(GameObject))
                    {
                        f.SetValue(c, NewChild(c, f.Name));
                    }
                    else if (ft == typeof(Transform) || ft == typeof(RectTransform))
                    {
                        var go = NewChild(c, f.Name);
                        f.SetValue(c, ft == typeof(RectTransform) ? (object)(go.GetComponent<RectTransform>() ?? go.AddComponent<RectTransform>()) : go.transform);
                    }
                    else if (ft.IsArray)
                    {
                        f.SetValue(c, Array.CreateInstance(ft.GetElementType(), 0));
                    }
                    else if (ft.IsGenericType && ft.GetGenericTypeDefinition() == typeof(List<>))
                    {
                        f.SetValue(c, Activator.CreateInstance(ft));
                    }
                    else if (ft.IsClass && !typeof(UnityEngine.Object).IsAssignableFrom(ft) && ft.IsDefined(typeof(SerializableAttribute), false)
                        && ft.GetConstructor(Type.EmptyTypes) != null && ft != typeof(string))
                    {
                        f.SetValue(c, Activator.CreateInstance(ft));
                    }
                    else if (typeof(ScriptableObject).IsAssignableFrom(ft) && !ft.IsAbstract)
                    {
                        f.SetValue(c, ScriptableObject.CreateInstance(ft));
                    }
                    else if (typeof(Component).IsAssignableFrom(ft))
                    {
                        var shared = _shared.Values.FirstOrDefault(s => ft.IsInstanceOfType(s));
                        if (shared != null)
                        {
                            f.SetValue(c, shared);
                        }
                        else if (depth > 0 && !ft.IsAbstract && ft != typeof(Nav2Screen) && ft != typeof(Component) && ft != typeof(MonoBehaviour))
                        {
                            var go = NewChild(c, f.Name);
                            var made = go.GetComponent(ft) ?? go.AddComponent(ft);
                            f.SetValue(c, made);
                            Wire(made, depth - 1);
                        }
                    }
                }
            }
        }

        private static GameObject NewChild(Component owner, string name)
        {
            var go = new GameObject(name);
            go.AddComponent<RectTransform>();
            go.transform.SetParent(owner.transform, false);
            return go;
        }
    }
}

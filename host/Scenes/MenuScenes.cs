/*
 * Builds the menu scenes in code. Register first gives the navigator the objects from Globals,
 * then makes the prefabs several scenes share: the JSON saver, the console and the deck and game
 * list items. After that it registers one builder per scene name. Each builder makes a screen with
 * Screen and adds the scene's controller to the screen's root. It wires buttons to that
 * controller, or to screen.PushScreen with a scene name, and hands the controller its references
 * through chained Set calls. The private helpers build the repeated pieces (popups, list-item
 * prefabs, the online badge, the announcement ticker and store pages) under the parent they are
 * given.
 */
using com.belvaro;
using com.belvaro.epic;
using com.belvaro.notifications;
using DeckBuilder;
using epic.radar;
using qualenia.cardsystem;
using qualenia.uxml;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using static Host.MenuKit;
using static Host.SceneKit;

namespace Host
{
    /// <summary>
    /// The menu scenes: the objects kept across loads (Globals), the lobby and the screens the
    /// menus push, each a short list of named objects with the project's components and the
    /// references and button handlers a scene asset holds.
    /// </summary>
    public static class MenuScenes
    {
        /// <summary>
        /// Globals is assigned before any scene is registered, so the persistent objects are set on
        /// the navigator before a builder can run. The prefabs made here sit outside the builder
        /// lambdas, so every run of a builder that uses them gets the same prefab object rather
        /// than a new one.
        /// </summary>
        public static void Register()
        {
            Assets.Nav.Globals = Globals();
            var saver = Resources.NewPrefab("WwwJsonSaver");
            // The saver's only call is the endpoint that Assets.Call makes for "json/save". The
            // prefab is then registered under its own asset name so it can be looked up later.
            saver.AddComponent<WwwJsonSaver>().wwwSaveCall = Assets.Call("json/save");
            Resources.RegisterAsset("WwwJsonSaverPrefab", saver);
            var console = Resources.NewPrefab("Console");
            console.AddComponent<qualenia.cardsystem.Console>();
            // These two item prefabs are built once here and captured by the ListDecks and
            // PlayOnlineTest builders below, which hand them to their list controllers as
            // listElement and gameItemPrefab.
            var deckItem = DeckItemPrefab();
            var gameItem = GameItemPrefab();

            SceneManager.RegisterScene("Backdrop", () => Obj("Backdrop").AddComponent<BackdropScreen>());

            SceneManager.RegisterScene("LobbyScreen", () =>
            {
                var screen = Screen("Lobby");
                var root = screen.transform;
                var lobby = root.gameObject.AddComponent<LobbyScreenV2>();
                // LobbyStartPoint gets the same screen object as the lobby controller. Set returns
                // the component, so the chain could continue.
                root.gameObject.AddComponent<LobbyStartPoint>().Set("screen", screen);
                root.gameObject.AddComponent<ConsoleInput>();
                root.gameObject.AddComponent<ConsoleStarter>().consolePrefab = console;
                root.gameObject.AddComponent<BackdropLoader>();
                root.gameObject.AddComponent<EpicBugReporterLobby>();
                Button("VsAi", root, lobby.VsAiClick, "Play vs AI");
                Button("DeckBuilder", root, lobby.DeckBuilderClick, "Deck builder");
                Button("OnlinePlay", root, lobby.OnlinePlayClick, "Play online");
                // ArgButton binds a fixed argument to the handler. Each of these three buttons
                // calls the same PushScreen with a different scene name, for example
                // "SettingsScreen", which is registered further down.
                ArgButton("Tutorial", root, screen.PushScreen, "TutorialStart", "How to play");
                ArgButton("Campaign", root, screen.PushScreen, "CampaignScreen", "Campaign");
                ArgButton("Settings", root, screen.PushScreen, "SettingsScreen", "Settings");
                Button("Quit", root, lobby.QuitClick, "Quit");
                Informer(root);
                // The ad object starts fully transparent (alpha 0) through its CanvasGroup. Its
                // holder and screen are assigned before Wire is called, so Wire runs with both
                // references in place.
                var ad = Obj("Ad", root, typeof(CanvasGroup), typeof(Button)).AddComponent<AdScriptHandler>();
                ad.adHolder = ad.GetComponent<CanvasGroup>();
                ad.adHolder.alpha = 0;
                ad.screen = screen;
                ad.Wire();
                Radar(root);
                // AdService sits on the same object as the handler. It is given the handler first
                // and then becomes the click target of the Button added with the ad object, so
                // clicks on the ad go to ads.Click rather than to the handler.
                var ads = ad.gameObject.AddComponent<AdService>();
                ads.handler = ad;
                ad.GetComponent<Button>().onClick.AddPersistentListener(ads.Click);
                // The lobby controller gets its references last: the screen, an info popup under
                // the root and the screen's fader.
                lobby.Set("screen", screen).Set("infoPopup", InfoPopup(root)).Set("fader", Fader(screen));
            });

            SceneManager.RegisterScene("LoginTest", () =>
            {
                var screen = Screen("Login");
                var root = screen.transform;
                var login = root.gameObject.AddComponent<LoginV2>();
                var username = LegacyInput("Username", root);
                var password = LegacyInput("Password", root);
                // The Login button is both a visible button with LoginClick and the controller's
                // onEnterButton.
                login.onEnterButton = Button("Login", root, login.LoginClick, "Log in");
                Button("CreateAccount", root, login.CreateAccountClick, "Create account");
                Back(screen);
                // Both account endpoints go to the controller along with the two inputs. From the
                // pair that Popups returns, only the wait popup is kept here.
                login.Set("_wwwLoginCall", Assets.Call("account/login")).Set("_wwwCreateCall", Assets.Call("account/create"))
                    .Set("_loginInput", username).Set("_passwordInput", password).Set("_wwwCallPopup", Popups(root).wait).Set("_screen", screen);
            });

            SceneManager.RegisterScene("SteamLoginTest", () =>
            {
                var screen = Screen("SteamLogin");
                var root = screen.transform;
                var login = root.gameObject.AddComponent<SteamLoginV2>();
                var username = LegacyInput("Username", root);
                var password = LegacyInput("Password", root);
                // Link is created with no handler. The same button is given to the controller
                // twice, as onEnterButton and again as _linkButton in the chain below.
                login.onEnterButton = Button("Link", root, null, "Link account");
                Button("Create", root, login.CreateClick, "Create account");
                Back(screen);
                login.Set("_loginInput", username).Set("_passwordInput", password).Set("_linkButton", login.onEnterButton)
                    .Set("_wwwCallPopup", Popups(root).wait).Set("_screen", screen)
                    .Set("steamLoginCall", Assets.Call("account/steamlogin")).Set("steamLinkCall", Assets.Call("account/steamlink"));
            });

            SceneManager.RegisterScene("SteamCreateAccount", () =>
            {
                var screen = Screen("SteamCreateAccount");
                // The page browser's _context object carries the processor for the account page.
                // The controller receives that processor instead of making one itself.
                var browser = PageBrowser(screen, "account/steampage");
                screen.gameObject.AddComponent<SteamCreateAccountV2>().Set("_screen", screen)
                    .Set("_uxmlProcessor", browser._context.gameObject.AddComponent<CreateAccountUxmlProcessor>());
            });

            SceneManager.RegisterScene("VSAITest", () =>
            {
                var screen = Screen("VsAi");
                var root = screen.transform;
                var vsAi = root.gameObject.AddComponent<VsAiScreenController>();
                // The four beginner buttons share BeginnerPlayClick and differ only in the string
                // they pass. On the online new-game screen the same four decks are instead chosen
                // by the integers 0 to 3, in the same good, evil, sage, wild order.
                ArgButton("BeginnerGood", root, vsAi.BeginnerPlayClick, "good", "Beginner, good deck");
                ArgButton("BeginnerEvil", root, vsAi.BeginnerPlayClick, "evil", "Beginner, evil deck");
                ArgButton("BeginnerSage", root, vsAi.BeginnerPlayClick, "sage", "Beginner, sage deck");
                ArgButton("BeginnerWild", root, vsAi.BeginnerPlayClick, "wild", "Beginner, wild deck");
                // RandomPlayClick is bound to the integer 30, the same number the button label
                // shows.
                ArgButton("Random", root, vsAi.RandomPlayClick, 30, "Random 30");
                Button("Draft", root, vsAi.DraftPlayClick, "Dark draft");
                // Both deck selectors call SelectDeckClick. The player's selector passes false and
                // the AI's passes true, and both start with an empty label that the child text
                // created below supplies.
                var myDeck = ArgButton("MyDeck", root, vsAi.SelectDeckClick, false, "");
                var aiDeck = ArgButton("AiDeck", root, vsAi.SelectDeckClick, true, "");
                // The constructed-play group starts invisible and not interactable. The
                // PlayConstructed button is its child, so the button is hidden and blocked
                // together with the group.
                var constructed = Obj("ConstructedPlay", root, typeof(CanvasGroup)).GetComponent<CanvasGroup>();
                constructed.alpha = 0;
                constructed.interactable = false;
                Button("PlayConstructed", constructed.transform, vsAi.ConstructedPlayClick, "Play constructed");
                Back(screen);
                // Each selector's image and text are created as children of that selector button,
                // so the picture and the prompt text move and hide with it.
                vsAi.Set("_fader", Fader(screen)).Set("constructedPlay", constructed)
                    .Set("myDeckSelect", myDeck).Set("myDeckImage", Add<RawImage>("Image", myDeck.transform)).Set("myDeckText", LegacyText("Deck", myDeck.transform, "Pick your deck"))
                    .Set("aiDeckSelect", aiDeck).Set("aiDeckImage", Add<RawImage>("Image", aiDeck.transform)).Set("aiDeckText", LegacyText("Deck", aiDeck.transform, "Pick AI's deck"))
                    .Set("screen", screen).Set("infoPopup", InfoPopup(root));
            });

            SceneManager.RegisterScene("ListDecks", () =>
            {
                var screen = Screen("Decks");
                var root = screen.transform;
                var list = root.gameObject.AddComponent<ListDecksV2>();
                // DefaultStart is attached to the screen's default start event, so the list
                // controller starts through that event rather than from a button.
                screen.DefaultStartEvent.AddPersistentListener(list.DefaultStart);
                var pages = Pages(root, 6);
                // NewDeck has no handler here; the button is handed to the list controller as
                // newDeckButton.
                var newDeck = Button("NewDeck", root, null, "New deck");
                Back(screen);
                // Popups returns a pair of info popup and wait popup. Both are used here, while
                // most other screens keep only the wait popup.
                var (info, wait) = Popups(root);
                list.Set("paginator", pages).Set("listElement", deckItem).Set("newDeckButton", newDeck)
                    .Set("wwwCall", Assets.Call("decks/list")).Set("saveDeckCall", Assets.Call("decks/save/constructed"))
                    .Set("_infoPopup", info).Set("_wwwCallPopup", wait).Set("_screen", screen).Set("_fader", Fader(screen));
            });

            SceneManager.RegisterScene("PlayOnlineTest", () =>
            {
                var screen = Screen("PlayOnline");
                var root = screen.transform;
                var online = root.gameObject.AddComponent<PlayOnlineManager>();
                var ui = root.gameObject.AddComponent<PlayOnlineScreenController>();
                // The games list is refreshed both from the screen's default start event and from
                // the Refresh button below, which calls the same method.
                screen.DefaultStartEvent.AddPersistentListener(online.RefreshGamesList);
                var pages = Pages(root, 6);
                ArgButton("NewGame", root, screen.PushScreen, "PlayOnlineNewGameScreen", "New game");
                ArgButton("Challenge", root, screen.PushScreen, "ChallengeScreen", "Challenge a player");
                ArgButton("Profile", root, screen.PushScreen, "ProfileScreen", "Profile");
                ArgButton("Tournaments", root, screen.PushScreen, "Tournaments", "Tournaments");
                Button("Refresh", root, online.RefreshGamesList, "Refresh");
                // The notifications filter is given the online manager made above, so it must be
                // added after that manager exists.
                root.gameObject.AddComponent<OnlineScreenNotificationsFilter>().playOnlineManager = online;
                Back(screen);
                // The manager and the screen controller are on the same root object, and the
                // manager holds the controller through UIController.
                online.UIController = ui;
                online.Set("listGamesCall", Assets.Call("games/list")).Set("getDraftDataCall", Assets.Call("drafts/data"))
                    .Set("gameMovesCall", Assets.Call("games/moves")).Set("startChallengeCall", Assets.Call("challenges/start"))
                    .Set("acceptChallengeCall", Assets.Call("challenges/accept")).Set("rejectChallengeCall", Assets.Call("challenges/reject"))
                    .Set("leaveQueueCall", Assets.Call("queues/leave")).Set("actionNeededSound", Add<QualeniaSound>("ActionNeededSound", root));
                // The controller's screen, fader, list paginator, item prefab and three popups are
                // set here. Each popup is created hidden by its helper, and the info and wait
                // popups follow from the Popups pair.
                ui.screen = screen;
                ui.fader = Fader(screen);
                ui.Set("paginator", pages).Set("gameItemPrefab", gameItem);
                ui.challengeDecisionPopup = ChallengePopup(root);
                ui.queuePopup = QueuePopup(root);
                ui.beginnerDeckSelectPopup = BeginnerPopup(root);
                (ui.infoPopup, ui.wwwPopup) = Popups(root);
            });

            SceneManager.RegisterScene("PlayOnlineNewGameScreen", () =>
            {
                var screen = Screen("NewGame");
                var root = screen.transform;
                var newGame = root.gameObject.AddComponent<PlayOnlineNewGameManager>();
                // BeginnerGameStart takes a deck index. The values 0 to 3 follow the same good,
                // evil, sage, wild order as BeginnerPopup's DeckSelected buttons.
                ArgButton("BeginnerGood", root, newGame.BeginnerGameStart, 0, "Beginner, good deck");
                ArgButton("BeginnerEvil", root, newGame.BeginnerGameStart, 1, "Beginner, evil deck");
                ArgButton("BeginnerSage", root, newGame.BeginnerGameStart, 2, "Beginner, sage deck");
                ArgButton("BeginnerWild", root, newGame.BeginnerGameStart, 3, "Beginner, wild deck");
                // Each mode appears as a pair of buttons on one handler: false for the normal
                // button and true for the realtime one.
                ArgButton("Constructed", root, newGame.ConstructedClick, false, "Constructed");
                ArgButton("ConstructedRealtime", root, newGame.ConstructedClick, true, "Constructed, realtime");
                ArgButton("Random30", root, newGame.Random30Click, false, "Random 30");
                ArgButton("Random30Realtime", root, newGame.Random30Click, true, "Random 30, realtime");
                ArgButton("DarkDraft", root, newGame.DarkDraftClick, false, "Dark draft");
                ArgButton("DarkDraftRealtime", root, newGame.DarkDraftClick, true, "Dark draft, realtime");
                ArgButton("Store", root, screen.PushScreen, "ExpansionStoreScreen", "Store");
                Back(screen);
                // Joining a queue has two endpoints, one async and one realtime, which matches the
                // false and true pairs above.
                newGame.Set("joinAsyncCall", Assets.Call("queues/join/async")).Set("joinRealtimeCall", Assets.Call("queues/join/realtime"))
                    .Set("screen", screen).Set("wwwPopup", Popups(root).wait);
            });

            SceneManager.RegisterScene("ChallengeScreen", () =>
            {
                var screen = Screen("Challenge");
                var root = screen.transform;
                var challenge = root.gameObject.AddComponent<ChallengeManager>();
                // The opponent's name field is made with Input, not LegacyInput as on the login
                // screens, and is passed to the controller as oppNameInput.
                var opponent = Input("Opponent", root);
                Button("Beginner", root, challenge.StartBeginner, "Beginner");
                Button("Constructed", root, challenge.StartConstructed, "Constructed");
                Button("Random30", root, challenge.StartRandom30, "Random 30");
                Button("Draft", root, challenge.StartDraft, "Dark draft");
                Back(screen);
                // The beginner deck popup is built hidden on this screen as well, and is passed to
                // the challenge controller together with both popups from the pair.
                var beginner = BeginnerPopup(root);
                var (info, wait) = Popups(root);
                challenge.Set("screen", screen).Set("oppNameInput", opponent).Set("startChallengeCall", Assets.Call("challenges/start"))
                    .Set("beginnerPopup", beginner).Set("infoPopup", info).Set("wwwPopup", wait);
            });

            SceneManager.RegisterScene("ProfileScreen", () =>
            {
                var screen = Screen("Profile");
                var root = screen.transform;
                var profile = root.gameObject.AddComponent<ProfileUIController>();
                var name = Text("Name", root);
                // Stats is created hidden, and every stat field is made under it. Handing its
                // object over as contentRoot lets the controller show or hide all the stats at
                // once.
                var stats = Hidden(Obj("Stats", root)).transform;
                // Several stat texts start with a label that ends in a space, such as "Constructed
                // level ", ready for a value after it.
                profile.Set("screen", screen).Set("playerName", name).Set("contentRoot", stats.gameObject)
                    .Set("playerAvatar", Add<Image>("Avatar", stats)).Set("playmatName", Text("Playmat", stats)).Set("playmatPreview", Add<Image>("PlaymatPreview", stats))
                    .Set("gems", Text("Gems", stats)).Set("constructedLevel", Text("ConstructedLevel", stats, "Constructed level ")).Set("constructedStreak", Text("ConstructedStreak", stats, "Constructed streak "))
                    .Set("randomLevel", Text("RandomLevel", stats, "Random 30 level ")).Set("randomStreak", Text("RandomStreak", stats, "Random 30 streak "))
                    .Set("draftLevel", Text("DraftLevel", stats, "Draft level ")).Set("draftStreak", Text("DraftStreak", stats, "Draft streak "))
                    .Set("profileInfoCall", Assets.Call("profile"));
                // These buttons go under the root, not under the hidden stats, so they stay
                // visible while the stats are hidden.
                Button("Avatar", root, profile.AvatarSelectClick, "Change avatar");
                Button("Playmat", root, profile.PlaymatSelectClick, "Change playmat");
                Button("BuyGems", root, profile.BuyGemsClick, "Buy gems");
                Button("Logout", root, profile.LogoutClick, "Log out");
                Back(screen);
                profile.Set("wwwPopup", Popups(root).wait);
            });

            // Page strips "Screen" from the scene name to name the screen: "AvatarsScreen" gives
            // "Avatars", while "Tournaments" has no such part and stays as it is.
            Page("AvatarsScreen", "avatars/page");
            Page("PlaymatsScreen", "playmats/page");
            Page("BuyGemsScreen", "gems/page");
            Page("Tournaments", "tournaments/page");
            // The store screen uses Store's default page, "store/page".
            SceneManager.RegisterScene("ExpansionStoreScreen", () => Store(Screen("Store")));
            SceneManager.RegisterScene("PurchaseScreen", () =>
            {
                // Pushed on the older stack, whose screen its page's Back pops.
                var screen = Screen("Purchase");
                // The purchase page asks for the old stack through the query string. Its extra
                // UiScreen is bound to OldNav, so the screen can be handled by that navigator as
                // well.
                Store(screen, "store/page?stack=old");
                screen.gameObject.AddComponent<UiScreen>().navManager = OldNav;
            });

            SceneManager.RegisterScene("StartWsGame", () =>
            {
                var screen = Screen("Arena");
                var root = screen.transform;
                var arena = root.gameObject.AddComponent<ArenaWaitingScreenController>();
                var time = LegacyText("QueueTime", root);
                // OldScreenClose gives this screen an old-stack UiScreen and a Close button that
                // pops it.
                OldScreenClose(screen);
                // The arena controller gets the queue time text and the endpoint for checking the
                // game.
                arena.Set("screen", screen).Set("wwwPopup", Popups(root).wait).Set("queueTime", time).Set("checkGameCall", Assets.Call("games/check"));
            });

            SceneManager.RegisterScene("SettingsScreen", () =>
            {
                var screen = Screen("Settings");
                var root = screen.transform;
                // This MusicController has its own audio source and an empty clip list, so it
                // plays nothing. It is given the same mixer that MusicMan uses in Globals.
                var music = root.gameObject.AddComponent<MusicController>();
                music.source = Add<AudioSource>("Music", root);
                music.mixer = Assets.Mixer;
                music.musicClips = new MusicInfo[0];
                // The music's volume, on the mixer that MusicMan's music plays through; the button
                // of the state the music is in is off.
                var musicOff = Button("MusicOff", root, () => music.MusicVolume = 0f, "Turn the music off");
                var musicOn = Button("MusicOn", root, () => music.MusicVolume = 1f, "Turn the music on");
                // The starting state is read from MusicVolume when the scene is built. If the
                // volume is above 0, Off is enabled and On is disabled. At exactly 0, Off is
                // disabled and On is enabled.
                musicOff.interactable = music.MusicVolume > 0f;
                musicOn.interactable = !musicOff.interactable;
                // The listeners added after each button's handler swap which button is usable.
                // Clicking Off sets the volume to 0, disables Off and enables On, and On does the
                // reverse.
                musicOff.onClick.AddPersistentListener(() => { musicOff.interactable = false; musicOn.interactable = true; });
                musicOn.onClick.AddPersistentListener(() => { musicOn.interactable = false; musicOff.interactable = true; });
                // The settings copy of the informer starts transparent. Its toggle is placed on
                // the screen root, and its label is a child of the toggle.
                var informer = Obj("InformerSetting", root, typeof(CanvasGroup)).AddComponent<OnlineInformerManager>();
                informer.canvasGroup = informer.GetComponent<CanvasGroup>();
                informer.canvasGroup.alpha = 0;
                informer.hideDuringGameplayCheckbox = Add<Toggle>("HideInformerInGames", root);
                Text("Label", informer.hideDuringGameplayCheckbox.transform, "Hide the players-online badge during games");
                informer.hideDuringGameplayCheckbox.onValueChanged.AddPersistentListener(informer.OnEnableCheckboxClick);
                // Both popups are empty, hidden objects under the informer. They and the checkbox
                // are assigned before Wire runs.
                informer.mainPopup = Hidden(Obj("MainPopup", informer.transform));
                informer.helpPopup = Hidden(Obj("HelpPopup", informer.transform));
                informer.Wire();
                Back(screen);
            });

            SceneManager.RegisterScene("TutorialStart", () =>
            {
                var screen = Screen("Tutorial");
                // Set returns the tutorial component, so tutorial can be used right away for the
                // chapter button's handler.
                var tutorial = screen.gameObject.AddComponent<TutorialScreen>().Set("screen", screen).Set("fader", Fader(screen));
                // The chapter is passed as the string "1", not as a number.
                ArgButton("Chapter1", screen.transform, tutorial.StartChapter, "1", "Chapter 1");
                Back(screen);
            });
        }

        /// <summary>
        /// The objects the first screen spawns and keeps across loads (Nav2Manager.Globals).
        /// </summary>
        private static GameObject[] Globals()
        {
            // Each object here is made with Resources.NewPrefab, and the six listed in the
            // returned array are the ones the navigator keeps.
            var loginInfo = Resources.NewPrefab("LoginInfo");
            loginInfo.AddComponent<LoginInfo>();
            var gameController = Resources.NewPrefab("EpicGameController");
            gameController.AddComponent<EpicGameController>();
            var backdrop = Resources.NewPrefab("BackdropCrossFade");
            backdrop.AddComponent<BackdropScreenCrossFade>();
            var push = Resources.NewPrefab("PushClient");
            push.AddComponent<WinStoreClient>();

            // MusicMan gets two audio sources as children of its prefab, plus the shared mixer
            // from Assets.
            var music = Resources.NewPrefab("MusicMan");
            var musicMan = music.AddComponent<MusicMan>();
            musicMan.source1 = Add<AudioSource>("Source1", music.transform);
            musicMan.source2 = Add<AudioSource>("Source2", music.transform);
            musicMan.mixer = Assets.Mixer;

            // The alert is not in the returned array. The notifications manager reaches it through
            // notifyPrefab instead.
            var alert = Resources.NewPrefab("Alert");
            var alertBar = alert.AddComponent<QualeniaNotificationAlert>();
            // A click anywhere on the alert object goes to the alert bar's OnClick.
            alert.AddComponent<Button>().onClick.AddPersistentListener(alertBar.OnClick);
            alertBar.text = Text("Message", alert.transform);

            var notifications = Resources.NewPrefab("Notifications");
            var manager = notifications.AddComponent<QualeniaNotificationManager>();
            var epic = notifications.AddComponent<EpicNotificationsManager>();
            // Both events of the notification manager are forwarded to the other manager on the
            // same object, which also holds the first manager as qualeniaNotificationManager.
            manager.onNotification.AddPersistentListener(epic.OnNotification);
            manager.onClick.AddPersistentListener(epic.Click);
            epic.qualeniaNotificationManager = manager;
            epic.notifyPrefab = alert;
            epic.navManager = OldNav;
            // The canvas, animator and animation controller are made as separate children of the
            // notifications object.
            epic.canvas = Add<Canvas>("Alerts", notifications.transform);
            epic.animator = Add<QualeniaAnim>("AlertAnimation", notifications.transform);
            epic.animator.time = 15f;
            epic.animator.controller = Add<QualeniaAnimController>("AlertAnimations", notifications.transform);

            return new[] { loginInfo, gameController, backdrop, push, music, notifications };
        }

        /// <summary>
        /// The players-online badge (shown once a status arrives) with its popup, whose Play button
        /// opens the realtime queue screen or, without the full version, the purchase screen.
        /// </summary>
        private static void Informer(Transform parent)
        {
            var go = Obj("Informer", parent, typeof(CanvasGroup));
            // The tag is set on the badge object before its components are added.
            go.tag = "InfoPanelTag";
            var informer = go.AddComponent<OnlineInformerManager>();
            informer.canvasGroup = go.GetComponent<CanvasGroup>();
            informer.canvasGroup.alpha = 0;
            informer.navManager = OldNav;
            // Clicking the badge itself calls OnInformerClick; the popup's own buttons are created
            // below as children of the hidden main popup.
            go.AddComponent<Button>().onClick.AddPersistentListener(informer.OnInformerClick);
            informer.counterText = Text("PlayersOnline", go.transform);
            informer.mainPopup = Hidden(Obj("InformerPopup", go.transform));
            Button("PlayNow", informer.mainPopup.transform, informer.PlayOnlineClick, "Play now");
            Button("Help", informer.mainPopup.transform, informer.OnHelpButtonClick, "Help");
            Button("Close", informer.mainPopup.transform, informer.ClosePopups, "Close");
            // Here the hide-during-games toggle sits inside the main popup, while on the settings
            // screen it sits on the screen root.
            informer.hideDuringGameplayCheckbox = Add<Toggle>("HideInGames", informer.mainPopup.transform);
            informer.hideDuringGameplayCheckbox.onValueChanged.AddPersistentListener(informer.OnEnableCheckboxClick);
            informer.helpPopup = Hidden(Obj("InformerHelp", go.transform));
            Text("HelpText", informer.helpPopup.transform, "Players online now");
            Button("CloseHelp", informer.helpPopup.transform, informer.CloseHelpPopup, "Close");
            // Wire is called only after the canvas group, counter text, both popups and the
            // checkbox are assigned.
            informer.Wire();
        }

        /// <summary>
        /// The announcements ticker, listening to the radar's channel on the game server's address:
        /// each announcement shows while its animation state plays.
        /// </summary>
        private static void Radar(Transform parent)
        {
            // Add creates the child object named Radar under the parent and returns the RadarMan
            // component on it.
            var radar = Add<RadarMan>("Radar", parent);
            radar.text = Text("Announcement", radar.transform);
            radar.animator = radar.gameObject.AddComponent<Animator>();
            radar.animationName = "Scroll";
            // The animator's controller is built in code with one 8-second clip named after
            // animationName. The play event below plays the state by that same name, so the two
            // names must stay equal.
            radar.animator.runtimeAnimatorController = new RuntimeAnimatorController { animationClips = new[] { new AnimationClip { name = radar.animationName, length = 8f } } };
            radar.playEvent = new UnityEngine.Events.UnityEvent();
            radar.playEvent.AddPersistentListener(() => radar.animator.Play(radar.animationName));
            // The dev and prod addresses get the same value: the websocket address with a radar
            // channel query appended. That form assumes Assets.WebsocketUrl carries no query of
            // its own.
            radar.devUrl = radar.prodUrl = Assets.WebsocketUrl + "?channel=radar";
        }

        private static void Page(string scene, string path)
        {
            // The lambda captures scene and path, so each registered name builds its own page
            // browser when its builder runs.
            SceneManager.RegisterScene(scene, () => PageBrowser(Screen(scene.Replace("Screen", "")), path));
        }

        /// <summary>
        /// The store page with its item prefab (title, price, owned mark, buy button) and the store
        /// that buys an item; in a Steam build the item's buy button goes through Steam.
        /// </summary>
        private static void Store(Nav2Screen screen, string page = "store/page")
        {
            var browser = PageBrowser(screen, page);
            var context = browser._context.gameObject;
            // The store item is a hidden template under the browser's context object.
            var item = Hidden(Obj("storeitem", context.transform));
            var buttons = item.AddComponent<StoreButtonManager>();
            buttons.titleText = LegacyText("Title", item.transform);
            buttons.descriptionText = LegacyText("Description", item.transform);
            buttons.priceText = LegacyText("Price", item.transform);
            buttons.ownedObject = Hidden(Text("Owned", item.transform, "Owned").gameObject);
            // Buy has no handler here. In a Steam build, SteamIapButton is given this button, so
            // its purchase goes through that component.
            buttons.buyButton = Button("Buy", item.transform, null, "Buy");
            if (PlatformSpecificObject.IsSteamBuild)
            {
                item.AddComponent<SteamIapButton>().BuyButton = buttons.buyButton;
            }
            // The store controller has to exist before StoreUxmlConnect, which receives it
            // together with the screen. The info popup is placed under the screen, not under the
            // context.
            var store = context.AddComponent<StoreController>().Set("infoPopup", InfoPopup(screen.transform));
            context.AddComponent<StoreUxmlConnect>().Set("store", store).Set("screen", screen);
        }

        /// <summary>
        /// The older screen stack's close button, for screens it loads.
        /// </summary>
        private static void OldScreenClose(Nav2Screen screen)
        {
            // The added UiScreen is bound to OldNav, and its PopScreen is what the Close button
            // calls.
            var old = screen.gameObject.AddComponent<UiScreen>();
            old.navManager = OldNav;
            Button("Close", screen.transform, old.PopScreen, "Close");
        }

        /// <summary>
        /// One deck of the deck list: its select button showing name, card count and alignments, and
        /// its reset button.
        /// </summary>
        private static GameObject DeckItemPrefab()
        {
            var prefab = Resources.NewPrefab("Deck");
            // A RectTransform is added right after the prefab is made, before any child is created
            // under it.
            prefab.AddComponent<RectTransform>();
            var deck = prefab.AddComponent<DeckListElementManager>();
            // Select starts with an empty label. The name, count, preview and the four alignment
            // marks are made inside it, and each alignment mark is a hidden text object.
            var select = Button("Select", prefab.transform, deck.OnSelectClick, "");
            deck.Set("deckName", LegacyText("Name", select.transform)).Set("cardsCount", LegacyText("Cards", select.transform))
                .Set("cardSprite", Add<RawImage>("Preview", select.transform))
                .Set("goodIcon", Hidden(Text("Good", select.transform, "good").gameObject)).Set("evilIcon", Hidden(Text("Evil", select.transform, "evil").gameObject))
                .Set("sageIcon", Hidden(Text("Sage", select.transform, "sage").gameObject)).Set("wildIcon", Hidden(Text("Wild", select.transform, "wild").gameObject))
                .Set("ResetButton", Button("Reset", prefab.transform, deck.OnResetClick, "Reset").gameObject);
            return prefab;
        }

        /// <summary>
        /// One item of the online list: a button showing the opponent, the mode and whose turn it is.
        /// </summary>
        private static GameObject GameItemPrefab()
        {
            var prefab = Resources.NewPrefab("Game");
            prefab.AddComponent<RectTransform>();
            var item = prefab.AddComponent<GameItemListManager>();
            // The item's button and tile image are components on the prefab root. No click handler
            // is attached here.
            item.button = prefab.AddComponent<Button>();
            var t = prefab.transform;
            // The turn, realtime and won or lost marks all start hidden. Each is passed as its
            // object, not as its text.
            item.Set("tileImage", prefab.AddComponent<Image>()).Set("oppName", LegacyText("Opponent", t)).Set("gameType", LegacyText("Mode", t))
                .Set("myHealth", Health("MyHealth", t)).Set("oppHealth", Health("OppHealth", t))
                .Set("yourTurn", Hidden(Text("YourTurn", t, "your turn").gameObject)).Set("yourRealtime", Hidden(Text("YourRealtime", t, "realtime").gameObject))
                .Set("oppTurn", Hidden(Text("OppTurn", t, "their turn").gameObject)).Set("oppRealtime", Hidden(Text("OppRealtime", t, "realtime").gameObject))
                .Set("overlayWon", Hidden(Text("Won", t, "won").gameObject)).Set("overlayLost", Hidden(Text("Lost", t, "lost").gameObject));
            return prefab;
        }

        private static TextMeshValueManagerUI Health(string name, Transform parent)
        {
            // Each health display is a TextMeshValueManagerUI with a child text named Value as its
            // textValue.
            var health = Add<TextMeshValueManagerUI>(name, parent);
            health.textValue = Text("Value", health.transform);
            return health;
        }

        private static ChallengeDecisionPopup ChallengePopup(Transform parent)
        {
            var popup = Add<ChallengeDecisionPopup>("ChallengePopup", parent);
            popup.Set("nameText", Text("From", popup.transform)).Set("typeText", Text("Mode", popup.transform)).Set("previewImg", Add<Image>("Preview", popup.transform));
            Button("Accept", popup.transform, popup.AcceptClick, "Accept");
            Button("Decline", popup.transform, popup.DeclineClick, "Decline");
            // The popup is hidden only after all its children are built, so they are hidden with
            // it.
            Hidden(popup.gameObject);
            return popup;
        }

        private static QueueItemPopup QueuePopup(Transform parent)
        {
            var popup = Add<QueueItemPopup>("QueuePopup", parent);
            Text("Message", popup.transform, "You are waiting for an opponent in this queue.");
            // Leave calls DeclineClick and Stay calls Close on the same popup.
            Button("Leave", popup.transform, popup.DeclineClick, "Leave the queue");
            Button("Stay", popup.transform, popup.Close, "Keep waiting");
            Hidden(popup.gameObject);
            return popup;
        }

        private static BeginnerDeckSelectPopup BeginnerPopup(Transform parent)
        {
            var popup = Add<BeginnerDeckSelectPopup>("DeckPopup", parent);
            // The indices 0 to 3 follow the good, evil, sage, wild order used by BeginnerGameStart
            // on the new-game screen.
            ArgButton("Good", popup.transform, popup.DeckSelected, 0, "Good deck");
            ArgButton("Evil", popup.transform, popup.DeckSelected, 1, "Evil deck");
            ArgButton("Sage", popup.transform, popup.DeckSelected, 2, "Sage deck");
            ArgButton("Wild", popup.transform, popup.DeckSelected, 3, "Wild deck");
            Button("Close", popup.transform, popup.Close, "Close");
            Hidden(popup.gameObject);
            return popup;
        }
    }
}

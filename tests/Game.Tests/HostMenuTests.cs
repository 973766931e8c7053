/*
 * Drives the host's menu scenes with typed commands. It checks the printed Screen, the active
 * scene name and static login, save and settings state. Small helpers wrap the common sequences of
 * creating an account, logging in and logging out. A random user name keeps each test's account
 * apart on the shared server. Some tests also act as a second player by posting straight to the
 * server through Post. WaitFor settles the program repeatedly until pushed changes reach the
 * screen. Saved vs-AI games are read and written through SaveGameRepository under the name
 * "lastvsaigame".
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Threading;
using com.belvaro;
using com.belvaro.notifications;
using com.belvaro.rtnetwork;
using EpicCardsShared;
using Host;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using qualenia;
using qualenia.cardsystem;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// The menu jobs through the host's scenes, typed as a player types them; the server stand-in
    /// answers the calls.
    /// </summary>
    public class HostMenuTests : HostSession
    {
        /// <summary>
        /// Kept for BaseUrl, which is used by SaveDeck and Post.
        /// </summary>
        private readonly ServerFixture _server;

        public HostMenuTests(ServerFixture server) : base(server)
        {
            _server = server;
        }

        /// <summary>
        /// Used where the screen text alone does not show which scene opened.
        /// </summary>
        private static string Active => SceneManager.GetActiveScene().name;

        /// <summary>
        /// "p" plus the first eight hex digits of a new GUID, so names differ between tests and
        /// runs.
        /// </summary>
        private static string NewName() => "p" + Guid.NewGuid().ToString("N").Substring(0, 8);

        /// <summary>
        /// Starts from the OnlinePlay button, so the host must show that button when this is
        /// called; every account here uses the password pw.
        /// </summary>
        private static void CreateAccount(string name) => Run("click OnlinePlay", "type Username " + name, "type Password pw", "click CreateAccount");

        private static void LogIn(string name) => Run("click OnlinePlay", "type Username " + name, "type Password pw", "click Login");

        private static void LogOut() => Run("click Profile", "click Logout");

        /// <summary>
        /// The raw text of the good beginner deck, used for both decks of the saved games below.
        /// </summary>
        private static string BeginnerDeck => Resources.Load<TextAsset>("Decks/beginner_good").text;

        // J1, J2
        [Fact]
        public void LobbyShowsItsMenuWhoseButtonsOpenTheirScreensAndQuitAsks()
        {
            Assert.StartsWith("== LobbyScreen ==", Screen);
            foreach (var button in new[] { "VsAi", "DeckBuilder", "OnlinePlay", "Tutorial", "Campaign", "Settings", "Quit" })
            {
                // Each button name is followed by a space, so a longer name that merely starts
                // with it does not count.
                Assert.Contains("[button] " + button + " ", Screen);
            }
            // Card data must already be loaded by the time the lobby shows.
            Assert.NotEmpty(CardDatabase.Cards);
            Run("click VsAi");
            Assert.StartsWith("== VSAITest ==", Screen);
            Run("click Back", "click Tutorial");
            Assert.Contains("[button] Chapter1", Screen);
            Run("click Back", "click Quit");
            Assert.Contains("Are you sure you want to quit the game?", Screen);
            // Button2 confirms quitting, which shows up as EngineLoop.QuitRequested being set.
            Run("click Button2");
            Assert.True(EngineLoop.QuitRequested);
        }

        // J3
        [Fact]
        public void NewAccountIsLoggedInAndLogsOut()
        {
            var name = NewName();
            CreateAccount(name);
            Assert.StartsWith("== PlayOnlineTest ==", Screen);
            Assert.Equal(name, LoginInfo.Instance.Username);

            LogOut();
            Assert.StartsWith("== LobbyScreen ==", Screen);
            Assert.False(LoginInfo.Instance.IsLoggedIn);

            // Logging in again with the same name and password must succeed after the logout.
            LogIn(name);
            Assert.True(LoginInfo.Instance.IsLoggedIn);
        }

        // J4
        [Fact]
        public void SteamUserLinksAnAccountThenLogsInByTicketAlone()
        {
            // The account is created while no Steam user name is set. A new name is then set on
            // SteamManager, so the online screen finds no account linked to it.
            var name = NewName();
            CreateAccount(name);
            LogOut();
            SteamManager.UserName = NewName();
            try
            {
                Run("click OnlinePlay");
                Assert.Contains("No account is linked to this Steam user", Screen);
                // Button1 agrees to link; the account's name and password are typed, and Link
                // joins the account to that Steam user name.
                Run("click Button1", "type Username " + name, "type Password pw", "click Link");
                Assert.StartsWith("== PlayOnlineTest ==", Screen);

                LogOut();
                // With the link in place, OnlinePlay must log in as the linked account with
                // nothing typed.
                Run("click OnlinePlay");
                Assert.StartsWith("== PlayOnlineTest ==", Screen);
                Assert.Equal(name, LoginInfo.Instance.Username);
            }
            finally
            {
                // Cleared in finally, so later tests do not run as a Steam user even if an
                // assertion fails.
                SteamManager.UserName = null;
            }
        }

        // J5
        [Theory]
        [InlineData("BeginnerGood")]
        [InlineData("Random")]
        public void StarterAndRandomDecksStartAGameAgainstTheAi(string button)
        {
            Run("click VsAi", "click " + button);
            // Either button must save the game as lastvsaigame, with a player-one deck that parses
            // to at least one item.
            var save = SaveGameRepository.LoadGame("lastvsaigame");
            Assert.NotNull(save);
            Assert.NotEmpty(DeckValidator.DeckFromString(save.P1Deck).Items);
            Assert.Equal("PlayScreen", Active);
        }

        // J8
        [Fact]
        public void SavedGameIsOfferedAndEitherDroppedOrResumed()
        {
            // The saved game with seed 5 is written before VsAi is clicked, so the resume prompt
            // appears.
            SaveGameRepository.SaveGame("lastvsaigame", new AiSaveGame { Seed = 5, P1Deck = BeginnerDeck, P2Deck = BeginnerDeck });
            Run("click VsAi");
            Assert.Contains("Do you wish to resume it?", Screen);
            // Button2 declines, and the saved game must then be gone.
            Run("click Button2");
            Assert.StartsWith("== VSAITest ==", Screen);
            Assert.Null(SaveGameRepository.LoadGame("lastvsaigame"));

            // This time the prompt comes from the BeginnerGood button. Resuming must keep seed 5,
            // not start a new game.
            SaveGameRepository.SaveGame("lastvsaigame", new AiSaveGame { Seed = 5, P1Deck = BeginnerDeck, P2Deck = BeginnerDeck });
            Run("click BeginnerGood");
            Assert.Contains("[button] Button1 \"Yes, resume\"", Screen);
            Run("click Button1");
            Assert.Equal("PlayScreen", Active);
            Assert.Equal(5, SaveGameRepository.LoadGame("lastvsaigame").Seed);
        }

        // J10, J10b
        [Fact]
        public void QueueIsJoinedListedAndLeft()
        {
            CreateAccount(NewName());
            // Random30 joins the queue; the online list shows the queue entry until Leave is
            // clicked.
            Run("click NewGame", "click Random30");
            Assert.StartsWith("== PlayOnlineTest ==", Screen);
            Assert.Contains("[button] Game(Clone) \"In Queue | Random 30\"", Screen);

            Run("click Game(Clone)", "click Leave");
            Assert.DoesNotContain("In Queue", Screen);
        }

        // J11, and J9's side of the menus: the accepted game opens on the board
        [Fact]
        public void ChallengeIsSentAcceptedAndItsGameOpens()
        {
            var alice = NewName();
            var bob = NewName();
            // Bob's account is created first, so that alice can then challenge it by name.
            CreateAccount(bob);
            LogOut();
            CreateAccount(alice);
            Run("click Challenge", "type Opponent " + bob, "click Random30");
            Assert.Contains("Your request is sent!", Screen);
            Run("click Button1");
            // The sender sees the challenge as a disabled entry with the opponent's name in upper
            // case.
            Assert.Contains("[button disabled] Game(Clone) \"" + bob.ToUpperInvariant() + " | Random 30 Challenge\"", Screen);

            LogOut();
            LogIn(bob);
            // Bob opens the challenge from alice; Accept and Button1 turn it into a game listed
            // with alice's name and whose turn it is.
            Run("click Game(Clone)");
            Assert.Contains("From: From " + alice, Screen);
            Run("click Accept", "click Button1");
            Assert.Matches("(your|their) turn \\| " + alice.ToUpperInvariant() + " \\| Random 30", Screen);

            Run("click Game(Clone)");
            Assert.Equal("PlayScreen", Active);
        }

        // J16, and J5 with constructed decks
        [Fact]
        public void DeckListResetsADeckAndHandsDecksToTheAiGame()
        {
            // Back leaves for the lobby. The decks are saved over HTTP with the new user's token,
            // not through the deck builder.
            CreateAccount(NewName());
            Run("click Back");
            // Takes the first 30 cards costing at least 1 with two copies each, 30 × 2 = 60 cards,
            // to match "60 cards" below.
            var cards = JsonConvert.SerializeObject(new Deck { Items = CardDatabase.Cards.Where(c => c.cost >= 1).Take(30).Select(c => new DeckItem { Name = c.stringId, Count = 2 }).ToList() });
            SaveDeck(0, cards);
            SaveDeck(1, cards);

            Run("click DeckBuilder");
            Assert.Contains("Deck 0 | 60 cards", Screen);
            // Resetting the second row's deck and confirming leaves slot #2 with 0 cards.
            Run("click Row2/Deck(Clone)/Reset", "click Button1");
            Assert.Contains("Deck #2 | 0 cards", Screen);

            // Row1 is picked for both the player's deck and the AI's deck.
            Run("click Back", "click VsAi", "click MyDeck", "click Row1/Deck(Clone)/Select", "click AiDeck", "click Row1/Deck(Clone)/Select");
            Assert.Contains("[button] AiDeck \"Pick AI's deck / Deck 0\"", Screen);
            Run("click PlayConstructed");
            Assert.Equal("PlayScreen", Active);
            // The AI side's saved deck must add up to 60 cards, so the constructed deck reached
            // the game.
            Assert.Equal(60, DeckValidator.DeckFromString(SaveGameRepository.LoadGame("lastvsaigame").P2Deck).Items.Sum(i => i.Count));
        }

        /// <summary>
        /// Posts one deck to decks/save/constructed with the current login token in an Auth header.
        /// The test fails unless the answer contains "ok" in quotes.
        /// </summary>
        private void SaveDeck(int slot, string cards)
        {
            using var http = new HttpClient();
            http.DefaultRequestHeaders.Add("Auth", LoginInfo.Instance.UserToken);
            var form = new FormUrlEncodedContent(new Dictionary<string, string> { ["deckslotid"] = slot.ToString(), ["deckname"] = "Deck " + slot, ["deckcards"] = cards });
            Assert.Contains("\"ok\"", http.PostAsync(_server.BaseUrl + "decks/save/constructed", form).Result.Content.ReadAsStringAsync().Result);
        }

        // J18, J19, J20, J24
        [Fact]
        public void ProfilePagesTournamentsAndTheStoreThatAnswersUnpaid()
        {
            CreateAccount(NewName());
            Run("click Profile");
            // A new account's profile shows Random 30 at level 0.
            Assert.Contains("RandomLevel: Random 30 level 0", Screen);
            Run("click Avatar", "click Kong");
            Assert.Contains("[button] Kong \"Kong (chosen)\"", Screen);
            Run("click Back");
            // The chosen avatar must reach LoginInfo's profile once the avatar screen is left.
            Assert.Equal("Kong", LoginInfo.Instance.Profile.UserAvatar);

            Run("click Back", "click Tournaments");
            Assert.Contains("No tournament is running now.", Screen);
            Run("click Back", "click NewGame", "click Store");
            Assert.Contains("Description: The Uprising expansion", Screen);
            Run("click Tyrants/Buy");
            // The store's purchase attempt must end with the not-completed message.
            Assert.Contains("The purchase was not completed.", Screen);
        }

        // J18 on the older screen stack: the informer's Play now, without the full version
        [Fact]
        public void InformerOpensThePurchasePageWhoseBackReturnsToTheLobby()
        {
            CreateAccount(NewName());
            // Play now on the informer must open the purchase screen, and Back from there must
            // reach the lobby.
            Run("click Back", "click Informer", "click PlayNow");
            Assert.StartsWith("== PurchaseScreen ==", Screen);
            Run("click Back");
            Assert.StartsWith("== LobbyScreen ==", Screen);
        }

        // J21
        [Fact]
        public void SettingsKeepTheInformerAndMusicChoices()
        {
            // The mixer is taken from the scene's MusicMan so the exposed MusicVolume can be read
            // directly.
            var mixer = UnityEngine.Object.FindObjectOfType<MusicMan>().mixer;
            Run("click Settings", "click HideInformerInGames", "click MusicOff");
            Assert.False(OnlineInformerSettings.EnableInBattleboard);
            // MusicOff must set the volume to -80 and disable its own button; MusicOn sets it back
            // to 0.
            Assert.True(mixer.GetFloat("MusicVolume", out var volume) && volume == -80f);
            Assert.Contains("[button disabled] MusicOff", Screen);
            Run("click HideInformerInGames", "click MusicOn");
            // Clicking the informer toggle again must set EnableInBattleboard back to true.
            Assert.True(OnlineInformerSettings.EnableInBattleboard);
            Assert.True(mixer.GetFloat("MusicVolume", out volume) && volume == 0f);
        }

        // J22
        [Fact]
        public void NotificationAlertOpensItsGameOnline()
        {
            // Raised straight on the notification manager, carrying game id 7 in its user data.
            UnityEngine.Object.FindObjectOfType<QualeniaNotificationManager>().Notify(new QualeniaNotification
            {
                message = "Your move against bob", ShowAlert = true, userData = new Hashtable { ["gameid"] = 7 }
            });
            // Settle runs before the screen is read, so the alert has time to show.
            Program.Settle();
            Assert.Contains("[button] Alert(Clone) \"Your move against bob\"", Screen);

            Run("click Alert(Clone)");
            // Clicking the alert while logged out goes to the login screen and stores 7 as the
            // game to load.
            Assert.StartsWith("== LoginTest ==", Screen);
            Assert.Equal(7, PlayOnlineManager.LoadGameId);
        }

        // J22: the other player's move refreshes the online list, through the push channel; an
        // announcement reaches the lobby's ticker
        [Fact]
        public void OtherPlayersMoveRefreshesTheListAndAnnouncementsReachTheLobby()
        {
            var bob = NewName();
            // Bob exists only on the server and is driven through Post; the host plays alice.
            Post("account/create", null, ("username", bob), ("password", "pw"));
            // token2 from the login answer is bob's Auth value for the calls below.
            var token = Post("account/login", null, ("username", bob), ("password", "pw"))["login"]["token2"].Value<string>();
            // Bob queues first, so that alice's Random30 join below can pair with him.
            Post("queues/join/async", token, ("mmdata", "{\"gametype\":\"random30\"}"), ("deckslotnumber", "0"));
            CreateAccount(NewName());
            Run("click NewGame", "click Random30");
            // games/check returns bob's game; its id and row version are needed for each move.
            var game = Post("games/check", token)["game"];
            var id = game["gameid"].Value<int>();
            var rowVersion = game["rowversion"].Value<string>();
            // Sends one move for bob. The JSON carries the current row version and is encrypted
            // with the network key salted by the game id. The answer is decrypted the same way,
            // and its row version is returned for the next move.
            string Send(string moveType)
            {
                var move = JsonConvert.SerializeObject(new { RowVersion = rowVersion, MoveType = moveType, MoveData = new { }, ClientData = new { } });
                var sent = Post("games/send", token, ("gameid", id.ToString()), ("data", AesUtils.EncodeAesString(EpicServerCore.EpicConfig.networkKey.Salt(id), move).ToString()));
                return JObject.Parse(NetworkHelpers.DecryptAes(sent["data"].Value<string>(), EpicServerCore.EpicConfig.networkKey.Salt(id)).Value)["rowversion"].Value<string>();
            }
            // Where the deal gave alice the first answer, bob's move first hands the turn to him.
            if (!Screen.Contains("their turn | " + bob.ToUpperInvariant()))
            {
                // The returned row version is kept, because the next Send must carry it.
                rowVersion = Send("nextplayer1");
                // Refresh makes alice's list show bob's turn before the check below.
                Run("click Refresh");
            }
            Assert.Contains("their turn | " + bob.ToUpperInvariant(), Screen);

            // No Refresh is clicked after this move; WaitFor gives the change up to 30 settles to
            // arrive.
            Send("nextplayer2");
            Assert.True(WaitFor(() => Screen.Contains("your turn | " + bob.ToUpperInvariant())));
            Assert.Contains("[button] Alert(Clone) \"" + bob + " has moved: it is your turn\"", Screen);
            // The alert clicked on the list opens its game, and the list it leaves to stays one screen.
            Assert.StartsWith("== PlayScreen ==", Run("click Alert(Clone)"));
            // Once alice has moved, Pass waits until bob has.
            Assert.DoesNotContain("[button] Pass", Run("click Done"));
            Assert.StartsWith("== PlayOnlineTest ==", Run("click Menu", "click Exit"));

            // An announcement reaches the clients connected when it is posted: it is posted again
            // until the lobby's ticker, connecting, shows it.
            Run("click Back");
            // The announcement is posted again on every WaitFor round, up to 30 times, until the
            // ticker shows it.
            Assert.True(WaitFor(() =>
            {
                Post("radar/announce", null, ("message", "Server restart at noon"));
                return Screen.Contains("Announcement: Server restart at noon");
            }));
        }

        /// <summary>
        /// Settles the program up to 30 times, checking after each one; returns false if the
        /// condition never held.
        /// </summary>
        private static bool WaitFor(Func<bool> shown)
        {
            for (var i = 0; i < 30; i++)
            {
                Program.Settle();
                if (shown())
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Posts the form fields to a server path with an Auth header, which is empty when token is
        /// null, and parses the answer as a JSON object. ToDictionary throws if two fields share a
        /// name.
        /// </summary>
        private JObject Post(string path, string token, params (string name, string value)[] fields)
        {
            using var http = new HttpClient();
            http.DefaultRequestHeaders.Add("Auth", token ?? string.Empty);
            var answer = http.PostAsync(_server.BaseUrl + path, new FormUrlEncodedContent(fields.ToDictionary(f => f.name, f => f.value))).Result;
            return JObject.Parse(answer.Content.ReadAsStringAsync().Result);
        }

        // J23
        [Fact]
        public void TournamentAdAsksToLogInFirst()
        {
            // The ad button must be on the lobby before anyone logs in.
            Assert.Contains("[button] Ad \"Tournaments |", Screen);

            // Clicking the ad while logged out asks for an account first, then goes on to the
            // tournaments screen.
            Run("click Ad", "type Username " + NewName(), "type Password pw", "click CreateAccount");
            Assert.StartsWith("== Tournaments ==", Screen);
        }

        // J25
        [Fact]
        public void ConsoleRunsLobbyCommandsForDevelopersOnly()
        {
            // The console refuses the command before any developer login.
            Assert.False(qualenia.cardsystem.Console.Run("DebugSwitcher on"));
            CreateAccount(ServerFixture.DeveloperName);
            // Back returns to the lobby, and wait 1 lets the login settle before the command;
            // DebugSwitcher on must store "on" under DebugInfo.
            Run("click Back", "wait 1", "DebugSwitcher on");
            Assert.Equal("on", PlayerPrefs.GetString("DebugInfo"));

            // The debug game's AI moves when the Done of its view is clicked; Pass waits meanwhile.
            Run("StartRandom30Debug");
            // Passes up to 10 times until the AI's Done button appears.
            for (var i = 0; i < 10 && !Screen.Contains("[button] AIDone"); i++)
            {
                Run(Screen.Contains("[button] Done") ? "click Done" : "click Pass");
            }
            Assert.DoesNotContain("[button] Pass", Screen);
            // Counts the moves of the debug game saved under "test".
            int Moves() => SaveGameRepository.LoadGame("test").GameMoves.Moves.Count;
            var moves = Moves();
            Run("click AIDone");
            // Clicking AIDone must add at least one saved move.
            Assert.True(Moves() > moves);
            Run("click Menu", "click Exit");

            Run("click OnlinePlay");
            LogOut();
            Run("wait 1");
            // After logging out, the same command must be refused again.
            Assert.False(qualenia.cardsystem.Console.Run("DebugSwitcher off"));
        }

        // J26
        [Fact]
        public void TelemetryNamesTheUserAndJsonReachesTheServer()
        {
            var name = NewName();
            CreateAccount(name);
            // Telemetry's userid property must be the logged-in name.
            Assert.Equal(name, Telemetry.Instance.GetProps()["userid"]);

            var log = new List<string>();
            // Collects every logged message; it is removed again below so later tests do not keep
            // adding to this list.
            Action<string, string, LogType> keep = (message, stack, type) => log.Add(message);
            QualeniaLogger.LogEntryAdded += keep;
            WwwJsonSaver.SaveJsonOnServer("{\"encounter\":1}", "CampaignEncounter");
            // Up to 500 ticks 10 ms apart, about five seconds plus tick time, waiting for the
            // server's "Result is ok" log line.
            for (var i = 0; i < 500 && !log.Any(m => m.Contains("Result is ok")); i++)
            {
                EngineLoop.Tick();
                Thread.Sleep(10);
            }
            QualeniaLogger.LogEntryAdded -= keep;
            Assert.Contains(log, m => m.Contains("Result is ok"));
        }
    }
}

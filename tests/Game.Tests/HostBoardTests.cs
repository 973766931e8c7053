/*
 * Drives the host's board screens with typed commands through Run and checks the printed Screen
 * text. Pile pulls one named pile out of that text as object names and labels. PlayACard uses Pile
 * to find a playable champion, clicking Done or Pass between tries. Each test walks one flow from
 * the start: a vs-AI game and its log, leaving and resuming, drafting, a campaign fight, the
 * tutorial, deck building and bug reports. Two tests go further: one reads stored reports from the
 * server over HTTP, and one starts an AI-only board directly.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Text.RegularExpressions;
using EpicCardsShared;
using Host;
using Infrastructure;
using Newtonsoft.Json.Linq;
using qualenia.cardsystem;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// The board jobs through the host's scenes, typed as a player types them: the battleboard
    /// against the AI, its game log, leaving and resuming, the draft, the campaign, the tutorial
    /// and the deck builder (against the server stand-in).
    /// </summary>
    public class HostBoardTests : HostSession
    {
        /// <summary>
        /// Kept for BaseUrl, which is used to read the stored bug reports over HTTP.
        /// </summary>
        private readonly ServerFixture _server;

        public HostBoardTests(ServerFixture server) : base(server)
        {
            _server = server;
        }

        /// <summary>
        /// The cards printed in a pile ("Player.Hand"), by object name, with their labels.
        /// </summary>
        private static List<(string name, string label)> Pile(string pile)
        {
            // Matches the pile's header line, indented two spaces and ending in a colon, then
            // captures the run of "  [clickable]" lines right after it. A pile that is not on the
            // screen gives an empty section and so an empty list.
            var section = Regex.Match(Screen, "  " + Regex.Escape(pile) + ": [^\n]*\n((?:  \\[clickable\\][^\n]*\n?)*)").Groups[1].Value;
            // A name runs up to and including its first number in brackets, e.g. "dawnfield_squire
            // (62)". The quoted label after it is optional and comes back empty when it is
            // missing.
            return Regex.Matches(section, "\\[clickable\\] (.+?\\(\\d+\\))(?: +\"([^\"]*)\")?").Cast<Match>()
                .Select(m => (m.Groups[1].Value, m.Groups[2].Value)).ToList();
        }

        /// <summary>
        /// Passes (or keeps the mulligan's hand) until a champion of the hand can be played, then
        /// plays it; the card's name.
        /// </summary>
        private static string PlayACard()
        {
            // At most 40 rounds of trying and passing before giving up with the screen in the
            // exception.
            for (var i = 0; i < 40; i++)
            {
                // Only cards whose label contains both "can act" and "atk" are tried. A card that
                // opens without a Play button is closed and the next card is tried.
                foreach (var card in Pile("Player.Hand").Where(c => c.label.Contains("can act") && c.label.Contains("atk")))
                {
                    if (Run("click " + card.name).Contains("[button] Action1 \"Play\""))
                    {
                        Run("click Action1");
                        return card.name;
                    }
                    Run("click CloseCard");
                }
                // Done is clicked whenever it is shown, as on the opening-hand prompt; otherwise
                // Pass moves the turn on.
                Run(Screen.Contains("[button] Done") ? "click Done" : "click Pass");
            }
            throw new Exception("no card could be played:\n" + Screen);
        }

        // J6, J7
        [Fact]
        public void BeginnerGameIsPlayedWithTypedInputAndEndsWithItsLog()
        {
            Run("click VsAi", "click BeginnerGood");
            Assert.StartsWith("== PlayScreen ==", Screen);
            Assert.Contains("Effect: Mulligan", Screen);

            var played = PlayACard();
            // The played card's name must be gone from the hand.
            Assert.DoesNotContain(played, string.Join(" ", Pile("Player.Hand").Select(c => c.name)));

            // The log is opened from the in-game menu and must hold the start line and entries
            // from both sides.
            var log = Run("click Menu", "click GameLog");
            Assert.Contains("Text: Game started", log);
            Assert.Contains("Ai: ", log);
            Assert.Contains("Player: Plays ", log);

            // Conceding must show a loss, and Continue must lead back to the vs-AI screen.
            var end = Run("click CloseLog", "click Menu", "click Concede", "click Yes");
            Assert.Contains("Result: You have lost...", end);
            Assert.StartsWith("== VSAITest ==", Run("click Continue"));
        }

        // J6, J25: effects triggered together are chosen from a popup while Pass waits; the board
        // console's gold shows at once
        [Fact]
        public void EffectsTriggeredTogetherAreChosenFromTheirPopup()
        {
            // Creates the developer account before the game, so the console commands below run.
            // Back returns to the lobby, and wait 1 lets the account step finish.
            Run("click OnlinePlay", "type Username " + ServerFixture.DeveloperName, "type Password pw", "click CreateAccount", "click Back", "wait 1");
            Run("click VsAi", "click BeginnerEvil", "click Done");
            // Passes up to 40 times until the phase line shows the player's main phase, where
            // cards can be played.
            for (var i = 0; i < 40 && !Screen.Contains("Phase: Player's Turn / Main phase"); i++)
            {
                Run(Screen.Contains("[button] Done") ? "click Done" : "click Pass");
            }
            // Console commands put one card in play and another in hand, so the triggered effects
            // do not depend on the deal.
            Run("AddCardToLocation ashwing_gargoyle InPlay", "AddCardToLocation soulrend_fiend Hand");
            // The output of SetGold must already show gold 5 on the player's line, without any
            // further command.
            Assert.Matches("MyPlayer \"Player \\| health \\| \\d+ \\| gold \\| 5 ", Run("SetGold 5"));

            // Reads the opponent's health from its status line; int.Parse throws if that line is
            // missing.
            int OppHealth() => int.Parse(Regex.Match(Screen, "OppPlayer \"Ai \\| health \\| (\\d+)").Groups[1].Value);
            var health = OppHealth();
            var choices = Run("click " + Pile("Player.Hand").First(c => c.name.StartsWith("soulrend_fiend")).name, "click Action1");
            Assert.Contains("[button] Button-Deal 1 damage to your opponent. \"Deal 1 damage to your opponent.\"", choices);
            Assert.Contains("[button] Button-Break target champion \"Break target champion\"", choices);
            // Pass must be hidden while a choice is pending.
            Assert.DoesNotContain("[button] Pass", choices);

            Run("click Button-Deal 1 damage to your opponent.");
            // The damage choice lowers the opponent's health by exactly one, e.g. from 20 to 19.
            Assert.Equal(health - 1, OppHealth());
        }

        // J26
        [Fact]
        public void BugReportFromTheGameMenuReachesTheServer()
        {
            // The report is filed from inside a running vs-AI game, with a description used later
            // to find it.
            Run("click VsAi", "click BeginnerGood", "click Menu", "click BugReport", "type Description Squire cannot attack");
            Assert.Contains("ReportStatus: The report was sent.", Run("click Send"));

            // Reads the stored reports of kind "bug report" straight from the server. Single fails
            // if none or several carry this description.
            var kept = JObject.Parse(new HttpClient().GetStringAsync(_server.BaseUrl + "reports?kind=bug%20report").Result);
            var report = kept["reports"].Single(r => (string)r["description"] == "Squire cannot attack");
            Assert.Equal("local", (string)report["gameid"]);
            // Provider names are sorted before comparing, so their order in the report does not
            // matter.
            Assert.Equal(new[] { "EpicBugReporterBattleboard", "EpicBugReporterProdLogsBattleboard" }, report["json"]["providers"].Values<string>().OrderBy(n => n));
            Assert.Contains("[Log] ", (string)report["log"]);
        }

        // J8
        [Fact]
        public void LeftGameIsResumedFromTheLobby()
        {
            Run("click VsAi", "click BeginnerEvil");
            var played = PlayACard();
            // The played card may already have left play, so both in play and the discard pile
            // count.
            var before = Pile("Player.InPlay").Concat(Pile("Player.Discard")).Select(c => c.name).ToList();
            Assert.Contains(played, before);

            // Exit leaves the board and Back returns to the lobby; clicking VsAi again must offer
            // the saved game.
            Run("click Menu", "click Exit", "click Back");
            Assert.Contains("Do you wish to resume it?", Run("click VsAi"));
            Run("click Button1");

            Assert.StartsWith("== PlayScreen ==", Screen);
            var after = Pile("Player.InPlay").Concat(Pile("Player.Discard")).Select(c => c.name).ToList();
            Assert.Contains(played, after);
        }

        // J12
        [Fact]
        public void DraftAgainstTheAiEndsInABattleWithTheDraftedDecks()
        {
            Run("click VsAi", "click Draft");
            Assert.StartsWith("== DraftBoard2 ==", Screen);
            // Takes up to 200 steps while the draft board shows. It clicks Submit when shown,
            // otherwise picks the first pack card labelled "?", otherwise waits a second.
            for (var i = 0; i < 200 && Screen.StartsWith("== DraftBoard2 =="); i++)
            {
                var pack = Regex.Match(Screen, "Hand: Your pack[^\n]*\n((?:  \\[clickable\\][^\n]*\n?)*)").Groups[1].Value;
                // A card whose label is "?" counts as unpicked. Multiline lets $ match at the end
                // of each line.
                var unpicked = Regex.Matches(pack, "\\[clickable\\] (\\S+) \"\\?\"$", RegexOptions.Multiline).Cast<Match>().Select(m => m.Groups[1].Value).FirstOrDefault();
                Run(Screen.Contains("[button] Submit") ? "click Submit" : unpicked != null ? "click Hand/" + unpicked : "wait 1");
            }

            Assert.StartsWith("== PlayScreen ==", Screen);
            Assert.Contains("Effect: Mulligan", Screen);
            // The battle screen must show a deck count of 25.
            Assert.Contains("deck | 25", Screen);
        }

        // J14
        [Fact]
        public void CampaignEncounterIsFoughtAndItsResultShownOnTheMap()
        {
            Assert.Contains("WORK IN PROGRESS!", Run("click Campaign"));
            // Button1 closes the notice, and POI_2 opens the encounter checked by name.
            var story = Run("click Button1", "click POI_2");
            Assert.Contains("Name: Grave Robbers", story);

            Run("click Fight");
            Assert.StartsWith("== PlayScreen ==", Screen);
            Assert.Contains("OppPlayer \"Ai", Screen);
            // Done keeps the opening hand, then the fight is conceded at once.
            Run("click Done", "click Menu", "click Concede", "click Yes");

            // Continue goes back to the campaign map, which must show the loss and offer Restart.
            var map = Run("click Continue");
            Assert.StartsWith("== CampaignScreen ==", map);
            Assert.Contains("Result: BATTLE LOST", map);
            Assert.Contains("[button] Continue \"Restart\"", map);
        }

        // J15
        [Fact]
        public void FirstTutorialChapterLeadsThroughItsFirstSteps()
        {
            Assert.Contains("Welcome to the battle!", Run("click Tutorial", "click Chapter1"));
            Assert.Contains("This hand is a good one: keep it.", Run("click Next"));
            var play = Run("click Next");
            Assert.Contains("Drag the", play);
            // The tutorial deals this card under a fixed object name, so the same name is clicked
            // below.
            Assert.Contains("dawnfield_squire (62)", play);

            // Action1 plays the card; it must then be in play, and the tutorial must show its next
            // message.
            Run("click dawnfield_squire (62)", "click Action1");
            Assert.Contains("dawnfield_squire (62)", string.Join(" ", Pile("Player.InPlay").Select(c => c.name)));
            Assert.Contains("Well done!", Screen);
        }

        // J17
        [Fact]
        public void DeckIsBuiltValidatedAndSavedToItsSlot()
        {
            // The user name is "b" plus eight hex digits of a new GUID, so each run gets a new,
            // empty account and its deck goes to slot #1.
            Run("click DeckBuilder", "type Username " + "b" + Guid.NewGuid().ToString("N").Substring(0, 8), "type Password pw", "click CreateAccount", "click NewDeck");
            Assert.StartsWith("== DeckBuilderTest ==", Screen);

            // Autosave is toggled from the menu before editing. Searching and clicking the first
            // pool card, then Add twice, puts two copies in the deck.
            var deck = Run("click Menu", "click Autosave", "click CloseMenu",
                "type Search gravepit", "click PoolCards/Card(Clone)", "click Add", "click Add", "click CloseCard");
            Assert.Contains("CardsInDeck: 2", deck);
            Assert.Contains("Group: 2 Free Champions", deck);
            // Removing one copy leaves one, and the group label turns singular.
            Assert.Contains("Group: 1 Free Champion", Run("click Card(Clone)", "click Remove", "click CloseCard"));
            // One card is below the 60-card minimum, so the deck shows as not valid.
            Assert.Contains("You need (at least) 60 cards", Run("click NotValid"));

            Run("click Button1", "click Menu", "click SaveDeck");
            Assert.Contains("Are you sure you want to save this deck?", Screen);
            // After confirming, the list must show slot #1 with one card, so the deck is saved
            // even though it is not valid.
            Run("click Button1", "wait 1", "click Back", "click DeckBuilder");
            Assert.Contains("Deck #1 | 1 cards", Screen);
        }

        // The board with the AI on both sides, started as the vs-AI screen starts it.
        [Fact]
        public void AiAgainstAiGameRunsToItsEnd()
        {
            // Set before StartBoard, so the board is built with this animation speed.
            PlayerPrefs.SetFloat("Settings.AnimationsSpeed", 0.05f);
            // Each AI player gets a deck resource's raw text, not parsed and rewritten as in
            // EngineTests.
            AiGamePlayer Ai(string name, string deck) =>
                new AiGamePlayer(name, "Succubus", "good1", 30, new DeckOptions(Resources.Load<TextAsset>("Decks/" + deck).text), true);
            // Both callbacks are empty, so the end is detected from the screen text instead.
            var start = new StartAiApi(4242, Ai("North", "beginner_good"), Ai("South", "beginner_evil"), m => { }, (w, r) => { });
            // Needs a Nav2Screen already in the scene; FindObjectOfType returns whichever one it
            // finds.
            BattleboardUIController.StartBoard(UnityEngine.Object.FindObjectOfType<Nav2Screen>(), start);

            // Waits up to 180 seconds of real time for a result line, ticking through
            // EngineTests.RunUntil; the screen text is the failure message.
            var ended = EngineTests.RunUntil(() => Screen.Contains("Result: "), 180);
            Assert.True(ended, Screen);
        }
    }
}

/*
 * Tests computer players and Lua scripts by playing real games to the end. PlayThrough is used for
 * controller-driven games: it registers one view per seat and waits until both views report the
 * end. PlayOut is used for context-driven games: it executes whichever seat's function matches the
 * acting player and keeps the returned context. Games from either helper are checked with
 * AssertWonOnHealth. The campaign test plays no game: it checks the decks, health and rewards a
 * Lua campaign and its first encounter give.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.IO;
using System.Linq;
using com.belvaro;
using epic.campaign2;
using EpicCardsShared;
using EpicServerCore;
using MoonSharp.Interpreter;
using Newtonsoft.Json;
using UnityEngine;
using Xunit;
using Assert = Xunit.Assert;

namespace Game.Tests
{
    /// <summary>
    /// The rules engine's other computer players and scripts, each run once the way its own code
    /// sets out: view bots and DumbAi through their game controllers, EpicAi on an encounter, a
    /// Lua player through MoonsharpAi and ScriptGame, and a Lua campaign with its encounter.
    /// </summary>
    public class BotTests
    {
        /// <summary>
        /// Both helpers use this bound: PlayThrough stops waiting once more than 1000 moves have
        /// executed, and PlayOut fails when it reaches its 1000th move.
        /// </summary>
        private const int MoveCap = 1000;

        // Both seats get random 30-card decks from the card database; North starts. Each seat's
        // view comes from the test; the player loop runs until both views hear the end.
        private static T PlayThrough<T>(bool ai, Func<T, ViewBase> view) where T : GameController
        {
            EngineTests.ResetEngine();
            var controller = new GameObject("Game").AddComponent<T>();
            var players = new List<GamePlayer>
            {
                new GamePlayer(0, "North", "Succubus", "good1") { IsFirst = true, IsAi = ai },
                new GamePlayer(1, "South", "Succubus", "good1") { IsAi = ai },
            };
            controller.Setup(players, new QualeniaRandom(99), GameConfig.GetConfig(GameType.AI, new UnityXmlLoader()), 0);
            // Each view adds the winner it is told of, so a count of 2 means both seats heard the
            // end.
            var heard = new List<int>();
            foreach (var player in players)
            {
                // The view factory is called once per player, so each seat gets its own view.
                var seat = view(controller);
                seat.EndGameAction += (winner, reason) => heard.Add(winner);
                controller.RegisterView(player, seat);
            }
            var moves = 0;
            // Moves are counted only to bound the wait below.
            controller.MoveExecuted = (move, isOpp, state) => moves++;
            // FinishStartGame is subscribed before StartGame so it is already in place if
            // StartGame raises GameStarted.
            controller.GameStarted += controller.FinishStartGame;
            controller.StartGame();
            // The wait ends on the first of three things: both views heard the end, the move count
            // passed MoveCap, or the controller recorded an exception.
            EngineTests.RunUntil(() => heard.Count == 2 || moves > MoveCap || !string.IsNullOrEmpty(controller.moveExecutionException), 30);
            Assert.True(heard.Count == 2, $"no end after {moves} moves in {controller.State.Phase.Name}: {controller.moveExecutionException}");
            // Both views must report the same winner that the game state holds.
            Assert.All(heard, winner => Assert.Equal(controller.State.WinnerId, winner));
            return controller;
        }

        // A game won by bringing the loser's health to zero: the players played and attacked.
        private static void AssertWonOnHealth(GameState state)
        {
            Assert.Equal(EndGameReason.ZeroHealth, state.EndGameReason);
            // Seat ids are 0 and 1, so 1 - WinnerId is the loser: a winner of 0 checks player 1.
            Assert.True(state.GetPlayer(1 - state.WinnerId).Health <= 0);
        }

        // Executes each seat's move in turn on the context until the game ends.
        private static GameContext PlayOut(GameContext ctx, Func<GameContext, GameMove> north, Func<GameContext, GameMove> south)
        {
            // GameEnded is checked before every move, and each Execute returns the context used
            // for the next step.
            for (var i = 0; !ctx.State.GameEnded; i++)
            {
                Assert.True(i < MoveCap, "no end after " + MoveCap + " moves in " + ctx.State.Phase.Name);
                ctx = (ctx.State.ActingPlayer.PlayerId == 0 ? north : south)(ctx).Execute(ctx);
            }
            return ctx;
        }

        private static void LoadCardDatabase()
        {
            EngineTests.ResetEngine();
            // This runs after the reset, so the static CardDatabase.Cards holds the "CardsDB"
            // asset for the test.
            CardDatabase.Cards = JsonConvert.DeserializeObject<DbCard[]>(Resources.Load<TextAsset>("CardsDB").ToString());
        }

        private static string Data(string file) => File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Data", file));

        [Fact]
        public void TwoViewBotsPlayAGameThroughTheControllerToAWinner()
        {
            // With IsAi false, every move comes from the two AiViewImpl views.
            AssertWonOnHealth(PlayThrough<GameController>(false, c => new AiViewImpl(c).view).State);
        }

        [Fact]
        public void DumbAiPlaysBothSeatsThroughTheAiControllerToAWinner()
        {
            // With IsAi true, the views are plain ViewBase objects that only hear events, so the
            // AiGameController supplies the moves.
            AssertWonOnHealth(PlayThrough<AiGameController>(true, c => new ViewBase()).State);
        }

        [Fact]
        public void AnEncounterPlayedByEpicAiPlaysAndAttacksByItsTurnPhases()
        {
            EngineTests.ResetEngine();
            // The asset is registered under Encounters/epic_ai_raiders, the folder and name passed
            // to CardScriptController below.
            Resources.RegisterAsset("Encounters/epic_ai_raiders", new TextAsset(Data("epic_ai_raiders.xml")));
            var loader = new UnityXmlLoader();
            var random = new QualeniaRandom(7);
            // The encounter shares its random source with the game state built below.
            var encounter = new CardScriptController("epic_ai_raiders", "Encounters", random, loader);
            var players = new[]
            {
                new GamePlayer(0, "Player", "MurderousNecromancer", "good1") { IsFirst = true },
                new GamePlayer(1, encounter.AI.Name, encounter.AI.Avatar, "good1", encounter.AI.Deck, encounter.AI.Health) { IsAi = true },
            };
            var epicAi = new EpicAi(encounter);
            var ctx = new GameContext(new GameState(random, GameConfig.GetConfig(GameType.AI, loader)), players).StartGame();
            // This is checked before any move, so 20 is the starting health the encounter gave the
            // AI seat.
            Assert.Equal(20, ctx.State.GetPlayer(1).Health);

            var aiMoves = new List<GameMove>();
            ctx = PlayOut(ctx, c =>
            {
                var ai = new NewEpicAi(c);
                ai.AttackAi();
                ai.Play();
                // Match yields the move the AI chose, or GetDefaultMove when it chose none.
                return ai.Move.Match(m => m, ai.GetDefaultMove);
            }, c =>
            {
                var move = epicAi.NextMove(c);
                // Every EpicAi move is kept so the test can check below that it both played cards
                // and attacked.
                aiMoves.Add(move);
                return move;
            });

            AssertWonOnHealth(ctx.State);
            Assert.Contains(aiMoves, m => m is PlayCardMove);
            Assert.Contains(aiMoves, m => m is DeclareAttackersMove);
        }

        [Fact]
        public void ALuaScriptChoosesOnePlayersMovesThroughScriptGameAndWins()
        {
            LoadCardDatabase();
            // MoonSharp needs the type registered before a MoonsharpAi instance can be passed to
            // Lua.
            UserData.RegisterType<MoonsharpAi>();
            var lua = new Script();
            // Running the file defines the global function north that is called below.
            lua.DoString(Data("north_player.lua"));
            var game = new ScriptGame(null, new UnityXmlLoader());
            game.Init(new[] { "3 bramblecoat_wolf" }, new[] { "0 lantern_warden" });

            var ctx = PlayOut(game.gameContext, c =>
            {
                var ai = new MoonsharpAi(c);
                // The Lua function gets the wrapper for the current context and picks a move
                // through it; the move is read back from ai.Move.
                lua.Call(lua.Globals["north"], ai);
                return ai.Move.Match(m => m, ai.GetDefaultMove);
            }, c => new MoonsharpAi(c).GetDefaultMove());

            AssertWonOnHealth(ctx.State);
            Assert.Equal(0, ctx.State.WinnerId);
        }

        [Fact]
        public void ALuaCampaignGivesItsDeckAndAnEncounterWithItsDeckHealthAndRewards()
        {
            LoadCardDatabase();
            var campaign = CampaignScript.Load(Data("campaign.lua"), CardDatabase.Cards.ToImmutableList());
            campaign.Init();
            // The cast fails the test unless the main loop's first step is an encounter.
            var encounter = ((LoopEncounter)campaign.RunMainLoop()).Script;
            var start = encounter.Start();

            Assert.Equal(new[] { "bramblecoat_wolf x20", "lantern_warden x10" }, campaign.Deck.Items.Select(i => i.Name + " x" + i.Count));
            Assert.Equal("Lantern Watch", encounter.Name);
            Assert.Equal(20, start.AiHealth);
            var good = CardDatabase.Cards.Where(c => c.alignment == "good").Take(2).Select(c => c.stringId + " x1");
            // The AI deck is the first two good cards in the database, once each, followed by 28
            // lantern wardens, which makes 30 cards.
            Assert.Equal(good.Append("lantern_warden x28"), start.AiDeck.Items.Select(i => i.Name + " x" + i.Count));
            var reward = Assert.IsType<EncounterCardReward>(encounter.GetResult(true));
            Assert.Equal((2, "mossback_giant"), (reward.Count, reward.Card));
            // A lost encounter gives the empty result instead of a card reward.
            Assert.IsType<EncounterEmptyResult>(encounter.GetResult(false));
        }
    }
}

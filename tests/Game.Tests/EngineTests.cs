/*
 * Runs one whole AI-against-AI game through the rules engine and checks how it ended. ResetEngine
 * clears the engine loop and points card resources and persistent data at folders for this run.
 * PlayAiGame then builds two AI players with beginner decks and wires StartAiApi's move and end
 * callbacks into a PlayedGame record. It starts the controller and ticks the loop through RunUntil
 * until a winner is recorded or two minutes of real time pass. The test then compares that winner
 * and reason with the controller's final state.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using EpicCardsShared;
using EpicServerCore;
using Infrastructure;
using UnityEngine;
using Xunit;
using Assert = Xunit.Assert;

namespace Game.Tests
{
    /// <summary>
    /// The rules engine as the program joins it: StartAiApi driving an AiScriptedGameController on
    /// a GameObject, cards read by UnityXmlLoader from the program's Resources, the player loop
    /// ticking.
    /// </summary>
    public class EngineTests
    {
        /// <summary>
        /// Call this before any game starts. Each call builds a new GUID folder name under the temp
        /// path for persistent data, so a run never shares that folder with an earlier run.
        /// </summary>
        internal static void ResetEngine()
        {
            EngineLoop.Reset();
            Debug.WriteToConsole = false;
            // Resources are read from a Resources folder beside the test assembly, so
            // Resources.Load only finds files copied to the build output.
            Resources.RootPath = Path.Combine(AppContext.BaseDirectory, "Resources");
            Application.persistentDataPath = Path.Combine(Path.GetTempPath(), "gametests", Guid.NewGuid().ToString("N"));
        }

        /// <summary>
        /// The alignment is appended as it stands, so "good" reads Decks/beginner_good. The text is
        /// parsed by DeckValidator and written back out with Deck.ToJson for DeckOptions.
        /// </summary>
        internal static DeckOptions BeginnerDeck(string alignment)
        {
            var deck = DeckValidator.DeckFromString(Resources.Load<TextAsset>("Decks/beginner_" + alignment).text);
            return new DeckOptions(Deck.ToJson(deck));
        }

        private class PlayedGame
        {
            public readonly List<GameMove> Moves = new List<GameMove>();
            /// <summary>
            /// -1 means the end callback has not fired yet; PlayAiGame waits for a value of zero or
            /// more.
            /// </summary>
            public int Winner = -1;
            public EndGameReason Reason;
            public AiScriptedGameController Controller;
        }

        /// <summary>
        /// Returns after the end callback fires or after 120 seconds. A timeout is not reported
        /// here, so callers see Winner still at -1.
        /// </summary>
        private static PlayedGame PlayAiGame(int seed)
        {
            var game = new PlayedGame();
            // The two players differ only in name and deck alignment. The move callback records
            // each move for the failure message, and the end callback stores the winner and reason
            // that end the wait below.
            var start = new StartAiApi(seed,
                new AiGamePlayer("North", "Succubus", "good1", 30, BeginnerDeck("good"), true),
                new AiGamePlayer("South", "Succubus", "good1", 30, BeginnerDeck("evil"), true),
                move => game.Moves.Add(move), (winner, reason) => { game.Winner = winner; game.Reason = reason; });
            game.Controller = new GameObject("Game").AddComponent<AiScriptedGameController>();
            var view = new ViewBase();
            // Hooked up before StartGame, so an end raised by the view reaches start.EndGame.
            view.EndGameAction += start.EndGame;
            view.GameController = start.StartGame(view, game.Controller);
            game.Controller.StartGame();
            RunUntil(() => game.Winner >= 0, 120);
            return game;
        }

        /// <summary>
        /// Ticks the player loop until the condition holds or the real-time limit passes; moves
        /// run on worker threads, so frames alone don't measure the wait.
        /// </summary>
        internal static bool RunUntil(Func<bool> condition, double seconds)
        {
            var clock = System.Diagnostics.Stopwatch.StartNew();
            while (!condition())
            {
                if (clock.Elapsed.TotalSeconds > seconds)
                {
                    return false;
                }
                // Sleep(0) gives up the time slice between ticks so the worker threads running
                // moves can make progress.
                EngineLoop.Tick();
                System.Threading.Thread.Sleep(0);
            }
            return true;
        }

        [Fact]
        public void TwoAiPlayersPlayAWholeGameToAWinner()
        {
            ResetEngine();
            var game = PlayAiGame(1234);

            // Checked first: if the game never ended, Winner is -1 and GetPlayer below would be
            // handed 2.
            Assert.True(game.Winner == 0 || game.Winner == 1, "no winner after " + game.Moves.Count + " moves");
            Assert.True(game.Controller.State.GameEnded);
            var loser = game.Controller.State.GetPlayer(1 - game.Winner);
            // A ZeroHealth end requires the loser at or below zero health; any other reason must
            // be DeckEmpty.
            Assert.True(game.Reason == EndGameReason.ZeroHealth ? loser.Health <= 0 : game.Reason == EndGameReason.DeckEmpty,
                "ended by " + game.Reason + " with the loser at " + loser.Health);

            // The AI weighs a card by its best evaluation.
            var card = new ActionCard { Evals = { new CardEval { Weight = 2 }, new CardEval { Weight = 7 } } };
            // The higher weight is second in the list, so this fails if HighestEval simply
            // returned the first entry.
            Assert.Equal(7, card.HighestEval.Weight);
        }
    }
}

/*
 * These tests drive the card engine through its own moves and check combat, gold, drawing, deck
 * validation, saved-game replay and effect descriptions. NewGame starts a seeded AI game. Run
 * executes a move and then calls Settle, which answers whatever effects are waiting. PassUntil,
 * NextTurnOf and Attack build on Run, so every state a test asserts on has no effect left waiting.
 * The validation tests send beginner decks, as JSON, to DeckValidator against the CardsDB text.
 * The replay test saves moves through SaveGameRepository and then resumes the game from them in a
 * second AiScriptedGameController.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using com.belvaro;
using EpicCardsShared;
using EpicServerCore;
using Infrastructure;
using UnityEngine;
using Xunit;
using Assert = Xunit.Assert;

namespace Game.Tests
{
    /// <summary>
    /// Combat, gold, drawing, deck validation and resuming a saved game, through the engine's moves
    /// over the program's cards, picked from CardsDb by their stats (offense/defense, gold cost).
    /// </summary>
    public class RulesTests
    {
        // Both opening hands kept; North (player 0) starts, in its main phase.
        private static GameContext NewGame(DeckOptions southDeck = null)
        {
            // Every test in this class calls EngineTests.ResetEngine before it loads cards or
            // config, either here or directly.
            EngineTests.ResetEngine();
            var config = GameConfig.GetConfig(GameType.AI, new UnityXmlLoader());
            var players = new[]
            {
                new GamePlayer(0, "North", "Succubus", "good1", EngineTests.BeginnerDeck("wild")) { IsFirst = true },
                new GamePlayer(1, "South", "Succubus", "good1", southDeck ?? EngineTests.BeginnerDeck("good")),
            };
            // StartGame's result is settled at once, so a test never begins with an opening effect
            // still waiting for an answer.
            return Settle(new GameContext(new GameState(new QualeniaRandom(4321), config), players).StartGame());
        }

        // Answers pending effects as a player would: keeps its hand, takes the proposed damage split.
        private static GameContext Settle(GameContext ctx)
        {
            // Loops while effects are resolving and the game has not ended. The counter fails the
            // test after 20 rounds rather than spinning forever on an effect that keeps queueing
            // more.
            for (var i = 0; ctx.State.ResolvingTriggers && !ctx.State.GameEnded; i++)
            {
                Assert.True(i < 20, "effects never settle");
                // Only the front of the queue is answered each round. The queue is read again from
                // the context that the answer returns.
                var top = ctx.State.EffectsQueue.First();
                // The damage pattern is tested first, so an info that matches both patterns gets
                // its proposed assignments back. A targeted effect gets an empty target list.
                // Anything else is just resolved.
                GameMove move = top is AssignDamageEffectInfo d ? new ResolveAssignDamageEffectMove(d.Id, d.Assignments)
                    : top is TargetedEffectInfo ? new ResolveTargetedEffectMove(top.Id, new List<EffectTarget>())
                    : new ResolveEffectMove(top.Id);
                // Executing a move returns a new context, so ctx must be reassigned or the next
                // round would read the old queue.
                ctx = move.Execute(ctx);
            }
            return ctx;
        }

        /// <summary>
        /// Settling after every move means the caller's next check or move never runs against
        /// pending effects.
        /// </summary>
        private static GameContext Run(GameContext ctx, GameMove move) => Settle(move.Execute(ctx));

        /// <summary>
        /// The condition is checked before the first pass, so a state that already satisfies it is
        /// returned unchanged.
        /// </summary>
        private static GameContext PassUntil(GameContext ctx, Func<GameState, bool> done)
        {
            for (var i = 0; !done(ctx.State); i++)
            {
                // Fails after 30 passes, or if the game ends first. A condition of s.GameEnded
                // exits through the loop test before this check runs, so it still succeeds.
                Assert.True(i < 30 && !ctx.State.GameEnded, "stuck in " + ctx.State.Phase.Name);
                ctx = Run(ctx, new PassMove(PassEnum.Normal));
            }
            return ctx;
        }

        // Passes until the player's next turn, in its main phase with the initiative.
        private static GameContext NextTurnOf(GameContext ctx, int player)
        {
            // The turn number is taken before passing. Requiring a higher number keeps a player
            // who is already in its main phase from matching at once.
            var turn = ctx.State.GetPlayer(player).TurnNumber;
            return PassUntil(ctx, s => s.GetPlayer(player).TurnNumber > turn && s.Phase.Is(GamePhaseEnum.Cur_MainPhase)
                && s.InitiativePlayer.PlayerId == player);
        }

        /// <summary>
        /// Returns the highest Id among all cards with this StringId as the new card's Id. With two
        /// copies of a card, each call returns a different Id.
        /// </summary>
        private static int Place(ref GameContext ctx, CardLocation where, string card, int owner)
        {
            ctx = TestContextHelper.AddCard(where, card, owner, ctx);
            return ctx.State.AllCards.Where(c => c.StringId == card).Max(c => c.Id);
        }

        // North's champion attacks; South blocks with the given champions when asked to block.
        private static GameContext Attack(GameContext ctx, int attacker, params int[] blockers)
        {
            ctx = Run(ctx, new DeclareAttackersMove(attacker));
            // Stops either at the block phase or when the attack is over without one.
            ctx = PassUntil(ctx, s => s.Phase.Is(GamePhaseEnum.Block) || !s.IsAttacking);
            // With no blockers given, the block phase, if it comes, is passed through, so the
            // attack goes unblocked.
            if (blockers.Any())
            {
                Assert.True(ctx.State.Phase.Is(GamePhaseEnum.Block), "South was never asked to block");
                ctx = Run(ctx, new DeclareBlockersMove(blockers));
            }
            // The attack is finished only when IsAttacking is false, after damage has been dealt.
            return PassUntil(ctx, s => !s.IsAttacking);
        }

        private static GameContext BoardReady(out int attacker, string attackerCard, out int blocker, string blockerCard)
        {
            var ctx = NewGame();
            attacker = Place(ref ctx, CardLocation.InPlay, attackerCard, 0);
            // With no blocker card, nothing is placed for South and the blocker Id is -1.
            blocker = blockerCard == null ? -1 : Place(ref ctx, CardLocation.InPlay, blockerCard, 1);
            // A champion put into play is deploying until its controller's next turn.
            return NextTurnOf(ctx, 0);
        }

        [Fact]
        public void BlockerWhoseDefenseTheAttackerReachesIsBrokenIntoItsOwnersDiscardPile()
        {
            var ctx = Attack(BoardReady(out var giant, "mossback_giant", out var warden, "lantern_warden"), giant, warden);

            Assert.Contains(ctx.State.GetCards(CardLocation.Discard, 1), c => c.Id == warden); // Lantern Warden 2/3
            var survivor = ctx.State.GetCard<Champion>(giant); // Mossback Giant 6/6
            Assert.Equal(CardLocation.InPlay, survivor.Location);
            // The Giant's 6 offense reaches the Warden's 3 defense and breaks it. The Warden's 2
            // offense stays on the Giant as damage. South keeps 30 health because the attack was
            // blocked.
            Assert.Equal(2, survivor.Damage(ctx.State));
            Assert.Equal(30, ctx.State.GetPlayer(1).Health);
        }

        [Fact]
        public void UnblockedAttackersOffenseComesOffTheDefendingPlayersHealth()
        {
            var ctx = Attack(BoardReady(out var wolf, "bramblecoat_wolf", out _, null), wolf);

            // South starts at 30, and the Wolf's 2 offense takes it to 28.
            Assert.Equal(28, ctx.State.GetPlayer(1).Health); // Bramblecoat Wolf 2/2
            Assert.Equal(CardPosition.Expended, ctx.State.GetCard<Champion>(wolf).Position);

            // Readying it, as a turn's start does, makes a new state; the state it came from keeps
            // it expended.
            var readied = ctx.State.WithCards(c => ((Champion)c).SetPosition(CardPosition.Prepared), c => c.Id == wolf);
            Assert.Equal(CardPosition.Prepared, readied.GetCard<Champion>(wolf).Position);
            Assert.Equal(CardPosition.Expended, ctx.State.GetCard<Champion>(wolf).Position);
        }

        [Fact]
        public void AScriptedAiAttacksOnceWithEachCardItsSelectorPicks()
        {
            var ctx = NewGame();
            Place(ref ctx, CardLocation.InPlay, "bramblecoat_wolf", 0);
            Place(ref ctx, CardLocation.InPlay, "bramblecoat_wolf", 0);
            ctx = NextTurnOf(ctx, 0);

            // An encounter's AI attack action whose selector picks one of two copies.
            var attack = (DeclareAttackersMove)new DeclareAttackers
            {
                MaxAttackers = 2,
                TargetSelector = CardRepository.ParseCardsTargetSelector("Current.InPlay.CanAttack.Take(1)")
            }.Execute(ctx);
            Assert.Single(attack.Attackers);
        }

        [Fact]
        public void BreakthroughCarriesOffenseBeyondTheBlockersDefenseToThePlayer()
        {
            var ctx = Attack(BoardReady(out var ceratops, "thunderhoof_ceratops", out var squire, "dawnfield_squire"), ceratops, squire);

            Assert.Equal(CardLocation.Discard, ctx.State.GetCard<GameCard>(squire).Location);
            // Ceratops 5 offense minus Squire 2 defense leaves 3 to carry over, so 30 minus 3 is
            // 27.
            Assert.Equal(27, ctx.State.GetPlayer(1).Health); // Thunderhoof Ceratops 5/4 over Dawnfield Squire 1/2
        }

        [Fact]
        public void OnlyAnAirborneChampionMayBlockAnAirborneAttacker()
        {
            var ctx = BoardReady(out var seraph, "sunwing_seraph", out var warden, "lantern_warden");
            var pegasus = Place(ref ctx, CardLocation.InPlay, "brightmane_pegasus", 1);
            ctx = Run(ctx, new DeclareAttackersMove(seraph));
            ctx = PassUntil(ctx, s => s.Phase.Is(GamePhaseEnum.Block) || !s.IsAttacking);
            Assert.True(ctx.State.Phase.Is(GamePhaseEnum.Block), "South was never asked to block");

            // GetActionCards is read during the block phase. Only South's cards marked CanBlock
            // are kept, so this is the list a blocker could choose from.
            var blockers = ctx.GetActionCards().Where(a => a.CanBlock).Select(a => a.Id).ToList();
            Assert.Equal(new[] { pegasus }, blockers); // not the Lantern Warden
        }

        [Fact]
        public void PlayingACardSpendsGoldAndACardThePlayerCannotPayForIsNotPlayable()
        {
            var ctx = NewGame();
            // North starts its first main phase with 1 gold.
            Assert.Equal(1, ctx.State.GetPlayer(0).Gold);
            var giant = Place(ref ctx, CardLocation.Hand, "mossback_giant", 0);
            var ceratops = Place(ref ctx, CardLocation.Hand, "thunderhoof_ceratops", 0);
            var wolf = Place(ref ctx, CardLocation.Hand, "bramblecoat_wolf", 0);

            // The Giant costs 1, so playing it spends all of North's gold.
            ctx = Run(ctx, new PlayCardMove(giant));
            Assert.Equal(CardLocation.InPlay, ctx.State.GetCard<GameCard>(giant).Location);
            Assert.Equal(0, ctx.State.GetPlayer(0).Gold);

            var playable = ctx.GetActionCards().Where(a => a.CanPlay).Select(a => a.Id).ToList();
            Assert.DoesNotContain(ceratops, playable);
            // The Wolf still counts as playable with 0 gold left.
            Assert.Contains(wolf, playable);
            var spent = ctx;
            // Forcing the unplayable card's move throws CheaterException instead of returning a
            // context.
            Assert.Throws<CheaterException>(() => new PlayCardMove(ceratops).Execute(spent));
        }

        [Fact]
        public void AlignedGoldPaysOnlyForItsAlignmentAndEachTurnGoldStartsAgainAtOne()
        {
            var ctx = NewGame();
            var wildbloom = Place(ref ctx, CardLocation.Hand, "wildbloom", 0); // gain 1 Wild gold
            var seraph = Place(ref ctx, CardLocation.Hand, "sunwing_seraph", 0); // Good, 1 gold
            var lancer = Place(ref ctx, CardLocation.Hand, "oathbound_lancer", 0); // Good, 1 gold
            var giant = Place(ref ctx, CardLocation.Hand, "mossback_giant", 0); // Wild, 1 gold

            // Wildbloom adds 1 Wild gold. The Good Seraph is then paid from ordinary gold, so the
            // player is left with 0 gold and 1 Wild gold.
            ctx = Run(Run(ctx, new PlayCardMove(wildbloom)), new PlayCardMove(seraph));
            Assert.Equal((0, 1), (ctx.State.GetPlayer(0).Gold, ctx.State.GetPlayer(0).WildGold));
            var playable = ctx.GetActionCards().Where(a => a.CanPlay).Select(a => a.Id).ToList();
            // The Good Lancer cannot be paid with the remaining Wild gold.
            Assert.DoesNotContain(lancer, playable);
            Assert.Contains(giant, playable);
            // This result is not kept in ctx, so the turn passing below starts from the state
            // before the Giant was played.
            var paid = Run(ctx, new PlayCardMove(giant)).State.GetPlayer(0);
            Assert.Equal((0, 0), (paid.Gold, paid.WildGold));

            ctx = NextTurnOf(ctx, 1);
            // By South's turn, North's unspent Wild gold is gone and its ordinary gold is back at
            // 1.
            Assert.Equal((1, 0), (ctx.State.GetPlayer(0).Gold, ctx.State.GetPlayer(0).WildGold));
            Assert.Equal(1, ctx.State.GetPlayer(1).Gold);
        }

        [Fact]
        public void EachTurnItsPlayerDrawsTheTopCardExceptOnTheFirstPlayersFirstTurn()
        {
            var ctx = NewGame();
            Assert.Equal(new[] { 5, 5 }, ctx.State.Players.Select(p => ctx.State.CountCards(CardLocation.Hand, p.PlayerId)));
            // The last card in South's deck list is taken as its top card.
            var top = ctx.State.GetCards(CardLocation.Deck, 1).Last().Id;

            ctx = NextTurnOf(ctx, 1);
            // South draws on its turn: the hand goes from 5 to 6, and the deck from 60 minus 5 to
            // 54.
            Assert.Equal(6, ctx.State.CountCards(CardLocation.Hand, 1));
            Assert.Equal(54, ctx.State.CountCards(CardLocation.Deck, 1));
            Assert.Equal(CardLocation.Hand, ctx.State.GetCard<GameCard>(top).Location);
            // North stays at 5 because its first turn had no draw.
            Assert.Equal(5, ctx.State.CountCards(CardLocation.Hand, 0));
        }

        [Fact]
        public void APlayerWhoMustDrawFromAnEmptyDeckLosesTheGame()
        {
            // South plays a five-card deck: its opening hand empties it, so its first draw fails.
            var ctx = NewGame(new DeckOptions("{\"lantern_warden\": 5}"));
            Assert.Equal(0, ctx.State.CountCards(CardLocation.Deck, 1));

            ctx = PassUntil(ctx, s => s.GameEnded);
            Assert.Equal(EndGameReason.DeckEmpty, ctx.State.EndGameReason);
            // North, player 0, wins when South cannot draw.
            Assert.Equal(0, ctx.State.WinnerId);
        }

        /// <summary>
        /// Each alignment has its own beginner deck text in Resources.
        /// </summary>
        private static string Beginner(string alignment) => Resources.Load<TextAsset>("Decks/beginner_" + alignment).text;

        /// <summary>
        /// The deck goes in as JSON and is checked against the CardsDB text.
        /// </summary>
        private static DeckValidationResult Validate(Deck deck) =>
            DeckValidator.Validate(Deck.ToJson(deck), Resources.Load<TextAsset>("CardsDB").text);

        [Theory]
        [InlineData("good")]
        [InlineData("evil")]
        [InlineData("sage")]
        [InlineData("wild")]
        public void BeginnerDecksAreValidConstructedDecks(string alignment)
        {
            EngineTests.ResetEngine();
            var result = Validate(DeckValidator.DeckFromString(Beginner(alignment)));
            Assert.True(result.Ok, string.Join("; ", result.Errors));
            Assert.Equal(60, result.CardCount);
        }

        [Fact]
        public void ADeckOfFewerThanSixtyCardsIsRejected()
        {
            EngineTests.ResetEngine();
            var deck = DeckValidator.DeckFromString(Beginner("good"));
            // Removing one Lancer leaves 59 cards, which should be the only error.
            deck.RemoveItem("oathbound_lancer");

            var result = Validate(deck);
            Assert.Equal(59, result.CardCount);
            Assert.Equal(new[] { "You need (at least) 60 cards in your deck." }, result.Errors);
        }

        [Fact]
        public void EachAlignmentNeedsTwoOneCostCardsForEachZeroCostCard()
        {
            // 18 Good 0-cost cards against exactly 36 Good 1-cost cards pass; 6 Wild 0-cost cards
            // with no Wild 1-cost card fail, and only for Wild.
            EngineTests.ResetEngine();
            var deck = DeckValidator.DeckFromString(Beginner("good"));
            for (var i = 0; i < 6; i++)
            {
                // Even i removes a Lancer and odd i a Seraph, three of each. Each pass adds a
                // Wolf, so the count stays at 60.
                deck.RemoveItem(i % 2 == 0 ? "oathbound_lancer" : "sunwing_seraph");
                deck.AddItem(new DeckItem { Name = "bramblecoat_wolf", Count = 1 });
            }

            var result = Validate(deck);
            Assert.Equal(60, result.CardCount);
            Assert.Single(result.Errors);
            Assert.Contains("wild", result.Errors[0]);
            // The Good ratio still holds after six Good 1-cost cards are removed, so only the Wild
            // alignment is reported.
            Assert.DoesNotContain("good", result.Errors[0]);
        }

        /// <summary>
        /// Renders the turn, phase and each player's health, hand, board, discard and deck count as
        /// text. Cards are sorted by Id so that two equal states compare equal whatever their list
        /// order.
        /// </summary>
        private static string Snapshot(GameState s)
        {
            string Cards(CardLocation where, int player) => string.Join(" ", s.GetCards(where, player).OrderBy(c => c.Id)
                .Select(c => c.Id + ":" + c.StringId + (c is Champion ch && where == CardLocation.InPlay ? "/" + ch.Position + "-" + ch.Damage(s) : "")));
            return $"turn of {s.CurrentPlayerId} in {s.Phase.Name}\n" + string.Join("\n", s.Players.Select(p =>
                $"{p.PlayerId}: health {p.Health}, hand [{Cards(CardLocation.Hand, p.PlayerId)}], board [{Cards(CardLocation.InPlay, p.PlayerId)}], " +
                $"discard [{Cards(CardLocation.Discard, p.PlayerId)}], deck {s.CountCards(CardLocation.Deck, p.PlayerId)}"));
        }

        /// <summary>
        /// The view's end-game handler and GameController are set before controller.StartGame runs.
        /// </summary>
        private static AiScriptedGameController Play(StartAiApi start)
        {
            var controller = new GameObject("Game").AddComponent<AiScriptedGameController>();
            var view = new ViewBase();
            view.EndGameAction += start.EndGame;
            view.GameController = start.StartGame(view, controller);
            controller.StartGame();
            return controller;
        }

        [Fact]
        public void ASavedGameReplayedFromItsSeedAndMovesReachesTheSameState()
        {
            // Saved as VsAiScreenController.StartAi saves; resumed as LoadPreviousGame resumes.
            EngineTests.ResetEngine();
            const string key = "lastvsaigame";
            const int count = 30;
            string deck(string a) => Deck.ToJson(DeckValidator.DeckFromString(Beginner(a)));
            // Deleting first keeps moves saved by an earlier run out of the count.
            SaveGameRepository.DeleteGame(key);
            // The seed and decks saved here match the ones the first game is started with below.
            SaveGameRepository.SaveGame(key, new AiSaveGame { Seed = 2468, P1Deck = deck("sage"), P2Deck = deck("evil") });
            var saved = 0;
            string expected = null;
            AiScriptedGameController original = null;
            original = Play(new StartAiApi(2468,
                new AiGamePlayer("Player", "MurderousNecromancer", "good1", 30, new DeckOptions(deck("sage")), true),
                new AiGamePlayer("Ai", "Succubus", "good1", 30, new DeckOptions(deck("evil")), true),
                move =>
                {
                    // Saves only the first 30 moves. The snapshot is taken right after the 30th
                    // move is saved, so it matches exactly the saved moves.
                    if (saved == count) return;
                    SaveGameRepository.SaveMove(key, move);
                    if (++saved == count) expected = Snapshot(original.State);
                }, (winner, reason) => { }));
            // The first game must make at least 30 moves before the wait ends.
            Assert.True(EngineTests.RunUntil(() => expected != null, 60), "the game made only " + saved + " moves");
            // Destroying the first controller stops it before the same save key is loaded and
            // reused.
            UnityEngine.Object.DestroyImmediate(original.gameObject);

            PlayerPrefs.Reload(); // read back as a restarted program would
            var game = SaveGameRepository.LoadGame(key);
            // LoadGame must return exactly the 30 moves saved.
            Assert.Equal(count, game.GameMoves.Moves.Count);
            var resumed = Play(new StartAiApi(game,
                new AiGamePlayer("Player", "MurderousNecromancer", "good1", 30, new DeckOptions(game.P1Deck), false),
                new AiGamePlayer("Ai", "Succubus", "good1", 30, new DeckOptions(game.P2Deck), true),
                move => SaveGameRepository.SaveMove(key, move), (winner, reason) => SaveGameRepository.DeleteGame(key)));
            // Waits until replay ends or a move fails. A failed move's message appears in the
            // assertion below.
            EngineTests.RunUntil(() => !resumed.ReplayMode || !string.IsNullOrEmpty(resumed.moveExecutionException), 60);
            Assert.False(resumed.ReplayMode, "the replay stopped: " + resumed.moveExecutionException);

            Assert.Equal(expected, Snapshot(resumed.State));
            // Replaying the saved moves does not append them to the save a second time.
            Assert.Equal(count, SaveGameRepository.LoadGame(key).GameMoves.Moves.Count);

            // A card move read back from its saved fields keeps each input's own kind.
            var fields = Newtonsoft.Json.Linq.JObject.Parse(GameMove.Serialize(new PlayCardMove(7, new List<EffectInput> { new ChoiceEffectInput(1) })));
            var reloaded = new PlayCardMove();
            reloaded.LoadFromHash(fields.Properties().ToDictionary(p => (object)p.Name, p => (object)p.Value));
            // The input must come back as a ChoiceEffectInput and not as a more general input
            // kind.
            Assert.IsType<ChoiceEffectInput>(reloaded.Inputs.Single());
        }

        [Fact]
        public void EveryEffectAScreenShowsReadsAsWordsNotAClassName()
        {
            EngineTests.ResetEngine();
            var loader = new UnityXmlLoader();
            var state = new GameState(new QualeniaRandom(1), new GameConfig(loader));
            var classNames = new List<string>();
            // A power's or trigger's effect is shown (power buttons, modes, trigger order, game log), and
            // so is one that waits for targets or a choice (prompt, modes); a plain main effect resolves unseen.
            void Check(string card, Effect effect, bool shown)
            {
                if (effect == null) return;
                // A description that still holds the "EpicServerCore." namespace prefix is counted
                // as showing a class name.
                if ((shown || effect is TargetedEffect || effect is ChoiceEffect) && effect.Description.Contains("EpicServerCore."))
                    classNames.Add(card + ": " + effect.Description);
                (effect as ChoiceEffect)?.Choices.ForEach(p => Check(card, p.Effect, true));
                (effect as SequenceEffect)?.Powers.ForEach(p => Check(card, p.Effect, false));
                Check(card, (effect as TargetedEffect)?.NextEffect, false);
            }
            foreach (var file in System.IO.Directory.GetFiles(System.IO.Path.Combine(Resources.RootPath, "CardsXml")))
            {
                // Each file name is loaded as a card id. LoadCard returns a new state, and the
                // loop keeps it for the next card.
                state = new CardRepository(loader).LoadCard(System.IO.Path.GetFileNameWithoutExtension(file), 0, CardLocation.Deck, state, out var card);
                Check(card.Name, (card as EventCard)?.MainEffect, false);
                // Every ability's effect counts as shown.
                card.Abilities.ToList().ForEach(a => Check(card.Name, a.Effect, true));
            }
            // On failure, the list names each card together with its raw description.
            Assert.Empty(classNames);
        }
    }
}

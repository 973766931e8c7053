/*
 * Builds and wires a local game against the AI. The constructors seed the random generators,
 * register script-visible types with MoonSharp and turn the two player descriptions into seated
 * GamePlayer objects. StartGame hands the players, randomness and config to an
 * AiScriptedGameController and hooks its callbacks: each executed move goes to the save delegate,
 * the AI runs after each handled input outside replay, and saved moves are replayed once the game
 * starts. EndGame forwards the result to the end-game delegate.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EpicServerCore;
using com.belvaro;
using MoonSharp.Interpreter;

namespace Infrastructure
{
    public class StartAiApi : StartGameBase
    {
        private Action<GameMove> _saveGame;
        private Action<int, EndGameReason> _endGame;

        public bool Debug;
        /// <summary>
        /// Resumes a saved game by chaining to the seed constructor with the saved seed, then
        /// keeping the save so its moves are replayed when the game starts.
        /// </summary>
        public StartAiApi(AiSaveGame savedGame, AiGamePlayer p1, AiGamePlayer p2, 
            Action<GameMove> saveGame, Action<int, EndGameReason> endGame, bool random = true) :
            this(savedGame.Seed, p1, p2, saveGame, endGame, random)
        {
            this.savedGame = savedGame;
        }

        private AiSaveGame savedGame = new AiSaveGame();

        public StartAiApi(int seed, AiGamePlayer p1, AiGamePlayer p2, 
            Action<GameMove> saveGame, Action<int, EndGameReason> endGame, bool random = true) : base(GameType.AI)
        {
            // Game logic and UI each get their own generator, built from the same seed.
            this.random = new QualeniaRandom(seed);
            this.uiRandom = new QualeniaRandom(seed);

            _saveGame = saveGame;
            _endGame = endGame;

            // MoonSharp only exposes types registered with UserData to scripts, so this must run
            // before any script receives these objects.
            UserData.RegisterType<ScriptGamePlayer>();
            UserData.RegisterType<ScriptCardLocation>();
            UserData.RegisterType<GamePhaseEnum>();
            UserData.RegisterType<ActionCard>();
            UserData.RegisterType<CardData>();
            UserData.RegisterType<ScriptCard>();
            UserData.RegisterType<PriorityModifier>();
            UserData.RegisterType<EffectQueueEnum>();
            UserData.RegisterType<TargetType>();
            UserData.RegisterType<ScriptEffectTarget>();
            UserData.RegisterType<ScriptEffectTarget[]>();
            UserData.RegisterType<GameContextProxy>();
            UserData.RegisterType<ScriptGame>();

            // Seats are fixed: p1 becomes player id 0 and p2 becomes player id 1.
            GamePlayer player1 = new GamePlayer(0, p1.Name, p1.Avatar, p1.Playmat, p1.Deck, p1.Health) {IsAi = p1.IsAi};
            GamePlayer player2 = new GamePlayer(1, p2.Name, p2.Avatar, p2.Playmat, p2.Deck, p2.Health) {IsAi = p2.IsAi};

            players = new List<GamePlayer> { player1, player2 };

            // With random off, seat 0 is marked to go first.
            if (!random)
                players[0].IsFirst = true;
        }

        /// <summary>
        /// The controller must be an AiScriptedGameController, or each cast yields null and the
        /// first call throws. OrderBy sorts IsAi false before true, so Setup gets the first human
        /// seat, or seat 0 if both seats are AI.
        /// </summary>
        public override IGameController StartGame(IView view, GameController controller)
        {
            (controller as AiScriptedGameController).Setup(players, random, gameConfig,
                players.OrderBy(p => p.IsAi).First().PlayerId);

            (controller as AiScriptedGameController).MoveExecuted = (move, isOpp, state) =>
            {
                _saveGame(move);
            };

            (controller as AiScriptedGameController).InputHandled = (gameContext) =>
            {
                // While recorded moves are being replayed, the AI is not asked to act.
                if ((controller as AiScriptedGameController).ReplayMode) return;
                (controller as AiScriptedGameController).RunAi(gameContext, Debug);
            };

            (controller as AiScriptedGameController).GameStarted += () =>
            {
                (controller as AiScriptedGameController).ReplayEvents(savedGame.GameMoves.Moves, view, this);
            };

            return controller as AiScriptedGameController;
        }

        public void EndGame(int winPlayerIdx, EndGameReason endGameReason)
        {
            _endGame(winPlayerIdx, endGameReason);
        }

        private void InputHandledCallback(GameContext gameContext)
        {
        }
    }
}

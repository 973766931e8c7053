using System.Collections.Generic;
using System.Linq;
using com.belvaro;
using EpicCardsShared;
using EpicServerCore;
using Infrastructure;
using Newtonsoft.Json;
using UnityEngine;

namespace EpicTutorial
{
    /// <summary>
    /// Starts a tutorial chapter's game: the set-up named by tutorialName is read from the text
    /// resource "Tutorial/<tutorialName>" (seed, both players, their decks and opening hands; the
    /// player always goes first). The opponent is played by the AI, and the chapter's steps
    /// (TutorialController) lead the player.
    /// </summary>
    public class StartTutorialGame : StartGameBase
    {
        public string chapter;
        public string tutorialName;

        private class SideData
        {
            public string Name;
            public string Avatar;
            public string Playmat;
            public int Health = 30;
            public string Deck;
            public List<string> Hand = new List<string>();
            public bool IsAi;
        }

        private class TutorialData
        {
            public int Seed;
            public SideData Player;
            public SideData Opponent;
        }

        public StartTutorialGame(string chapter, string tutorialName) : base(GameType.AI)
        {
            this.chapter = chapter;
            this.tutorialName = tutorialName;

            var data = JsonConvert.DeserializeObject<TutorialData>(Resources.Load<TextAsset>("Tutorial/" + tutorialName).text);
            random = new QualeniaRandom(data.Seed);
            uiRandom = new QualeniaRandom(data.Seed);

            players = new List<GamePlayer> { CreatePlayer(0, data.Player), CreatePlayer(1, data.Opponent) };
            players[0].IsFirst = true;
        }

        private static GamePlayer CreatePlayer(int id, SideData side)
        {
            var deck = new DeckOptions(Deck.FromJson(Resources.Load<TextAsset>(side.Deck).text),
                side.Hand.Select(n => new DeckItem(n, 1)).ToList()) { Shuffle = false };
            return new GamePlayer(id, side.Name, side.Avatar, side.Playmat, deck, side.Health) { IsAi = side.IsAi };
        }

        public override IGameController StartGame(IView view, GameController controller)
        {
            var tutorialController = controller as TutorialGameController;
            tutorialController.Setup(players, random, gameConfig, 0);
            tutorialController.InputHandled = gameContext =>
            {
                if (tutorialController.ReplayMode) return;
                tutorialController.RunAi(gameContext);
            };
            // No saved moves: registers the views and starts the game's first input.
            tutorialController.GameStarted += () =>
            {
                tutorialController.ReplayEvents(new List<GameMove>(), view, this);
            };
            return tutorialController;
        }
    }
}

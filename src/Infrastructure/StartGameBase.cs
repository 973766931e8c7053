/*
 * Base for game starters: it loads the GameConfig for the given game type and holds the players
 * and random generators that subclasses fill and pass to a controller.
 */
using System;
using System.Collections.Generic;
using EpicServerCore;
using com.belvaro;

namespace Infrastructure
{
    public abstract class StartGameBase
    {
        protected List<GamePlayer> players;
        protected QualeniaRandom random;
        public QualeniaRandom uiRandom;
        protected GameConfig gameConfig;
        protected StartGameBase(GameType gameType)
        {
            gameConfig = GameConfig.GetConfig(gameType, new UnityXmlLoader());
        }

        public virtual IGameController StartGame(IView view, GameController controller)
        {
            return null;
        }

        /// <summary>
        /// Calling this without an override throws.
        /// </summary>
        public virtual void ResetGameState()
        {
            throw new NotImplementedException("ResetGameState implementation is required");
        }

    }
}

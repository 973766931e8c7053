/*
 * Presents one player to Lua scripts as read-only views: health, phase checks, combatant totals
 * and per-location card sets. Each access reads state through Context. Context follows a
 * ScriptGame's current context when the wrapper was built from one, and otherwise stays on the
 * fixed GameContext it was given.
 */
using System;
using System.Linq;
using MoonSharp.Interpreter;
using EpicServerCore;

#pragma warning disable 1998 // async method lacks 'await' operators and will run synchronously

namespace EpicServerCore
{
    [MoonSharpUserData]
    [System.Reflection.Obfuscation(ApplyToMembers = false, Exclude = true)]
    public class ScriptGamePlayer
    {
        public ScriptGame scriptGame;
        public GameContext context;
        public int playerId;

        public ScriptGamePlayer(ScriptGame game, int pid)
        {
            this.scriptGame = game;
            this.playerId = pid;
        }

        public ScriptGamePlayer(GameContext context, int pid)
        {
            this.context = context;
            this.playerId = pid;
        }

        /// <summary>
        /// Prefers the live ScriptGame context, so values track moves made after this wrapper was
        /// created. The context field is used only when no ScriptGame was given.
        /// </summary>
        GameContext Context
        {
            get
            {
                if (scriptGame == null)
                {
                    return context;
                }
                return this.scriptGame.gameContext;
            }
        }
        public int Health
        {
            get { return this.GamePlayer.Health; }
        }

        public GamePlayer GamePlayer 
        { 
            get
            {
                return this.Context.State.GetPlayer(playerId);
            }
        }
        
        public bool IsCurrent
        {
            get
            {
                return Context.State.CurrentPlayerId == playerId;
            }
        }

        public bool HasProperty(string p)
        {
            return Context.State.GetPlayer(playerId).Is(Context.State, p);
        }
        
        public bool IsNotAtPhase(GamePhaseEnum phase)
        {
            return !(Context.State.Phase.Name == phase);
        }

        public bool IsAtPhase(GamePhaseEnum phase)
        {
            return Context.State.Phase.Name == phase;
        }

        /// <summary>
        /// In-play cards of this player that pass IsCombatant, wrapped afresh on each access.
        /// </summary>
        public ScriptCard[] Combatants
        {
            get
            {
                return Context.State.GetCards(CardLocation.InPlay,playerId).Where(c=>c.IsCombatant(Context.State)).Select(c=>new ScriptCard(Context, c.Id)).ToArray();
            }
        }

        public int TotalCombatantsOffense
        {
            get
            {
                return Combatants.Sum(c=>c.Offense);
            }
        }

        public int TotalCombatantsDefense
        {
            get
            {
                return Combatants.Sum(c=>c.Defense);
            }
        }

        /// <summary>
        /// Sums over all in-play cards, not only the combatants that TotalCombatantsOffense uses.
        /// </summary>
        public int TotalOffense
        {
            get
            {
                return InPlay.AllCards.Sum(c=>c.Offense);
            }
        }

        public int TotalDefense
        {
            get
            {
                return InPlay.AllCards.Sum(c=>c.Defense);
            }
        }

        /// <summary>
        /// Each location property returns a new ScriptCardLocation bound to the context current at
        /// that moment, and that location keeps that context afterwards.
        /// </summary>
        public ScriptCardLocation Hand
        {
            get
            {
                return new ScriptCardLocation(Context, CardLocation.Hand, playerId);
            }
        }

        /// <summary>
        /// Selects cards by controller rather than by location, then calls the Lua closure on each
        /// wrapper and keeps those for which it returns true.
        /// </summary>
        public ScriptCard[] AllCards(Closure closure)
        {
            return Context.State.GetCards(c => c.ControllerId(Context.State) == playerId).Select(c => new ScriptCard(Context, c.Id)).Where(c => closure.Call(c).Boolean).ToArray();
        }
        
        public ScriptCardLocation InPlay
        {
            get
            {
                return new ScriptCardLocation(Context, CardLocation.InPlay, playerId);
            }
        }
        
        public ScriptCardLocation Discard
        {
            get
            {
                return new ScriptCardLocation(Context, CardLocation.Discard, playerId);
            }
        }
        
        public ScriptCardLocation Deck
        {
            get
            {
                return new ScriptCardLocation(Context, CardLocation.Deck, playerId);
            }
        }

        public ScriptCardLocation RevealDeck
        {
            get
            {
                return new ScriptCardLocation(Context, CardLocation.RevealDeck, playerId);
            }
        }
    }
}

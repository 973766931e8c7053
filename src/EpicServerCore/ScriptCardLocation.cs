/*
 * Exposes one player's cards in one location to Lua scripts as arrays of ScriptCard wrappers,
 * which script closures can filter, limit or sum. Every query goes through AllCards, which rereads
 * the stored GameContext on each call, so nothing is cached between calls.
 */
using System;
using System.Linq;
using MoonSharp.Interpreter;
using EpicServerCore;

#pragma warning disable 1998 // async method lacks 'await' operators and will run synchronously

namespace EpicServerCore
{
    [System.Reflection.Obfuscation(ApplyToMembers = false, Exclude = true)]
    public class ScriptCardLocation
    {
        /// <summary>
        /// Captured at construction. ScriptGame assigns a new context after each move, so an
        /// instance obtained earlier keeps reading the context it was given.
        /// </summary>
        public GameContext scriptGame;
        public CardLocation loc;
        public int playerId;

        public ScriptCardLocation(GameContext g, CardLocation l, int pid)
        {
            this.scriptGame = g;
            this.loc = l;
            this.playerId = pid;
        }

        public ScriptCard[] AllCards
        {
            get
            {
                return this.scriptGame.State.GetCards(loc, playerId).Select(c => new ScriptCard(this.scriptGame, c.Id)).ToArray();
            }
        }

        /// <summary>
        /// A count above the number of cards returns all of them, and zero or a negative count
        /// returns an empty array. Failures are rethrown as a plain Exception with the original
        /// message appended.
        /// </summary>
        public ScriptCard[] GetNCards(int count)
        {
            try
            {
                return AllCards.Take(count).ToArray();
            }
            catch(Exception e)
            {
                throw new Exception(string.Format("Error taking N cards {0}", e.Message));
            }
        }
        
        /// <summary>
        /// Where and Take are lazy, so the Lua closure runs only until count matches are found:
        /// with count 2 and the 3rd and 5th cards matching, the closure is called five times.
        /// </summary>
        public ScriptCard[] GetNFilteredCards(Closure closure, int count)
        {
            try
            {
                return AllCards.Where(c => closure.Call(c).Boolean).Take(count).ToArray();
            }
            catch(Exception e)
            {
                throw new Exception(string.Format("Error filtering N cards {0}", e.Message));
            }
        }
        
        public ScriptCard[] GetCards(Closure closure)
        {
            try
            {
                return AllCards.Where(c => closure.Call(c).Boolean).ToArray();
            }
            catch(Exception e)
            {
                throw new Exception(string.Format("Error filtering cards {0}", e.Message));
            }
        }

        /// <summary>
        /// Each closure result is a Lua number (a double) truncated toward zero by the cast, so 2.7
        /// adds 2 and -1.5 adds -1. The total is also printed to the console.
        /// </summary>
        public int SumCards(Closure f)
        {
            var num = AllCards.Sum(c => (int)f.Call(c).Number);
            Console.WriteLine("sumCards="+num);
            return num;
        }

        /// <summary>
        /// Returns the first card whose StringId equals name exactly. A miss raises
        /// ScriptRuntimeException so the Lua caller sees a script error.
        /// </summary>
        public ScriptCard GetNamedCard(string name)
        {
            var card = AllCards.FirstOrDefault(c => c.StringId == name);
            if (card == null)
            {
                throw new ScriptRuntimeException("Unable to find card " + name);
            }
            return card;
        }
    }
}

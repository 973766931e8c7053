/*
 * Supplies warning text that is shown only when a list of conditions holds for a card in a game
 * state.
 */
using System.Collections.Generic;
using Qualenia.Xml;

namespace EpicServerCore
{
    public class Warning
    {
        public Warning() { }
        [FromXml(PropertyName = "Text")]
        public string Text { get; set; }
        public List<Condition> Conditions { get; set; }

        /// <summary>
        /// Returns Text when every condition is met, and also when Conditions is empty; otherwise
        /// returns an empty string. Conditions must be set.
        /// </summary>
        public string GetWarning(GameCard source, GameState state)
        {
            if (Conditions.TrueForAll(c => c.IsMet(source, state)))
                return Text;
            else
                return string.Empty;
        }

        /// <summary>
        /// Same test as GetWarning, applied to the given card.
        /// </summary>
        public string GetCardWarning(GameCard card, GameState state)
        {
            if (Conditions.TrueForAll(c => c.IsMet(card, state)))
                return Text;
            else
                return string.Empty;
        }
    }


}

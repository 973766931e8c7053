/*
 * Holds one AI action evaluation read from XML or JSON: an action type, an ally trigger, a choice
 * index and a list of priority modifiers. Calling Value sums the modifiers into Weight.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MoonSharp.Interpreter;
using Qualenia.Xml;
using Newtonsoft.Json;

namespace EpicServerCore
{
    [Serializable]
    public class CardEval
    {
        public CardEval()
        {
            Modifiers = new List<PriorityModifier>();
        }

        [FromXml(PropertyName = "Type")]
        [JsonProperty(PropertyName = "Type")]
        public AiActionType Type { get; set; }

        [FromXml(PropertyName = "AllyTrigger")]
        [JsonProperty(PropertyName = "AllyTrigger")]
        public TriggerTime AllyTrigger { get; set; }

        [JsonProperty(PropertyName = "Modifiers")]
        public List<PriorityModifier> Modifiers { get; set; }

        [FromXml(PropertyName = "ChoiceIndex")]
        [JsonProperty(PropertyName = "ChoiceIndex")]
        public int ChoiceIndex = -1;

        [JsonProperty(PropertyName = "Weight")]
        public int Weight { get; set; } //generated

        /// <summary>
        /// Sums Value over every modifier whose IsMet holds for the target, stores the total in
        /// Weight and returns it. Example: met modifiers of 10 and -3 plus an unmet 5 give 7; an
        /// empty list gives 0. A scripted modifier's Value is read after its script has run.
        /// </summary>
        public int Value(EffectTarget target, GameState state)
        {
            Weight = Modifiers.Where(m => m.IsMet(target, state)).Sum(m => m.Value);
            return Weight;
        }
    }
}

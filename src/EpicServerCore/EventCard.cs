/*
 * Defines a card whose main behaviour is one effect. Its powers include those found inside that
 * effect as well as those in its abilities.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using QualeniaCore;

namespace EpicServerCore
{
    [Serializable]
    [System.Reflection.Obfuscation(ApplyToMembers = true, Exclude = false)]
    public class EventCard : GameCard
    {
        public EventCard(string name, int goldCost = 0, int cardid = -1) : base(name, goldCost, cardid)
        {
        }

        public EventCard()
        {
        }

        public EventCard(GameCard src) : base(src)
        {
            // Copying from a card that is not an EventCard leaves MainEffect null, and Powers
            // then comes from the abilities alone.
            var card = src as EventCard;
            if (card != null)
            {
                MainEffect = card.MainEffect?.Clone();
            }
        }

        public Effect MainEffect { get; set; }

        protected override GameCard GetNewInstance()
        {
            return new EventCard(this);
        }

        /// <summary>
        /// The list is computed on first use and cached in powers. It is not rebuilt if MainEffect
        /// changes afterwards.
        /// </summary>
        public override List<Power> Powers => powers ?? (powers = (from p in (MainEffect?.FindAllInstances<Power>() ?? Enumerable.Empty<Power>()).Concat(Abilities.FindAllInstances<Power>())
                   select p).ToList());
    }
}

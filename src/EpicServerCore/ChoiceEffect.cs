/*
 * Holds a list of powers to choose from, and copies each power when the effect is cloned.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace EpicServerCore
{
    [Serializable]
    [System.Reflection.Obfuscation(ApplyToMembers = true, Exclude = false)]
    public class ChoiceEffect : Effect
    {
        public ChoiceEffect()
        {
            Choices = new List<Power>();
        }

        /// <summary>
        /// Each Power is copied, so a clone never shares power objects with its source.
        /// </summary>
        public ChoiceEffect(ChoiceEffect src) : base(src)
        {
            Choices = src.Choices.Select(p => new Power(p)).ToList();
        }

        public List<Power> Choices { get; set; }

        public override Effect Clone()
        {
            return new ChoiceEffect(this);
        }
    }
}

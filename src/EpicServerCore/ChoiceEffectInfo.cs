/*
 * Client-side form of a choice effect, holding the base EffectInfo fields plus a list of
 * ChoiceInfo options, which the copy constructor copies one by one through ChoiceInfo's own copy
 * constructor.
 */
using System.Collections.Generic;
using System.Linq;

namespace EpicServerCore
{
    /// <summary>
    /// Client version of ChoiceEffect
    /// </summary>
    [System.Serializable]
    public class ChoiceEffectInfo : EffectInfo
    {
        public ChoiceEffectInfo() { }
        public ChoiceEffectInfo(ChoiceEffectInfo source) : base(source)
        {
            Choices = source.Choices.Select(c => new ChoiceInfo(c)).ToList();
        }

        public List<ChoiceInfo> Choices { get; set; }
    }
}

/*
 * Describes one option of a choice sent to the client: its text, string id, availability flag,
 * power costs and the effect info that follows it.
 */
using System.Collections.Generic;
using System.Linq;

namespace EpicServerCore
{
    /// <summary>
    /// Attached to client EffectInfo, treat the choices available in ChoiceEffectInfo
    /// </summary>
    [System.Serializable]
    public class ChoiceInfo
    {
        public ChoiceInfo(ChoiceInfo src)
        {
            Description = src.Description;
            StringId = src.StringId;
            Available = src.Available;
            Costs = src.Costs.Select(c => c).ToList();
            // NextEffectInfo is assigned by reference, so the copy and the source share that
            // object, while Costs gets a new list of the same enum values.
            NextEffectInfo = src.NextEffectInfo;
        }
        public ChoiceInfo() { }
        public string Description { get; set; }
        public string StringId { get; set; }
        public List<PowerCostEnum> Costs { get; set; }
        public bool Available { get; set; }
        public EffectInfo NextEffectInfo;
    }
}

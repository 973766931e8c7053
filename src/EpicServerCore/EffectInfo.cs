/*
 * Base client-side description of a queued effect, holding ids, text and source-card fields. The
 * copy constructor copies these fields, and GetInstance chooses the copy constructor that matches
 * the runtime subclass, so a copy keeps its subclass data.
 */
using System;

namespace EpicServerCore
{
    /// <summary>
    /// Client version of the EffectContext
    /// Used during player-to-client/server interactions.
    /// </summary>
    [System.Serializable]
    public class EffectInfo
    {
        public EffectInfo() { }
        public EffectInfo(EffectInfo source)
        {
            Id = source.Id;
            Stackable = source.Stackable;
            Description = source.Description;
            StringId = source.StringId;
            SourceName = source.SourceName;
            SourceStringId = source.SourceStringId;
            SourceId = source.SourceId;
        }
        public int Id { get; set; }
        public bool Stackable { get; set; }
        public string Description { get; set; }
        public string StringId { get; set; }
        public string SourceName { get; set; }
        public string SourceStringId { get; set; }
        public int SourceId { get; set; }

        /// <summary>
        /// Tests the runtime type against TargetedEffectInfo, ChoiceEffectInfo and
        /// AssignDamageEffectInfo in turn; any other type falls to a plain EffectInfo copy, which
        /// keeps only the base fields.
        /// </summary>
        public static EffectInfo GetInstance(EffectInfo src)
        {
            if (src is TargetedEffectInfo)
            {
                return  new TargetedEffectInfo((TargetedEffectInfo)src);
            }
            else if (src is ChoiceEffectInfo)
            {
                return new ChoiceEffectInfo((ChoiceEffectInfo)src);
            }
            else if (src is AssignDamageEffectInfo)
            {
                return new AssignDamageEffectInfo((AssignDamageEffectInfo)src);
            }
            else
                return new EffectInfo(src);
        }
    }
}

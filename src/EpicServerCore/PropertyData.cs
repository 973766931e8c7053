/*
 * Flattens a card property or a buff into one display record for CardData, tagged with whether it
 * came from a property or a buff.
 */
using System;

namespace EpicServerCore
{
    [Serializable]
    [System.Reflection.Obfuscation(ApplyToMembers = true, Exclude = false)]
    public class PropertyData
    {
        public PropertyData(CardProperty property)
        {
            Name = property.Name;
            Timing = property.Duration;
            Type = CardDataType.Property;
            SourceName = property.SourceName;
            SourceStringId = property.SourceStringId;
        }

        /// <summary>
        /// A buff has no Name field here, so its ToString text is used as the display name.
        /// </summary>
        public PropertyData(BuffBase buff)
        {
            Name = buff.ToString();
            Timing = buff.Duration;
            Type = CardDataType.Buff;
            SourceName = buff.SourceName;
            SourceStringId = buff.SourceStringId;
        }

        public string Name { get; set; }
        public BuffTiming Timing { get; set; }
        public CardDataType Type { get; set; }
        public string SourceName { get; set; }
        public string SourceStringId { get; set; }
    }
}

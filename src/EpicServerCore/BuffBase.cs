/*
 * Describes one buff: its name, its timing, the owner id and whether a player owns it, and the
 * name and string id of the card it came from. Apply is a hook that returns the card unchanged
 * here, for subclasses to override. Equality checks all six fields, while the hash uses only Name.
 */
using System;
using System.Reflection;
using System.Xml;

namespace EpicServerCore
{
    [Serializable]
    [ObfuscationAttribute(Exclude = false, ApplyToMembers = true)]
    public class BuffBase : IEquatable<BuffBase>
    {
        public BuffBase() { }

        /// <summary>
        /// With no source card, SourceName and SourceStringId stay null, and the early return skips
        /// reading them from the card.
        /// </summary>
        public BuffBase(string name, int ownerId = -1, bool ownedByPlayer = false, GameCard source = null, BuffTiming timing = BuffTiming.Permanent)
        {
            Name = name;
            Duration = timing;
            OwnerId = ownerId;
            OwnedByPlayer = ownedByPlayer;
            if(source == null)
            {
                return;
            }
            SourceName = source.Name;
            SourceStringId = source.StringId;
        }

        /// <summary>
        /// Copies all six fields, so the copy is equal to src under Equals.
        /// </summary>
        public BuffBase(BuffBase src)
        {
            Duration = src.Duration;
            SourceName = src.SourceName;
            SourceStringId = src.SourceStringId;
            Name = src.Name;
            OwnerId = src.OwnerId;
            OwnedByPlayer = src.OwnedByPlayer;
        }

        public BuffTiming Duration { get; protected set; }
		public string SourceName { get; private set; }
		public string SourceStringId { get; private set; }
        public int OwnerId { get; set; } 
        public bool OwnedByPlayer { get; set; }
        [Qualenia.Xml.FromXml(PropertyName = "Name")]
        public string Name { get; protected set; }

        public virtual GameCard Apply(GameCard card)
        {
            return card;
        }

		/// <summary>
		/// Name and both source strings are compared ignoring case, and string.Equals lets two null
		/// sources match.
		/// </summary>
		public bool Equals(BuffBase other)
        {
		    if (other == null)
            {
                return false;
            }
            if (!Name.Equals(other.Name, StringComparison.OrdinalIgnoreCase))
            {
                return false;
            }
            if (!string.Equals(SourceName, other.SourceName, StringComparison.OrdinalIgnoreCase))
            {
                return false;
            }
			if (!string.Equals(SourceStringId, other.SourceStringId, StringComparison.OrdinalIgnoreCase)) 
			{
				return false;	
			}
            if (OwnerId != other.OwnerId)
            {
                return false;
            }
            return OwnedByPlayer == other.OwnedByPlayer && Duration == other.Duration;
        }

		/// <summary>
		/// Only Name feeds the hash, so buffs that differ in owner or source share it: 42 * 119 =
		/// 4998, plus the Name hash.
		/// </summary>
		public override int GetHashCode()
        {
            const int hash = 42;
            var code = hash;
            code = (code * (119)) + Name.GetHashCode();
            return code;
        }
    }
}

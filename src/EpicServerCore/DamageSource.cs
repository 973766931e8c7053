/*
 * Plain data holders for damage: where it came from, how much and of what type, and where it may
 * go with a per-target cap. The copy constructors copy every property.
 */
using System;
using Qualenia.Xml;

namespace EpicServerCore
{
    [Serializable]
    public class DamageSource
    {
        public DamageSource(DamageSource s)
        {
            CardId = s.CardId;
            Damage = s.Damage;
            DamageType = s.DamageType;
        }

        public DamageSource(){}

        public int CardId { get; set; }
        public int Damage { get; set; }
        public DamageType DamageType { get; set; }
    }

    /// <summary>
    /// Flags enum, so values are separate bits; Physical is bit 0 (value 1).
    /// </summary>
    [Flags]
    [XmlType]
    public enum DamageSourceType
    {
        [XmlLiteral(StringLiteral = "Physical")]
        Physical = 1 << 0,
    }

    [Serializable]
    public class DamageTarget
    {
        public DamageTarget(DamageTarget s)
        {
            Id = s.Id;
            Type = s.Type;
            MaxDamage = s.MaxDamage;
        }

        public DamageTarget() { }

        public int Id { get; set; }
        public TargetType Type { get; set; }
        public int MaxDamage { get; set; }

        /// <summary>
        /// object.ToString supplies the full type name, giving e.g. "EpicServerCore.DamageTarget |
        /// Id = 5, Type = Card, MaxDamage = 3".
        /// </summary>
        public override string ToString()
        {
            return base.ToString() + " | " + "Id = " + Id + ", Type = " + Type + ", MaxDamage = " + MaxDamage;
        }
    }

}

/*
 * Serializable record of damage from one source to one target, split into breakthrough and normal
 * parts. The copy constructor copies every property and makes its own copy of Card through Copy
 * when Card is set.
 */
using System;

namespace EpicServerCore
{
    [Serializable]
    public class DamageAssignment
    {
        public DamageAssignment(DamageAssignment s)
        {
            SourceId = s.SourceId;
            TargetId = s.TargetId;
            TargetType = s.TargetType;
            Damage = s.Damage;
            DamageType = s.DamageType;
            Card = s.Card == null ? null : s.Card.Copy();
            BreakthroughDamage = s.BreakthroughDamage;
            NormalDamage = s.NormalDamage;
        }

        public DamageAssignment()
        {
        }

        public int SourceId { get; set; }
        public int TargetId { get; set; }
        public TargetType TargetType { get; set; }
        public int Damage { get; set; }
        public DamageType DamageType { get; set; }
        public CardData Card { get; set; }
        public int BreakthroughDamage { get; set; }
        public int NormalDamage { get; set; }

        public override string ToString()
        {
            // Card, BreakthroughDamage and NormalDamage are left out of this text.
            return String.Format("SourceId {0}, TargetId {1}, TargetType {2}, Damage {3}, DamageType {4}", SourceId,
                TargetId, TargetType, Damage, DamageType);
        }
    }
}

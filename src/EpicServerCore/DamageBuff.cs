/*
 * Defines a buff that adds a fixed amount of damage to a champion; Apply requires a Champion.
 * Champion.CardData leaves these buffs out of its PropertiesData list.
 */
using System;
using System.Reflection;

namespace EpicServerCore
{
    [Serializable]
    [Obfuscation(ApplyToMembers = true, Exclude = false)]
    public class DamageBuff : BuffBase
    {
        private readonly int modifier;
        public DamageBuff(int modifier, int ownerId, GameCard source, BuffTiming timing) : base("Damage modifier", ownerId, false, source, timing)
        {
            this.modifier = modifier;
        }
        public DamageBuff(DamageBuff src) : base(src)
        {
            modifier = src.modifier;
        }

        public int Modifier { get { return modifier; } }

        public override GameCard Apply(GameCard card)
        {
            return (card as Champion).AddDamage(modifier);
        }
    }
}

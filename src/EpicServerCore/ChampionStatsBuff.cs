/*
 * Defines a buff that raises or lowers a champion's offense and defense by fixed amounts. Apply
 * requires a Champion and returns a new copy with both amounts added.
 */
using System;
using System.Reflection;

namespace EpicServerCore
{
    [Serializable]
    [Obfuscation(ApplyToMembers = true, Exclude = false)]
    public class ChampionStatsBuff : BuffBase
    {
        private readonly int _defence;
        private readonly int _offence;
        public ChampionStatsBuff(ChampionStatsBuff src)
            : base(src)
        {
            _offence = src._offence;
            _defence = src._defence;
        }
        public ChampionStatsBuff(int offence, int defence, int ownerId, GameCard source, BuffTiming timing)
            : base("Offense/Defense modifier", ownerId, false, source, timing)
        {
            _offence = offence;
            _defence = defence;
        }

        public override GameCard Apply(GameCard card)
        {
            Champion result = (card as Champion).AddDefense(_defence);
            result = result.AddOffense(_offence);
            return result;
        }
        /// <summary>
        /// Combines both amounts. For offence 2 and defence 1: 44*17+2 = 750, then 750*18+1 =
        /// 13501.
        /// </summary>
        public override int GetHashCode()
        {
            int hash = 44;
            hash = hash * 17 + _offence.GetHashCode();
            hash = hash * 18 + _defence.GetHashCode();
            return hash;
        }
        /// <summary>
        /// Builds display text with placeholders. Offence 2 and defence -1 give "+2 {offence} / -1
        /// {defense}". A zero part is left out, and both zero give an empty string.
        /// </summary>
        public override string ToString()
        {
            string offence = (_offence > 0 ? "+{0}" : "{0}") + " {{offence}}";
            string defence = (_defence > 0 ? "+{0}" : "{0}") + " {{defense}}";
            string s = string.Empty;
            if (_offence != 0) s += string.Format(offence, _offence);
            s += (_offence != 0 && _defence != 0 ? " / " : string.Empty) + (_defence != 0 ? string.Format(defence, _defence) : string.Empty);
            return s;
        }
    }
}

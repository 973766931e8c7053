/*
 * Models a champion card: base offense and defense, damage taken, and board position. Its stat
 * reads first apply the buffs active in a game state. Changes are made by copying, so SetPosition
 * and the Add methods return a new Champion and leave the original unchanged. CardData turns the
 * buffed values plus the state's properties, buffs and counters into a flat snapshot.
 */
using System;
using System.Linq;
using System.Reflection;
using com.belvaro;
using Qualenia.Object;
using Qualenia.Xml;

namespace EpicServerCore
{
    [Serializable]
    [Obfuscation(ApplyToMembers = true, Exclude = false)]
    public class Champion : GameCard
    {
        CardPosition position;
        [FromXml(PropertyName = "OriginalDefense")]
        public int OriginalDefense;
        [FromXml(PropertyName = "OriginalOffense")]
        public int OriginalOffense;

        int damage;
        public Champion() { }
        public Champion(string name, int goldCost = 0, int cardid = -1)
            : base(name, goldCost, cardid)
        {

        }
        /// <summary>
        /// Copies the base card. When src is not a Champion, the champion fields keep their
        /// defaults.
        /// </summary>
        public Champion(GameCard src)
            : base(src)
        {
            var c = src as Champion;
            if (c == null)
                return;
            this.OriginalOffense = c.OriginalOffense;
            this.OriginalDefense = c.OriginalDefense;
            this.position = c.position;
            this.damage = c.damage;
        }

        public DamageType GetDamageType(GameState state)
        {
            if (Is(state, "Breakthrough"))
                return DamageType.Breakthrough;
            if (Is(state, "DeathTouch"))
                return DamageType.DeathTouch;
            return DamageType.Normal;
        }

        /// <summary>
        /// Reads offense from the buffed copy for this state. With forceZero, a negative value is
        /// reported as 0: an offense of -2 returns 0, or -2 when forceZero is false.
        /// </summary>
        public int Offense(GameState state, bool forceZero = true)
        {
            var championCardInfo = GetBuffedCard<Champion>(state);
            var offense = championCardInfo.OriginalOffense;
            return offense > 0 || !forceZero ? offense : 0;
        }
        /// <summary>
        /// Remaining health, never below zero: defense 3 with 5 damage gives 0.
        /// </summary>
        public int Health(GameState state)
        {
            var championCardInfo = GetBuffedCard<Champion>(state);
            return Math.Max(0, championCardInfo.OriginalDefense - championCardInfo.damage);
        }

        public int Defense(GameState state)
        {
            var championCardInfo = GetBuffedCard<Champion>(state);
            return championCardInfo.OriginalDefense;
        }

        public int Damage(GameState state)
        {
            var championCardInfo = GetBuffedCard<Champion>(state);
            return championCardInfo.damage;
        }

        public CardPosition Position
        {
            get { return position; }
        }

        /// <summary>
        /// Returns the same instance when the position is unchanged, so no copy is made.
        /// </summary>
        public Champion SetPosition(CardPosition cardPosition)
        {
            if (cardPosition == position)
                return this;

            return new Champion(this) { position = cardPosition };
        }
        protected override GameCard GetNewInstance()
        {
            return new Champion(this);
        }

        /// <summary>
        /// Broken when buffed defense minus damage is at most zero or the card is DeathTouched,
        /// unless it is Unbreakable. For example, defense 4 with damage 4 is broken.
        /// </summary>
        public bool IsBroken(GameState state)
        {
            return (Defense(state) - Damage(state) <= 0 || Is(state, "DeathTouched")) && !Is(state, "Unbreakable");
        }

        public Champion AddDefense(int value)
        {
            return new Champion(this) { OriginalDefense = OriginalDefense + value };
        }

        public Champion AddOffense(int value)
        {
            return new Champion(this) { OriginalOffense = OriginalOffense + value };
        }

        public Champion AddDamage(int value)
        {
            return new Champion(this) { damage = damage + value };
        }

        /// <summary>
        /// Offense is read with forceZero off, so a negative buffed offense stays visible, while
        /// OriginalDefense is the unbuffed field. PropertiesData merges the card's properties with
        /// all its buffs except DamageBuff ones. Property names are sorted, so CardData.Compare
        /// does not depend on the order they were added.
        /// </summary>
        public override CardData CardData(GameState state)
        {
            return new CardData()
            {
                Id = Id,
                StringId = StringUtils.NameToStringId(this.Name),
                Name = Name,
                GoldCost = GoldCost,
                VisibleToOpponent = VisibleToOpponent,
                OwnerId = OwnerId,
                ControllerId = ControllerId(state),
                Type = CardType.Champion,
                Offense = Offense(state, false),
                Defense = Defense(state),
                Damage = Damage(state),
                OriginalDefense = OriginalDefense,
                Position = position,
                Properties = state.CardProperties.AllPropertyNames(Id).OrderBy(p => p).ToArray(),
                PropertiesData = state.CardProperties.AllProperties(Id).Select(p => new PropertyData(p))
                                .Concat(state.CardBuffs.AllBuffs(Id, b => !(b is DamageBuff)).Select(b => new PropertyData(b))).ToArray(),
                Counters = state.Counters.AllCounters(Id).Select(c => c.ToString()).ToArray(),
                Location = Location
            };
        }
    }

}

/*
 * Counts the targets chosen by TargetSelector, or sums a named property over the targeted cards,
 * then compares the result against a single threshold. Thresholds are strings so they can hold
 * either a plain integer or a Player.Property reference resolved at evaluation time by
 * GetComparisonValue. Subclasses reuse GetPropertyValue and GetComparisonValue with results they
 * compute themselves.
 */
using System;
using System.Linq;

namespace EpicServerCore
{
    [Serializable, System.Reflection.Obfuscation(Exclude = false, ApplyToMembers = true)]
    public class CountCondition : Condition
    {
        [Qualenia.Xml.FromXml(PropertyName = "Gt")]
        public String Gt = null;

        [Qualenia.Xml.FromXml(PropertyName = "Gte")]
        public String Gte = null;

        [Qualenia.Xml.FromXml(PropertyName = "Lt")]
        public String Lt = null;

        [Qualenia.Xml.FromXml(PropertyName = "Lte")]
        public String Lte = null;

        [Qualenia.Xml.FromXml(PropertyName = "Eq")]
        public String Eq = null;

        [Qualenia.Xml.FromXml(PropertyName = "NotEq")]
        public String NotEq = null;

        [Qualenia.Xml.FromXml(PropertyName = "Property")]
        public String Property = null;

        [Qualenia.Xml.FromXml(PropertyName = "Constant")]
        public int Constant = 0;

        public CountCondition() { }

        public CountCondition(CountCondition src) :
            base(src)
        {
            this.Gt = src.Gt;
            this.Gte = src.Gte;
            this.Lt = src.Lt;
            this.Lte = src.Lte;
            this.Eq = src.Eq;
            this.NotEq = src.NotEq;
            this.Property = src.Property;
            this.Constant = src.Constant;
        }

        public override bool IsMet(GameCard card, GameState state)
        {
            // Card targets and player targets are added together. TargetSelector must be set, or
            // these calls throw NullReferenceException.
            int result = this.TargetSelector.GetCardTargets(state).Count();
            result += this.TargetSelector.GetPlayerTargets(state).Count();

            // A set Property replaces the count with the summed property value, so the count
            // computed above is discarded.
            if (!String.IsNullOrEmpty(this.Property))
            {
                result = GetPropertyValue(card, state);
            }

            // Only the first non-empty threshold is checked, in the order Gt, Gte, Lt, Lte, Eq,
            // NotEq. With none set, any positive result passes.
            if (!String.IsNullOrEmpty(this.Gt))
                return result > this.GetComparisonValue(Gt, state);
            if (!String.IsNullOrEmpty(this.Gte))
                return result >= this.GetComparisonValue(Gte, state);
            if (!String.IsNullOrEmpty(this.Lt))
                return result < this.GetComparisonValue(Lt, state);
            if (!String.IsNullOrEmpty(this.Lte))
                return result <= this.GetComparisonValue(Lte, state);
            if (!String.IsNullOrEmpty(this.Eq))
                return result == this.GetComparisonValue(Eq, state);
            if (!String.IsNullOrEmpty(this.NotEq))
                return result != this.GetComparisonValue(NotEq, state);

            return result > 0;
        }

        protected int GetPropertyValue(GameCard card, GameState state)
        {
            int result = 0;
            foreach (var target in this.TargetSelector.GetCardTargets(state))
            {
                // Constant is added once per target. For example, two cards with Offense 3 and 4
                // and a Constant of 1 give 9.
                result += target.CardData(state).GetPropertyValueByString(this.Property) + this.Constant;
            }
            return result;
        }

        protected int GetComparisonValue(String v, GameState state)
        {
            int result;
            // A plain integer such as "2" is used as it stands. Any other text is read as
            // Player.Property, so "Opponent.Health" looks up Health in the opponent's player data.
            if (int.TryParse(v, out result))
                return result;

            var parts = v.Split('.');
            // An unknown player name returns null here, and the next line then throws
            // NullReferenceException. Text without a dot makes parts[1] throw
            // IndexOutOfRangeException.
            var p = GetPlayerByString(parts[0], state);
            return state.GetPlayerData(p.PlayerId).GetPropertyValueByString(parts[1]);
        }

        private GamePlayer GetPlayerByString(String p, GameState state)
        {
            // Names match case-insensitively. The opponent is taken relative to the initiative
            // player, not the current player.
            switch (p.ToLowerInvariant())
            {
                case "initiative": return state.InitiativePlayer;
                case "next": return state.NextPlayer;
                case "current": return state.CurrentPlayer;
                case "opponent": return state.OtherPlayer(state.InitiativePlayer.PlayerId);
            }
            com.belvaro.QualeniaLogger.LogWarning("[GetPlayerByString] not supported player is provided [" + p + "]");
            return null;
        }

        public override Condition Clone()
        {
            return new CountCondition(this);
        }
    }
}

/*
 * Holds a flat snapshot of one player's identity, gold, health, totals, deck count, card zones and
 * property names. Its helpers answer questions from this data. Properties is searched by name,
 * PropertiesData supplies the source shown in the pass-blocking message, and two stats can be read
 * by a text key.
 */
using System.Linq;

namespace EpicServerCore
{
    public class PlayerData
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string Avatar { get; set; }
        public string Playmat { get; set; }

        public int Gold { get; set; }
        public int EvilGold { get; set; }
        public int GoodGold { get; set; }
        public int SageGold { get; set; }
        public int WildGold { get; set; }

        public int Health { get; set; }
        public int TotalOffense { get; set; }
        public int TotalBreakthrough { get; set; }

        public int DeckCount { get; set; }

        public CardData[] Hand { get; set; }
        public CardData[] DiscardPile { get; set; }
        public CardData[] InPlay { get; set; }
        public CardData[] SpellCast { get; set; }
        public string[] Properties { get; set; }
        public PropertyData[] PropertiesData { get; set; }

        /// <summary>
        /// The &amp;&amp; binds tighter than ||, so a player who must block can never pass, and
        /// MustAttack blocks passing only when CannotAttack is absent.
        /// </summary>
        public bool CantPass => Is("MustAttack") && !Is("CannotAttack") || Is("MustBlock");
        public string CantPassReason
        {
            get
            {
                if (!CantPass)
                    return "Some went terribly wrong";
                // The message names the source of the first MustAttack or MustBlock entry in
                // PropertiesData.
                PropertyData property = PropertiesData.First(p => p.Name == "MustAttack" || p.Name == "MustBlock");
                return $"You can't pass because of {property.SourceName}";
            }
        }

        public bool Is(string property)
        {
            // The match is exact and case-sensitive against the Properties array.
            return Properties.Contains(property);
        }

        public override string ToString()
        {
            return $"Id:{this.Id}, Name: [{this.Name}], Avatar: [{this.Avatar}], Gold: {Gold}, Health: {Health}, tOffense: {TotalOffense}, tBreak: {TotalBreakthrough}, DeckCount: {DeckCount}";
        }

        public int GetPropertyValueByString(string p)
        {
            // The key is lower-cased first, so "Health" and "HEALTH" both return Health.
            switch(p.ToLowerInvariant())
            {
                case "health":
                    return this.Health;
                case "gold":
                    return this.Gold;
            }
            // An unknown key is logged as an error and gives 0.
            com.belvaro.QualeniaLogger.LogError("[GetPropertyValueByString] not supported property is provided [" + p + "]");
            return 0;
        }
    }
}

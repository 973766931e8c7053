/*
 * Grants the named Property to target cards, but only to those whose location is listed in
 * AllowedLocations. Cards in other locations are skipped. For a timed grant, the updated data of
 * every buffed card is collected and sent as one SetCardsAction. A Continuous grant, or a run
 * where no card passed the location check, adds no action.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Qualenia.Xml;

namespace EpicServerCore
{
    [Serializable]
    public class GrantEffect : LocationRestrictedTargetedEffect
    {
        public GrantEffect() 
        {
        }

        public GrantEffect(GrantEffect src) : base(src)
        {
            Property = src.Property;
            Timing = src.Timing;
        }

        [FromXml(PropertyName = "Property")]
        public string Property { get; set; }

        [FromXml(PropertyName = "Timing")]
        public BuffTiming Timing = BuffTiming.TillEndOfTurn;

        public override GameContext ApplyCardEffect(IEnumerable<GameCard> targets, GameContext gameCtx, EffectContext effectCtx)
        {
            // Collects card data after each grant, so the final action shows every buffed card
            // with its new property.
            List<CardData> buffedCards = new List<CardData>();
            // Stays false when every target was filtered out by location, which suppresses the
            // action.
            bool anyCardInPlay = false;

            
            foreach (GameCard targetCard in targets)
            {
                // With the default AllowedLocations of {InPlay}, a target in Hand or Discard is
                // skipped here and gets no property.
                if (!AllowedLocations.Contains(targetCard.Location))
                    continue;

                anyCardInPlay = true;
                gameCtx = gameCtx.AddCardProperty(CardProperties.Get(targetCard.Id, Property, false, Timing, effectCtx.Source));
                // The data is read from the context returned just above, so it includes the
                // property that was just added.
                buffedCards.Add(gameCtx.GetCardData(targetCard.Id));
            }

            // Example: two targets, one in play and one in discard, with Timing TillEndOfTurn. One
            // property is added and one SetCardsAction is sent, holding that single card. With
            // Continuous, the same case adds the property but no action.
            return Timing == BuffTiming.Continuous || !anyCardInPlay ? gameCtx : gameCtx.AddAction(new SetCardsAction(buffedCards.ToArray()));
        }

        public override GameContext ApplyPlayerEffect(GamePlayer target, GameContext gameCtx, EffectContext effectCtx)
        {
            // The player branch always uses TillEndOfTurn, whatever the Timing field holds, and
            // adds no action.
            gameCtx = gameCtx.AddPlayerProperty(CardProperties.Get(target.PlayerId, Property, true, BuffTiming.TillEndOfTurn, effectCtx.Source));
            return gameCtx;
        }

        public override Effect Clone()
        {
            return new GrantEffect(this);
        }
    }
}

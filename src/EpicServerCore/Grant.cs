/*
 * Grants the named Property to each targeted card, or to a targeted player, by adding a property
 * record to the game context for the given Timing. Every step returns a new GameContext, and the
 * loop passes it on to the next target. Card grants add no client action. A player grant also
 * queues a SetPlayerAction.
 */
using System;
using System.Collections.Generic;
using Qualenia.Xml;

namespace EpicServerCore
{
    [Serializable]
    public class Grant : TargetedEffect
    {
        public Grant() 
        {
        }

        /// <summary>
        /// Copies Property and Timing on top of the base copy; Clone depends on this so the clone
        /// keeps both.
        /// </summary>
        public Grant(Grant src) : base(src)
        {
            Property = src.Property;
            Timing = src.Timing;
        }

        [FromXml(PropertyName = "Property")]
        public string Property { get; set; }

        [FromXml(PropertyName = "Timing")]
        public BuffTiming Timing = BuffTiming.Continuous;

        public override GameContext ApplyCardEffect(IEnumerable<GameCard> targets, GameContext gameCtx, EffectContext effectCtx)
        {
            foreach (GameCard targetCard in targets)
            {
                // Passes false in the slot where the player branch passes true, with the card id
                // in place of a player id.
                gameCtx = gameCtx.AddCardProperty(CardProperties.Get(targetCard.Id, Property, false, Timing, effectCtx.Source));
            }

            return gameCtx;
        }

        public override GameContext ApplyPlayerEffect(GamePlayer target, GameContext gameCtx, EffectContext effectCtx)
        {
            gameCtx = gameCtx.AddPlayerProperty(CardProperties.Get(target.PlayerId, Property, true, Timing, effectCtx.Source));
            // The player data is read after AddPlayerProperty, so the action carries the player
            // with the new property already applied.
            gameCtx = gameCtx.AddAction(new SetPlayerAction(gameCtx.State.GetPlayerData(target.PlayerId, false)));
            return gameCtx;
        }

        public override int GetHashCode()
        {
            // Only Property feeds the hash, so two grants that differ only in Timing hash the
            // same.
            int hc = 42;
            hc = hc*23 + Property.GetHashCode();

            return hc;
        }

        public override Effect Clone()
        {
            return new Grant(this);
        }
    }
}

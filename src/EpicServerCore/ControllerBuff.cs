/*
 * Defines a buff that hands control of a card to another player. Its name records the player's
 * name, and Apply returns the card with its controller set to ControllerId. The copy constructor
 * carries the controller id across.
 */
using System;
using System.Reflection;

namespace EpicServerCore
{
    [Serializable]
    [Obfuscation(ApplyToMembers = true, Exclude = false)]
    public class ControllerBuff : BuffBase
    {
        public ControllerBuff(int playerId, string playerName, int ownerId, GameCard source, BuffTiming timing) : base("Controller changed to " + playerName, ownerId, false, source, timing)
        {
            ControllerId = playerId;
        }
        public ControllerBuff(ControllerBuff src) : base(src)
        {
            ControllerId = src.ControllerId;
        }

        public int ControllerId { get; set; }

        public override GameCard Apply(GameCard card)
        {
            return card.SetController(ControllerId);
        }
        public override string ToString()
        {
            return Name;
        }
    }
}

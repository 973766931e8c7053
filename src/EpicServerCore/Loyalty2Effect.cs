/*
 * Uses the LoyaltyEffect behaviour but requires exactly two hand cards as targets. Its Description
 * therefore reads "Loyalty 2: …".
 */
using System;

namespace EpicServerCore
{
    [Serializable]
    public class Loyalty2Effect : LoyaltyEffect
    {
        public Loyalty2Effect()
        {
            // Setting MinTargets and MaxTargets both to 2 fixes the target count at exactly two.
            MinTargets = 2;
            MaxTargets = 2;
            CanCancel = true;
        }

        public Loyalty2Effect(Loyalty2Effect src) : base(src)
        {
        }

        public override Effect Clone()
        {
            return new Loyalty2Effect(this);
        }
    }
}

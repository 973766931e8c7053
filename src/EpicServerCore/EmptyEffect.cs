/*
 * An effect with no behaviour of its own; Clone returns a fresh instance because there are no
 * fields to copy.
 */
using System;

namespace EpicServerCore {
    [Serializable]
    public class EmptyEffect : Effect {
        public EmptyEffect() {
        }

        public override Effect Clone() {
            return new EmptyEffect();
        }
    }
}

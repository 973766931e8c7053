using System;

namespace com.belvaro
{
    /// <summary>
    /// Seeded random numbers for game logic. The same seed always gives the same sequence, and
    /// Seed is the generator's current state, so a generator built from another one's Seed goes
    /// on with the same sequence; saved games replay by it.
    /// </summary>
    [Serializable]
    public class QualeniaRandom
    {
        private uint _state;

        public QualeniaRandom() : this(GenerateRandomSeed())
        {
        }

        public QualeniaRandom(int seed)
        {
            _state = (uint)seed;
        }

        public int Seed => (int)_state;

        public static int GenerateRandomSeed()
        {
            return Guid.NewGuid().GetHashCode();
        }

        /// <summary>
        /// A number from 0 up to, not including, max.
        /// </summary>
        public int Range(int max)
        {
            if (max <= 0)
            {
                return 0;
            }
            return (int)((ulong)Next() * (ulong)max >> 32);
        }

        /// <summary>
        /// A number from 0 up to, not including, 1.
        /// </summary>
        public float Rangef()
        {
            return (Next() >> 8) / (float)(1 << 24);
        }

        public int NextInt()
        {
            return (int)(Next() >> 1);
        }

        private uint Next()
        {
            lock (this)
            {
                // Linear congruential step; the high bits of the state are the output.
                _state = unchecked(_state * 1664525u + 1013904223u);
                uint x = _state;
                x ^= x >> 16;
                x = unchecked(x * 0x45d9f3bu);
                return x ^ (x >> 16);
            }
        }
    }
}

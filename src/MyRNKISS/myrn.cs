using System;

namespace MyRNKISS
{
    /// <summary>
    /// State of a KISS random number generator: a linear congruential, a xorshift and a
    /// multiply-with-carry generator, whose outputs are added.
    /// </summary>
    public struct myrn
    {
        public uint x, y, z, c;

        public void Init(uint vseed)
        {
            x = 123456789 + vseed * 69069;
            y = 362436069 ^ (vseed * 2654435761);
            if (y == 0) y = 362436069;
            z = 521288629;
            c = 7654321;
        }

        private uint kiss()
        {
            ulong t;
            x = 69069 * x + 12345;
            y ^= y << 13;
            y ^= y >> 17;
            y ^= y << 5;
            t = 698769069UL * z + c;
            c = (uint)(t >> 32);
            z = (uint)t;
            return x + y + z;
        }

        /// <summary>
        /// Uniform in (0, 1); neither end is reached.
        /// </summary>
        public double rnd()
        {
            return (kiss() + 0.5) / 4294967296.0;
        }

        /// <summary>
        /// Standard normal, by Box-Muller.
        /// </summary>
        public double rnorm()
        {
            return Math.Sqrt(-2.0 * Math.Log(rnd())) * Math.Cos(2.0 * Math.PI * rnd());
        }
    }
}

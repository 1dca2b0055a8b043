/*
 * Generates pseudo-random numbers with a 32-bit xorshift (shifts 13, 17 and 5) on the public Seed,
 * which holds the whole state. Every method advances Seed once. A zero seed is rejected because
 * xorshift maps 0 to 0 forever.
 */
using System;

namespace Evtero.Utils
{
    public class XorshiftRandom
    {
        private const double InvMaxDouble = 1.0 / int.MaxValue;
        private const float InvMaxFloat = (float)(1.0 / int.MaxValue);
        public int Seed;

        public XorshiftRandom(int seed)
        {
            if (seed == 0) throw new ArgumentException("Seed cannot be 0");
            Seed = seed;
        }

        public int Next()
        {
            Seed ^= (Seed << 13);
            // >> on int is an arithmetic shift, so the sign bit is copied in.
            Seed ^= (Seed >> 17);
            Seed ^= (Seed << 5);
            // Masking the sign bit gives a result in 0..int.MaxValue.
            return (Seed & int.MaxValue);
        }

        public int Next(int max)
        {
            Seed ^= (Seed << 13);
            Seed ^= (Seed >> 17);
            Seed ^= (Seed << 5);
            // max 0 throws DivideByZeroException.
            return (Seed & int.MaxValue) % max;
        }

        public int Next(int min, int max)
        {
            if (min > max)
                throw new ArgumentOutOfRangeException();
            if (min == max)
                return min;
            Seed ^= (Seed << 13);
            Seed ^= (Seed >> 17);
            Seed ^= (Seed << 5);
            // max is exclusive. min == max returns min.
            return min + (Seed & int.MaxValue) % (max - min);
        }

        public double NextDouble()
        {
            Seed ^= (Seed << 13);
            Seed ^= (Seed >> 17);
            Seed ^= (Seed << 5);
            // The result lies in 0..1 inclusive, since int.MaxValue times the inverse is 1.
            return (Seed & int.MaxValue) * InvMaxDouble;
        }

        public float NextFloat()
        {
            Seed ^= (Seed << 13);
            Seed ^= (Seed >> 17);
            Seed ^= (Seed << 5);
            return (Seed & int.MaxValue) * InvMaxFloat;
        }
    }
}

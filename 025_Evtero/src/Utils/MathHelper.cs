using System;
using System.Numerics;

namespace Evtero.Utils
{
    /// <summary>
    /// Scalar helpers of the engine: angles in degrees and radians, interpolations shaped as
    /// Func delegates for the interval actions, and bit tricks for pools and buffers.
    /// </summary>
    public static class MathHelper
    {
        public const float PI = (float)Math.PI;
        public const float PI2 = (float)(Math.PI * 2.0);
        public const float TwicePI = PI2;
        public const float InvByteMax = 1f / 255f;

        public static readonly Func<float, float, float, float> LinearFloatInterpolationDelegate = LinearInterpolation;
        public static readonly Func<int, int, float, int> LinearIntInterpolationDelegate = LinearInterpolation;
        /// <summary>
        /// Holds the first value until the end, then switches.
        /// </summary>
        public static readonly Func<bool, bool, float, bool> LinearBoolInterpolationDelegate = (value1, value2, amount) => amount >= 1f ? value2 : value1;

        public static float ToRadians(float degrees) => degrees * (PI / 180f);

        public static float ToDegrees(float radians) => radians * (180f / PI);

        public static float Sin(float radians) => (float)Math.Sin(radians);

        public static float Cos(float radians) => (float)Math.Cos(radians);

        public static float Acos(float value) => (float)Math.Acos(value);

        public static void CosSin(float radians, out float cos, out float sin)
        {
            cos = (float)Math.Cos(radians);
            sin = (float)Math.Sin(radians);
        }

        /// <summary>
        /// value to a whole power by squaring; a negative power gives the reciprocal.
        /// </summary>
        public static float Power(float value, int power)
        {
            bool negative = power < 0;
            long n = Math.Abs((long)power);
            float result = 1f;
            while (n > 0)
            {
                if ((n & 1) != 0) result *= value;
                value *= value;
                n >>= 1;
            }
            return negative ? 1f / result : result;
        }

        /// <summary>
        /// value modulo count, given 1 / count (frame sheets keep it as a double); negative values
        /// wrap to the top.
        /// </summary>
        public static int Mod(int value, int count, double inverseCount)
        {
            int result = value - (int)(value * inverseCount) * count;
            if (result >= count) result -= count;
            if (result < 0) result += count;
            return result;
        }

        public static T Clamp<T>(T value, T min, T max) where T : IComparable<T>
        {
            if (value.CompareTo(min) < 0) return min;
            if (value.CompareTo(max) > 0) return max;
            return value;
        }

        /// <summary>
        /// Nearest whole number, halves away from zero.
        /// </summary>
        public static int Round(float value) => (int)Math.Round(value, MidpointRounding.AwayFromZero);

        public static float LinearInterpolation(float value1, float value2, float amount) => value1 + (value2 - value1) * amount;

        public static int LinearInterpolation(int value1, int value2, float amount) => (int)Math.Round(value1 + (value2 - value1) * amount);

        public static double LinearInterpolation(double value1, double value2, float amount) => value1 + (value2 - value1) * amount;

        public static long LinearInterpolation(long value1, long value2, float amount) => (long)Math.Round(value1 + (value2 - value1) * (double)amount);

        /// <summary>
        /// Cubic Bezier from value1 to value4 with the control values value2 and value3.
        /// </summary>
        public static float CubicBezierInterpolation(float value1, float value2, float value3, float value4, float amount)
        {
            float u = 1f - amount;
            return u * u * u * value1 + 3f * u * u * amount * value2 + 3f * u * amount * amount * value3 + amount * amount * amount * value4;
        }

        /// <summary>
        /// Catmull-Rom between value2 and value3.
        /// </summary>
        public static float CubicInterpolation(float value1, float value2, float value3, float value4, float amount)
        {
            float t2 = amount * amount, t3 = t2 * amount;
            return 0.5f * (2f * value2 + (value3 - value1) * amount + (2f * value1 - 5f * value2 + 4f * value3 - value4) * t2 +
                           (3f * value2 - value1 - 3f * value3 + value4) * t3);
        }

        public static void Normalize(in Vector2D value, out Vector2D result) => Vector2D.Normalize(in value, out result);

        public static int BitsCount(uint value) => BitOperations.PopCount(value);

        public static int BitsCount(ulong value) => BitOperations.PopCount(value);

        public static int BitsCount(int value) => BitOperations.PopCount((uint)value);

        /// <summary>
        /// Index of the highest set bit: 1 gives 0, 8192 gives 13; 0 gives -1.
        /// </summary>
        public static int BitPos(uint value) => value == 0 ? -1 : BitOperations.Log2(value);

        public static int BitPos(ulong value) => value == 0 ? -1 : BitOperations.Log2(value);

        public static int BitPos<T>(T value) where T : struct, Enum => BitPos(Convert.ToUInt64(value));

        public static bool IsPowerOfTwo(uint value) => value != 0 && (value & (value - 1)) == 0;

        public static bool IsPowerOfTwo(int value) => value > 0 && (value & (value - 1)) == 0;

        public static uint CeilToPowerOfTwo(uint value) => value <= 1 ? 1 : BitOperations.RoundUpToPowerOf2(value);
    }
}

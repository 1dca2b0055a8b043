using System;
using System.Globalization;

namespace Slots.Common.Utils
{
    /// <summary>
    /// Short forms of numbers for small labels: 1,234,567 as "1.2M".
    /// </summary>
    public static class TypeExtensions
    {
        /// <summary>
        /// How a shortened number is rounded to its decimals.
        /// </summary>
        public enum RoundingMode
        {
            /// <summary>Halves away from zero (1.25 gives 1.3).</summary>
            AwayFromZero,
            Awayfromzero = AwayFromZero,
            /// <summary>Halves to the even digit (1.25 gives 1.2).</summary>
            BankersRoundToEven,
            /// <summary>Down (1.29 gives 1.2).</summary>
            Floor,
            /// <summary>Up, away from zero (1.21 gives 1.3).</summary>
            RoundAway,
            /// <summary>Towards zero, so a win is never shown bigger than it is.</summary>
            Slots,
            /// <summary>Down where the number is shown in full, halves away from zero where it takes a letter.</summary>
            DownNonLetter
        }

        private static readonly string[] Suffixes = { string.Empty, "K", "M", "B", "T" };

        public static string ToShortenedString(this double value, int maxDigits, string format)
        {
            return ToShortenedString(value, maxDigits, 1, format);
        }

        public static string ToShortenedString(this long value, int maxDigits, string format)
        {
            return ToShortenedString((double)value, maxDigits, 1, format);
        }

        public static string ToShortenedString(this long value, int maxDigits = 4, int decimals = 1, string format = "#,0",
            RoundingMode outRounding = default)
        {
            return ToShortenedString((double)value, maxDigits, decimals, format, outRounding);
        }

        /// <summary>The number shortened with the slots' default digits, decimals and format (450's coins' prices).</summary>
        public static string ToShortenedStringDefaultSlotValues(this long value)
        {
            return value.ToShortenedString();
        }

        /// <summary>The number shortened with the slots' rounding, towards zero (197's jackpots' values; invented: no file
        /// gives its rounding).</summary>
        public static string ToShortenedStringEx(this double value)
        {
            return value.ToShortenedString(outRounding: RoundingMode.Slots);
        }

        public static string ToShortenedStringEx(this long value)
        {
            return ((double)value).ToShortenedStringEx();
        }

        public static string ToShortenedString(this int value, int maxDigits = 4, int decimals = 1, string format = "#,0",
            RoundingMode outRounding = default)
        {
            return ToShortenedString((double)value, maxDigits, decimals, format, outRounding);
        }

        /// <summary>
        /// The number in full (in the format given) where its whole part has at most maxDigits
        /// digits; else divided by thousands until it fits, with up to the decimals given and the
        /// letter of the thousands (K, M, B, T): 12,345 with 4 digits gives "12.3K".
        /// </summary>
        public static string ToShortenedString(this double value, int maxDigits = 4, int decimals = 1, string format = "#,0",
            RoundingMode outRounding = default)
        {
            double magnitude = Math.Abs(value);
            double limit = Math.Pow(10, Math.Max(1, maxDigits));
            if (magnitude < limit)
            {
                double whole = outRounding == RoundingMode.DownNonLetter ? Math.Floor(magnitude) * Math.Sign(value) : value;
                return whole.ToString(format, CultureInfo.InvariantCulture);
            }
            int step = 0;
            while (magnitude >= limit && step < Suffixes.Length - 1)
            {
                magnitude /= 1000;
                step++;
            }
            double shortened = Round(magnitude, Math.Max(0, decimals), outRounding) * Math.Sign(value);
            string decimalsFormat = decimals > 0 ? "0." + new string('#', decimals) : "0";
            return shortened.ToString(decimalsFormat, CultureInfo.InvariantCulture) + Suffixes[step];
        }

        /// <summary>
        /// The number with the letter of its thousands whenever it reaches a thousand: 1,500 as
        /// "1.5K", 950 as "950".
        /// </summary>
        public static string ToShortNotation(this double value, string format = "0.#")
        {
            double magnitude = Math.Abs(value);
            int step = 0;
            while (magnitude >= 1000 && step < Suffixes.Length - 1)
            {
                magnitude /= 1000;
                step++;
            }
            return (magnitude * Math.Sign(value)).ToString(format, CultureInfo.InvariantCulture) + Suffixes[step];
        }

        public static string ToShortNotation(this long value, string format = "0.#")
        {
            return ToShortNotation((double)value, format);
        }

        /// <summary>The short notation with the number's thousands separated by commas (past the last letter: "1,500T").</summary>
        public static string ToShortNotationWithComma(this long value)
        {
            return ToShortNotation((double)value, "#,0.#");
        }

        private static double Round(double value, int decimals, RoundingMode mode)
        {
            double scale = Math.Pow(10, decimals);
            switch (mode)
            {
                case RoundingMode.BankersRoundToEven:
                    return Math.Round(value, decimals, MidpointRounding.ToEven);
                case RoundingMode.Floor:
                case RoundingMode.Slots:
                    return Math.Floor(value * scale) / scale;
                case RoundingMode.RoundAway:
                    return Math.Ceiling(value * scale) / scale;
                default:
                    return Math.Round(value, decimals, MidpointRounding.AwayFromZero);
            }
        }
    }
}

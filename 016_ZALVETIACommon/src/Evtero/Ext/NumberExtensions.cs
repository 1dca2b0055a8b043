using System;
using System.Globalization;

namespace Evtero.Ext
{
    /// <summary>
    /// Number texts the timers, ribbons and prices show.
    /// </summary>
    public static class NumberExtensions
    {
        /// <summary>
        /// At least two digits, as a timer's field shows them: 7 gives "07", 12 gives "12".
        /// </summary>
        public static string ToTwoDigitString(this int value)
        {
            return value.ToString("D2", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// The English ordinal: 1st, 2nd, 3rd, 4th, 11th, 12th, 13th, 21st, 102nd.
        /// </summary>
        public static string ToOrdinal(this int value)
        {
            int lastTwo = value % 100;
            string suffix = lastTwo >= 11 && lastTwo <= 13 ? "th"
                : (value % 10) switch { 1 => "st", 2 => "nd", 3 => "rd", _ => "th" };
            return value.ToString(CultureInfo.InvariantCulture) + suffix;
        }

        /// <summary>
        /// Thousands split by commas and always two decimals, as a price or a fractional win shows:
        /// 1234.5 gives "1,234.50", 4.99 gives "4.99".
        /// </summary>
        public static string ToCommaSeparatedStringWithFractional(this double value)
        {
            return value.ToString("#,0.00", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Two doubles equal to within a millionth, as amounts computed in different ways are
        /// compared (0.1 + 0.2 equals 0.3).
        /// </summary>
        public static bool IsDoubleEquals(this double value, double other)
        {
            return Math.Abs(value - other) < 1e-6;
        }
    }
}

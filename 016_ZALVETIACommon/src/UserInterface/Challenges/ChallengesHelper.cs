using System;
using System.Collections.Generic;
using System.Globalization;
using Slots.Common.CoinsFormating;

namespace ZALVETIA.Common.UserInterface.Challenges
{
    /// <summary>
    /// The texts the challenges' screens show: rewards, progress, time left, number formats.
    /// </summary>
    public static class ChallengesHelper
    {
        /// <summary>
        /// The coins of a reward (formatted by the challenges' coins format), and its legacy points
        /// after them where there are any: "1.5M" or "1.5M + 20".
        /// </summary>
        /// <param name="shortened">Whether the coins are shown in short form (the factory's format)
        /// rather than in full with thousands separators.</param>
        public static string GetRewardText(IChallengesCoinsFormatStrategyFactory coinsFormatStrategyFactory, double coins,
            double legacyPoint, bool shortened)
        {
            string text = shortened && coinsFormatStrategyFactory != null
                ? coinsFormatStrategyFactory.Format(coins)
                : coins.ToString("#,0", CultureInfo.InvariantCulture);
            if (legacyPoint > 0)
            {
                text += " + " + legacyPoint.ToString("#,0", CultureInfo.InvariantCulture);
            }
            return text;
        }

        /// <summary>
        /// "progress/total", each rounded down to whole numbers with thousands separators.
        /// </summary>
        public static string GetProgressText(double progress, double total)
        {
            return Math.Floor(progress).ToString("#,0", CultureInfo.InvariantCulture) + "/"
                + Math.Floor(total).ToString("#,0", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// The time as hours, minutes and seconds, two digits each, joined by the separator
        /// (days count into the hours): "49:05:00". A negative time shows as zero.
        /// </summary>
        public static string GetTimeText(TimeSpan time, string separator)
        {
            if (time < TimeSpan.Zero)
            {
                time = TimeSpan.Zero;
            }
            int hours = (int)time.TotalHours;
            return string.Join(separator, hours.ToString("00", CultureInfo.InvariantCulture),
                time.Minutes.ToString("00", CultureInfo.InvariantCulture),
                time.Seconds.ToString("00", CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// The time as four two-digit texts: days, hours, minutes, seconds. A negative time shows as zero.
        /// </summary>
        /// <param name="daysIntoHours">Whether the days count into the hours (the days' text then is "00").</param>
        public static IList<string> GetTimeTexts(TimeSpan time, bool daysIntoHours)
        {
            if (time < TimeSpan.Zero)
            {
                time = TimeSpan.Zero;
            }
            int days = daysIntoHours ? 0 : time.Days;
            int hours = daysIntoHours ? (int)time.TotalHours : time.Hours;
            return new List<string>
            {
                days.ToString("00", CultureInfo.InvariantCulture),
                hours.ToString("00", CultureInfo.InvariantCulture),
                time.Minutes.ToString("00", CultureInfo.InvariantCulture),
                time.Seconds.ToString("00", CultureInfo.InvariantCulture)
            };
        }

        /// <summary>
        /// How many decimals a shortened value shows: one where the value has a fraction left
        /// once shortened (1,500 shows as 1.5K), none otherwise (2,000 shows as 2K).
        /// </summary>
        public static int GetNumberFormat(double value)
        {
            double shortened = Math.Abs(value);
            while (shortened >= 1000)
            {
                shortened /= 1000;
            }
            return Math.Abs(shortened - Math.Round(shortened)) < 0.05 ? 0 : 1;
        }

        /// <summary>
        /// The format a value too small to be shortened is shown in: whole numbers with thousands
        /// separators, or one decimal where the value has a fraction.
        /// </summary>
        public static string GetNumberStringFormat(double value)
        {
            return Math.Abs(value - Math.Round(value)) < 0.05 ? "#,0" : "#,0.#";
        }
    }
}

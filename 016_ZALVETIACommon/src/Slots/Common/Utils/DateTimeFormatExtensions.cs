using System;

namespace Slots.Common.Utils
{
    /// <summary>
    /// The date as the lobby's texts show it: day, month and year.
    /// </summary>
    public static class DateTimeFormatExtensions
    {
        public static string ToFormattedString(this DateTime date)
        {
            return date.ToString("dd'/'MM'/'yyyy");
        }
    }
}

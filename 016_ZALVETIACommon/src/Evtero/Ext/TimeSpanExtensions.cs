using System;

namespace Evtero.Ext
{
    /// <summary>
    /// A time span as a countdown timer shows it: whole hours, minutes and seconds, each at least
    /// two digits ("05:03:09").
    /// </summary>
    public static class TimeSpanExtensions
    {
        public static string ToTimeString(this TimeSpan timeSpan)
        {
            return ToTimeWithTotalHoursString(timeSpan);
        }

        public static string ToTimeWithTotalHoursString(this TimeSpan timeSpan)
        {
            return string.Format("{0:D2}:{1:D2}:{2:D2}", (int)timeSpan.TotalHours, timeSpan.Minutes, timeSpan.Seconds);
        }
    }
}

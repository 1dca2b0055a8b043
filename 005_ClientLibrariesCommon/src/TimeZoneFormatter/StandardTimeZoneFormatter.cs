/*
 * Formats the machine's local offset, for example "UTC+03:00", and the local time as sortable text
 * with that offset appended.
 */
using System;
using System.Globalization;
using ClientLibraries.Common.TimeZoneFormatter;

namespace ClientLibraries.Common.TimeZoneFormatter
{
    public class StandardTimeZoneFormatter : ITimeZoneFormatter
    {
        public string GetTimeZone()
        {
            return "UTC" + DateTime.Now.ToString("zzz", CultureInfo.InvariantCulture);
        }

        public string GetLocalTimeWithOffset()
        {
            // Reading Now once keeps the time and the offset from the same instant.
            DateTime now = DateTime.Now;
            string timeZoneOffset = now.ToString("zzz", CultureInfo.InvariantCulture);
            return now.ToString("s", CultureInfo.InvariantCulture) + timeZoneOffset;
        }
    }
}

// Stand-in for java.util.Calendar: the host's clock in the device's time zone, moved by fields.
using System;
using Android.Runtime;

namespace Java.Util
{
    public enum CalendarField
    {
        Year = 1,
        Month = 2,
        DayOfMonth = 5,
        HourOfDay = 11,
        Minute = 12,
        Second = 13,
        Millisecond = 14,
    }

    [Register("java/util/Calendar", DoNotGenerateAcw = true)]
    public class Calendar : Java.Lang.Object
    {
        DateTimeOffset time = DateTimeOffset.Now;

        public static Calendar Instance => new Calendar();

        public long TimeInMillis
        {
            get => time.ToUnixTimeMilliseconds();
            set => time = DateTimeOffset.FromUnixTimeMilliseconds(value).ToLocalTime();
        }

        public void Add(CalendarField field, int amount)
        {
            switch (field) {
                case CalendarField.Year: time = time.AddYears(amount); break;
                case CalendarField.Month: time = time.AddMonths(amount); break;
                case CalendarField.DayOfMonth: time = time.AddDays(amount); break;
                case CalendarField.HourOfDay: time = time.AddHours(amount); break;
                case CalendarField.Minute: time = time.AddMinutes(amount); break;
                case CalendarField.Second: time = time.AddSeconds(amount); break;
                case CalendarField.Millisecond: time = time.AddMilliseconds(amount); break;
                // Fields other than these seven throw here; java.util.Calendar's add also takes
                // others, such as DAY_OF_YEAR and WEEK_OF_YEAR.
                default: throw new Java.Lang.IllegalArgumentException("field " + field);
            }
        }
    }
}

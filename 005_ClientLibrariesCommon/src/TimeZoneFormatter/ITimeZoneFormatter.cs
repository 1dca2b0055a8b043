/*
 * Contract for reporting the local UTC offset and the current local time as strings.
 */
namespace ClientLibraries.Common.TimeZoneFormatter
{
    public interface ITimeZoneFormatter
    {
        string GetTimeZone();
        string GetLocalTimeWithOffset();
    }
}

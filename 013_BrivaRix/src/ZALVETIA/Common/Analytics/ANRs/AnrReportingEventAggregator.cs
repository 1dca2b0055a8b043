using Core.Events;

namespace ZALVETIA.Common.Analytics.ANRs
{
    /// <summary>
    /// Tells the program's parts of the freezes that a former session saw, once they are reported.
    /// </summary>
    public class AnrReportingEventAggregator
    {
        public static AnrReportingEventAggregator SharedInstance { get; } = new AnrReportingEventAggregator();

        public readonly EventSource<AnrModel> AnrOccurredInPreviousSession = new EventSource<AnrModel>();
    }
}

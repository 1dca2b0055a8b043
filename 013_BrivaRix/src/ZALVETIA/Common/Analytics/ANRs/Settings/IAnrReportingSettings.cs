using System;

namespace ZALVETIA.Common.Analytics.ANRs.Settings
{
    /// <summary>
    /// How the program watches its main thread for freezes (ANRs) and reports them.
    /// </summary>
    public interface IAnrReportingSettings
    {
        /// <summary>
        /// How long the main thread may stay busy before it counts as not responding.
        /// </summary>
        TimeSpan TimeToWait { get; }

        bool UseDaemonThread { get; }

        bool ShouldAttachClientLogsToAnr { get; }

        int AttachedClientLogsMaxSymbolsCount { get; }

        bool ShouldReportClientLogsSeparately { get; }

        bool ShouldReportFromBackgroundThread { get; }
    }
}

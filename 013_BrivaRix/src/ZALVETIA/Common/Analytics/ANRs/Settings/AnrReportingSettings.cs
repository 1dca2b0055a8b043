using System;
using Slots.Common.Config;

namespace ZALVETIA.Common.Analytics.ANRs.Settings
{
    /// <summary>
    /// The ANR settings of the dynamic config's "anr" section; a freeze of five seconds counts
    /// where the config names no time.
    /// </summary>
    public class AnrReportingSettings : IAnrReportingSettings
    {
        private readonly IDynamicConfig _dynamicConfig;

        public AnrReportingSettings(IDynamicConfig dynamicConfig)
        {
            _dynamicConfig = dynamicConfig;
        }

        public TimeSpan TimeToWait => TimeSpan.FromMilliseconds(_dynamicConfig.GetValueSafe<int?>("anr:time_to_wait_ms") ?? 5000);

        public bool UseDaemonThread => _dynamicConfig.GetValueSafe<bool?>("anr:use_daemon_thread") ?? true;

        public bool ShouldAttachClientLogsToAnr => _dynamicConfig.GetValueSafe<bool>("anr:attach_client_logs");

        public int AttachedClientLogsMaxSymbolsCount => _dynamicConfig.GetValueSafe<int>("anr:attached_client_logs_max_symbols");

        public bool ShouldReportClientLogsSeparately => _dynamicConfig.GetValueSafe<bool>("anr:report_client_logs_separately");

        public bool ShouldReportFromBackgroundThread => _dynamicConfig.GetValueSafe<bool>("anr:report_from_background_thread");
    }
}

/*
 * Logs a retention_day event at most once per calendar day for the first seven days after install,
 * keeping the install time and the last logged day in secure storage as number strings. Storage
 * errors are caught and logged as warnings, and the check runs once per process.
 */
using System.Threading.Tasks;
using CampaignMetrics.Models;
using CampaignMetrics.Providers;
using SecureStorage;
using XLog;

namespace CampaignMetrics.Utils
{
    internal static class RetentionWatcher
    {
        internal const string InstallationDateKey = "campaign_metrics_installation_date";
        internal const string LastRetentionDayKey = "campaign_metrics_last_retention_day";

        private static readonly Logger _logger = LogManager.Default.GetLogger("RetentionWatcher");

        /// <summary>
        /// Static, so only the first CampaignMetrics created in the process runs the check.
        /// </summary>
        private static bool _isInitialized;

        public static async Task LogRetentionIfNeeded(CampaignMetrics campaignMetrics, ISecureStorage secureStorage,
            IGameInfoProvider gameInfoProvider)
        {
            if (_isInitialized)
            {
                return;
            }

            // Set before the await, so an instance created while the time lookup is pending also
            // returns at once.
            _isInitialized = true;

            var currentTime = await gameInfoProvider.GetCurrentTimeAsync();

            // A missing or unparseable install date counts as a first run: the current time
            // becomes the install date and nothing is logged, so day 1 is only logged on a later
            // run.
            // A storage read failure logs nothing and keeps any stored install date.
            if (!TryGet(secureStorage, InstallationDateKey, out var storedInstallationDate))
            {
                return;
            }

            if (!long.TryParse(storedInstallationDate, out var installationDateTicks))
            {
                TrySave(secureStorage, InstallationDateKey, currentTime.Ticks);
                return;
            }

            // The ticks come from currentTime.Ticks saved on the first run; the rebuilt DateTime
            // has Unspecified kind.
            var installationDate = new System.DateTime(installationDateTicks);

            var retentionDay = RetentionDay.Calculate(installationDate, currentTime);
            if (retentionDay.NeedToBeLogged())
            {
                // Stops a repeat within the same day: with 3 stored, a later run on day 3 returns,
                // while day 5 logs and stores 5, leaving day 4 unlogged. A failed or missing read
                // logs anyway.
                if (TryRead(secureStorage, LastRetentionDayKey, out var lastRetentionDay))
                {
                    if (lastRetentionDay >= retentionDay.Value)
                    {
                        return;
                    }
                }

                await campaignMetrics.LogRetentionDayAsync(retentionDay);
                // Saved after logging, so if this save fails the same day can be logged again on a
                // later run.
                TrySave(secureStorage, LastRetentionDayKey, retentionDay.Value);
            }
        }

        /// <summary>
        /// False on a storage failure or on a missing or non-numeric value, with value left at 0.
        /// </summary>
        private static bool TryRead(ISecureStorage secureStorage, string key, out long value)
        {
            value = 0;
            return TryGet(secureStorage, key, out var valueFromStorage) && long.TryParse(valueFromStorage, out value);
        }

        private static bool TryGet(ISecureStorage secureStorage, string key, out string value)
        {
            value = null;
            try
            {
                value = secureStorage.Get(key);
                return true;
            }
            catch (System.Exception exc)
            {
                // Storage failures are logged and give false, so retention tracking never
                // throws to the caller.
                _logger.Warn($"Reading key: '{key}' from secureStorage failed", exc);
                return false;
            }
        }

        private static void TrySave(ISecureStorage secureStorage, string key, long value)
        {
            try
            {
                secureStorage.Set(key, value.ToString());
            }
            catch (System.Exception exc)
            {
                _logger.Warn($"Saving key: '{key}', value: '{value}' to secureStorage failed", exc);
            }
        }
    }
}

using System.Globalization;
using Slots.Common;
using XLog;
using ZALVETIA.Common.AdvertisingAnalytics.Models;

namespace ZALVETIA.Common.AdvertisingAnalytics
{
    /// <summary>
    /// Base of the platforms' ad-analytics managers: it hears the service's listener of the ads shown and closed,
    /// logs them; the platform's manager configures the service for <see cref="UserId"/>.
    /// </summary>
    public abstract class AdvertisingAnalyticsManager : IAdvertisingAnalyticsManager
    {
        private static readonly Logger Log = LogManager.Default.GetLogger(nameof(AdvertisingAnalyticsManager));

        private readonly IGameSession _gameSession;
        private readonly IAdvertisingAnalyticsPluginSettings _pluginSettings;
        private readonly IAdvertisingAnalyticsTracebackListener _tracebackListener;

        protected AdvertisingAnalyticsManager(IGameSession gameSession, IAdvertisingAnalyticsPluginSettings pluginSettings,
            IAdvertisingAnalyticsTracebackListener tracebackListener)
        {
            _gameSession = gameSession;
            _pluginSettings = pluginSettings;
            _tracebackListener = tracebackListener;
            _tracebackListener.AdDisplayedAndMonitored += OnAdDisplayed;
            _tracebackListener.AdClosedAndMonitored += OnAdClosed;
        }

        /// <summary>
        /// The signed-in user's id in the server's database, as the session gives it (null before a session).
        /// </summary>
        protected string UserId => _gameSession.SessionInfo?.userDbId.ToString(CultureInfo.InvariantCulture);

        private void OnAdDisplayed(AdvertisingAnalyticsInfo info)
        {
            Log.Info($"{_pluginSettings.ProviderName}: {info.AdType} ad shown by {info.AdNetwork}");
        }

        private void OnAdClosed(AdvertisingAnalyticsInfo info)
        {
            Log.Info($"{_pluginSettings.ProviderName}: {info.AdType} ad closed by {info.AdNetwork}");
        }

        public virtual void Dispose()
        {
            _tracebackListener.AdDisplayedAndMonitored -= OnAdDisplayed;
            _tracebackListener.AdClosedAndMonitored -= OnAdClosed;
        }
    }
}

/*
 * Initializes Sentry crash reporting on Android through the shared base handler, turning on its
 * Logcat integration for every log level.
 */
using Sentry.Android;
using Slots.Common;
using Sentry;

namespace ZALVETIA.Android.Common
{
    public class AndroidSentryHandler : SentryHandler
    {
        /// <summary>
        /// The DSN, game directory and event aggregator are passed straight to the base handler.
        /// </summary>
        public AndroidSentryHandler(string dsn, string gameDirPath, RootEventAggregator rootEventAggregator)
            : base(dsn, gameDirPath, rootEventAggregator)
        {
        }

        public override void Initialize()
        {
            InitSentry(options =>
            {
                options.Android.LogCatIntegration = LogCatIntegrationType.All;
            });
        }
    }
}

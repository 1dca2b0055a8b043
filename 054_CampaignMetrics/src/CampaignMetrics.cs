/*
 * Sends game analytics events to the Firebase client, each starting from a freshly built bundle of
 * common parameters and then adding its own fields. The constructor also starts the
 * once-per-process retention check, which calls back into LogRetentionDayAsync on this instance.
 * Every Log method first awaits the common bundle, because its timestamp comes from an async time
 * lookup, and only then fills in and sends the event.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using CampaignMetrics.Constants;
using CampaignMetrics.Extensions;
using CampaignMetrics.Models;
using CampaignMetrics.Providers;
using CampaignMetrics.Utils;
using Telrania.Firebase.Analytics;
using SecureStorage;

namespace CampaignMetrics
{
    public class CampaignMetrics : ICampaignMetrics
    {
        private readonly IFirebaseAnalyticsClient _firebaseAnalyticsClient;
        /// <summary>
        /// Built here from the game and device providers and shared by every Log method.
        /// </summary>
        private readonly DefaultEventParametersProvider _defaultEventParametersProvider;

        public CampaignMetrics(IFirebaseAnalyticsClient firebaseAnalyticsClient,
            ISecureStorage secureStorage,
            IGameInfoProvider gameInfoProvider,
            IDeviceInfoProvider deviceInfoProvider)
        {
            _firebaseAnalyticsClient = firebaseAnalyticsClient;
            _defaultEventParametersProvider = new DefaultEventParametersProvider(gameInfoProvider, deviceInfoProvider);
            // The returned task is not awaited, so construction can finish while the check is
            // still waiting on the game time; the watcher's static flag makes later instances skip
            // it.
            RetentionWatcher.LogRetentionIfNeeded(this, secureStorage, gameInfoProvider);
        }

        public async Task LogFacebookConnectAsync()
        {
            var parameterBundle = await _defaultEventParametersProvider.GetCommonParameterBundleAsync();
            _firebaseAnalyticsClient.LogEvent(Events.FacebookConnect, parameterBundle);
        }

        public async Task LogLevelUpAsync(LevelUp levelUp)
        {
            var parameterBundle = await _defaultEventParametersProvider.GetCommonParameterBundleAsync();
            parameterBundle.AddParameter(Parameters.Level, levelUp.Level);
            _firebaseAnalyticsClient.LogEvent(Events.LevelUp, parameterBundle);
        }

        public async Task LogFirstTimeDepositAsync(FirstTimeDeposit firstTimeDeposit)
        {
            var parameterBundle = await _defaultEventParametersProvider.GetCommonParameterBundleAsync();
            parameterBundle.AddParameter(Parameters.ProductId, firstTimeDeposit.ProductId);
            // The deposit price goes under the generic value key, the same key retention-day
            // events use for the day number.
            parameterBundle.AddParameter(Parameters.Value, firstTimeDeposit.Price);
            parameterBundle.AddParameter(Parameters.Currency, firstTimeDeposit.Currency);
            parameterBundle.AddParameter(Parameters.Quantity, firstTimeDeposit.Quantity);
            parameterBundle.AddParameter(Parameters.Subscription, firstTimeDeposit.Subscription);

            _firebaseAnalyticsClient.LogEvent(Events.FirstTimeDeposit, parameterBundle);
        }

        public async Task LogUnlockAchievementAsync(UnlockAchievement unlockAchievement)
        {
            var parameterBundle = await _defaultEventParametersProvider.GetCommonParameterBundleAsync();
            parameterBundle.AddParameter(Parameters.AchievementId, unlockAchievement.Id);
            parameterBundle.AddParameter(Parameters.AchievementName, unlockAchievement.Name);
            _firebaseAnalyticsClient.LogEvent(Events.UnlockAchievement, parameterBundle);
        }

        /// <summary>
        /// Each dictionary entry goes through AddCustomParameter, which throws ArgumentException on
        /// an unsupported value type; the throw comes before LogEvent, so that event is not sent.
        /// </summary>
        public async Task LogCustomEventAsync(string eventName, Dictionary<string, object> eventParameters)
        {
            var parameterBundle = await _defaultEventParametersProvider.GetCommonParameterBundleAsync();
            foreach (var parameter in eventParameters)
            {
                parameterBundle.AddCustomParameter(parameter);
            }

            _firebaseAnalyticsClient.LogEvent(eventName, parameterBundle);
        }

        /// <summary>
        /// Internal because only RetentionWatcher calls it, with a day from 1 to 7 already checked.
        /// </summary>
        internal async Task LogRetentionDayAsync(RetentionDay retentionDay)
        {
            var parameterBundle = await _defaultEventParametersProvider.GetCommonParameterBundleAsync();
            parameterBundle.AddParameter(Parameters.Value, retentionDay.Value);
            _firebaseAnalyticsClient.LogEvent(Events.RetentionDay, parameterBundle);
        }
    }
}

/*
 * Builds the parameter bundle every event starts from: a new event id, the game time as Unix
 * seconds, user and session ids, device and OS details, and the SDK and game client versions.
 */
using System;
using System.Threading.Tasks;
using CampaignMetrics.Constants;
using Telrania.Firebase.Analytics;

namespace CampaignMetrics.Providers
{
    internal class DefaultEventParametersProvider
    {
        private readonly IGameInfoProvider _gameInfoProvider;
        private readonly IDeviceInfoProvider _deviceInfoProvider;

        public DefaultEventParametersProvider(IGameInfoProvider gameInfoProvider, IDeviceInfoProvider deviceInfoProvider)
        {
            _gameInfoProvider = gameInfoProvider;
            _deviceInfoProvider = deviceInfoProvider;
        }

        public async Task<EventParameterBundle> GetCommonParameterBundleAsync()
        {
            // A new bundle per call, so the parameters one event adds never appear on another.
            var parameters = new EventParameterBundle();

            var eventId = Guid.NewGuid().ToString();
            // DateTimeOffset takes its offset from the DateTime's Kind: a Utc time gets zero,
            // while a Local or Unspecified time is treated as local time before the conversion to
            // seconds.
            var timestamp = new DateTimeOffset(await _gameInfoProvider.GetCurrentTimeAsync()).ToUnixTimeSeconds();

            parameters.AddParameter(Parameters.EventId, eventId);
            parameters.AddParameter(Parameters.Timestamp, timestamp);
            parameters.AddParameter(Parameters.UserId, _gameInfoProvider.GetUserId());
            parameters.AddParameter(Parameters.SessionId, _gameInfoProvider.GetSessionId());
            parameters.AddParameter(Parameters.DeviceName, _deviceInfoProvider.GetName());
            parameters.AddParameter(Parameters.OsName, _deviceInfoProvider.GetOsName());
            parameters.AddParameter(Parameters.OsVersion, _deviceInfoProvider.GetOsVersion());
            parameters.AddParameter(Parameters.SdkVersion, Constants.Version.Value);
            parameters.AddParameter(Parameters.GameClientVersion, _gameInfoProvider.GetGameClientVersion());

            return parameters;
        }
    }
}

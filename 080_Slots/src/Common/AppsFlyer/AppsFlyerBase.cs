using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Slots.Common.Analytics.EventStreaming;
using Slots.Common.Analytics.EventStreaming.Events;
using Slots.Common.Config;
using Slots.Common.DeepLinks;
using Slots.Common.DeviceInfo;
using XLog;

namespace Slots.Common.AppsFlyer
{
    /// <summary>
    /// The install's attribution as a platform's AppsFlyer SDK reports it: the SDK's key from the dynamic
    /// config (other:appsflyer_dev_key), the install's AppsFlyer id, the conversion data of a first launch
    /// written to the event stream, an opened app's attribution link handed to the deep link handler, and
    /// the SDK's failures to the features' error stream.
    /// </summary>
    public abstract class AppsFlyerBase
    {
        private static readonly Logger Log = LogManager.Default.GetLogger(nameof(AppsFlyerBase));

        protected readonly IEventStream _eventStream;
        protected string _appsFlyerId;
        private readonly DynamicConfig _config;
        private readonly IFeaturesErrorsEventStream _errorLogger;
        private readonly IDeepLinkHandler _deepLinkHandler;

        protected AppsFlyerBase(DynamicConfig config, IFeaturesErrorsEventStream errorLogger, IEventStream eventStream,
            ILantavexDeviceInfo lantavexDeviceInfo, IIdService idService, IDeepLinkHandler deepLinkHandler)
        {
            _config = config;
            _errorLogger = errorLogger;
            _eventStream = eventStream;
            _deepLinkHandler = deepLinkHandler;
        }

        public abstract Task Initialize();

        public abstract bool CheckFirstLaunch(IDictionary<string, string> data);

        protected abstract string GetAppsflyerId();

        protected abstract string GetSdkVersion();

        /// <summary>The install's AppsFlyer id, once the SDK is initialized.</summary>
        public async Task<string> GetAppsFlyerIdAsync()
        {
            await Initialize();
            return _appsFlyerId;
        }

        protected void SetAppsflyerId()
        {
            _appsFlyerId = GetAppsflyerId();
            Log.Info($"AppsFlyer SDK {GetSdkVersion()}, install id {_appsFlyerId}");
        }

        protected string GetAppsFlyerDevId() => _config.GetValueSafe<string>("other:appsflyer_dev_key");

        protected void OnConversionDataSuccessInternal(IDictionary<string, string> data)
        {
            if (CheckFirstLaunch(data))
            {
                _eventStream.Write(EsEvents.AppsflyerInstallConvertionDataLoaded(_appsFlyerId, string.Join(Environment.NewLine, data), "conversion_data"));
            }
        }

        protected void OnConversionDataFailInternal(string error)
        {
            _errorLogger.LogFeatureError(GameErrorsEventType.Affiliate, "Error on ConversionDataFail", error);
        }

        protected void OnAttributionFailureInternal(string error)
        {
            _errorLogger.LogFeatureError(GameErrorsEventType.Affiliate, "Error on AttributionFailure", error);
        }

        /// <summary>The app opened from an AppsFlyer link: the link goes to the deep link handler.</summary>
        protected void OnAppOpenAttributionInternal(IDictionary<string, string> data)
        {
            if (data.TryGetValue("link", out var link) && !string.IsNullOrEmpty(link))
            {
                _deepLinkHandler.HandleLink(new DeepLinkData(link, DeepLinkSources.Unknown, LinkType.External));
            }
        }
    }
}

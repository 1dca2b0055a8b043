/*
 * Sets up AppsFlyer tracking on Android on top of the shared AppsFlyer base. Initialize starts one
 * cached initialization that first configures the SDK client: it sets the identifier, turns off
 * IMEI and Android ID collection and takes the customer user id from settings. Then, on the UI
 * thread, it registers listeners and starts the SDK. Conversion callbacks are routed to the base
 * class's handlers, and deep-link details are subscribed to only for new installs with the feature
 * enabled. Each stage catches its own exceptions and reports them as Affiliate feature errors, so
 * the initialization task does not fault.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Slots.Common.AppsFlyer;
using XLog;
using Java.Lang;
using Slots.Common.Analytics.EventStreaming;
using Com.Appsflyer;
using Slots.Android.Common.AppsFlyer;
using Slots.Common.Config;
using Slots.Common.DeepLinks;
using Slots.Common.DeviceInfo;
using Slots.Common.FeatureChecker;
using Core.Utils;
using System.Threading.Tasks;

namespace Slots.Android
{
	public class AppsFlyerAndroidService : AppsFlyerBase
	{
		private static readonly Logger Log = LogManager.Default.GetLogger("AndroidAppsFlyer");
		protected Activity _activity;
		private UserSettings _settings;
		private readonly IFeaturesErrorsEventStream _errorLogger;
		private readonly VersionUpdateStatus _versionStatus;
		private readonly IFeaturesChecker _featuresChecker;
		private Task _initializeTask;

		public AppsFlyerAndroidService(Activity activity, DynamicConfig config, UserSettings settings,
			IFeaturesErrorsEventStream errorLogger, IEventStream eventStream, ILantavexDeviceInfo lantavexDeviceInfo, IIdService idService,
			IDeepLinkHandler deepLinkHandler, VersionUpdateStatus versionStatus, IFeaturesChecker featuresChecker) :
			base(config, errorLogger, eventStream, lantavexDeviceInfo, idService, deepLinkHandler)
		{
			_activity = activity;
			_settings = settings;
			_errorLogger = errorLogger;
			_versionStatus = versionStatus;
			_featuresChecker = featuresChecker;
		}

		/// <summary>
		/// The first call stores the task, so later calls return the same one and initialization
		/// runs at most once. Because failures are swallowed, a failed attempt is not retried.
		/// </summary>
		public override Task Initialize() => _initializeTask ?? (_initializeTask = InitializeOnce());

		protected override string GetAppsflyerId() => AppsFlyerLib.Instance.GetAppsFlyerUID(_activity);

		protected override string GetSdkVersion() => AppsFlyerLib.Instance.SdkVersion;

		private async Task InitializeOnce()
		{
			try
			{
				await SetupTracking();
				// StartTracking is posted to the UI thread only after setup has been awaited, so
				// SetAppsflyerId has already run when StartTracking reads _appsFlyerId.
				_activity.RunOnUiThread(StartTracking);
			}
			catch (System.Exception ex)
			{
				_errorLogger.LogFeatureError(GameErrorsEventType.Affiliate, "Error on InitializeOnce", ex);
				Log.Error("Tracking initialization failed.", ex);
			}
		}

		private Task SetupTracking()
		{
			return TaskUtils.Run(() =>
			{
				var client = AppsFlyerLib.Instance;
				SetAppsflyerId();
				client.SetCollectIMEI(false);
				client.SetCollectAndroidID(false);
				client.SetCustomerUserId(_settings.Guid);
			});
		}

		private void StartTracking()
		{
			try
			{
				// The deep-link listener is subscribed only for a new install with
				// DeeplinksTracking enabled; every other launch goes straight to the conversion
				// listener.
				if (_featuresChecker.IsEnabled(FeatureType.DeeplinksTracking) && _versionStatus.NewInstall)
				{
					Log.Info("DeepLink - new install");
					AppsFlyerLib.Instance.SubscribeForDeepLink(new DeepLinkDetailsListener(_eventStream, _appsFlyerId, _errorLogger));
				}

				Log.Info("DeepLink - new login");
				// Each listener event is wired to a base-class handler before the listener is
				// registered with the SDK.
				var listener = new AppsFlyerConversionListener();
				listener.ConversionDataFail += OnConversionDataFailInternal;
				listener.AppOpenAttribution += OnAppOpenAttributionInternal;
				listener.AttributionFailure += OnAttributionFailureInternal;
				listener.ConversionDataSuccess += OnConversionDataSuccessInternal;
				AppsFlyerLib.Instance.RegisterConversionListener(_activity, listener);

				AppsFlyerLib.Instance.Start(_activity.Application, GetAppsFlyerDevId());
			}
			catch (System.Exception ex)
			{
				_errorLogger.LogFeatureError(GameErrorsEventType.Affiliate, "Error on StartTracking", ex);
				Log.Error("Failed to initialize AppsFlyer.", ex);
			}

			// This runs outside the try, so the install event is logged even when listener setup
			// or Start threw.
			TrackInstall();
		}

		private void TrackInstall()
		{
			try
			{
				AppsFlyerLib.Instance.LogEvent(_activity, null, null);
			}
			catch (System.Exception ex)
			{
				_errorLogger.LogFeatureError(GameErrorsEventType.Affiliate, "Error on TrackInstall", ex);
				Log.Error("Failed to track AppsFlyer installation event.", ex);
			}
		}

		public override bool CheckFirstLaunch(IDictionary<string, string> data)
		{
			if (!data.ContainsKey("is_first_launch"))
			{
				Log.Error("Missing is_first_launch field");
				return false;
			}
			// bool.TryParse ignores case: "true" or "True" give true, while "1" or "yes" fail to
			// parse and end in false.
			if (bool.TryParse(data["is_first_launch"], out bool isFirstLaunch))
			{
				return isFirstLaunch;
			}

			Log.Error("Failed to parse is_first_launch: " + data["is_first_launch"]);
			return false;
		}
	}
}

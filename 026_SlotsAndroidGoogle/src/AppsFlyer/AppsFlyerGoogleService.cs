/*
 * AppsFlyer service for the Google build. It passes every dependency unchanged to the shared
 * Android base class and changes only startup. Initialize waits for the base initialization to
 * finish, then turns off Android ID collection on the AppsFlyer singleton. The setting is
 * therefore applied after the base setup has completed.
 */
using Android.App;
using Slots.Common;
using Slots.Common.Analytics.EventStreaming;
using Slots.Common.Config;
using Slots.Common.DeepLinks;
using Slots.Common.DeviceInfo;
using Slots.Common.FeatureChecker;
using System.Threading.Tasks;

namespace Slots.Android.Google.AppsFlyer
{
	public class AppsFlyerGoogleService : AppsFlyerAndroidService
	{
		public AppsFlyerGoogleService
		(
			Activity					activity,
			DynamicConfig				config,
			UserSettings				settings,
			IFeaturesErrorsEventStream	errorLogger,
			IEventStream				eventStream,
			ILantavexDeviceInfo			lantavexDeviceInfo,
			IIdService					idService,
			IDeepLinkHandler			deepLinkHandler,
			VersionUpdateStatus			versionUpdateStatus,
			IFeaturesChecker			featuresChecker
		) : base(activity, config, settings, errorLogger, eventStream, lantavexDeviceInfo, idService, deepLinkHandler, versionUpdateStatus, featuresChecker) {}

		public override async Task Initialize()
		{
			await base.Initialize();
			Com.Appsflyer.AppsFlyerLib.Instance.SetCollectAndroidID(false);
		}
	}
}

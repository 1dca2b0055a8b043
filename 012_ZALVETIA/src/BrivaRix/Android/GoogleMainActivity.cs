using Android.App;
using Autofac;
using Evtero;
using Slots.Android.Google;
using Slots.Android.Google.AppsFlyer;
using Slots.Android.Google.Payments;
using Slots.Common;
using Slots.Common.AppsFlyer;
using Slots.Common.PaymentsV2;
using Slots.Common.PaymentsV2.NPS;
using InAppPurchases.GooglePlay;
using ZALVETIA.Android.Common;
using ZALVETIA.Common.Bootstrapper;

namespace BrivaRix.Android
{
    /// <summary>
    /// The Google Play edition's activity, the app's launcher: it starts the game with the edition's
    /// bootstrappers; the dynamic config's address comes with the launch intent (config_url).
    /// </summary>
    [Activity(Label = "BrivaRix", MainLauncher = true, Name = "com.telrania.lantavexcasino.MainActivity")]
    public class GoogleMainActivity : MainActivity
    {
        protected override EarlyBootstrapper CreateEarlyBootstrapper()
        {
            return new AndroidGoogleEarlyBootstrapper(this) { DynamicConfigUrl = Intent?.GetStringExtra("config_url") };
        }

        protected override AndroidBootstrapper CreateBootstrapper()
        {
            return new AndroidGoogleBootstrapper(this, _earlyBootstrapper);
        }
    }

    /// <summary>
    /// The early start of the Google Play edition: the device as Google Play's edition reports it, and
    /// crash reports to Sentry at the address the launch intent gives (sentry_dsn; none, none are sent).
    /// </summary>
    public class AndroidGoogleEarlyBootstrapper : AndroidEarlyCommonBootstrapper
    {
        public AndroidGoogleEarlyBootstrapper(MainActivity activity)
            : base(new AndroidGoogleLantavexDeviceInfo(activity, activity.Platform), activity)
        {
            SentryHandler = new AndroidSentryHandler(activity.Intent?.GetStringExtra("sentry_dsn") ?? string.Empty, GetGameDir(), new RootEventAggregator());
        }
    }

    /// <summary>
    /// The Google Play edition's services: its store page, Facebook Messenger's opener, its purchases' developer payload, observer
    /// and transaction update, and AppsFlyer's install tracking.
    /// </summary>
    public class AndroidGoogleBootstrapper : AndroidBootstrapper
    {
        public AndroidGoogleBootstrapper(MainActivity activity, EarlyBootstrapper earlyBootstrapper)
            : base(activity, earlyBootstrapper)
        {
        }

        protected override void RegisterVendorServices(ContainerBuilder builder, Game game)
        {
            builder.RegisterType<GooglePlayExtraProvider>().As<IGooglePlayExtraProvider<PaymentExtra>>().SingleInstance();
            builder.RegisterType<GooglePlayPurchaseObserver>().As<IGooglePlayPurchaseObserver>().SingleInstance();
            builder.Register(c => new AndroidGoogleApplicationMarketplace(_activity)).As<IApplicationMarketplace>().SingleInstance();
            builder.RegisterType<GoogleUpdateTransactionRequestProvider>().As<IUpdateTransactionRequestProvider>().SingleInstance();
            builder.RegisterType<AndroidFacebookMessengerController>().As<IFacebookMessengerController>().SingleInstance();
            builder.RegisterModule(new GooglePlayPaymentsModule(_activity));
            builder.Register<Slots.Common.DeviceInfo.IDeviceInfo>(c => new AndroidGoogleDeviceInfo(_activity, game.Platform.DeviceInfo)).SingleInstance();
            builder.RegisterType<AppsFlyerGoogleService>().As<AppsFlyerBase>().WithParameter(new TypedParameter(typeof(Activity), _activity)).SingleInstance();
        }

        /// <summary>
        /// AppsFlyer starts tracking the install once the program's services stand.
        /// </summary>
        protected override void CreateGlobalServices(IContainer container, BrivaRixGame game)
        {
            base.CreateGlobalServices(container, game);
            _ = container.Resolve<AppsFlyerBase>().Initialize();
        }
    }
}

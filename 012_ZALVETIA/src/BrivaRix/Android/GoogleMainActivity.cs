using Android.App;
using Autofac;
using Evtero;
using Slots.Android.Google;
using Slots.Android.Google.Payments;
using Slots.Common;
using Slots.Common.PaymentsV2;
using Slots.Common.PaymentsV2.NPS;
using InAppPurchases.GooglePlay;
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
    /// The early start of the Google Play edition: the device as Google Play's edition reports it.
    /// </summary>
    public class AndroidGoogleEarlyBootstrapper : AndroidEarlyCommonBootstrapper
    {
        public AndroidGoogleEarlyBootstrapper(MainActivity activity)
            : base(new AndroidGoogleLantavexDeviceInfo(activity, activity.Platform), activity)
        {
        }
    }

    /// <summary>
    /// The Google Play edition's services: its store page, Facebook Messenger's opener, its purchases' developer payload, observer
    /// and transaction update.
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
        }
    }
}

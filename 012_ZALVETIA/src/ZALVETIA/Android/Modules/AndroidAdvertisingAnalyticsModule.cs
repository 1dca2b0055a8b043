/*
 * Registers the Soomla advertising analytics types with Autofac: one shared listener, settings the
 * container will not dispose, and a single manager given this module's activity as its Activity
 * argument.
 */
using Android.App;
using Autofac;
using BrivaRix.Android;
using ZALVETIA.Android.AdvertisingAnalytics;
using ZALVETIA.Common.AdvertisingAnalytics;
using ZALVETIA.Common.Bootstrapper;

namespace ZALVETIA.Android.Modules
{
  public class AndroidAdvertisingAnalyticsModule : Module
  {
    private readonly MainActivity _activity;

    public AndroidAdvertisingAnalyticsModule(MainActivity activity)
    {
      _activity = activity;
    }

    protected override void Load(ContainerBuilder builder)
    {
      base.Load(builder);

      // One instance, so the listener the manager registers with Soomla is the same one other
      // consumers subscribe to.
      builder.RegisterType<AndroidSoomlaTracebackListener>().SingleInstance();

      builder.Register<IAdvertisingAnalyticsPluginSettings, AndroidSoomlaAdvertisingAnalyticsPluginSettings>().ExternallyOwned();
      builder.Register<IAdvertisingAnalyticsManager, AndroidSoomlaTracebackManager>()
        .WithParameter(new TypedParameter(typeof(Activity), _activity))
        .SingleInstance();
    }
  }
}

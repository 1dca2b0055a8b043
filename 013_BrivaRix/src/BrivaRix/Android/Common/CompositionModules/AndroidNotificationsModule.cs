/*
 * Registers the Android notification services in an Autofac container on top of the shared
 * notifications module. The activity given at construction supplies the application context for
 * the local notification processor and the activity for the push service. RegisterLocal keeps the
 * base registrations and then adds a single local notification processor. RegisterAppboyPlatform
 * first registers the settings, then the Firebase messaging instance, then one push service built
 * from dependencies resolved when it is first requested. RegisterSettings is virtual, so a
 * subclass can register a different settings type.
 */
using Android.App;
using Autofac;
using BrivaRix.Android.Common.Notifications.Remote.Appboy;
using ZALVETIA.Android.Common.Notifications.Remote;
using ZALVETIA.Common.BootstrapperModules;
using ZALVETIA.Common.Notifications.Remote;
using Slots.Android;
using Slots.Android.Notifications;
using Slots.Common;
using Slots.Common.DeepLinks;
using Slots.Common.Notifications.Analytics;
using Slots.Common.Notifications.Local;
using Slots.Common.Notifications.Remote;
using Slots.Common.Notifications.Remote.Appboy;

namespace BrivaRix.Android.Common.CompositionModules
{
    public class AndroidNotificationsModule : NotificationsModule
    {
        protected readonly Activity _activity;

        public AndroidNotificationsModule(Activity activity)
        {
            _activity = activity;
        }

        protected override void RegisterLocal(ContainerBuilder builder)
        {
            // Base registrations come first. Autofac gives the last registration of a service by
            // default, so this processor wins over any ILocalNotificationProcessor that the base
            // registers.
            base.RegisterLocal(builder);

            builder.Register(c =>
            {
                var analyticStream = c.Resolve<ILocalNotificationErrorEventStream>();
                // The processor gets the application context rather than the activity itself.
                return new AndroidLocalNotificationProcessor(_activity.ApplicationContext, analyticStream);
            })
            .As<ILocalNotificationProcessor>()
            .SingleInstance();
        }

        protected override void RegisterAppboyPlatform(ContainerBuilder builder)
        {
            // The push service below resolves PushNotificationSettings, which only the
            // registration made here provides.
            RegisterSettings(builder);

            // The shared messaging instance is registered under its concrete type, which is the
            // type the push service resolves.
            builder.RegisterInstance(FirebaseCloudMessaging.Instance);

            // The lambda runs on the first resolve. SingleInstance keeps that one service for the
            // life of the container.
            builder.Register(c => new AndroidAppboyPushNotificationService(
                _activity,
                c.Resolve<PushNotificationSettings>(),
                c.Resolve<AndroidEventAggregator>(),
                c.Resolve<IEventAggregator>(),
                c.Resolve<PushUserInfo>(),
                c.Resolve<RootEventAggregator>(),
                c.Resolve<IPushNotificationAnalytics>(),
                c.Resolve<GameSession>(),
                c.Resolve<IDeepLinkHandler>(),
                c.Resolve<FirebaseCloudMessaging>()))
                .As<IAppboyPushNotificationService>()
                .SingleInstance();
        }

        protected virtual void RegisterSettings(ContainerBuilder builder)
        {
            builder
                .RegisterType<Notifications.AndroidAppBoyNotificationSettings>()
                .As<PushNotificationSettings>()
                .SingleInstance();
        }
    }
}

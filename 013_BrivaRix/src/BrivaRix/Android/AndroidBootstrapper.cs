/*
 * Wires the Android half of the game's Autofac container on top of BootstrapperBase.
 * RegisterPlatformServices adds the browser, ID, push, share, telemetry, permission and network
 * services, and RegisterPlatformModules adds the user-service, notifications, HTTP, web-socket and
 * ad-analytics modules. CreateGlobalServices then resolves a set of singletons from the built
 * container, so their constructors run before anything else asks for them. Subclasses add their
 * own registrations through RegisterVendorServices, which runs partway through
 * RegisterPlatformServices, and may replace the notifications module or the reward platform id.
 * Most registrations share the activity and application context captured in the constructor.
 */
using Autofac;
using BrivaRix.Android.CompositionModules;
using BrivaRix.Android.Common.CompositionModules;
using BrivaRix.Common.BootstrapperModules;
using ZALVETIA.Android.Common.ANRs.Utils;
using ZALVETIA.Android.Common.Analytics;
using ZALVETIA.Android.Common.Monitoring;
using ZALVETIA.Android.Modules;
using ZALVETIA.Common.Analytics.Fps;
using ZALVETIA.Common.Analytics.Log;
using ZALVETIA.Common.Analytics.Telemetry.Core;
using ZALVETIA.Common.BootstrapperModules;
using ZALVETIA.Common.Factory;
using ZALVETIA.Common.Managers;
using ZALVETIA.Common.Managers.TotalRewardSocial;
using ZALVETIA.Common.Stages;
using ZALVETIA.Common.Utils;
using Evtero.Platform.Android;
using SecureStorage.Android;
using SecureStorage;
using Slots.Android;
using Slots.Android.Common;
using Slots.Android.Common.Share;
using Slots.Android.Utils;
using Slots.Common;
using Slots.Common.API;
using Slots.Common.Analytics.EventStreaming;
using Slots.Common.Analytics.Network;
using Slots.Common.Analytics.SoundVolume;
using Slots.Common.Common;
using Slots.Common.Content;
using Slots.Common.DeviceInfo;
using Slots.Common.AdExchange;
using Slots.Common.Config;
using ZALVETIA.Common.AdvertisingAnalytics;
using Slots.Common.Share;
using Slots.Common.Utils.Http;
using UserService;
using UserService.Android;
using UserService.Authenticators;
using UserService.Authentication.Android;
using UserService.Registration;
using UserService.Registration.Standalone.Android;
using XLog;
using XLog.Android.Targets;
using Android.Content;
using Core.Network;

namespace BrivaRix.Android
{
    using ZALVETIA.Android.Common;
    using ZALVETIA.Common.Bootstrapper;
    using Evtero;
    using System;

    public abstract class AndroidBootstrapper : BootstrapperBase
    {
        /// <summary>
        /// Captured once and closed over by many registration lambdas, so every lazily built
        /// service gets this same activity.
        /// </summary>
        protected readonly MainActivity _activity;
        protected readonly Context _applicationContext;

        /// <summary>
        /// Runs after the push controller registration and before the context, mapper and analytics
        /// registrations. With Autofac's default of last registration wins, a vendor registration
        /// for any service that is also registered later in RegisterPlatformServices resolves to
        /// the later one.
        /// </summary>
        protected abstract void RegisterVendorServices(ContainerBuilder builder, Game game);

        protected AndroidActivity Activity => _activity;

        /// <summary>
        /// SoundManager.DisableClickSound is static, so building any Android bootstrapper turns
        /// click sounds on for the whole process.
        /// </summary>
        protected AndroidBootstrapper(MainActivity activity, EarlyBootstrapper earlyBootstrapper)
            : base(earlyBootstrapper)
        {
            _applicationContext = activity.ApplicationContext;
            _activity = activity;
            SoundManager.DisableClickSound = false;
        }

        protected override PlatformType GetPlatformType()
        {
            return PlatformType.Android;
        }

        /// <summary>
        /// The guest signs in with the edition's standalone client type.
        /// </summary>
        protected override IAuthenticator CreateGuestAuthenticator()
        {
            // Returns null when DeviceInfo is not the Android base type. Otherwise the string form
            // of StandaloneClientType is passed to the authenticator.
            return DeviceInfo is AndroidLantavexDeviceInfoBase deviceInfo
                ? new StandaloneUserAuthenticator(deviceInfo.StandaloneClientType.ToString())
                : null;
        }

        /// <summary>
        /// Overridable, so an edition can pass a different platform id to the OneRewardWidget
        /// registered below.
        /// </summary>
        protected virtual string TelraniaRewardPlatformId => "Google";

        protected override void RegisterPlatformServices(ContainerBuilder builder, Game game)
        {
            base.RegisterPlatformServices(builder, game);
            // The cache is built now rather than at resolve time because the provider, kept in the
            // UserAgentProvider property, needs it straight away. Both objects are then registered
            // as these same instances.
            var userAgentCache = new UserAgentCache(_earlyBootstrapper.ConsistentKeyValueStorage, _earlyBootstrapper.VersionUpdateStatus);
            UserAgentProvider = new AndroidUserAgentProvider(_applicationContext, game.Platform, userAgentCache);
            builder.RegisterInstance(userAgentCache).As<IUserAgentCache>().SingleInstance();
            builder.RegisterInstance(UserAgentProvider).As<IUserAgentProvider>().SingleInstance();

            // Lambda registrations resolve lazily, so the error stream is looked up only when
            // IBrowser is first resolved.
            builder.Register<IBrowser>(c => new AndroidBrowser(_activity, c.Resolve<IFeaturesErrorsEventStream>()))
                .SingleInstance();

            builder.Register(c => new OneRewardWidget(TelraniaRewardPlatformId)).As<IOneRewardWidget>().SingleInstance();

            builder.Register(c => new AndroidFontPathResolver())
                .As<IPathResolver>()
                .SingleInstance();

            // The activity is passed as the Context. The service's constructor stores a new GUID
            // in UserSettings if none exists yet.
            builder.Register<IIdService>(c => new AndroidIdService(DeviceInfo, c.Resolve<UserSettings>(), _activity)).SingleInstance();

            builder.Register(c =>
                    new PushController(
                        c.Resolve<UserSettings>(),
                        c.Resolve<IStageManager>(),
                        c.Resolve<ScreenFactory>(),
                        c.Resolve<IEventAggregator>(),
                        c.Resolve<PushCoolDown>()))
                .SingleInstance();

            RegisterVendorServices(builder, game);

            // ExternallyOwned means the container does not dispose the application context or the
            // event aggregator when it is disposed.
            builder.RegisterInstance(_applicationContext).As<Context>().ExternallyOwned().SingleInstance();
            builder.RegisterInstance(_activity.EventAggregator).ExternallyOwned();
            builder.RegisterType<AndroidParamsMapper>().As<ParamsMapperBase>().SingleInstance();
            builder.RegisterType<FacebookParamsFiller>().As<IParamsFiller>();
            builder.RegisterType<AndroidLoginTracking>().As<IPlatformLoginTracking>().SingleInstance();
            builder.RegisterType<AndroidAudioVolumeTracker>().As<Slots.Common.Analytics.SoundVolume.IPlatformAudioVolumeTracker>().SingleInstance();
            // AsSelf together with the interface, so resolving either the concrete type or
            // IFeaturesErrorsEventStream returns the same singleton.
            builder.RegisterType<AndroidErrorEventStream>().AsSelf().As<IFeaturesErrorsEventStream>().SingleInstance();
            builder.Register(c => new AndroidShareCommunicator(_activity)).As<IShareCommunicator>().SingleInstance();
            // There is no SingleInstance here, so each resolve creates a new storage object.
            // ExternallyOwned leaves its disposal to whoever resolved it.
            builder.RegisterType<SharedPreferencesSecureStorage>().As<ISecureStorage>().ExternallyOwned();
            // The TypedParameter feeds the activity into the MainActivity constructor parameter,
            // so this registration does not depend on the container providing that type.
            builder.RegisterType<MemoryListener>().WithParameter(new TypedParameter(typeof(MainActivity), _activity))
                .SingleInstance();

            // One singleton serves both telemetry interfaces.
            builder.RegisterType<AndroidMemoryInfoProvider>()
                .As<ITelemetryDataController>()
                .As<ITelemetryDataReader>()
                .SingleInstance();

            builder.RegisterType<TouchDebuggerLogger>()
                .As<ITouchDebuggerLogger>()
                .InstancePerLifetimeScope();

            // AutoActivate creates the listener when the container is built, even though nothing
            // resolves it. Being per lifetime scope, it pairs with the logger of the same scope.
            builder.RegisterType<TouchDebuggerListener>().InstancePerLifetimeScope().AutoActivate();
            builder.Register(c => new AndroidPermissionsManager(_activity, c.Resolve<IEventAggregator>())).SingleInstance();

            builder.RegisterType<AndroidDeviceConsoleLogger>()
                .As<IDeviceConsoleLogger>()
                .SingleInstance();

            builder.RegisterType<FpsConsoleInstrumentationService>().SingleInstance();

            builder.RegisterType<GlobalClientSettings>().SingleInstance();
            // Registered under PerionServiceBase, the type that CreateGlobalServices resolves and
            // then initializes.
            builder.Register<PerionServiceBase>(c => new AndroidPerionService(_activity, c.Resolve<IKeyValueStorage>(), c.Resolve<IDeviceInfo>(),
                c.Resolve<UserSettings>(), c.Resolve<DynamicConfig>(), c.Resolve<GlobalClientSettings>())).SingleInstance();

            builder.Register(c => new AndroidNetworkConnectionManager(_activity.ApplicationContext, c.Resolve<INetworkStatusMonitor>())).As<IPlatformNetworkConnectionManager>().SingleInstance();

            builder.RegisterModule<AndroidShareableNativeSdkModule>();
        }

        /// <summary>
        /// The results of these Resolve calls are discarded, so only their construction side
        /// effects matter. For example, AndroidPermissionsManager subscribes to
        /// FirstLobbyRunPerSessionEvent in its constructor, so it has to exist before that event is
        /// published.
        /// </summary>
        protected override void CreateGlobalServices(IContainer container, BrivaRixGame game)
        {
            base.CreateGlobalServices(container, game);

            container.Resolve<ParamsMapperBase>();
            container.Resolve<StandaloneRegistrationModuleActivator<AndroidUserRegistrationStrategy, AndroidDeleteAccountStrategy>>();
            container.Resolve<AndroidPermissionsManager>();

            container.Resolve<FpsConsoleInstrumentationService>();
            container.Resolve<MemoryListener>();
            // The ad-analytics manager configures its service at the next session; the ad exchange starts now.
            container.Resolve<IAdvertisingAnalyticsManager>();
            // This is the only service here whose Initialize is called explicitly, after the
            // services above have been created.
            container.Resolve<PerionServiceBase>().Initialize();
        }

        protected override void RegisterPlatformModules(ContainerBuilder builder, BrivaRixGame game)
        {
            base.RegisterPlatformModules(builder, game);

            // ElleZo gets the main thread scheduler, so its continuations run on the UI
            // thread.
            builder.RegisterModule(new AndroidElleZoModule(game.Platform.MainThreadEnvironment.TaskScheduler));
            // A virtual hook, so a subclass can swap in a different notifications module.
            RegisterNotificationsModule(builder);
            builder.RegisterModule(new AndroidUserServiceModule(_activity));
            builder.RegisterModule<AndroidTelraniaHttpModule>();
            builder.RegisterModule<WebSocketsModule>();
            builder.RegisterModule(new AndroidAdvertisingAnalyticsModule(_activity));
        }

        protected virtual void RegisterNotificationsModule(ContainerBuilder builder)
        {
            builder.RegisterModule(new AndroidNotificationsModule(_activity));
        }

        /// <summary>
        /// An InvalidOperationException from the base disposal is logged and swallowed. Any other
        /// exception type still propagates to the caller.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            try
            {
                base.Dispose(disposing);
            }
            catch (System.InvalidOperationException ex)
            {
                Log.Error("Probably Error while Dispose Autofac", ex);
            }
        }
    }
}

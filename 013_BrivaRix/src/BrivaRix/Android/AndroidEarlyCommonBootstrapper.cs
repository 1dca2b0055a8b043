/*
 * Supplies the Android parts of the early bootstrap stage: storage paths, log targets, the early
 * HTTP client, the kill action and early container registrations. GetGameDir reads the
 * user-profile folder once and caches it. The log and remote-resource paths derive from that
 * folder, and PlatformToolsInitialize points FileUtils and ConstantsAndOverrides at it before
 * XFileStorage is set up. RegisterEarlyPlatformServices chains the thread environment, network
 * status monitor, proxy status monitor and proxy configurator, each built from the one before, and
 * registers the activity under framework interfaces.
 */
using Android.App;
using Android.Content;
using Autofac;
using Core.Http;
using Core.Network;
using Core.Storage;
using Core.Threading;
using ZALVETIA.Common.Bootstrapper;
using BrivaRix.Android.CompositionModules;
using BrivaRix.Android.Common.CompositionModules;
using Facebook.XA;
using Evtero.Platform.Android;
using Slots.Android;
using Slots.Android.Utils;
using Slots.Common;
using Slots.Common.Config;
using Slots.Common.DeviceInfo;
using Slots.Common.Utils;
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Threading;
using XLog;
using XLog.Android.Targets;
using XLog.Categories;
using XLog.Formatters;
using XLog.NET.Targets;
using Environment = System.Environment;

namespace BrivaRix.Android
{
    using Evtero;
    using System.IO;
    using System.Threading.Tasks;
    using ZALVETIA.Android.Common;
    using ZALVETIA.Android.Common.Analytics;

    public abstract class AndroidEarlyCommonBootstrapper : EarlyBootstrapper
    {
        private readonly AndroidActivity _activity;
        /// <summary>
        /// Null until the first GetGameDir call fills it in.
        /// </summary>
        private string _gamePath;

        protected AndroidEarlyCommonBootstrapper(ILantavexDeviceInfo deviceInfo, AndroidActivity activity)
            : base(deviceInfo, SettingsStorage.GetStorage(activity.ApplicationContext), false)
        {
            _activity = activity;
            _gamePath = null;
        }

        protected override void PlatformToolsInitialize()
        {
            // Skipped when no Sentry handler is set.
            SentryHandler?.Initialize();

            // Chained assignment, so both static paths receive the same game directory.
            FileUtils.PersonalFolder = ConstantsAndOverrides.ExternalContentFolder = GetGameDir();
            XFileStorage.Initialize(new XStorage());
        }

        /// <summary>
        /// Each call of the returned factory creates a new HttpClient that goes through the system
        /// proxy from WebRequest.GetSystemWebProxy.
        /// </summary>
        public override Func<HttpClient> EarlyHttpClientFactory =>
            () =>
                new HttpClient(new HttpClientHandler()
                {
                    UseProxy = true,
                    Proxy = WebRequest.GetSystemWebProxy()
                });

        /// <summary>
        /// Flushes the default log first so buffered entries reach their targets before the process
        /// dies. The null check covers a kill that happens before logging is set up.
        /// </summary>
        public override Action KillApp =>
            () =>
            {
                // make sure we flush the log first
                if (LogManager.Default != null)
                {
                    LogManager.Default.Flush();
                }

                System.Diagnostics.Process.GetCurrentProcess().Kill();
                Environment.Exit(10);
            };

        /// <summary>
        /// Cached after the first call. Later calls return the stored string and do not query the
        /// folder again.
        /// </summary>
        public override string GetGameDir()
        {
            if (_gamePath == null)
            {
                _gamePath = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
            }

            return _gamePath;
        }

        public override string GetKeyValueStoragePath()
        {
            // Not cached and not under the game directory: key-value storage uses the
            // ApplicationData folder.
            return Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
        }

        public override string GetRemoteResourcesDir()
        {
            return GetGameDir();
        }

        public override string GetLogDir()
        {
            // For example, a game directory of <gameDir> gives <gameDir>/Logs.
            var brivaRixFolder = GetGameDir();
            return Path.Combine(brivaRixFolder, "Logs");
        }

        protected override IEnumerable<Target> GetPlatformLogTargets(IFormatter formatter, string pathLog, ICategoryFormatter categoryFormatter)
        {
            // The file target is handed to the Sentry handler, if there is one, so the handler can
            // refer to the same Log.log target that is returned here.
            var fileTarget = new SyncFileTarget(formatter, Path.Combine(pathLog, "Log.log"), false);
            SentryHandler?.SetLogFileTarget(fileTarget);

            // Each log entry goes to three targets: the file, logcat under the "BrivaRix" tag, and
            // an in-memory buffer.
            var logTargets = new Target[]
            {
                fileTarget,
                new LogcatTarget(formatter, "BrivaRix"),
                new InMemoryBufferTarget(524288)
            };
            return logTargets;
        }

        public override void RegisterEarlyPlatformServices(ContainerBuilder builder, Game game, IDynamicConfig dynamicConfig)
        {
            base.RegisterEarlyPlatformServices(builder, game, dynamicConfig);

            // All three monitors below resolve this decorated game-thread environment, so they
            // share one instance.
            builder.Register(c => new ThreadEnvironmentDecorator(game.Platform.GameThreadEnvironment)).As<IThreadEnvironment>().SingleInstance();
            builder.Register(c => new NetworkStatusMonitor(_activity.ApplicationContext, c.Resolve<IThreadEnvironment>())).As<INetworkStatusMonitor>().SingleInstance();
            builder.Register(c => new ProxyStatusMonitor(_activity.ApplicationContext, c.Resolve<IThreadEnvironment>(), c.Resolve<INetworkStatusMonitor>())).As<IProxyStatusMonitor>().SingleInstance();
            builder.Register(c => new ProxyConfigurator(c.Resolve<IProxyStatusMonitor>())).As<IProxyConfigurator>().SingleInstance();
            // The cast to MainActivity happens at resolve time, so resolving Activity throws
            // InvalidCastException if the activity given to the constructor is another type.
            // ExternallyOwned keeps the container from disposing it.
            builder.Register(c => (MainActivity)_activity).As<Activity>().As<IActivityLifecycle>().ExternallyOwned();

            builder.RegisterModule(new BrivaRix.Android.CompositionModules.AndroidFacebookModule(Task.Factory.Scheduler, dynamicConfig));
            builder.RegisterType<AndroidCpuUsageTrackerService>().As<ZALVETIA.Common.Analytics.Cpu.ICpuUsagePlatformTracker>().SingleInstance();
            builder.RegisterType<AndroidHttpClientHandlerFactory>().As<IHttpMessageHandlerFactory>();
            builder.RegisterType<DecompressingDelegatingHandlerFactory>().As<IDelegatingHandlerFactory>().SingleInstance();
            builder.Register(c => new AndroidInstallSourceAware(_activity)).As<IInstallSourceAware>().SingleInstance();
        }

        /// <summary>
        /// The same counts apply to worker threads and I/O completion threads. The Boolean results
        /// of both ThreadPool calls are ignored, so a rejected value leaves the earlier limit
        /// unchanged.
        /// </summary>
        public override void InitializeThreadPoolConfiguration(int minThreads, int maxThreads)
        {
            ThreadPool.SetMinThreads(minThreads, minThreads);
            ThreadPool.SetMaxThreads(maxThreads, maxThreads);
            base.InitializeThreadPoolConfiguration(minThreads, maxThreads);
        }
    }
}

using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using Autofac;
using Evtero;
using Slots.Common;
using Slots.Common.Config;
using Slots.Common.DeepLinks;
using Slots.Common.DeviceInfo;
using Slots.Common.Sentry;
using XLog;
using XLog.Categories;
using XLog.Formatters;
using ZALVETIA.Common.DeepLinks;

namespace ZALVETIA.Common.Bootstrapper
{
    /// <summary>
    /// What the program sets up before its container exists: the platform's tools, the log targets
    /// and the thread pool; then the early services it registers in the container, and those it
    /// wires once the game has initialized. A platform supplies its folders, targets and services.
    /// </summary>
    public abstract class EarlyBootstrapper
    {
        private readonly bool _logToConsole;
        private DeepLinkHandler _deepLinkHandler;
        private ILifetimeScope _scope;

        protected EarlyBootstrapper(ILantavexDeviceInfo deviceInfo, IKeyValueStorage settings, bool logToConsole)
        {
            DeviceInfo = deviceInfo;
            Settings = settings;
            ConsistentKeyValueStorage = settings;
            _logToConsole = logToConsole;
        }

        public ILantavexDeviceInfo DeviceInfo { get; }

        /// <summary>
        /// Where the dynamic config is read from (the launch's config_url).
        /// </summary>
        public string DynamicConfigUrl { get; set; }

        /// <summary>
        /// The user settings kept on the device.
        /// </summary>
        public IKeyValueStorage Settings { get; }

        /// <summary>
        /// Storage whose values are written at once and read back unchanged in the next run.
        /// </summary>
        public IKeyValueStorage ConsistentKeyValueStorage { get; }

        /// <summary>
        /// Set by <see cref="Initialize"/>.
        /// </summary>
        public VersionUpdateStatus VersionUpdateStatus { get; private set; }

        /// <summary>
        /// Crash reporting, when the platform has set one up.
        /// </summary>
        protected ISentryHandler SentryHandler { get; set; }

        public abstract Func<HttpClient> EarlyHttpClientFactory { get; }

        public abstract Action KillApp { get; }

        public abstract string GetGameDir();

        public abstract string GetKeyValueStoragePath();

        public abstract string GetRemoteResourcesDir();

        public abstract string GetLogDir();

        protected abstract void PlatformToolsInitialize();

        protected abstract IEnumerable<Target> GetPlatformLogTargets(IFormatter formatter, string pathLog, ICategoryFormatter categoryFormatter);

        /// <summary>
        /// Runs first: the platform's tools, then logging, then the thread pool.
        /// </summary>
        public void Initialize(DeepLinkHandler deepLinkHandler)
        {
            _deepLinkHandler = deepLinkHandler;
            PlatformToolsInitialize();
            InitializeLogs();
            VersionUpdateStatus = new VersionUpdateStatus(ConsistentKeyValueStorage, DeviceInfo.ApplicationVersion);
            InitializeThreadPoolConfiguration(Environment.ProcessorCount * 2, Math.Max(64, Environment.ProcessorCount * 8));
        }

        /// <summary>
        /// The platform's targets take every level, so the program's loggers, created before or
        /// after, write to them from now on.
        /// </summary>
        private void InitializeLogs()
        {
            var formatter = new LineFormatter();
            var logDir = GetLogDir();
            System.IO.Directory.CreateDirectory(logDir);

            // Categories are written as their numbers.
            var targets = GetPlatformLogTargets(formatter, logDir, null).ToList();
            if (_logToConsole)
            {
                targets.Add(new ConsoleTarget(formatter));
            }

            LogManager.Default.Config.Configure(configs =>
            {
                configs.Clear();
                configs.AddRange(targets.Select(target => new TargetConfig(LogLevel.Trace, target)));
            });
        }

        public virtual void InitializeThreadPoolConfiguration(int minThreads, int maxThreads)
        {
            LogManager.Default.GetLogger(nameof(EarlyBootstrapper)).Info($"Thread pool: {minThreads} to {maxThreads} threads");
        }

        /// <summary>
        /// The services that exist before the game's own: device info, settings, the version
        /// status, the link handler and the dynamic config.
        /// </summary>
        public virtual void RegisterEarlyPlatformServices(ContainerBuilder builder, Game game, IDynamicConfig dynamicConfig)
        {
            builder.RegisterInstance(DeviceInfo).As<ILantavexDeviceInfo>().ExternallyOwned();
            builder.RegisterInstance(Settings).As<IKeyValueStorage>().ExternallyOwned();
            builder.RegisterInstance(VersionUpdateStatus).ExternallyOwned();
            // Services take the config by its interface or by its own class.
            builder.RegisterInstance(dynamicConfig).As(typeof(IDynamicConfig), dynamicConfig.GetType()).ExternallyOwned();
            if (_deepLinkHandler != null)
            {
                builder.RegisterInstance(_deepLinkHandler).As<IDeepLinkHandler>().ExternallyOwned();
            }

            SentryHandler?.SetDynamicConfig(dynamicConfig);
            builder.RegisterBuildCallback(scope => _scope = scope);
        }

        /// <summary>
        /// Crash reports follow the session from the game's event aggregator.
        /// </summary>
        public void ResolveInstancesAfterGameInitialized()
        {
            if (SentryHandler != null && _scope != null)
            {
                SentryHandler.SetEventAggregator(_scope.Resolve<IEventAggregator>());
            }
        }

        private sealed class ConsoleTarget : Target
        {
            public ConsoleTarget(IFormatter formatter) : base(formatter)
            {
            }

            protected override void Write(string line)
            {
                Console.WriteLine(line);
            }
        }
    }
}

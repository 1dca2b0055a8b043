using System;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Autofac;
using ContentSystem;
using Evtero;
using Evtero.Scene.V3.Spine4;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using RemoteResources;
using EventStreaming;
using Slots.Common;
using Slots.Common.Analytics.EventStreaming;
using Slots.Common.FeatureChecker;
using Slots.Common.Screen;
using Slots.Common.Scene.Components;
using ZALVETIA.Common.Managers;
using ZALVETIA.Common.UI.UserInterface.Challenges.Chase.Factory;
using ZALVETIA.Common.UI.UserInterface.LobbyCustomization;
using ZALVETIA.Common.UserInterface.GameIconFactory;
using ZALVETIA.Common.UserInterface.Lobby;
using ZALVETIA.Common.UserInterface.Plugin;
using ZALVETIA.Common.Model.Plugins;
using ZALVETIA.Common.UserInterface.Overlay;
using ZALVETIA.Common.Analytics.ANRs.Settings;
using Slots.Common.Config;
using Slots.Common.Events;
using Slots.Common.Messaging;
using Slots.Common.API.Model.LobbyService.Games;
using Slots.Common.DeviceInfo;
using Slots.Common.RemoteResource.Machines.Model;
using ZALVETIA.Machines.Sound;
using Slots.Common.Utils.Http;
using XLog;
using ZALVETIA.Common.BootstrapperModules;
using ZALVETIA.Common.Utils;
using UserService;

namespace ZALVETIA.Common.Bootstrapper
{
    /// <summary>
    /// Builds the program's container when the game has initialized: the dynamic config (read from
    /// the address the early bootstrapper was given), the early services, the program's and the
    /// platform's services and modules; then creates the services that live from the start.
    /// </summary>
    public abstract class BootstrapperBase : IDisposable
    {
        protected static readonly Logger Log = LogManager.Default.GetLogger(nameof(BootstrapperBase));

        protected readonly EarlyBootstrapper _earlyBootstrapper;

        protected BootstrapperBase(EarlyBootstrapper earlyBootstrapper)
        {
            _earlyBootstrapper = earlyBootstrapper;
        }

        public IContainer Container { get; private set; }

        public IDynamicConfig DynamicConfig { get; private set; }

        protected ILantavexDeviceInfo DeviceInfo => _earlyBootstrapper.DeviceInfo;

        /// <summary>
        /// The device's user agent, as the platform provides it.
        /// </summary>
        protected IUserAgentProvider UserAgentProvider { get; set; }

        protected abstract PlatformType GetPlatformType();

        /// <summary>
        /// How the player signs in as a guest at the platform's user service; null where the
        /// platform has none (then the start signs no one in).
        /// </summary>
        protected virtual IAuthenticator CreateGuestAuthenticator() => null;

        /// <summary>
        /// The start once the container is built and its global services are made: it ends when the player is signed in and the lobby's machines are known.
        /// </summary>
        public Task Started { get; private set; } = Task.CompletedTask;

        /// <summary>The lobby's screen on the game, once the start has shown it.</summary>
        public LobbyV2UiControl Lobby { get; private set; }

        public void Run(BrivaRixGame game)
        {
            DynamicConfig = LoadDynamicConfig();
            var builder = new ContainerBuilder();
            _earlyBootstrapper.RegisterEarlyPlatformServices(builder, game, DynamicConfig);
            RegisterPlatformServices(builder, game);
            RegisterPlatformModules(builder, game);
            Container = builder.Build();
            CreateGlobalServices(Container, game);
            Log.Info($"Container built for {GetPlatformType()} on stage {DynamicConfig.StageName}");
            Started = StartAsync(Container);
        }

        /// <summary>
        /// The config of the stage that the address names last ("…/config/local").
        /// </summary>
        private IDynamicConfig LoadDynamicConfig()
        {
            var url = _earlyBootstrapper.DynamicConfigUrl;
            if (string.IsNullOrEmpty(url))
            {
                Log.Warn("No dynamic config address given; the config is empty.");
                return new DynamicConfig(null, null);
            }

            using (HttpClient client = _earlyBootstrapper.EarlyHttpClientFactory())
            {
                var json = client.GetStringAsync(url).ConfigureAwait(false).GetAwaiter().GetResult();
                return new DynamicConfig(JObject.Parse(json), new Uri(url).Segments[^1].TrimEnd('/'));
            }
        }

        /// <summary>
        /// The game, how the player leaves it, and the automation plug-ins that a development build's
        /// test server takes from the container.
        /// </summary>
        protected virtual void RegisterPlatformServices(ContainerBuilder builder, Game game)
        {
            builder.RegisterInstance(game).As<Game>().AsSelf().ExternallyOwned();
            if (game is SlotsGame slotsGame)
            {
                // The lobby's screens and the machines take the game as a slots game.
                builder.RegisterInstance(slotsGame).ExternallyOwned();
                // The host's screens, which a machine turns to its orientation.
                builder.RegisterInstance(slotsGame.ScreenManager ??= new ScreenManager()).As<IScreenManager>().AsSelf();
            }
            // The lobby's services that stand: the screens' components, the global loading overlay,
            // the machines of the games info, the pushes' cool-down.
            builder.RegisterType<ComponentManager>().As<IComponentManager>().SingleInstance();
            builder.RegisterType<LoadingOverlayController>().As<ILoadingOverlayController>().SingleInstance();
            builder.RegisterType<PluginsManager>().As<IPluginsManager>().SingleInstance();
            builder.RegisterType<PushCoolDown>().SingleInstance();
            builder.RegisterType<RootEventAggregator>().SingleInstance();
            builder.RegisterType<EventAggregator>().As<IEventAggregator>().SingleInstance();
            builder.RegisterType<GameThreadDispatcher>().As<IDispatcher>().SingleInstance();
            builder.RegisterType<UserSettings>().SingleInstance();
            builder.RegisterType<LobbyV2Checker>().As<ILobbyV2Checker>().SingleInstance();
            builder.RegisterType<AnrReportingSettings>().As<IAnrReportingSettings>().SingleInstance();
            // The lobby's content: the game's packaged content (the package's assets), a content node
            // a folder; the program's controls are made from its scenes.
            builder.Register(c => new ContentProvider(new ContentHierarchy(
                    new ContentHierarchyBuilder(new ContentBuilder(game)).Build(game.Platform.FileSystem.AssetStorage), null)))
                .As<IContentProvider>().SingleInstance();
            builder.RegisterType<UiControlFactory>().As<IUiControlFactory>().SingleInstance();
            // The event stream sends through the event streaming service, configured from the
            // dynamic config's address (servers:event_streaming_config_url) once the container is built.
            builder.Register(c => new EventStreamingService(new EventDispatcher(new HttpEventSender(_earlyBootstrapper.EarlyHttpClientFactory), new EventModelFormatter(), null)))
                .As<IEventStreaming>().AsSelf().SingleInstance();
            builder.RegisterType<EventStream>().As<IEventStream>().SingleInstance();
            builder.Register(c => new LantavexMessagingService(c.Resolve<IUserServiceFacade>(),
                DynamicConfig.GetValueSafe<string>("servers:messaging_url"), _earlyBootstrapper.EarlyHttpClientFactory))
                .As<ILantavexMessagingService>().AsSelf().SingleInstance();
            if (game is BrivaRixGame brivaRixGame && brivaRixGame.ApplicationExit != null)
            {
                builder.RegisterInstance(brivaRixGame.ApplicationExit).As<IApplicationExit>().ExternallyOwned();
            }
        }

        /// <summary>
        /// The program's modules; a platform adds its own after them (and its form of a module
        /// replaces the common one's registrations).
        /// </summary>
        protected virtual void RegisterPlatformModules(ContainerBuilder builder, BrivaRixGame game)
        {
            builder.RegisterModule<TelraniaHttpModule>();
            builder.RegisterModule(new MachinesModule(_earlyBootstrapper.EarlyHttpClientFactory));
            builder.RegisterModule<ChallengeChaseModule>();
            builder.RegisterModule(new LobbyModule(_earlyBootstrapper.EarlyHttpClientFactory, _earlyBootstrapper.GetRemoteResourcesDir()));
        }

        protected virtual void CreateGlobalServices(IContainer container, BrivaRixGame game)
        {
            // The scenes' Spine nodes (node types 108-110) are built by 051's builders.
            SpineNodeBuilder.RegisterBuilder();
            // The machines' and mini games' sound managers follow the player's sound settings.
            BaseSoundManager.SubscribeToUserSettings(container.Resolve<UserSettings>());
            // The lobby locks the machines above the player's level, which the machines' answers bring.
            var pluginsManager = (PluginsManager)container.Resolve<IPluginsManager>();
            container.Resolve<GameSession>().LevelChanged += level => pluginsManager.UserLevel = level;
            // The program's parts hear the game go to the background and come back.
            var eventAggregator = container.Resolve<IEventAggregator>();
            game.Paused += () => eventAggregator.SendMessage<GamePausedEvent>();
            game.Resumed += () => eventAggregator.SendMessage<GameResumedEvent>();
            // The event stream sends its events every dispatch period and as soon as a batch is full (none
            // set, nothing is sent), as the dynamic config's event_streaming section says.
            var eventStreaming = container.Resolve<EventStreamingService>();
            eventStreaming.DispatchPeriod = DynamicConfig.TryGetTimeSpan("event_streaming:dispatch_period", @"mm\:ss\.fff") ?? TimeSpan.Zero;
            eventStreaming.DispatchSize = DynamicConfig.GetValueSafe<int>("event_streaming:dispatch_size");
            var eventStreamingConfigUrl = DynamicConfig.GetValueSafe<string>("servers:event_streaming_config_url");
            if (!string.IsNullOrEmpty(eventStreamingConfigUrl))
            {
                _ = container.Resolve<EventStreamingService>().Configure(eventStreamingConfigUrl, null, _earlyBootstrapper.EarlyHttpClientFactory);
            }
        }

        /// <summary>
        /// The player signs in as a guest, then the lobby's machines are read from the game
        /// server's games info (servers:game_server_url). A failure is logged, and the program
        /// goes on without them.
        /// </summary>
        private async Task StartAsync(IContainer container)
        {
            var authenticator = CreateGuestAuthenticator();
            if (authenticator == null)
            {
                return;
            }
            try
            {
                if (!await container.Resolve<IUserServiceFacade>().LoginAsync(authenticator, CancellationToken.None))
                {
                    Log.Warn("The guest's sign-in was refused.");
                    return;
                }
                // The lobby's messaging connects the player's queue on the messaging cluster that
                // servers:messaging_url names; the start does not wait for it, and a failure is logged.
                if (!string.IsNullOrEmpty(DynamicConfig.GetValueSafe<string>("servers:messaging_url")))
                {
                    _ = container.Resolve<LantavexMessagingService>().StartAsync().ContinueWith(
                        t => Log.Error("The lobby's messaging did not start.", t.Exception), TaskContinuationOptions.OnlyOnFaulted);
                }
                var gameServerUrl = DynamicConfig.GetValueSafe<string>("servers:game_server_url");
                using (HttpClient client = _earlyBootstrapper.EarlyHttpClientFactory())
                {
                    var json = await client.GetStringAsync(gameServerUrl.TrimEnd('/') + "/lobby/games");
                    container.Resolve<IPluginsManager>().SetGamesInfo(JsonConvert.DeserializeObject<GetGamesInfoResponse>(json));
                }
                // The machines' remote files are listed before their icons show how much of them is stored.
                await container.Resolve<IRemoteResourceProvider<int, RemoteMachineResource>>().Initialize();
                // A machine with no packaged icon shows its remote one, by its asset id.
                container.Resolve<IGameIconFactory>().AddMachineIconsAssetsIds(container.Resolve<IPluginsManager>().Games);
                // The lobby's screen, from its scene in the lobby's content, shown on the game; the
                // session's first lobby is told (the permissions' request hears it).
                Lobby = await container.Resolve<IDispatcher>().ToGameThreadAsync(() => container.Resolve<IUiControlFactory>().TryCreateAndInitialize<LobbyV2UiControl>());
                if (Lobby == null)
                {
                    Log.Warn("The lobby's scene is not in the game's content: the lobby is not shown.");
                    return;
                }
                await container.Resolve<IDispatcher>().ToGameThreadAsync(() =>
                {
                    container.Resolve<IComponentManager>().Add(Lobby, new ComponentOption());
                    // Its rows scroll over the game's view, as wide as the view is each time it is sized (the device
                    // turned); the lobby's controller puts the machines' icons in them.
                    Lobby.InitializeScrollAreas(Lobby.Game.GameView.CurrentDisplayMode.Width);
                    Lobby.Game.GameView.DisplayModeChange += mode => Lobby.OnChangeScreenRatio(mode.Width);
                    container.Resolve<LobbyController>(new TypedParameter(typeof(LobbyV2UiControl), Lobby)).ShowMachines();
                    // The plugin screen over the lobby, where the lobby's controller opens a machine.
                    container.Resolve<IComponentManager>().Add(container.Resolve<PluginScreen>().SceneObject, new ComponentOption());
                });
                container.Resolve<IEventAggregator>().SendMessage<FirstLobbyRunPerSessionEvent>();
            }
            catch (Exception e)
            {
                Log.Error("The start stopped before the lobby's machines were known.", e);
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                Container?.Dispose();
                Container = null;
            }
        }
    }
}

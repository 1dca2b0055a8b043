using System;
using System.Linq;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Autofac;
using Autofac.Core;
using Evtero;
using Evtero.Scene.V2;
using Evtero.Scene.V3;
using ReelsEngine.BaseGame;
using ReelsEngine.BaseGame.ReelNetAPI;
using Slots.Common;
using Slots.Common.API.Model.LobbyService.Games;
using Slots.Common.API.RequestConveyor;
using Slots.Common.Config;
using Slots.Common.Machines;
using Slots.Common.Plugin;
using Slots.Common.Scene.Resources;
using Slots.Common.Screen;
using Slots.Common.DeviceInfo;
using Slots.Common.UpgradeButton;
using XLog;
using ZALVETIA.Common.UserInterface.Plugin;
using ZALVETIA.Machines;
using ZALVETIA.Machines.Shared.BootstrapperModules;
using ZALVETIA.Machines.Shared.ServiceFacade;
using ZALVETIA.Machines.Slot;
using ZALVETIA.Machines.Slot.BootstrapperModules;
using ZALVETIA.Machines.Slot.Factory;
using ZALVETIA.Machines.Slot.Factory.Components;
using ZALVETIA.Machines.Slot.SlotCommon;
using ZALVETIA.Machines.VideoSlot.VideoSlot;

namespace ZALVETIA.Common.BootstrapperModules
{
    /// <summary>
    /// The machines: their components' module, each slot builder that stands registered as its own
    /// type (those that 019's SlotBuildersModule names by it), the game service on the server that servers:game_server_url names,
    /// and the machines' factory, which the lobby takes as a function of the game that builds the
    /// game's machine for the plugin screen and sets it loading, the mini games that a machine's bonus
    /// opens (and the player's picture that they show), and the player's experience that the machines' spins feed (the game session's experience
    /// controller).
    /// </summary>
    public class MachinesModule : Module
    {
        private static readonly Logger Log = LogManager.Default.GetLogger(nameof(MachinesModule));

        private readonly Func<HttpClient> _createHttpClient;

        public MachinesModule(Func<HttpClient> createHttpClient)
        {
            _createHttpClient = createHttpClient;
        }

        protected override void Load(ContainerBuilder builder)
        {
            builder.RegisterModule<CommonComponentsBuilderModule>();
            // The machines' mini games and the host that plays a machine's on its bonus.
            builder.RegisterModule<ZALVETIA.Machines.Minigame.MiniGamesModule>();
            // What the machines' footers take of the host: the facelift checker and the skinable parts' keeper.
            builder.RegisterType<FaceliftFeatureChecker>().As<IFaceliftFeatureChecker>().SingleInstance();
            builder.RegisterType<SkinableUnitKeeper>().As<ISkinableUnitKeeper>().SingleInstance();
            // The app's global overlay that a machine asks for (200's board game, while its request and popup run).
            builder.RegisterType<GlobalOverlayHost>().SingleInstance().AutoActivate();
            // The slot builders that 019's SlotBuildersModule names, and each other one that stands, as its own type.
            builder.RegisterModule<SlotBuildersModule>();
            var named = new ContainerBuilder();
            named.RegisterModule<SlotBuildersModule>();
            var namedTypes = named.Build().ComponentRegistry.Registrations.Select(registration => registration.Activator.LimitType).ToHashSet();
            builder.RegisterAssemblyTypes(typeof(SlotGameFactory).Assembly)
                .Where(t => !t.IsAbstract && typeof(ICommonComponentsBuilder).IsAssignableFrom(t) && Regex.IsMatch(t.Name, @"^Slot\d+Builder$") && !namedTypes.Contains(t))
                .ExternallyOwned();
            // The older video slots (VideoSlotNN), each made with the UI controls of its own package.
            builder.RegisterAssemblyTypes(typeof(VideoSlotPlugin).Assembly)
                .Where(t => !t.IsAbstract && typeof(VideoSlotPlugin).IsAssignableFrom(t) && Regex.IsMatch(t.Name, @"^VideoSlot\d+[A-Za-z]*$"))
                .ExternallyOwned();
            builder.Register(c => new GameService(c.Resolve<IDynamicConfig>().GetValueSafe<string>("servers:game_server_url"), _createHttpClient))
                .As<IGameService>().SingleInstance();
            // The MAAS machines' server calls go through the session's request conveyor on the same server.
            builder.Register(c => new RequestConveyorWithSessionCheck(c.Resolve<IDynamicConfig>().GetValueSafe<string>("servers:game_server_url"), _createHttpClient))
                .As<IRequestConveyorWithSessionCheck>().SingleInstance();
            builder.RegisterType<RequestFacade>().As<IRequestFacade>().SingleInstance();
            builder.RegisterType<ExperienceController>().As<IExperienceController>().AsSelf().SingleInstance();
            // The signed-in user's session: no answer that the program reads gives the user's database id (the user
            // service's user id is a text), so it stays 0, one user for the older video slots' remembered bets.
            builder.Register(c => new GameSession { ExperienceController = c.Resolve<IExperienceController>(), SessionInfo = new SessionInfo() }).AsSelf().As<IGameSession>().SingleInstance();
            // The player's picture as the mini games show it (one loader a game: the game disposes it).
            builder.RegisterType<ZALVETIA.Machines.Minigame.MiniGame.UserAvatarLoader>().As<ZALVETIA.Machines.Minigame.MiniGame.IUserAvatarLoader>();
            builder.Register(c =>
            {
                var context = c.Resolve<IComponentContext>();
                // Each machine its own providers: a machine registers its own as it is made and clears them as it is
                // disposed, so one whose close failed leaves the next one's free.
                return new SlotGameFactory(c.Resolve<ILifetimeScope>(), () =>
                {
                    var providers = new ProviderFactory();
                    return new GraphicsSlotGameParams
                    {
                        SlotsGame = context.Resolve<SlotsGame>(),
                        Dispatcher = context.Resolve<IDispatcher>(),
                        EventAggregator = context.Resolve<IEventAggregator>(),
                        GameSession = context.Resolve<GameSession>(),
                        GameService = context.Resolve<IGameService>(),
                        RequestProviderFactory = new MachineRequestProviderFactory(),
                        ProviderFactory = providers,
                        ServiceFacade = new MachineServiceFacade(context.Resolve<IGameService>(), context.Resolve<IRequestFacade>(), providers),
                        UiControlFactory = new SlotUiControlFactory(context.Resolve<SlotsGame>()),
                    };
                });
            }).As<ISlotGameFactory>().SingleInstance();
            // A machine with a builder is built by the machines' factory; one without, by its older video slot.
            builder.Register<Func<GameSubType, IPlugin>>(c =>
            {
                var context = c.Resolve<IComponentContext>();
                var factory = c.Resolve<ISlotGameFactory>();
                var requests = c.Resolve<IRequestFacade>();
                // The machines of the older scene form and the older video slots' loading screens read V2 scenes: the
                // app's game (a V3 game) reads them with the provider and readers that a V2 game registers.
                c.Resolve<SlotsGame>().MediaProviders.AddProvider(typeof(Evtero.Media.ISceneV2ResourceProvider), new Evtero.Media.SceneV2ResourceProvider());
                Evtero.Content.ContentTypeReaderManager.DefaultManager.AddReader(new Evtero.Content.SceneObjectReader());
                Evtero.Content.ContentTypeReaderManager.DefaultManager.AddReader(new Evtero.Content.SceneResourceReader());
                // (and the actions and state machines their objects name: 35's smoke and wilds, 18's free spins' popup)
                Evtero.Content.ContentTypeReaderManager.DefaultManager.AddReader(new Evtero.Content.ActionsResourceReader());
                Evtero.Content.ContentTypeReaderManager.DefaultManager.AddReader(new Evtero.Content.StateMachineResourceReader());
                return game =>
                {
                    // A video slot's class may name its machine after its number (VideoSlot56Hockey).
                    var videoSlot = Registered(context, $"^VideoSlot{game.gameSubTypeId}[A-Za-z]*$");
                    if (Registered(context, $"^Slot{game.gameSubTypeId}Builder$") == null && videoSlot != null)
                    {
                        return OpenVideoSlot((VideoSlotPlugin)context.Resolve(videoSlot, new TypedParameter(typeof(IUiControlFactory), PackageControls(context, game.gameSubTypeId))), context);
                    }
                    return Open(factory.CreateSlotGame(game, requests), context);
                };
            });
        }

        /// <summary>
        /// The lobby's switches of a machine's features: all that the machines carry are on (their auto spins, their big
        /// and mega wins, which the machines play themselves: the lobby shows no popup of its own).
        /// </summary>
        private static PluginFeatures Features() => new PluginFeatures { IsAutoSpinEnabled = true, IsBigWinEnabled = true, IsMegaWinEnabled = true };

        /// <summary>The UI controls of a machine's own package (its scenes).</summary>
        private static UiControlFactory PackageControls(IComponentContext context, int gameSubTypeId)
        {
            return new UiControlFactory(ZALVETIA.Machines.Shared.Utils.GetContentProvider(context.Resolve<SlotsGame>(), $"game{gameSubTypeId}"));
        }

        /// <summary>
        /// The host's part of opening a slot game: what it hands the game (its features, the device's
        /// storage, the controls of its package, the footer's upgrade button), its preloader, then its
        /// loading and start against the game server; it stays paused until it has started.
        /// </summary>
        private static IPlugin Open(IAbstractSlotGame slot, IComponentContext context)
        {
            var graphicsSlot = slot as GraphicsSlotGame<BaseReelsGame>;
            graphicsSlot?.SetParameters(Features(), null, context.Resolve<IKeyValueStorage>(), PackageControls(context, slot.SubGameId),
                default, new UpgradeButtonUiControllerCreator());
            slot.Pause(true);
            slot.GetPreloader();
            _ = LoadAsync(slot, graphicsSlot?.CancellationTokenSource.Token ?? CancellationToken.None, context.Resolve<IDispatcher>());
            return slot;
        }

        /// <summary>
        /// The host's part of opening an older video slot (an ISlotPlugin): its loading screen on the plugin screen
        /// while it is made (its scenes, its start answer from the game server), then its scene in the loading
        /// screen's place, and its start.
        /// </summary>
        private static IPlugin OpenVideoSlot(VideoSlotPlugin plugin, IComponentContext context)
        {
            var screen = context.Resolve<PluginScreen>().SceneObject;
            var game = context.Resolve<SlotsGame>();
            var dispatcher = context.Resolve<IDispatcher>();
            // The experience multiplier of each spin's answer, which the session keeps.
            var session = context.Resolve<GameSession>();
            plugin.ExperienceMultiplierChanged += (sender, e) => session.XpMultiplierValue = e.Count;
            // The coins a spin takes and its wins (the bonus's win too), which the plug-in's footer shows from the session.
            plugin.PointsChanged += (sender, e) => session.AddToCoinsFromSlot((long)e.Count);
            // A big or mega win is left to the host's presentation, the plug-in holding its win lines (and its way back to
            // idle) until the host unpauses it: the lobby shows no popup of its own, so its presentation pauses the plug-in,
            // as the plugin screen does under a dialog, and ends on the next frame, unpausing it.
            plugin.ExtraWinGained += (type, args) =>
            {
                plugin.Pause(true);
                game.Platform.GameThreadEnvironment.MarshalAsync(() => plugin.Pause(false));
            };
            // A level up (a spin's answer with rewards) pauses the plug-in until its host releases the awaiter: the program
            // holds no level-up presentation, so the host lets it go on at once, as a slot game lets one go that none hears.
            plugin.LevelChanged += (awaiter, args) => awaiter.Release();
            // A spin the player's coins can't pay asks the host for the coins' store: the lobby opens none (no store is in the
            // build), so nothing opens; the plug-in has refused the spin and ended its auto spins.
            plugin.BuyCoinsHandler += (sender, args) => { };
            plugin.CreateLoadingScreen();
            var loading = (SceneObject)plugin.LoadingScene;
            screen.AddChild(loading);
            _ = CreateAsync(plugin, new ContainerNode(game), context.Resolve<IRequestFacade>(), context.Resolve<IEventAggregator>(), dispatcher, () =>
            {
                screen.RemoveChild(loading);
                plugin.DestroyLoadingScreen();
                screen.AddChild((SceneObject)plugin.Scene);
                plugin.Start();
            });
            return plugin;
        }

        private static async Task CreateAsync(VideoSlotPlugin plugin, ContainerNode contestHolder, IRequestFacade requests,
            IEventAggregator eventAggregator, IDispatcher dispatcher, Action shown)
        {
            try
            {
                // No contest panel stands beside the machine.
                await plugin.CreateAsync(contestHolder, new Size(0, 0), Features(), CancellationToken.None, requests, null, eventAggregator);
                await dispatcher.ToGameThreadAsync(shown);
            }
            catch (Exception e)
            {
                Log.Error($"Machine {plugin.SubGameId} did not start.", e);
            }
        }

        private static async Task LoadAsync(IAbstractSlotGame slot, CancellationToken cancellationToken, IDispatcher dispatcher)
        {
            try
            {
                await slot.LoadAsync(cancellationToken);
                await dispatcher.ToGameThreadAsync(() => slot.Pause(false));
            }
            catch (Exception e)
            {
                Log.Error($"Machine {slot.SubGameId} did not start.", e);
            }
        }

        /// <summary>Gives a machine that asks for the global overlay (ShowGlobalOverlayEvent) the app's loading overlay.</summary>
        private sealed class GlobalOverlayHost : IListener<ZALVETIA.Machines.Slot.Events.ShowGlobalOverlayEvent>
        {
            private readonly ZALVETIA.Common.UserInterface.Overlay.ILoadingOverlayController _overlays;

            public GlobalOverlayHost(ZALVETIA.Common.UserInterface.Overlay.ILoadingOverlayController overlays, IEventAggregator eventAggregator)
            {
                _overlays = overlays;
                eventAggregator.AddListener(this);
            }

            public void Handle(ZALVETIA.Machines.Slot.Events.ShowGlobalOverlayEvent message) => message.Overlay = _overlays.ShowGlobalOverlay();
        }

        /// <summary>The type registered under a name that the pattern matches; null where none is.</summary>
        private static Type Registered(IComponentContext context, string pattern)
        {
            return context.ComponentRegistry.Registrations.SelectMany(r => r.Services).OfType<TypedService>()
                .Select(s => s.ServiceType).FirstOrDefault(t => Regex.IsMatch(t.Name, pattern));
        }
    }
}

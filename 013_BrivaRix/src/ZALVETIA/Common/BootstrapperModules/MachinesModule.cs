using System;
using System.Net.Http;
using System.Text.RegularExpressions;
using Autofac;
using ReelsEngine.BaseGame.ReelNetAPI;
using Slots.Common;
using Slots.Common.API.Model.LobbyService.Games;
using Slots.Common.API.RequestConveyor;
using Slots.Common.Config;
using Slots.Common.Machines;
using Slots.Common.Plugin;
using Slots.Common.Screen;
using ZALVETIA.Machines.Shared.BootstrapperModules;
using ZALVETIA.Machines.Shared.ServiceFacade;
using ZALVETIA.Machines.Slot;
using ZALVETIA.Machines.Slot.Factory;
using ZALVETIA.Machines.Slot.Factory.Components;
using ZALVETIA.Machines.Slot.SlotCommon;

namespace ZALVETIA.Common.BootstrapperModules
{
    /// <summary>
    /// The machines: their components' module, each slot builder that stands registered as its own
    /// type (as 019's SlotBuildersModule registers them; that module stays out of the build until the
    /// builders it names stand), the game service on the server that servers:game_server_url names,
    /// and the machines' factory, which the lobby takes as a function of the game that builds the
    /// game's machine for the plugin screen.
    /// </summary>
    public class MachinesModule : Module
    {
        private readonly Func<HttpClient> _createHttpClient;

        public MachinesModule(Func<HttpClient> createHttpClient)
        {
            _createHttpClient = createHttpClient;
        }

        protected override void Load(ContainerBuilder builder)
        {
            builder.RegisterModule<CommonComponentsBuilderModule>();
            builder.RegisterAssemblyTypes(typeof(SlotGameFactory).Assembly)
                .Where(t => !t.IsAbstract && typeof(ICommonComponentsBuilder).IsAssignableFrom(t) && Regex.IsMatch(t.Name, @"^Slot\d+Builder$"))
                .ExternallyOwned();
            builder.Register(c => new GameService(c.Resolve<IDynamicConfig>().GetValueSafe<string>("servers:game_server_url"), _createHttpClient))
                .As<IGameService>().SingleInstance();
            // The MAAS machines' server calls go through the session's request conveyor on the same server.
            builder.Register(c => new RequestConveyorWithSessionCheck(c.Resolve<IDynamicConfig>().GetValueSafe<string>("servers:game_server_url"), _createHttpClient))
                .As<IRequestConveyorWithSessionCheck>().SingleInstance();
            builder.RegisterType<RequestFacade>().As<IRequestFacade>().SingleInstance();
            builder.RegisterType<GameSession>().SingleInstance();
            builder.Register(c =>
            {
                var context = c.Resolve<IComponentContext>();
                var providers = new ProviderFactory();
                return new SlotGameFactory(c.Resolve<ILifetimeScope>(), () => new GraphicsSlotGameParams
                {
                    SlotsGame = context.Resolve<SlotsGame>(),
                    Dispatcher = context.Resolve<IDispatcher>(),
                    EventAggregator = context.Resolve<IEventAggregator>(),
                    GameSession = context.Resolve<GameSession>(),
                    GameService = context.Resolve<IGameService>(),
                    RequestProviderFactory = new MachineRequestProviderFactory(),
                    ProviderFactory = providers,
                    UiControlFactory = new SlotUiControlFactory(),
                });
            }).As<ISlotGameFactory>().SingleInstance();
            builder.Register<Func<GameSubType, IPlugin>>(c =>
            {
                var factory = c.Resolve<ISlotGameFactory>();
                var requests = c.Resolve<IRequestFacade>();
                return game => factory.CreateSlotGame(game, requests);
            });
        }
    }
}

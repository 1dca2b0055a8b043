using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Autofac;
using Evtero.Media;
using ReelsEngine.BaseGame.ReelNetAPI;
using Evtero.Scene.V3;
using Slots.Common;
using Slots.Common.API.Model.LobbyService.Games;
using Slots.Common.Machines;
using Slots.Common.Plugin;
using Slots.Common.Screen;
using Slots.Common.UpgradeButton;
using StandIns;
using ZALVETIA.Machines.Shared.BootstrapperModules;
using ZALVETIA.Machines.Shared.ServiceFacade;
using ZALVETIA.Machines.Slot;
using ZALVETIA.Machines.Slot.Factory;
using ZALVETIA.Machines.Slot.Factory.Components;
using ZALVETIA.Machines.Slot.SlotCommon;

namespace Machines.Tests
{
    /// <summary>
    /// The machines 4 to 399 whose builders compile, each built by its builder through the slot game
    /// factory (as the factory job test builds one) and started against the stand-in game server.
    /// </summary>
    public class SlotRangeFactoryTests
    {
        /// <summary>The compiled builders of the range, by machine.</summary>
        private static readonly Dictionary<int, Type> Builders = new Dictionary<int, Type>
        {
            [4] = typeof(Slot4Builder),
            [45] = typeof(Slot45Builder),
            [51] = typeof(Slot51Builder),
            [58] = typeof(Slot58Builder),
            [73] = typeof(Slot73Builder),
            [91] = typeof(Slot91Builder),
            [124] = typeof(Slot124Builder),
            [240] = typeof(Slot240Builder),
        };

        /// <summary>The reels and rows of the machines whose grid is not the stand-in server's five reels of three rows.</summary>
        private static readonly Dictionary<int, (int Reels, int Rows)> Grids = new Dictionary<int, (int Reels, int Rows)>
        {
            [124] = (6, 4),
        };

        /// <summary>What the host hands the machines that it hosts, beside the game and the server.</summary>
        private sealed class Host : IDispatcher, IMachineRequestProviderFactory, IMachineServiceFacade, IUiControlFactory,
            IUpgradeButtonUiControllerCreator
        {
            public readonly SlotUiControlFactory Controls = new SlotUiControlFactory();

            public T CreateAndInitialize<T>(params object[] args) where T : UiControl => Controls.CreateAndInitialize<T>(args);

            public Task<T> CreateAndInitializeAsync<T>(params object[] args) where T : UiControl => Controls.CreateAndInitializeAsync<T>(args);

            public T TryCreateAndInitialize<T>(params object[] args) where T : UiControl => Controls.CreateAndInitialize<T>(args);

            public Task InitializeAsync(int subGameId, ControlNode collectiblesHolder, ControlNode upgradeBtnInfoTooltipHolder) => Task.CompletedTask;

            public Task ToGameThreadAsync(Action action)
            {
                action();
                return Task.CompletedTask;
            }

            public void SetRequestFacade(IRequestFacade requestFacade)
            {
            }

            public Task<TResponse> GetScatterAsync<TMessage, TResponse>(ScatterRequestParams requestParams, CancellationToken token)
            {
                throw new NotSupportedException();
            }
        }

        [Fact]
        public async Task Each_machine_of_the_range_built_through_the_factory_starts_against_the_game_server()
        {
            // One game opens the machines in turn, as the program does (the reels engine's configs are read once from
            // the game's common package).
            using var host = new MiniGameHost();
            host.Game.ScreenManager = new ScreenManager();
            host.Game.MediaProviders.AddProvider(typeof(IResourceProvider), new DefaultResourceProvider());
            var common = new Dictionary<string, string> { ["slot/nre/default_config.json"] = "{}" };
            foreach (var machine in Builders.Keys)
            {
                common[$"slot/nre/game_config_{machine}.json"] = "{}";
            }
            host.WritePackage("game_common", common);

            foreach (var (machine, builder) in Builders)
            {
                var game = await StartAsync(host, machine, builder);
                // The machine's footer shows the bet the start response offers.
                Assert.True(game.FooterComponent.Footer.TotalBet > 0, $"machine {machine} shows no bet");
            }
        }

        /// <summary>Builds the machine through the factory from its package and the game server, and loads it.</summary>
        private static async Task<GraphicsSlotGame<ReelsEngine.BaseGame.BaseReelsGame>> StartAsync(MiniGameHost host, int machine, Type builder)
        {
            // The machine's reels engine config in its own common package (read from the game that opens it).
            host.WritePackage($"game{machine}_common", new Dictionary<string, string> { ["slot/game_config.json"] = "{}" });
            host.WritePackage(machine, new Dictionary<string, string>
            {
                ["loading/scene.object"] = "",
                ["slot/sounds.object"] = "",
                ["slot/start_slot.object"] = "control start_slot anim",
                ["slot/scene.object"] = "node icons_holder",
                ["slot/frame_lines.polyline"] = Lines(20),
                ["slot/icons.object"] = string.Join("\n", Enumerable.Range(1, 20).Select(icon => $"node icon_{icon}\ncontrol icon_{icon}_anim win")),
                ["Footer/sceneFooter.object"] = "text win_text\ntext total_bet_text\ntext freespins_text\ncontrol win_holder\ncontrol freespin_holder\n"
                    + "control collectibles_holder\ncontrol upgrade_btn_info_tooltip_holder\nbutton spin_button\nbutton stop_button\n"
                    + "button increase_button\nbutton decrease_button",
            });
            await using var server = await GameServer.StartAsync(0, machine);
            if (Grids.TryGetValue(machine, out var grid))
            {
                var configuration = server.Configuration(machine);
                configuration.Rows = grid.Rows;
                configuration.Reels.AddRange(configuration.Reels.Take(grid.Reels - configuration.Reels.Count).ToList());
            }
            var containerBuilder = new ContainerBuilder();
            containerBuilder.RegisterModule<CommonComponentsBuilderModule>();
            containerBuilder.RegisterType(builder).ExternallyOwned();
            using var container = containerBuilder.Build();
            var services = new Host();
            var factory = new SlotGameFactory(container, () => new GraphicsSlotGameParams
            {
                SlotsGame = host.Game,
                Dispatcher = services,
                EventAggregator = new EventAggregator(),
                GameSession = new GameSession(),
                GameService = new GameService(server.Url, () => new HttpClient()),
                ServiceFacade = services,
                RequestProviderFactory = services,
                ProviderFactory = new ProviderFactory(),
                UiControlFactory = services.Controls,
            });

            var game = (GraphicsSlotGame<ReelsEngine.BaseGame.BaseReelsGame>)factory.CreateSlotGame(new GameSubType { gameSubTypeId = machine }, host.Requests);
            game.SetParameters(new PluginFeatures(), null, null, services, default, services);
            game.GetPreloader();
            await game.LoadAsync(CancellationToken.None);
            return game;
        }

        /// <summary>A line sheet of that many lines, each straight across the five reels.</summary>
        private static string Lines(int count)
        {
            var lines = Enumerable.Range(0, count).Select(line => "{\"points\":[" + string.Join(",", Enumerable.Range(0, 5)
                .Select(reel => $"{{\"point\":{{\"x\":{reel * 100},\"y\":{line * 10}}},\"color\":{{\"r\":255,\"g\":255,\"b\":255,\"a\":255}}}}")) + "]}");
            return "{\"lines\":[" + string.Join(",", lines) + "]}";
        }
    }
}

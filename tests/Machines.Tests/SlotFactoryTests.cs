using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Autofac;
using ReelsEngine.BaseGame;
using ReelsEngine.BaseGame.ReelNetAPI;
using Slots.Common;
using Slots.Common.API.Model.LobbyService.Games;
using Slots.Common.Machines;
using Slots.Common.Plugin;
using Slots.Common.Screen;
using Slots.Common.UpgradeButton;
using Evtero;
using Evtero.Events;
using Evtero.Input;
using Evtero.Media;
using Evtero.Scene.V3;
using StandIns;
using ZALVETIA.Machines;
using ZALVETIA.Machines.Shared.BootstrapperModules;
using ZALVETIA.Machines.Shared.ServiceFacade;
using ZALVETIA.Machines.Slot;
using ZALVETIA.Machines.Slot.Factory;
using ZALVETIA.Machines.Slot.Factory.Components;
using ZALVETIA.Machines.Slot.SlotCommon;

namespace Machines.Tests
{
    public class SlotFactoryTests : CheckedHosts
    {
        /// <summary>What the host hands the machines that it hosts, beside the game and the server.</summary>
        private sealed class Host : IDispatcher, IMachineRequestProviderFactory, IMachineServiceFacade, IUiControlFactory,
            IUpgradeButtonUiControllerCreator, IExperienceController
        {
            public void Add(double bet, double multiplier)
            {
            }

            public void AnimateIndicator()
            {
            }

            /// <summary>The slot's own control factory: its controls' scenes come from the machine's package.</summary>
            public SlotUiControlFactory Controls { get; init; }

            public T CreateAndInitialize<T>(params object[] args) where T : UiControl => Controls.CreateAndInitialize<T>(args);

            public Task<T> CreateAndInitializeAsync<T>(params object[] args) where T : UiControl => Controls.CreateAndInitializeAsync<T>(args);

            public T TryCreateAndInitialize<T>(params object[] args) where T : UiControl => Controls.CreateAndInitialize<T>(args);

            public Task InitializeAsync(int subGameId, ControlNode collectiblesHolder, ControlNode upgradeBtnInfoTooltipHolder) => Task.CompletedTask;

            /// <summary>The game, on whose thread the program's dispatcher runs the game's work.</summary>
            public Game Game { get; init; }

            public Task ToGameThreadAsync(Action action) => MiniGameHost.ToGameThreadAsync(Game, action);

            public void SetRequestFacade(IRequestFacade requestFacade)
            {
            }

            public Task<TResponse> GetScatterAsync<TMessage, TResponse>(ScatterRequestParams requestParams, CancellationToken token)
            {
                throw new NotSupportedException();
            }
        }

        /// <summary>A line sheet of that many lines, each straight across the five reels.</summary>
        private static string Lines(int count)
        {
            var lines = Enumerable.Range(0, count).Select(line => "{\"points\":[" + string.Join(",", Enumerable.Range(0, 5)
                .Select(reel => $"{{\"point\":{{\"x\":{reel * 100},\"y\":{line * 10}}},\"color\":{{\"r\":255,\"g\":255,\"b\":255,\"a\":255}}}}")) + "]}");
            return "{\"lines\":[" + string.Join(",", lines) + "]}";
        }

        [Fact]
        public async Task A_machine_built_by_its_builder_through_the_factory_starts_and_spins_against_the_game_server()
        {
            using var host = new MiniGameHost();
            await using var server = await GameServer.StartAsync(0, 51);
            // (no free spins: a random scatter's would hold the spin's end, not what this checks)
            server.Configuration(51).ScattersForFreeSpins = int.MaxValue;
            var game = await StartAsync(host, server, 51, typeof(Slot51Builder), new EventAggregator());

            // A test build's cheat: a tap on the first reel asks the server for a line win.
            var reel = new Touch(TouchDeviceType.Touch, true, 0, new Point(10, 10), 0);
            host.OnGameThread(() => game.SendEvent(new TapEvent(reel)));
            host.OnGameThread(game.FooterComponent.Footer.SlotFooter.SpinButton.DoClick);
            host.RunUntil(() => ReelsStates.ActiveStateIs(game.ReelsGame.GameLogic, ReelsStates.Idle)
                && game.ReelsGame.ReelEngine.GetStopedEntity(0, 0) != null, "the reels stop after a spin");

            var result = game.ResponseWrapper.SpinResult;
            Assert.True(result.winAmount > 0);
            Assert.Equal(GameServer.StartingBalance - 100 * 20 + result.winAmount, server.Balance);
            for (var stopped = 0; stopped < 5; stopped++)
            {
                for (var row = 0; row < 3; row++)
                {
                    Assert.Equal(result.viewReels[row][stopped], game.ReelsGame.ReelEngine.GetStopedIconIndex(stopped, row));
                }
            }

            Assert.Equal(result.winAmount.ToString("N0"), game.FooterComponent.Footer.SlotFooter.WinText.TextRenderer.Text);
        }

        /// <summary>
        /// A spin that levels the player up (its answer's rewards): the slot tells it (its level-up component) and, as the
        /// program's host hears none (it has no level-up presentation), lets it go on: the machine ends the spin in idle.
        /// </summary>
        [Fact]
        public async Task A_spin_that_levels_the_player_up_goes_on_to_idle()
        {
            using var host = new MiniGameHost();
            await using var server = await GameServer.StartAsync(0, 51);
            server.Configuration(51).ScattersForFreeSpins = int.MaxValue;
            server.Configuration(51).EarnsExperience = true;
            var game = await StartAsync(host, server, 51, typeof(Slot51Builder), new EventAggregator());

            // (the Line cheat's spin, a tap on the first reel: a random one may open a bonus, which no host plays here)
            host.OnGameThread(() => game.SendEvent(new TapEvent(new Touch(TouchDeviceType.Touch, true, 0, new Point(10, 10), 0))));
            host.OnGameThread(game.FooterComponent.Footer.SlotFooter.SpinButton.DoClick);
            host.RunUntil(() => server.Balance != GameServer.StartingBalance && ReelsStates.ActiveStateIs(game.ReelsGame.GameLogic, ReelsStates.Idle),
                "the spin ends in idle");
            Assert.NotNull(game.ResponseWrapper.SpinGameResponse.rewards);
        }

        [Fact]
        public async Task Auto_spins_run_the_given_number_of_spins_and_stop()
        {
            using var host = new MiniGameHost();
            await using var server = await GameServer.StartAsync(0, 4);
            // Plain spins only: a random win's popup or free spins would hold the series (not what this checks).
            var configuration = server.Configuration(4);
            configuration.ScattersForFreeSpins = int.MaxValue;
            foreach (var icon in configuration.Prizes.Keys.ToList())
            {
                configuration.Prizes[icon] = new int[5];
            }

            var aggregator = new EventAggregator();
            var game = await StartAsync(host, server, 4, typeof(Slot4Builder), aggregator);
            // The machine plays on its game state machine: its spins stop there.
            var machine = game.ReelsGame.GameEnvironment.GetGameStateMachine<ReelsEngine.BaseGame.GameStateMachine.GameStateMachine<SpinResponse>>();
            var spins = 0;
            machine.Stop.Entered += () => spins++;
            var end = new AutoSpinsEnd();
            aggregator.AddListener(end);

            // The auto spins' panel sends the number chosen.
            host.OnGameThread(() => aggregator.SendMessage(new ZALVETIA.Machines.Slot.Events.AutoSpinEvents.Start(3)));
            host.RunUntil(() => end.Ended && machine.ActiveStateIs(machine.Idle.Id), "the auto spins end");
            var balance = server.Balance;
            var later = DateTime.UtcNow.AddSeconds(1);
            host.RunUntil(() => DateTime.UtcNow > later, "a second has passed");

            Assert.Equal(3, spins);
            Assert.Equal(balance, server.Balance);
        }

        /// <summary>
        /// The lobby's back while a machine loads, its start's request out: the close cancels the load and the request, whose
        /// late answer is not handled (no bet manager made from it).
        /// </summary>
        [Fact]
        public async Task A_machine_closed_while_its_start_is_out_handles_no_answer()
        {
            using var host = new MiniGameHost();
            await using var server = await GameServer.StartAsync(0, 4);
            var held = new MaasSlotFactoryTests.HeldRequests { InnerHandler = new HttpClientHandler() };
            var game = await StartAsync(host, server, 4, typeof(Slot4Builder), new EventAggregator(), loads: false, client: () => new HttpClient(held, false));
            // As the program's host loads it (with the token that its close cancels), then closes it.
            Task loading = null;
            host.OnGameThread(() => loading = game.LoadAsync(game.CancellationTokenSource.Token));
            host.RunUntil(() => held.Asked.Task.IsCompleted, "the start is asked");
            host.OnGameThread(game.Dispose);
            held.Answer.SetResult(true);
            host.RunUntil(() => loading.IsCompleted, "the load ends");

            Assert.True(loading.IsCanceled);
            Assert.Null(game.GameFeatureManager);
        }

        private sealed class AutoSpinsEnd : IListener<ZALVETIA.Machines.Slot.Events.AutoSpinEvents.End>
        {
            public bool Ended;

            public void Handle(ZALVETIA.Machines.Slot.Events.AutoSpinEvents.End message) => Ended = true;
        }

        /// <summary>
        /// Builds the machine through the factory from its package (with the shipped files given) and the game server, loads it
        /// and shows it as the plugin screen does (where it loads: else as the program's host has it before its load).
        /// </summary>
        internal static Task<GraphicsSlotGame<BaseReelsGame>> StartAsync(MiniGameHost host, GameServer server, int machine, Type builder,
            EventAggregator aggregator, IDictionary<string, string> files = null, Action<ContainerBuilder> register = null, GameSession session = null,
            string customConfig = null, string gameConfig = null, bool loads = true, Func<HttpClient> client = null, IDictionary<string, byte[]> shipped = null)
        {
            host.Game.ScreenManager = new ScreenManager();
            host.Game.MediaProviders.AddProvider(typeof(IResourceProvider), new DefaultResourceProvider());
            // The reels' engine configs: the one every machine starts from and the machine's own (their defaults).
            host.WritePackage("game_common", new Dictionary<string, string>
            {
                ["slot/nre/default_config.json"] = "{}",
                [$"slot/nre/game_config_{machine}.json"] = "{}",
            });
            // The machine's own config read from this game's content (the reels' config manager keeps the first
            // game's shared content).
            host.WritePackage($"game{machine}_common", new Dictionary<string, string>
            {
                ["slot/game_config.json"] = gameConfig ?? "{}",
                // Its own settings (a MAAS machine's custom config), where the test gives them.
                ["slot/custom_config.json"] = customConfig ?? "{}",
            });
            // The games' shared content (nothing of it is looked up here).
            host.WritePackage("game", new Dictionary<string, string>());
            // The machine's package: the files all the machines load, the given ones in their place.
            var package = new Dictionary<string, string>
            {
                ["loading/scene.object"] = "",
                ["slot/sounds.object"] = "",
                ["slot/scene.object"] = "node icons_holder 500x300",
                ["slot/frame_lines.polyline"] = Lines(20),
                ["slot/icons.object"] = string.Join("\n", Enumerable.Range(1, 10).Select(icon => $"node icon_{icon}\ncontrol icon_{icon}_anim win")),
                ["Footer/sceneFooter.object"] = "text win_text\ntext total_bet_text\ntext freespins_text\ncontrol win_holder\ncontrol freespin_holder\n"
                    + "control collectibles_holder\ncontrol upgrade_btn_info_tooltip_holder\nbutton spin_button\nbutton stop_button\n"
                    + "button increase_button\nbutton decrease_button",
            };
            foreach (var file in files ?? new Dictionary<string, string>())
            {
                package[file.Key] = file.Value;
            }
            host.WritePackage(machine, package, shipped);
            var containerBuilder = new ContainerBuilder();
            containerBuilder.RegisterModule<CommonComponentsBuilderModule>();
            // As the builders' module registers each builder: as its own type.
            containerBuilder.RegisterType(builder).ExternallyOwned();
            session ??= new GameSession();
            // As the program's machines module registers the session.
            containerBuilder.RegisterInstance(session).AsSelf().As<IGameSession>();
            var services = new Host { Controls = new SlotUiControlFactory(host.Game), Game = host.Game };
            // As the program's bootstrapper registers its control factory.
            containerBuilder.RegisterInstance(services).As<IUiControlFactory>();
            register?.Invoke(containerBuilder);
            // The container lives as long as the game that its scopes serve.
            var container = containerBuilder.Build();
            session.ExperienceController = services;
            var gameService = new GameService(server.Url, client ?? (() => new HttpClient()));
            var factory = new SlotGameFactory(container, () => new GraphicsSlotGameParams
            {
                SlotsGame = host.Game,
                Dispatcher = services,
                EventAggregator = aggregator,
                GameSession = session,
                GameService = gameService,
                ServiceFacade = services,
                RequestProviderFactory = services,
                ProviderFactory = new ProviderFactory(),
                UiControlFactory = services.Controls,
            });

            var game = (GraphicsSlotGame<BaseReelsGame>)factory.CreateSlotGame(new GameSubType { gameSubTypeId = machine }, host.Requests);
            game.SetParameters(new PluginFeatures(), null, null, services, default, services);
            // It stays paused until it has loaded, as the program's host holds it.
            game.Pause(true);
            game.GetPreloader();
            if (!loads)
                return Task.FromResult(game);
            // (from the game thread, as the program's host loads it, the frames running)
            host.Load(() => game.LoadAsync(CancellationToken.None), $"machine {machine} loads");
            // The plugin screen shows the game's scene, which the game's frames then update.
            host.Game.AddChild(game);
            game.Pause(false);
            return Task.FromResult(game);
        }
    }
}

using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Autofac;
using Newtonsoft.Json;
using ReelsEngine.BaseGame;
using Slots.Common;
using Slots.Common.API.Abstract;
using Slots.Common.API.Infra.Communicators;
using Slots.Common.API.RequestConveyor;
using Slots.Common.Network;
using StandIns;
using ZALVETIA.Machines.Core.BaseGame.GenericStateMachine;
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Shared.Maas.Api.Dto;
using ZALVETIA.Machines.Shared.Maas.Model;
using ZALVETIA.Machines.Shared.Maas.Modules;
using ZALVETIA.Machines.Shared.Maas.Providers;
using ZALVETIA.Machines.Shared.Maas.Request.Builder;
using ZALVETIA.Machines.Shared.Maas.Request.Configuration;
using ZALVETIA.Machines.Shared.Maas.Request.DtoConfiguration;
using ZALVETIA.Machines.Shared.Maas.Services;
using ZALVETIA.Machines.Shared.BootstrapperModules;
using ZALVETIA.Machines.Shared.Slot;
using ZALVETIA.Machines.Shared.Slot.EnvironmentComponents.Decorators;
using ZALVETIA.Machines.Shared.Slot.Factory.Components;
using ZALVETIA.Machines.Shared.Slot.RespinsSlot.StateMachine;
using ZALVETIA.Machines.Shared.Slot.SlotCommon.GameStateMachine;
using ZALVETIA.Machines.Slot;
using ZALVETIA.Machines.Slot.Components;
using ZALVETIA.Machines.Slot.EnvironmentComponents;
using ZALVETIA.Machines.Slot.SlotCommon;
using ZALVETIA.Machines.Slot.Factory.Components;
using ZALVETIA.Machines.Slot.ReelNetAPI;
using ZALVETIA.Machines.Slot.Actions;
using ZALVETIA.Machines.Slot.Slot.Slot411.ActionProviders;
using ZALVETIA.Machines.Slot.Slot.Slot417.ActionProviders;
using Evtero;
using Evtero.Scene.V3;
using Evtero.Scene.V3.Widgets;
using Slots.Common.Scene.Components;
using ZALVETIA.Common.UserInterface.Plugin;
using ZALVETIA.Machines.Shared.Slot.FastSpin;
using ZALVETIA.Machines.Shared.Slot.MultiEngine;
using ZALVETIA.Machines.Shared.Slot.FastSpin.Controllers;
using ZALVETIA.Machines.Shared.Slot.FastSpin.Module;
using ZALVETIA.Machines.Shared.Slot.FastSpin.UI;
using ZALVETIA.Machines.Shared.Slot.SlotFeatures;
using Line = ReelsEngine.BaseGame.ReelNetAPI.Line;
using UserStatusModel = ReelsEngine.BaseGame.ReelNetAPI.UserStatusModel;

namespace Machines.Tests
{
    /// <summary>
    /// A MAAS machine (its builder on the container's set with the MAAS components, its module on the MAAS common
    /// module, its spin route on the game server's MAAS routes) built through the slot factory: the slot game starts
    /// its generic game state machine, and a spin goes through it and the route to the reels, which stop on the
    /// route's answer.
    /// </summary>
    public class MaasSlotFactoryTests : System.IDisposable
    {
        private const int Machine = 9000;

        /// <summary>The hosts that the row ran on: each row ends with nothing that the code caught and logged on them.</summary>
        private readonly List<MiniGameHost> _hosts = new List<MiniGameHost>();

        private MiniGameHost CheckedHost()
        {
            var host = new MiniGameHost();
            _hosts.Add(host);
            return host;
        }

        public void Dispose()
        {
            foreach (var host in _hosts)
                Assert.True(host.LoggedErrors.Count == 0, "logged: " + string.Join("\n", host.LoggedErrors));
        }

        [Fact]
        public async Task A_MAAS_machine_built_through_the_factory_starts_and_spins_through_its_generic_state_machine()
        {
            using var host = CheckedHost();
            await using var server = await GameServer.StartAsync(0, Machine);
            server.Configuration(Machine).ScattersForFreeSpins = int.MaxValue;
            var machineScope = new MachineScope();
            var game = await SlotFactoryTests.StartAsync(host, server, Machine, typeof(Slot9000Builder), new EventAggregator(), register: builder =>
            {
                builder.RegisterInstance(new RequestConveyorWithSessionCheck(server.Url, () => new HttpClient())).As<IRequestConveyorWithSessionCheck>();
                builder.RegisterInstance(machineScope);
            });
            var machine = machineScope.Scope.Resolve<IGameStateMachine<SpinResponse>>();
            Assert.True(machine.ActiveStateIs("Idle"));
            // The start came on the machine's start route: its field is the game's first reels and last spin.
            var start = machineScope.Scope.Resolve<IStartGameResponseProvider>();
            Assert.Same(start.Current.reelsToSpin, game.ResponseWrapper.REStartGameResponse.InitialReels);
            Assert.Equal(GameServer.StartingBalance, start.Current.userStatus.BalanceInCoins);

            host.OnGameThread(game.FooterComponent.Footer.SlotFooter.SpinButton.DoClick);
            host.RunUntil(() => ReelsStates.ActiveStateIs(game.ReelsGame.GameLogic, ReelsStates.Idle) && machine.ActiveStateIs("Idle")
                && game.ReelsGame.ReelEngine.GetStopedEntity(0, 0) != null, "the reels stop after a spin");

            var spin = machine.GetStop().CurrentResponse;
            Assert.NotSame(game.ResponseWrapper.REStartGameResponse.SpinResponse, spin);
            Assert.Equal(GameServer.StartingBalance - 100 + spin.WinAmount, server.Balance);
            for (var reel = 0; reel < 5; reel++)
            {
                for (var row = 0; row < 3; row++)
                {
                    Assert.Equal(spin.ViewReels[reel][row], game.ReelsGame.ReelEngine.GetStopedIconIndex(reel, row));
                }
            }
        }

        /// <summary>
        /// The lobby's back while a MAAS machine loads, its start's request out: the close cancels the load, the start's late
        /// answer is not handled (not made the machine's start), and the parts, never set up, hear the game's events no more.
        /// </summary>
        [Fact]
        public async Task A_MAAS_machine_closed_while_its_start_is_out_handles_no_answer_and_hears_the_games_events_no_more()
        {
            using var host = CheckedHost();
            await using var server = await GameServer.StartAsync(0, Machine);
            var held = new HeldRequests { InnerHandler = new HttpClientHandler() };
            var machineScope = new MachineScope();
            var aggregator = new EventAggregator();
            var game = await SlotFactoryTests.StartAsync(host, server, Machine, typeof(Slot9000Builder), aggregator, register: builder =>
            {
                builder.RegisterInstance(new RequestConveyorWithSessionCheck(server.Url, () => new HttpClient(held, false))).As<IRequestConveyorWithSessionCheck>();
                builder.RegisterInstance(machineScope);
            }, loads: false);
            // A part that listens on the machine's events from its making (the footer's win, as a machine's workers take it).
            var win = machineScope.Scope.Resolve<ZALVETIA.Machines.Shared.Slot.Footer.WinAmount.IFooterWinAmountController>();
            // As the program's host loads it (with the token that its close cancels), then closes it.
            Task loading = null;
            host.OnGameThread(() => loading = game.LoadAsync(game.CancellationTokenSource.Token));
            host.RunUntil(() => held.Asked.Task.IsCompleted, "the start is asked");
            host.OnGameThread(game.Dispose);
            held.Answer.SetResult(true);
            host.RunUntil(() => loading.IsCompleted, "the load ends");

            Assert.True(loading.IsCanceled);
            Assert.Null(machineScope.Scope.Resolve<IStartGameResponseProvider>().Current);
            host.OnGameThread(() => aggregator.SendMessage(new ZALVETIA.Machines.Shared.Slot.Footer.DefaultUpdateWinEvent(500)));
            Assert.Equal(0, win.CurrentWinAmount);
        }

        /// <summary>The game server's answers, each held until the test lets them go.</summary>
        internal sealed class HeldRequests : DelegatingHandler
        {
            public readonly TaskCompletionSource<bool> Asked = new TaskCompletionSource<bool>(), Answer = new TaskCompletionSource<bool>();

            protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, System.Threading.CancellationToken token)
            {
                Asked.TrySetResult(true);
                await Answer.Task;
                return await base.SendAsync(request, token);
            }
        }

        [Fact]
        public async Task The_fast_spin_button_turns_fast_spins_on_once_confirmed_and_the_next_spin_stops_at_once()
        {
            using var host = CheckedHost();
            await using var server = await GameServer.StartAsync(0, Machine);
            server.Configuration(Machine).ScattersForFreeSpins = int.MaxValue;
            var machineScope = new MachineScope();
            var game = await SlotFactoryTests.StartAsync(host, server, Machine, typeof(FastSpinSlot9000.Slot9000Builder), new EventAggregator(),
                new Dictionary<string, string>
                {
                    ["slot/scene.object"] = "node icons_holder 500x300\nnode fastspin_holder 100x50",
                    ["FastSpin/sceneFastSpinButton.object"] = "button fast_spin_button\ncontrol fast_spin_anim active spin disabled\nnode highlight",
                    ["slot/popups/fast_spin_confirmation/scene.object"] = "button confirm_button\nbutton cancel_button",
                }, builder =>
                {
                    builder.RegisterInstance(new RequestConveyorWithSessionCheck(server.Url, () => new HttpClient())).As<IRequestConveyorWithSessionCheck>();
                    builder.RegisterInstance(machineScope);
                    // As the program registers them: its game, the plugin screen that shows the machine, the user's features.
                    builder.RegisterInstance(host.Game).As<Game>();
                    builder.RegisterInstance(new PluginScreen(new ComponentManager(host.Game), host.Game));
                    builder.RegisterInstance(new FastSpinFeature()).As<Slots.Common.FeatureChecker.IFeaturesChecker>();
                });
            var machine = machineScope.Scope.Resolve<IGameStateMachine<SpinResponse>>();
            var button = machineScope.Scope.Resolve<FastSpinButtonController>();
            Assert.True(button.ResourcesInitialized);
            Assert.False(machineScope.Scope.Resolve<ISlotFastSpinConditionProvider>().IsFastSpinEnabled());

            // The confirmation popup over the game (a node of the newer form held by its bridge to the older scene).
            static IEnumerable<Evtero.Scene.V2.SceneObject> All(Evtero.Scene.V2.SceneObject node) => node.Children.SelectMany(All).Prepend(node);
            ButtonNode Confirm() => host.Game.Children.OfType<Evtero.Scene.V2.SceneObject>().SelectMany(All)
                .OfType<Evtero.Scene.V2ToV3Migration.SceneObject2Node>().Select(popup => popup.Node.BfSearch<ButtonNode>("confirm_button"))
                .FirstOrDefault(confirm => confirm != null);
            // The touches as the game loop handles them (the popup's show and close go on on the game thread).
            void Touch(System.Action click) => host.OnGameThread(() => System.Threading.SynchronizationContext.Current.Post(_ => click(), null));
            Touch(button.ButtonScene.SceneObject.FindById<ButtonNode>("fast_spin_button").DoClick);
            host.RunUntil(() => Confirm() != null, "the confirmation opens");
            Touch(Confirm().DoClick);
            host.RunUntil(() => machineScope.Scope.Resolve<ISlotFastSpinConditionProvider>().IsFastSpinEnabled(), "fast spins are on");
            Assert.Equal(FastSpinButtonScene.ActiveState, button.ButtonScene.State);

            var stoppedAtOnce = false;
            machine.GetState<Evtero.Fsm.BaseState>("ImmediatelyStop").Entering += () => stoppedAtOnce = true;
            host.OnGameThread(game.FooterComponent.Footer.SlotFooter.SpinButton.DoClick);
            host.RunUntil(() => stoppedAtOnce && machine.ActiveStateIs("Idle"), "the fast spin stops at once and ends");
        }

        /// <summary>The test machine with the fast spin (its module's fast spin module, its builder's components).</summary>
        public static class FastSpinSlot9000
        {
            public class Slot9000Builder : DynamicGameStateMachineIocBuilder<FastSpinModule>
            {
                public Slot9000Builder(SlotBootstrapper bootstrapper) : base(bootstrapper)
                {
                }

                protected override void AddComponentsInternal()
                {
                    base.AddComponentsInternal();
                    Bootstrapper
                        .RemoveComponent<CommonWildActivatorComponent>()
                        .RemoveComponent<AnticipatorsActivatorComponent>()
                        .RemoveComponent<StartBonusComponent>()
                        .ConfigureMaasComponents()
                        .AddDefaultFastSpinComponents(SlotFeaturesDependencyConstantsProvider.FastSpinFeatureType);
                }
            }

            public class FastSpinModule : Module
            {
                protected override void Load(ContainerBuilder builder)
                {
                    base.Load(builder);
                    builder.RegisterModule<FastSpinMaasModule>();
                }
            }
        }

        /// <summary>The user's features: the fast spin on.</summary>
        private sealed class FastSpinFeature : Slots.Common.FeatureChecker.IFeaturesChecker
        {
            public event System.Action OnFeaturesStatusUpdated
            {
                add { }
                remove { }
            }

            public bool IsEnabled(Slots.Common.FeatureChecker.FeatureType feature) => feature == Slots.Common.FeatureChecker.FeatureType.FastSpin;
        }

        [Fact]
        public async Task A_spin_that_gives_re_spins_plays_them_through_the_re_spins_states_to_their_end()
        {
            using var host = CheckedHost();
            await using var server = await GameServer.StartAsync(0, Machine);
            server.Configuration(Machine).ScattersForFreeSpins = int.MaxValue;
            // Every paid spin gives three re-spins.
            server.Configuration(Machine).ReSpinsForIcons = 0;
            var machineScope = new MachineScope();
            var game = await SlotFactoryTests.StartAsync(host, server, Machine, typeof(Slot9000Builder), new EventAggregator(), register: builder =>
            {
                builder.RegisterInstance(new RequestConveyorWithSessionCheck(server.Url, () => new HttpClient())).As<IRequestConveyorWithSessionCheck>();
                builder.RegisterInstance(machineScope);
            });
            var machine = machineScope.Scope.Resolve<IRespinsStateMachine<SpinResponse>>();
            var visited = new List<string>();
            foreach (var state in new[] { "Stop", "BeginRespins", "Respins", "EndOfRespins" })
            {
                machine.GetState<Evtero.Fsm.BaseState>(state).Entering += () => visited.Add(state);
            }

            // The reels play the player's spin; a re-spin's reels are its machine's workers' (none here), so each re-spin goes
            // on from its stop at once.
            host.OnGameThread(game.FooterComponent.Footer.SlotFooter.SpinButton.DoClick);
            host.RunUntil(() => visited.Contains("EndOfRespins") && machine.ActiveStateIs("Idle"), "the re-spins end in idle");
            Assert.Equal(new[] { "Stop", "BeginRespins", "Respins", "Stop", "Respins", "Stop", "Respins", "Stop", "EndOfRespins" }, visited);
            Assert.Equal(0, machine.GetStop().CurrentResponse.ReSpinCount);
            Assert.Equal(3, machine.GetStop().CurrentResponse.TotalReSpins);
            Assert.Equal("spin", machineScope.Scope.Resolve<IMaasRequestRouteConfiguration>().NextRoute);
        }

        [Fact]
        public async Task Slot455_built_by_its_builder_through_the_factory_starts_on_its_start_route_and_plays_a_spin_to_its_end()
        {
            const int slot455 = 455;
            using var host = CheckedHost();
            await using var server = await GameServer.StartAsync(0, slot455);
            server.Configuration(slot455).ScattersForFreeSpins = int.MaxValue;
            // Its first three reels all icon 1: every line wins.
            for (var reel = 0; reel < 3; reel++)
                server.Configuration(slot455).Reels[reel] = server.Configuration(slot455).Reels[reel].ConvertAll(_ => 1);
            ILifetimeScope machineScope = null;
            // Its engines' icon holders (the multi-engine convention's names): the regular and free spins' engines over the
            // view, the re-spins' a row each.
            var scene = new Dictionary<string, string>
            {
                ["slot/scene.object"] = "node icons_holder_0 500x300\nnode icons_holder_1 500x300\nnode icons_holder_2 500x100\n"
                    + "node icons_holder_3 500x100\nnode icons_holder_4 500x100",
            };
            var game = await SlotFactoryTests.StartAsync(host, server, slot455, typeof(Slot455Builder), new EventAggregator(), scene, builder =>
            {
                builder.RegisterInstance(new RequestConveyorWithSessionCheck(server.Url, () => new HttpClient())).As<IRequestConveyorWithSessionCheck>();
                // As the program's machines module registers them.
                builder.RegisterType<AppServices>().As<Slots.Common.Scene.Resources.IFaceliftFeatureChecker>()
                    .As<Slots.Common.Scene.Resources.ISkinableUnitKeeper>().As<Slots.Common.FeatureChecker.IFeaturesChecker>().SingleInstance();
                // The machine's module's scope, under the machine's.
                builder.RegisterBuildCallback(container => container.ChildLifetimeScopeBeginning += (_, machine) =>
                    machine.LifetimeScope.ChildLifetimeScopeBeginning += (_, module) => machineScope ??= module.LifetimeScope);
            }, customConfig: "{IconsConfig: {ScatterIcons: [10], RegularIcons: [1, 2, 3, 4, 5, 6, 7, 8, 9], WildIcons: [], BonusIcon: 11, PriorityIconIds: []}, "
                + "ReSpinFakeReelsConfig: {ReSpinsFakeReels: {0: [[1, 2, 3, 4, 5, 6], [2, 3, 4, 5, 6, 7], [3, 4, 5, 6, 7, 8], [4, 5, 6, 7, 8, 9], [5, 6, 7, 8, 9, 1]]}}}");

            // Its generic state machine (with its re-spins' and bonus game's states) rests at idle on the start its route
            // answered: the stand-in's field, row by row as the reels take it.
            var machine = machineScope.Resolve<IGameStateMachine<SpinResponse>>();
            Assert.True(machine.ActiveStateIs("Idle"));
            var start = game.ResponseWrapper.REStartGameResponse;
            Assert.Equal(3, start.InitialReels.Count);
            Assert.Equal(start.InitialReels, start.ViewReels.Transpose());
            // The start's balance is the session's: the player can pay the bet.
            Assert.True(game.GameFeatureManager.ValidateBet());

            // A spin's answer comes on its route, its field turned reel by reel; the reels stop on it and the machine is idle
            // again, the server's balance less the bet and plus the win, the footer's win the spin's (its footer worker's set-at-once win).
            host.OnGameThread(game.FooterComponent.Footer.SlotFooter.SpinButton.DoClick);
            host.RunUntil(() => ReelsStates.ActiveStateIs(game.ReelsGame.GameLogic, ReelsStates.Idle) && machine.ActiveStateIs("Idle"), "the spin ends");
            var spin = machine.GetStop().CurrentResponse;
            Assert.NotSame(start.SpinResponse, spin);
            for (var reel = 0; reel < 5; reel++)
            {
                for (var row = 0; row < 3; row++)
                {
                    Assert.Equal(spin.ViewReels[reel][row], game.ReelsGame.ReelEngine.GetStopedIconIndex(reel, row));
                }
            }
            var configuration = server.Configuration(slot455);
            Assert.Equal(GameServer.StartingBalance - configuration.Bets[0] + spin.WinAmount, server.Balance);
            Assert.True(spin.WinAmount > 0);
            Assert.Equal(spin.WinAmount, machineScope.Resolve<ZALVETIA.Machines.Shared.Slot.Footer.WinAmount.FooterWinAmountController>().CurrentWinAmount);
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        [InlineData(false, true)]
        public async Task Slot455s_re_spins_from_a_spin_or_the_start_gather_free_spins_that_play_to_their_end_and_idle(bool recovered, bool bigWin = false)
        {
            const int slot455 = 455;
            using var host = CheckedHost();
            await using var server = await GameServer.StartAsync(0, slot455);
            var configuration = server.Configuration(slot455);
            configuration.ScattersForFreeSpins = int.MaxValue;
            // Every paid spin gives three re-spins: its reel 0 shows one scatter (10), worth two free spins, the first re-spin's reel 4
            // three multiplier scatters (9), each worth one more; all stay on their cells. No line wins, but for a big win below.
            configuration.ReSpinsForIcons = 0;
            var reels = new[] { new List<int> { 10, 1, 2 }, new List<int> { 3 }, new List<int> { 4 }, new List<int> { 5 }, new List<int> { 6 } }.ToList();
            // A big win: the spin's reels 1 and 2 all icon 1, as reel 0's other cells, each line through them wins (the re-spins' and
            // free spins' reels the others again).
            configuration.Reels = bigWin ? new[] { new List<int> { 10, 1, 1 }, new List<int> { 1 }, new List<int> { 1 }, new List<int> { 5 }, new List<int> { 6 } }.ToList() : reels;
            configuration.ReSpinsReels.AddRange(new[] { 1, 3, 4, 5, 9 }.Select(icon => new List<int> { icon }));
            configuration.ReSpinsStickyIcons = new Dictionary<int, int> { [10] = 0, [9] = 0 };
            configuration.ReSpinsIconValues = new Dictionary<int, (string, int)> { [10] = ("FreeSpins", 2), [9] = ("Multiplier", 1) };
            // Recovered: the paid spin and the first re-spin played before the start (the player left the machine), two left.
            using var http = new HttpClient();
            foreach (var (route, body) in recovered ? new[] { ("spin", $"{{\"betToken\": \"{configuration.Bets[0]}\", \"requestGUID\": \"1\"}}"), ("reSpin", "{\"requestGUID\": \"2\"}") } : new (string, string)[0])
                (await http.PostAsync($"{server.Url}/{slot455}/{route}", new StringContent(body))).EnsureSuccessStatusCode();
            // The lobby's session holds the balance as the spins played before the start left it (the server's).
            var session = new GameSession();
            session.UpdateData(null, new UserStatusModel { BalanceInCoins = server.Balance });
            var errors = new FeatureErrors();
            var (game, machineScope) = await StartSlot455Async(host, server, session, errors);
            var machine = machineScope.Resolve<IGameStateMachine<SpinResponse>>();
            var (visited, wins) = Slot409Watched(machine, "Stop", "BeginRespins", "Respins", "EndOfRespins", "BeginFreeSpins", "FreeSpin", "EndOfFreeSpins", "Idle", "ExtraWin");
            machine.GetState<Evtero.Fsm.BaseState>("BeginRespins").Entering += () => configuration.Reels = reels;

            // The spin's re-spins play through their begin (the scatter stuck), starts and stops (the multipliers stuck) to their end,
            // which counts the held icons' values onto their counters (two free spins, the multiplier 1 and three) and goes on to the
            // free spins they gathered, played to their end and idle (the start recovers those left, the field's scatters stuck again; a
            // big win plays its extra win first); the server's balance less the bet plus the spin's win, as the session holds it, no
            // feature error.
            if (!recovered)
                host.OnGameThread(game.FooterComponent.Footer.SlotFooter.SpinButton.DoClick);
            host.RunUntil(() => visited.Contains("Idle") && ReelsStates.ActiveStateIs(game.ReelsGame.GameLogic, ReelsStates.Idle), "the free spins end in idle");
            var expected = new List<string> { "Stop", "BeginRespins", "Respins", "Stop", "Respins", "Stop", "Respins", "Stop", "EndOfRespins", "BeginFreeSpins",
                "FreeSpin", "Stop", "FreeSpin", "Stop", "EndOfFreeSpins", "Idle" };
            if (bigWin)
                expected.Insert(1, "ExtraWin");
            Assert.Equal(expected.Skip(recovered ? 4 : 0), visited);
            var slotScene = machineScope.Resolve<ZALVETIA.Machines.Slot.Scene.ISlotSceneProvider>().SlotScene;
            string Counter(string id, string text) => ReelsEngine.V2ToV3Migration.GameComponentExtensions.FindById<ControlNode>(slotScene, id)
                .FindById<BitmapTextNode>(text).TextRenderer.Text;
            Assert.Equal(("2", "x4"), (Counter("fs_counter", "txt_freeSpins"), Counter("multiplier_counter", "txt_multiplier")));
            if (!recovered)
                Assert.Equal(GameServer.StartingBalance - configuration.Bets[0] + wins[0], server.Balance);
            Assert.Equal(server.Balance, machineScope.Resolve<GameSession>().CurrentCoins);
            Assert.Empty(errors.Errors);
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        [InlineData(false, true)]
        [InlineData(true, true)]
        public async Task Slot455s_free_spins_from_a_spins_scatters_or_the_start_play_to_their_end_and_idle(bool recovered, bool reSpins = false)
        {
            const int slot455 = 455;
            using var host = CheckedHost();
            await using var server = await GameServer.StartAsync(0, slot455);
            // A paid spin's scatters (10) down reels 2 to 4 win two free spins, which win none (none counts as scatters once it
            // stops); no re-spins, no line wins.
            var configuration = server.Configuration(slot455);
            configuration.FreeSpinsWon = 2;
            configuration.Reels = new[] { new List<int> { 1, 2, 3 }, new List<int> { 4 }, new List<int> { 10 }, new List<int> { 10 }, new List<int> { 10 } }.ToList();
            // Its re-spins' row: the last free spin (no scatters) gives three re-spins, whose reel 4 lands three multiplier scatters (9).
            void LastFreeSpinGivesReSpins(bool last)
            {
                configuration.ReSpinsForIcons = last ? 0 : int.MaxValue;
                configuration.Reels = new[] { new List<int> { 1, 2, 3 }, new List<int> { 4 }, new List<int> { 5 }, new List<int> { 6 }, new List<int> { 7 } }.ToList();
            }
            if (reSpins)
            {
                configuration.FreeSpinsReSpins = true;
                configuration.ReSpinsReels.AddRange(new[] { 1, 3, 4, 5, 9 }.Select(icon => new List<int> { icon }));
                configuration.ReSpinsStickyIcons = new Dictionary<int, int> { [10] = 0, [9] = 0 };
                configuration.ReSpinsIconValues = new Dictionary<int, (string, int)> { [10] = ("FreeSpins", 2), [9] = ("Multiplier", 1) };
            }
            // Recovered: the paid spin and the first free spin played before the start (the player left the machine), one left (or
            // the last too, and its first re-spin: two re-spins left).
            using var http = new HttpClient();
            var routes = new[] { "spin", "freeSpin", "freeSpin", "reSpin" }.Take(!recovered ? 0 : reSpins ? 4 : 2).ToList();
            for (var route = 0; route < routes.Count; route++)
            {
                if (route == 2)
                    LastFreeSpinGivesReSpins(true);
                var body = $"{{\"betToken\": \"{configuration.Bets[0]}\", \"requestGUID\": \"{route}\"}}";
                (await http.PostAsync($"{server.Url}/{slot455}/{routes[route]}", new StringContent(body))).EnsureSuccessStatusCode();
                configuration.ScattersForFreeSpins = int.MaxValue;
            }
            var session = new GameSession();
            session.UpdateData(null, new UserStatusModel { BalanceInCoins = server.Balance });
            var errors = new FeatureErrors();
            var (game, machineScope) = await StartSlot455Async(host, server, session, errors);
            var machine = machineScope.Resolve<IGameStateMachine<SpinResponse>>();
            var (visited, _) = Slot409Watched(machine, "Stop", "Scatter", "FreeSpin", "EndOfFreeSpins", "Idle", "ExtraWin", "BeginRespins", "Respins", "EndOfRespins", "BeginFreeSpins");
            machine.GetState<Evtero.Fsm.BaseState>("Stop").Entering += () => configuration.ScattersForFreeSpins = int.MaxValue;
            var freeSpins = 0;
            if (reSpins)
                machine.GetState<Evtero.Fsm.BaseState>("FreeSpin").Entering += () => LastFreeSpinGivesReSpins(++freeSpins == 2);

            // The spin's scatters begin the free spins (its scatter worker: their animation, the start popup), or the start recovers
            // the one left (its free spin entered as it loads), played on the free spins' engine to their end and idle; the server's balance less the bet, as the session
            // holds it, no feature error.
            if (!recovered)
                host.OnGameThread(game.FooterComponent.Footer.SlotFooter.SpinButton.DoClick);
            host.RunUntil(() => visited.Contains("Idle") && ReelsStates.ActiveStateIs(game.ReelsGame.GameLogic, ReelsStates.Idle), "the free spins end in idle");
            // (the last free spin's re-spins: their end ends the free spins, and its extra win plays on to idle)
            Assert.Equal(new[] { "Stop", "Scatter", "FreeSpin", "Stop", "FreeSpin", "Stop" }.Concat(reSpins ? new[] { "BeginRespins", "Respins", "Stop", "Respins", "Stop",
                "Respins", "Stop", "EndOfRespins", "EndOfFreeSpins", "ExtraWin" } : new[] { "EndOfFreeSpins" }).Append("Idle").Skip(!recovered ? 0 : reSpins ? 9 : 5), visited);
            Assert.Equal(GameServer.StartingBalance - configuration.Bets[0], server.Balance);
            Assert.Equal(server.Balance, machineScope.Resolve<GameSession>().CurrentCoins);
            Assert.Empty(errors.Errors);
        }

        /// <summary>
        /// 455 built by its builder through the factory on its re-spins' and free spins' scenes and config (see
        /// Slot455s_re_spins_...): the game and its module's scope.
        /// </summary>
        private static async Task<(GraphicsSlotGame<BaseReelsGame> Game, ILifetimeScope Scope)> StartSlot455Async(MiniGameHost host, GameServer server,
            GameSession session, FeatureErrors errors)
        {
            const int slot455 = 455;
            ILifetimeScope machineScope = null;
            // Its engines' icon holders (as Slot455_built_...'s) and its re-spins' nodes and scenes as its files look them up: the intro, the
            // re-spins' counter, the free spins' and multiplier's counters and their reveal, the sticky icons' holder and scene, the
            // values' flights (the names its config gives invented) and the free spins' popups (as 442's).
            var scene = new Dictionary<string, string>
            {
                ["slot/scene.object"] = "node icons_holder_0 500x300\nnode icons_holder_1 500x300\nnode icons_holder_2 500x100\n"
                    + "node icons_holder_3 500x100\nnode icons_holder_4 500x100\nnode sticky_holder 500x300\ncontrol intro_RS show default"
                    + "\ncontrol rs_counter show win default\ntext txt_reSpins @rs_counter\ncontrol fs_counter show_fs_rs win_fs_rs^\ntext txt_freeSpins @fs_counter"
                    + "\ncontrol multiplier_counter show_multi_rs win_multi_rs^\ntext txt_multiplier @multiplier_counter\ncontrol counters_reveal play\ncontrol fly_holder",
                ["slot/sticky_icons/scene.object"] = "control root fs_scatter multi_scatter default\ncontrol fs_scatter\ncontrol multi_scatter\ncontrol multi play"
                    + "\ncontrol fs play\ntext txt_multiplier @multi\ntext txt_freespins @fs",
                ["slot/sticky_icons/fly.object"] = "control multiplier_text play default\ntext txt_multiplier @multiplier_text\ncontrol fs_text play default\ntext txt_freespins @fs_text",
            };
            foreach (var popup in new[] { "start_freespins", "end_freespins", "end_freespins_nowin" })
                scene[$"slot/popups/{popup}/scene.object"] = "control root show hide\ntext freespins_text\ntext win_text";
            var game = await SlotFactoryTests.StartAsync(host, server, slot455, typeof(Slot455Builder), new EventAggregator(), scene, builder =>
            {
                builder.RegisterInstance(host.Game).As<Game>().ExternallyOwned();
                builder.RegisterInstance(errors).As<Slots.Common.Analytics.EventStreaming.IFeaturesErrorsEventStream>();
                builder.RegisterInstance(new PluginScreen(new ComponentManager(host.Game), host.Game));
                builder.RegisterInstance(new RequestConveyorWithSessionCheck(server.Url, () => new HttpClient())).As<IRequestConveyorWithSessionCheck>();
                builder.RegisterType<AppServices>().As<Slots.Common.Scene.Resources.IFaceliftFeatureChecker>()
                    .As<Slots.Common.Scene.Resources.ISkinableUnitKeeper>().As<Slots.Common.FeatureChecker.IFeaturesChecker>().SingleInstance();
                builder.RegisterBuildCallback(container => container.ChildLifetimeScopeBeginning += (_, machine) =>
                    machine.LifetimeScope.ChildLifetimeScopeBeginning += (_, module) => machineScope ??= module.LifetimeScope);
            }, session: session, customConfig: "{IconsConfig: {ScatterIcons: [10, 9], RegularIcons: [1, 2, 3, 4, 5, 6, 7, 8], WildIcons: [], BonusIcon: 11, PriorityIconIds: []}, "
                + "ReSpinFakeReelsConfig: {ReSpinsFakeReels: {0: [[1, 2, 3, 4, 5, 6], [2, 3, 4, 5, 6, 7], [3, 4, 5, 6, 7, 8], [4, 5, 6, 7, 8, 9], [5, 6, 7, 8, 9, 1]]}}, "
                + "ReSpinsIndicatorConfig: {ReSpinsPanel: 'rs_counter', TxtReSpins: 'txt_reSpins', WinRsState: 'win', ShowRsState: 'show'}, "
                + "ReSpinEndFlowConfig: {MultiplierFormat: 'x{0}', CountersRevealStateId: 'counters_reveal'}, StickyIconConfig: {ScatterIdToState: {10: 'fs', 9: 'multi'}}, "
                + "FlyConfig: {FlyHolderId: 'fly_holder', MultiplierTargetId: 'multiplier_counter', FsTargetId: 'fs_counter', FlyDuration: 100}}");
            return (game, machineScope);
        }

        [Theory]
        [InlineData(0)]
        [InlineData(1)]
        [InlineData(2)]
        [InlineData(3)]
        [InlineData(5)]
        public async Task Slot442_built_by_its_builder_through_the_factory_starts_and_spins(int randomFeature)
        {
            const int slot442 = 442;
            using var host = CheckedHost();
            await using var server = await GameServer.StartAsync(0, slot442);
            // Its field as the stand-in gives it: 6 reels of 5 rows (its regular engine's), its lines across the 6 reels; no free spins.
            var configuration = server.Configuration(slot442);
            configuration.ScattersForFreeSpins = int.MaxValue;
            // Its first three reels all of icon 1, the fourth none: each line pays its three icons, twice the bet, forty times in all.
            for (var reel = 0; reel < 4; reel++)
                configuration.Reels[reel] = configuration.Reels[reel].ConvertAll(_ => reel < 3 ? 1 : 2);
            // Its random features (their overlays' scenes and sounds test data): 1, its wild (11) down reel 5 drawn as its tall wild (12, the
            // empty icon, 13, below); 2, icon 1 doubled, whose lines pay twice; 3, three wilds scattered at random; 5, its low icons (1 to 3)
            // replaced by 7, their lines paid so (reels 4 and 5 of icon 4: each line pays four 7s, 35 times the line bet).
            configuration.WildIcon = 11;
            (configuration.FullReelWilds, configuration.DoublePayIcon) = (randomFeature == 1, randomFeature == 2 ? 1 : 0);
            (configuration.ScatteredRandomWilds, configuration.SurpriseWilds) = (randomFeature == 3, 3);
            (configuration.LowIconsReplacement, configuration.LowIcons) = (randomFeature == 5 ? 7 : 0, new List<int> { 1, 2, 3 });
            for (var reel = 4; randomFeature == 5 && reel < 6; reel++)
                configuration.Reels[reel] = configuration.Reels[reel].ConvertAll(_ => 4);
            // (with none, a scatter (10), its gem, on reel 5, which flies to its target)
            configuration.Reels[5] = configuration.Reels[5].Select((icon, stop) => stop % 5 == 0 && randomFeature is 0 or 1 ? 10 + randomFeature : icon).ToList();
            var files = Slot442Files();
            files["slot/scene.object"] += "\nnode sticky_holder_0 500x300";
            files["slot/sounds.object"] = string.Join("\n", new[] { "icon_doubled", "expand_wild", "add_wild", "icon_replacement" }.Select(sound => $"control {sound}_sound\nsound {sound}_player @{sound}_sound"));
            files["slot/sticky_wild/multiplier.object"] = "control root show win static";
            files["slot/sticky_wild/tall_wild.object"] = "control root show_0 show_1 show_2 show_3 show_4";
            files["slot/sticky_wild/add_wild.object"] = "control root play";
            files["slot/sticky_wild/low_replace.object"] = "control root show_7";
            files["slot/scene.object"] += "\nnode fly_holder 500x300\nnode fly_target_11 10x10\nnode fly_target_12 10x10\ncontrol hit_11 show\ncontrol hit_12 show";
            files["slot/sounds.object"] += "\ncontrol fly_sound\nsound fly_player @fly_sound";
            files["slot/fly_icon/icon_fly_10.object"] = "control root show default";
            var (game, machineScope) = await StartSlot442Async(host, server, files);
            var (overlays, flights, hits, ended) = (0, 0, 0, SpinsToIdleEnded(machineScope));
            var scene = machineScope.Resolve<ZALVETIA.Machines.Slot.Scene.ISlotSceneProvider>().SlotScene;
            var (holder, flyHolder) = (ReelsEngine.V2ToV3Migration.GameComponentExtensions.FindById<Evtero.Scene.V3.ContainerNode>(scene, "sticky_holder_0"),
                ReelsEngine.V2ToV3Migration.GameComponentExtensions.FindById<Evtero.Scene.V3.ContainerNode>(scene, "fly_holder"));
            ReelsEngine.V2ToV3Migration.GameComponentExtensions.FindById<ControlNode>(scene, "hit_11").StateMachine.EventPosted += _ => hits++;

            // Its generic state machine rests at idle on the start its route answered.
            var machine = machineScope.Resolve<IGameStateMachine<SpinResponse>>();
            Assert.True(machine.ActiveStateIs("Idle"));
            var start = game.ResponseWrapper.REStartGameResponse;
            var gems = -1;
            machine.GetState<Evtero.Fsm.BaseState>("Stop").Entering += () => gems = machine.GetStop().CurrentResponse.ViewReels.Sum(reel => reel.Count(icon => icon == 10));

            // A spin goes through its start and stop actions to its regular engine's reels, which stop on the answer (as its random
            // feature turned it); the machine is idle again, the server's balance less the bet and plus the win, a mega win (from 25
            // times the bet, its total bet) that its extra win tells the host.
            var extraWins = new List<ZALVETIA.Machines.ExtraWinType>();
            game.ExtraWinGained += (_, type, _) => extraWins.Add(type);
            host.OnGameThread(game.FooterComponent.Footer.SlotFooter.SpinButton.DoClick);
            host.RunUntil(() => (overlays = System.Math.Max(overlays, holder.Children.Count)) + (flights = System.Math.Max(flights, flyHolder.Children.Count)) >= 0
                && ReelsStates.ActiveStateIs(game.ReelsGame.GameLogic, ReelsStates.Idle) && ended() == 1
                && flyHolder.Children.Count == 0 && flights == gems, "the spin ends");
            var spin = machine.GetStop().CurrentResponse;
            for (var reel = 0; reel < 6; reel++)
            {
                for (var row = 0; row < 5; row++)
                {
                    Assert.Equal(spin.ViewReels[reel][row], game.ReelsGame.ReelEngine.GetStopedIconIndex(reel, row));
                }
            }
            Assert.Equal(GameServer.StartingBalance - configuration.Bets[0] + spin.WinAmount, server.Balance);
            if (randomFeature != 3)
            {
                // (the scattered wilds' lines as the server pays them, their cells drawn at random)
                Assert.Equal(randomFeature switch { 2 => 80, 5 => 700, _ => 40 } * configuration.Bets[0], spin.WinAmount);
                Assert.Equal(new[] { ZALVETIA.Machines.ExtraWinType.MegaWin }, extraWins);
            }
            // (an overlay on each cell the feature turns or doubles: reel 5's tall wild over its wild, those of icon 1, the three wilds,
            // the twenty low icons; the turned cells so on the reels)
            Assert.Equal(randomFeature switch { 1 => 1, 2 => spin.ViewReels.Sum(reel => reel.Count(icon => icon == 1)), 3 => 3, 5 => 20, _ => 0 }, overlays);
            Assert.Equal(randomFeature == 3 ? 3 : 0, spin.ViewReels.Sum(reel => reel.Count(icon => icon == 11)));
            if (randomFeature == 1)
                Assert.Equal(new[] { 12, 13, 13, 13, 13 }, spin.ViewReels[5]);
            // (each gem shown flown to its target, which its first hits: the answer's scatters as it came, the full reel wilds turning a reel's after its gem flew)
            Assert.Equal((gems, System.Math.Min(1, flights)), (flights, hits));
            if (randomFeature == 5)
                Assert.All(spin.ViewReels.Take(4).SelectMany(reel => reel), icon => Assert.Equal(7, icon));
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        [InlineData(false, true)]
        public async Task Slot442s_free_spins_play_from_a_spin_or_the_start_to_their_end_and_idle_and_pay_their_wins_once(bool recovered, bool reSpins = false)
        {
            const int slot442 = 442;
            using var host = CheckedHost();
            await using var server = await GameServer.StartAsync(0, slot442);
            // Its field as Slot442_built_...'s; a paid spin's scatters (10) down reels 3 to 5 give two free spins, which give no more
            // (none counts as scatters once it stops). Reel 0's icons (1) each win on their own, so that every spin wins.
            var configuration = server.Configuration(slot442);
            configuration.FreeSpinsWon = 2;
            configuration.Reels = configuration.Reels.Select((strip, reel) => strip.ConvertAll(icon => reel >= 3 ? 10 : reel == 0 || icon == 10 ? 1 : icon)).ToList();
            configuration.Prizes[1] = new[] { 1, 1, 1, 1, 1 };
            // Recovered: the paid spin and the first free spin played before the start (the player left the machine), one left.
            using var http = new HttpClient();
            var played = new List<long>();
            foreach (var (route, body) in recovered ? new[] { ("spin", $"{{\"betToken\": \"{configuration.Bets[0]}\", \"requestGUID\": \"1\"}}"), ("freeSpin", "{\"requestGUID\": \"2\"}") } : new (string, string)[0])
            {
                played.Add((long)Newtonsoft.Json.Linq.JObject.Parse(await (await http.PostAsync($"{server.Url}/{slot442}/{route}", new StringContent(body))).Content.ReadAsStringAsync())["WinInfo"]["WinAmount"]);
                configuration.ScattersForFreeSpins = int.MaxValue;
            }
            var files = Slot442FeatureFiles();
            var (game, machineScope) = await StartSlot442Async(host, server, files);
            var machine = machineScope.Resolve<IGameStateMachine<SpinResponse>>();
            var (visited, wins) = Slot409Watched(machine, "Stop", "FreeSpin", "BeginRespins", "EndOfRespins", "EndOfFreeSpins", "Idle");
            machine.GetState<Evtero.Fsm.BaseState>("Stop").Entering += () => configuration.ScattersForFreeSpins = int.MaxValue;
            // Its re-spins' row: the last free spin's reel 0 (five of icon 1) gives three re-spins, which end the free spins as they end.
            var freeSpins = 0;
            if (reSpins)
            {
                (configuration.ReSpinsIcon, configuration.FreeSpinsReSpins) = (1, true);
                machine.GetState<Evtero.Fsm.BaseState>("FreeSpin").Entering += () => configuration.ReSpinsForIcons = ++freeSpins == 2 ? 5 : int.MaxValue;
            }

            // The paid spin's scatters begin the free spins (or the start recovers them), which the machine asks for itself to their end
            // (its end worker telling their whole win) and idle; the balance the server's less the bet and plus the spin's and free spins'
            // wins (the last free spin's tells them all), as the session holds it (the free spins' win paid once: it was paid twice; a
            // recovered one's was over by the win of the free spin played before the start, which its balance held).
            if (!recovered)
                host.OnGameThread(game.FooterComponent.Footer.SlotFooter.SpinButton.DoClick);
            host.RunUntil(() => visited.Contains("Idle") && ReelsStates.ActiveStateIs(game.ReelsGame.GameLogic, ReelsStates.Idle), "the free spins end in idle");
            Assert.Equal(new[] { "Stop", "FreeSpin", "Stop", "FreeSpin", "Stop" }.Concat(reSpins ? new[] { "BeginRespins", "Stop", "Stop", "Stop", "EndOfRespins" } : new string[0])
                .Concat(new[] { "EndOfFreeSpins", "Idle" }).Skip(recovered ? 3 : 0), visited);
            Assert.Equal(GameServer.StartingBalance - configuration.Bets[0] + (recovered ? played[0] : wins[0]) + (long)machine.GetStop().CurrentResponse.FreeSpinsAmount, server.Balance);
            Assert.Equal(server.Balance, machineScope.Resolve<GameSession>().CurrentCoins);
        }

        [Fact]
        public async Task Slot442s_free_spin_answer_without_an_accumulated_win_maps_to_a_spin_that_wins_nothing()
        {
            const int slot442 = 442;
            using var host = CheckedHost();
            await using var server = await GameServer.StartAsync(0, slot442);
            // As Slot442s_free_spins_...'s: a paid spin's scatters down reels 3 to 5 give free spins.
            var configuration = server.Configuration(slot442);
            configuration.FreeSpinsWon = 2;
            configuration.Reels = configuration.Reels.Select((strip, reel) => strip.ConvertAll(icon => reel >= 3 ? 10 : icon == 10 ? 1 : icon)).ToList();
            var (_, machineScope) = await StartSlot442Async(host, server, Slot442Files());
            using var http = new HttpClient();
            await http.PostAsync($"{server.Url}/{slot442}/spin", new StringContent($"{{\"betToken\": \"{configuration.Bets[0]}\", \"requestGUID\": \"1\"}}"));
            var answer = Newtonsoft.Json.Linq.JObject.Parse(await (await http.PostAsync($"{server.Url}/{slot442}/freeSpin", new StringContent("{\"requestGUID\": \"2\"}"))).Content.ReadAsStringAsync());

            // A free spin's answer without its AccumulatedWin (its free spins' win so far, which the route reads guarded once) maps as
            // the program reads it to a spin that wins nothing (its mapping threw).
            Assert.True(answer.Remove("AccumulatedWin"));
            var spin = machineScope.Resolve<ZALVETIA.Machines.Slot.Slot.Slot442.Providers.FreeSpins.Slot442MaasFreeSpinRouteProvider>()
                .ConvertObject(JsonConvert.DeserializeObject<ZALVETIA.Machines.Slot.Slot.Slot442.Api.Dto.FreeSpins.Slot442MaasFreeSpinResponse>(answer.ToString()));
            Assert.Equal(0, spin.WinAmount);
            Assert.Equal(0, spin.FreeSpinAccumulatedWin);
        }

        [Theory]
        [InlineData(false)]
        // Its credit icons (14) down reel 1, each two and a half bets (the stand-in's ReSpinsCreditValues): the paid spin sticks them on
        // their cells, each showing its value at the bet, until the re-spins end.
        [InlineData(true)]
        public async Task Slot442s_re_spins_play_from_a_paid_spin_to_their_end_and_idle_and_pay_their_win_once(bool credits)
        {
            const int slot442 = 442;
            using var host = CheckedHost();
            await using var server = await GameServer.StartAsync(0, slot442);
            // Its field as Slot442_built_...'s, no free spins; the paid spin's reel 0 (five of icon 1, each winning on its own) gives
            // three re-spins, which give no more; its prizes one a reel, six (with five, a line of six 1s, now and then, overran them: 500).
            var configuration = server.Configuration(slot442);
            configuration.ScattersForFreeSpins = int.MaxValue;
            configuration.Reels[0] = configuration.Reels[0].ConvertAll(_ => 1);
            configuration.Prizes[1] = new[] { 1, 1, 1, 1, 1, 1 };
            (configuration.ReSpinsIcon, configuration.ReSpinsForIcons) = (1, 5);
            var files = Slot442FeatureFiles();
            if (credits)
            {
                (configuration.ReSpinsStickyIcons, configuration.ReSpinsNewStickyIcons, configuration.ReSpinsCreditValues) = (new() { [14] = 0 }, true, new() { [14] = 250 });
                configuration.Reels[1] = configuration.Reels[1].ConvertAll(_ => 14);
                // (its sticky credit's scene: its states and value's text, theirs; none drawn otherwise)
                files["slot/sticky_credit/scene.object"] = "control root static landing\ntext coin_txt";
            }
            var (game, machineScope) = await StartSlot442Async(host, server, files);
            var machine = machineScope.Resolve<IGameStateMachine<SpinResponse>>();
            var (visited, wins) = Slot409Watched(machine, "Stop", "BeginRespins", "EndOfRespins", "Idle");
            machine.GetState<Evtero.Fsm.BaseState>("Stop").Entering += () => configuration.ReSpinsForIcons = int.MaxValue;
            var sticky = machineScope.Resolve<ZALVETIA.Machines.Shared.Slot.Components.StickyIcons.IStickyIconController>();
            var stuck = new List<(Evtero.Point Cell, string Value)>();
            machine.GetState<Evtero.Fsm.BaseState>("EndOfRespins").Entering += () => stuck.AddRange(sticky.ExistingPositions.Select(cell => (cell,
                sticky.GetIcon<ZALVETIA.Machines.Slot.Slot.Slot442.Features.Respins.Sticky.Slot442StickyIconUiControl>(cell).Node.BfSearch<BitmapTextNode>("coin_txt").TextRenderer.Text)));

            // The paid spin begins them, the machine asks for each to their end and idle; the balance the server's less the bet and
            // plus the spin's and re-spins' wins (the last re-spin's tells them all), as the session holds it; the footer shows the
            // re-spins' win, as their end popup does.
            static IEnumerable<Evtero.Scene.V2.SceneObject> All(Evtero.Scene.V2.SceneObject node) => node.Children.SelectMany(All).Prepend(node);
            var endPopup = new HashSet<string>();
            bool Seen()
            {
                endPopup.UnionWith(host.Game.Children.OfType<Evtero.Scene.V2.SceneObject>().SelectMany(All).OfType<Evtero.Scene.V2ToV3Migration.SceneObject2Node>()
                    .Select(popup => popup.Node.BfSearch<TextBlockRendererNode>("win_text")?.TextRenderer.Text).Where(text => text != null));
                return true;
            }
            host.OnGameThread(game.FooterComponent.Footer.SlotFooter.SpinButton.DoClick);
            host.RunUntil(() => Seen() && visited.Contains("Idle") && ReelsStates.ActiveStateIs(game.ReelsGame.GameLogic, ReelsStates.Idle), "the re-spins end in idle");
            Assert.Equal(new[] { "Stop", "BeginRespins", "Stop", "Stop", "Stop", "EndOfRespins", "Idle" }, visited);
            var reSpinsWin = machine.GetStop().CurrentResponse.WinAmount;
            Assert.Equal(new[] { reSpinsWin.ToString("N0", System.Globalization.CultureInfo.InvariantCulture) }, endPopup);
            Assert.Equal(GameServer.StartingBalance - configuration.Bets[0] + wins[0] + reSpinsWin, server.Balance);
            Assert.Equal(server.Balance, machineScope.Resolve<GameSession>().CurrentCoins);
            Assert.Equal(reSpinsWin, machineScope.Resolve<ZALVETIA.Machines.Shared.Slot.Footer.WinAmount.FooterWinAmountController>().CurrentWinAmount);
            Assert.Equal(Enumerable.Range(0, credits ? 5 : 0).Select(row => (new Evtero.Point(1, row), Slots.Common.Utils.TypeExtensions.ToShortenedString((long)(2.5 * game.GameFeatureManager.FeatureValue), 3))),
                stuck.OrderBy(icon => icon.Cell.Y));
        }

        [Fact]
        public async Task Slot442s_credit_icons_show_their_price_at_the_bet_and_again_as_it_changes()
        {
            using var host = CheckedHost();
            await using var server = await GameServer.StartAsync(0, 442);
            // Its credit icon (14) with its price's text, priced by its fake reels' pay table (its settings': 250, in hundredths).
            var files = Slot442Files();
            files["slot/icons.object"] = string.Join("\n", Enumerable.Range(1, 15).Select(icon => $"node icon_{icon}\ncontrol icon_{icon}_anim win")) + "\ntext price_text @icon_14";
            var (game, _) = await StartSlot442Async(host, server, files);
            var price = ((AbstractNode)game.ReelsGame.ReelEngine.IconModel.Icon(14, false)).FindById<AbstractTextRendererNode>("price_text").TextRenderer;

            // The icon shows what it pays at the bet as the machine starts, its price times the bet (it showed 0), again as the player
            // raises the bet.
            var bet = game.GameFeatureManager.FeatureValue;
            Assert.Equal((2.5 * bet).ToString(), price.Text);
            host.OnGameThread(game.FooterComponent.Footer.SlotFooter.IncreaseButton.DoClick);
            host.RunUntil(() => game.GameFeatureManager.FeatureValue != bet && price.Text == (2.5 * game.GameFeatureManager.FeatureValue).ToString(), "the credit icon shows its price at the bet raised");
        }

        [Fact]
        public async Task Slot442s_fast_spin_without_the_double_paying_symbols_feature_lays_no_doubling_overlay()
        {
            const int slot442 = 442;
            using var host = CheckedHost();
            await using var server = await GameServer.StartAsync(0, slot442);
            // Its field as the stand-in gives it, no scatters (no free spins, no gems), its last reel all of icon 0 (its settings' empty
            // icon); the answer names no random feature, so no double paying symbol (its model's id left 0).
            var configuration = server.Configuration(slot442);
            configuration.ScattersForFreeSpins = int.MaxValue;
            configuration.Reels = configuration.Reels.Select((strip, reel) => strip.ConvertAll(icon => reel == 5 ? 0 : icon == 10 ? 1 : icon)).ToList();
            // (the double paying symbols' holder, overlay and sound, as Slot442_built_...'s)
            var files = Slot442Files();
            files["slot/scene.object"] += "\nnode sticky_holder_0 500x300";
            files["slot/sounds.object"] = "control icon_doubled_sound\nsound icon_doubled_player @icon_doubled_sound";
            files["slot/sticky_wild/multiplier.object"] = "control root show win static";
            var (game, machineScope) = await StartSlot442Async(host, server, files,
                builder => builder.RegisterInstance(new FastSpinFeature()).As<Slots.Common.FeatureChecker.IFeaturesChecker>());
            var machine = machineScope.Resolve<IGameStateMachine<SpinResponse>>();
            var start = game.ResponseWrapper.REStartGameResponse;
            var holder = ReelsEngine.V2ToV3Migration.GameComponentExtensions.FindById<ContainerNode>(
                machineScope.Resolve<ZALVETIA.Machines.Slot.Scene.ISlotSceneProvider>().SlotScene, "sticky_holder_0");
            var overlays = 0;
            holder.ComponentAdded += _ => overlays++;

            // A fast spin (the player's choice, the feature on) stops as its stop worker plays it: no doubling overlay is laid on the
            // cells of icon 0 (one was on each: its feature played on every fast spin).
            machineScope.Resolve<ZALVETIA.Machines.Shared.Slot.FastSpin.Provider.FastSpinDataProvider>().SetFastSpinEnabled(true);
            host.OnGameThread(game.FooterComponent.Footer.SlotFooter.SpinButton.DoClick);
            host.RunUntil(() => ReelsStates.ActiveStateIs(game.ReelsGame.GameLogic, ReelsStates.Idle) && machine.ActiveStateIs("Idle")
                && machine.GetStop().CurrentResponse != start.SpinResponse, "the spin ends");
            Assert.Equal(new[] { 0, 0, 0, 0, 0 }, machine.GetStop().CurrentResponse.ViewReels[5]);
            Assert.Equal(0, overlays);
        }

        /// <summary>442's machine built by its builder through the factory on its files and config: the game and its module's scope.</summary>
        private static async Task<(GraphicsSlotGame<BaseReelsGame> Game, ILifetimeScope Scope)> StartSlot442Async(MiniGameHost host, GameServer server,
            Dictionary<string, string> files, System.Action<ContainerBuilder> register = null)
        {
            ILifetimeScope machineScope = null;
            var game = await SlotFactoryTests.StartAsync(host, server, 442, typeof(Slot442Builder), new EventAggregator(), register: builder =>
            {
                // As the program registers them: its game and the plugin screen that shows the machine (the popups' stage).
                builder.RegisterInstance(host.Game).As<Game>().ExternallyOwned();
                builder.RegisterInstance(new PluginScreen(new ComponentManager(host.Game), host.Game));
                builder.RegisterInstance(new RequestConveyorWithSessionCheck(server.Url, () => new HttpClient())).As<IRequestConveyorWithSessionCheck>();
                builder.RegisterType<AppServices>().As<Slots.Common.Scene.Resources.IFaceliftFeatureChecker>()
                    .As<Slots.Common.Scene.Resources.ISkinableUnitKeeper>().As<Slots.Common.FeatureChecker.IFeaturesChecker>().SingleInstance();
                builder.RegisterBuildCallback(container => container.ChildLifetimeScopeBeginning += (_, machine) =>
                    machine.LifetimeScope.ChildLifetimeScopeBeginning += (_, module) => machineScope ??= module.LifetimeScope);
                register?.Invoke(builder);
            }, files: files, customConfig: Slot442Config, gameConfig: Slot442GameConfig);
            return (game, machineScope);
        }

        /// <summary>442's files for its features: its free spins' popups, its random features' holder and its background (their names
        /// theirs; its states invented), its frame lines one a cell (the scatters' frames are those of their cells).</summary>
        private static Dictionary<string, string> Slot442FeatureFiles()
        {
            var files = Slot442Files();
            files["slot/scene.object"] += "\nnode sticky_holder_0 500x300\ncontrol slot_ctrl bg fs rs";
            files["slot/frame_lines_0.polyline"] = Slot442Lines(30, 6);
            foreach (var popup in new[] { "start_freespins", "end_freespins", "end_freespins_nowin" })
                files[$"slot/popups/{popup}/scene.object"] = "control root show hide\ntext freespins_text\ntext win_text";
            // (its re-spins' bowls, their sound and its popups)
            files["slot/scene.object"] += "\ncontrol bowl_11 static hide\ncontrol bowl_12 static hide";
            files["slot/sounds.object"] = "control bowl_trigger_sound\nsound bowl_trigger_player @bowl_trigger_sound";
            files["slot/popups/re_spins/start_0.object"] = "control root show hide\ntext respin_text\nbutton start_button";
            files["slot/popups/end_respins/scene.object"] = "control root show hide\nmtext win_text\nmtext respin_text";
            return files;
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        [InlineData(false, true)]
        [InlineData(false, false, true)]
        [InlineData(false, false, false, true)]
        public async Task Slot417_built_by_its_builder_through_the_factory_starts_and_spins(bool extraReSpins, bool cash = false, bool fast = false,
            bool anticipated = false)
        {
            const int slot417 = 417;
            using var host = CheckedHost();
            await using var server = await GameServer.StartAsync(0, slot417);
            var configuration = server.Configuration(slot417);
            configuration.ScattersForFreeSpins = int.MaxValue;
            // Its reels all scatters: some land in the award zone, the others out of it.
            configuration.Reels = configuration.Reels.Select((strip, reel) => strip.ConvertAll(_ => fast && reel >= 3 ? 11 : configuration.ScatterIcon)).ToList();
            // (Anticipated: one coin, 11, on each of reels 0 and 1 and none on the others: the two coins its config's anticipation asks
            // before reel 2, which anticipates them.)
            if (anticipated)
                configuration.Reels = configuration.Reels.Select((_, reel) => new List<int> { reel < 2 ? 11 : 1, 2, 3 }).ToList();
            // (Cash: its cash icon, 15, two and a half bets, invented, the start tells.)
            configuration.AwardZoneCashIcons = cash ? new Dictionary<int, int> { [15] = 250 } : new Dictionary<int, int>();
            ILifetimeScope machineScope = null;
            var game = await SlotFactoryTests.StartAsync(host, server, slot417, typeof(Slot417Builder), new EventAggregator(), register: builder =>
            {
                builder.RegisterInstance(new RequestConveyorWithSessionCheck(server.Url, () => new HttpClient())).As<IRequestConveyorWithSessionCheck>();
                builder.RegisterType<AppServices>().As<Slots.Common.Scene.Resources.IFaceliftFeatureChecker>()
                    .As<Slots.Common.Scene.Resources.ISkinableUnitKeeper>().As<Slots.Common.FeatureChecker.IFeaturesChecker>().SingleInstance();
                // As the program registers them: its game and the plugin screen that shows the machine (the popups' stage).
                builder.RegisterInstance(host.Game).As<Evtero.Game>();
                builder.RegisterInstance(new ZALVETIA.Common.UserInterface.Plugin.PluginScreen(
                    new Slots.Common.Scene.Components.ComponentManager(host.Game), host.Game));
                builder.RegisterBuildCallback(container => container.ChildLifetimeScopeBeginning += (_, machine) =>
                    machine.LifetimeScope.ChildLifetimeScopeBeginning += (_, module) => machineScope ??= module.LifetimeScope);
                if (fast)
                    builder.RegisterInstance(new FastSpinFeature()).As<Slots.Common.FeatureChecker.IFeaturesChecker>();
            }, files: new Dictionary<string, string>(Slot417Files())
            {
                // Its re-spins' background and popups (the single structure's), its footer's splash, its award zone's sounds of collected extra re-spins.
                ["slot/scene.object"] = Slot417Files()["slot/scene.object"] + "\ncontrol background bg fs\ncontrol footer_splash win\nnode anticipators_0",
                ["slot/sounds.object"] = Slot417Files()["slot/sounds.object"] + "\ncontrol az_upgrade_rs\nsound az_upgrade_rs_player @az_upgrade_rs"
                    + "\ncontrol extra_rs_win\nsound extra_rs_win_player @extra_rs_win\ncontrol anticipationStart\nsound anticipationStart_player @anticipationStart",
                ["slot/popups/start_respins/scene.object"] = "control root show hide\ntext respin_text\nbutton start_button",
                ["slot/popups/end_respins/scene.object"] = "control root show hide\ntext win_text\ntext respin_text",
                // Its anticipation: the anticipators' holder, the anticipator's overlay and its sound (their names 417's, states invented).
                ["slot/anticipators/scene.object"] = "control anticipator_bg_0 show default",
            }, customConfig: Slot417Config, gameConfig: Slot442GameConfig);

            // Its generic state machine rests at idle on the start its route answered.
            var machine = machineScope.Resolve<IGameStateMachine<SpinResponse>>();
            Assert.True(machine.ActiveStateIs("Idle"));
            var start = game.ResponseWrapper.REStartGameResponse;

            // A spin's answer is split over its engines, one a cell of the view: each cell's engine stops on its icon; the
            // machine is idle again, the server's balance less the bet and plus the win.
            var engines = machineScope.Resolve<IMultiReelEngine>().ReelEngines;
            // Fast: the player's fast spins on (the feature on), reels 3 and 4 coins (11); the answer names no scatter (none gives free
            // spins) nor coin: its view dims them all (110, 111).
            if (fast)
                machineScope.Resolve<ZALVETIA.Machines.Shared.Slot.FastSpin.Provider.FastSpinDataProvider>().SetFastSpinEnabled(true);
            // Anticipated: as reel 2 stops its anticipator's overlay is laid in the anticipators' holder over its engine and shown.
            var (holder, overlays) = WatchAnticipators(machineScope, "anticipators_0", "anticipator_bg_0");
            host.OnGameThread(game.FooterComponent.Footer.SlotFooter.SpinButton.DoClick);
            host.RunUntil(() => ReelsStates.ActiveStateIs(game.ReelsGame.GameLogic, ReelsStates.Idle) && machine.ActiveStateIs("Idle")
                && machine.GetStop().CurrentResponse != start.SpinResponse && engines.All(engine => engine.GetStopedIconIndex(0, 0) >= 0), "the spin ends");
            var spin = machine.GetStop().CurrentResponse;
            if (anticipated)
            {
                Assert.Equal(new[] { (engines[2].ReelConfig.SlotPosition, "show,default") }, overlays.Select(overlay => (overlay.Position, string.Join(",", overlay.Events))));
                // The overlay is taken out of the holder as the reel has stopped.
                Assert.Empty(holder.Children);
                return;
            }
            Assert.Empty(overlays);
            if (fast)
            {
                Assert.Equal(Enumerable.Range(0, 15).Select(cell => cell % 5 >= 3 ? 111 : 110), engines.Take(15).Select(engine => engine.GetStopedIconIndex(0, 0)));
                // Its API asks the spin as a fast one (its tracking data), from the choice the shared data keeps.
                Assert.Equal(1, server.FastSpins);
                return;
            }
            // The answer's award zone (the stand-in's: a square of 2 drawn on the field): its after-stop worker leaves the scatters
            // in it lit and dims those out of it (their dimmed ids, 100 on).
            var zone = machineScope.Resolve<ZALVETIA.Machines.Shared.Slot.AwardZone.Providers.AwardZoneDataProvider>().GetSpinAwardZone();
            for (var reel = 0; reel < 5; reel++)
            {
                for (var row = 0; row < 3; row++)
                {
                    var awarded = row >= zone.Location.X && row < zone.Location.X + zone.Size && reel >= zone.Location.Y && reel < zone.Location.Y + zone.Size;
                    Assert.Equal(spin.ViewReels[reel][row] + (awarded ? 0 : 100), engines[row * 5 + reel].GetStopedIconIndex(0, 0));
                }
            }
            Assert.Equal(GameServer.StartingBalance - configuration.Bets[0] + spin.WinAmount, server.Balance);

            // A spin that gives re-spins (its answer's RespinsWon) plays them through their begin (its start popup, its background),
            // starts and stops (each re-spin's award zone moved to its checkpoint), each going on from its stop, and their end (its
            // end popup) back to idle; the session's coins the server's balance, the re-spins' win (their ReSpinAccumulatedWin) paid
            // as they end (each re-spin wins three of a kind on every line).
            // Extra re-spins: the first re-spin lands extra re-spin icons (14) on every cell; the four in its award zone win a re-spin
            // each (the stand-in's ExtraReSpinIcon), collected as the zone moves and then dimmed (114), and its answer dims the others,
            // which win none: seven re-spins.
            configuration.ReSpinsForIcons = 0;
            configuration.ExtraReSpinIcon = extraReSpins ? 14 : 0;
            var strips = new[] { 1, 1, 1, 2, 2 }.Select(icon => new List<int> { icon }).ToList();
            // Cash: every re-spin shows cash icons on every cell; the four in its award zone are collected at its checkpoint (the
            // stand-in's AwardZoneCashIcons), counted into the footer's win and dimmed (115), the others left.
            configuration.ReSpinsReels.AddRange(extraReSpins || cash ? strips.Select(_ => new List<int> { extraReSpins ? 14 : 15 }) : strips);
            var visited = new List<string>();
            foreach (var state in new[] { "Stop", "BeginRespins", "Respins", "EndOfRespins", "Idle" })
            {
                machine.GetState<Evtero.Fsm.BaseState>(state).Entering += () => visited.Add(state);
            }
            var shown = new List<int>();
            var footerWin = "";
            machine.GetState<Evtero.Fsm.BaseState>("Respins").Entered += () =>
            {
                if (visited.Count(state => state == "Respins") == 2)
                    (shown, footerWin, zone, configuration.ReSpinsReels) = (engines.Take(15).Select(engine => engine.GetStopedIconIndex(0, 0)).ToList(),
                        game.FooterComponent.Footer.SlotFooter.WinText.TextRenderer.Text,
                        machineScope.Resolve<ZALVETIA.Machines.Shared.Slot.AwardZone.Providers.AwardZoneDataProvider>().GetSpinAwardZone(), cash ? configuration.ReSpinsReels : strips);
            };
            host.OnGameThread(game.FooterComponent.Footer.SlotFooter.SpinButton.DoClick);
            host.RunUntil(() => visited.Contains("Idle") && ReelsStates.ActiveStateIs(game.ReelsGame.GameLogic, ReelsStates.Idle), "the re-spins end in idle");
            Assert.Equal(new[] { "Stop", "BeginRespins" }.Concat(Enumerable.Repeat(new[] { "Respins", "Stop" }, extraReSpins ? 7 : 3).SelectMany(pair => pair))
                .Concat(new[] { "EndOfRespins", "Idle" }), visited);
            if (extraReSpins)
                Assert.All(shown, icon => Assert.Equal(114, icon));
            if (cash)
            {
                var cells = Enumerable.Range(0, 15).Where(cell => cell / 5 >= zone.Location.X && cell / 5 < zone.Location.X + zone.Size
                    && cell % 5 >= zone.Location.Y && cell % 5 < zone.Location.Y + zone.Size).ToList();
                Assert.Equal(Enumerable.Range(0, 15).Select(cell => cells.Contains(cell) ? 115 : 15), shown);
                Assert.Equal((4 * 250 * configuration.Bets[0] / 100).ToString("N0", System.Globalization.CultureInfo.InvariantCulture), footerWin);
            }
            Assert.Equal(server.Balance, machineScope.Resolve<GameSession>().CurrentCoins);
        }

        /// <summary>
        /// 417's free spins: a paid spin's scatters give two, played on their start popup to their end popup and idle, each win
        /// paid once (the session's coins the server's balance).
        /// </summary>
        [Fact]
        public async Task Slot417s_free_spins_play_from_a_spin_to_their_end_and_idle_and_pay_their_wins_once()
        {
            const int slot417 = 417;
            using var host = CheckedHost();
            await using var server = await GameServer.StartAsync(0, slot417);
            // The paid spin's scatters (10) down reels 3 and 4 give two free spins, which give no more (none counts as scatters once
            // it stops). Reel 0's icons (1) each win on their own, so that every spin wins.
            var configuration = server.Configuration(slot417);
            (configuration.ScattersForFreeSpins, configuration.FreeSpinsWon) = (3, 2);
            configuration.Reels = configuration.Reels.Select((strip, reel) => strip.ConvertAll(icon => reel >= 3 ? 10 : reel == 0 || icon == 10 ? 1 : icon)).ToList();
            configuration.Prizes[1] = new[] { 1, 1, 1, 1, 1 };
            ILifetimeScope machineScope = null;
            // (the machine's win lines are its first engine's: the stand-in's 20 lines over the 5 reels; its free spins' background
            // and the splash its footer plays as a win is counted)
            var files = new Dictionary<string, string>(Slot417Files()) { ["slot/frame_lines_0.polyline"] = Slot442Lines(20, 5) };
            files["slot/scene.object"] += "\ncontrol background bg fs\ncontrol footer_splash win";
            foreach (var popup in new[] { "start_freespins", "end_freespins", "end_freespins_nowin" })
                files[$"slot/popups/{popup}/scene.object"] = "control root show hide\ntext freespins_text\ntext win_text";
            var game = await SlotFactoryTests.StartAsync(host, server, slot417, typeof(Slot417Builder), new EventAggregator(), register: builder =>
            {
                builder.RegisterInstance(new RequestConveyorWithSessionCheck(server.Url, () => new HttpClient())).As<IRequestConveyorWithSessionCheck>();
                builder.RegisterType<AppServices>().As<Slots.Common.Scene.Resources.IFaceliftFeatureChecker>()
                    .As<Slots.Common.Scene.Resources.ISkinableUnitKeeper>().As<Slots.Common.FeatureChecker.IFeaturesChecker>().SingleInstance();
                builder.RegisterInstance(host.Game).As<Evtero.Game>();
                builder.RegisterInstance(new ZALVETIA.Common.UserInterface.Plugin.PluginScreen(
                    new Slots.Common.Scene.Components.ComponentManager(host.Game), host.Game));
                builder.RegisterBuildCallback(container => container.ChildLifetimeScopeBeginning += (_, machine) =>
                    machine.LifetimeScope.ChildLifetimeScopeBeginning += (_, module) => machineScope ??= module.LifetimeScope);
            }, files: files, customConfig: Slot417Config, gameConfig: Slot442GameConfig);
            var machine = machineScope.Resolve<IGameStateMachine<SpinResponse>>();
            var (visited, wins) = Slot409Watched(machine, "Stop", "Scatter", "FreeSpin", "EndOfFreeSpins", "Idle");
            machine.GetState<Evtero.Fsm.BaseState>("Stop").Entering += () => configuration.ScattersForFreeSpins = int.MaxValue;

            host.OnGameThread(game.FooterComponent.Footer.SlotFooter.SpinButton.DoClick);
            host.RunUntil(() => visited.Contains("Idle") && ReelsStates.ActiveStateIs(game.ReelsGame.GameLogic, ReelsStates.Idle), "the free spins end in idle");
            Assert.Equal(new[] { "Stop", "Scatter", "FreeSpin", "Stop", "FreeSpin", "Stop", "EndOfFreeSpins", "Idle" }, visited);
            // (a free spin's win is the free spins' so far, as its route reads the answer's AccumulatedWin)
            Assert.Equal(GameServer.StartingBalance - configuration.Bets[0] + wins[0] + wins.Last(), server.Balance);
            Assert.Equal(server.Balance, machineScope.Resolve<GameSession>().CurrentCoins);
        }

        [Fact]
        public async Task Slot377_built_by_its_builder_through_the_factory_starts_and_spins()
        {
            // 377's module is 417's (417 is built on 377's parts): its files and config serve.
            const int slot377 = 377;
            using var host = CheckedHost();
            await using var server = await GameServer.StartAsync(0, slot377);
            var configuration = server.Configuration(slot377);
            configuration.ScattersForFreeSpins = int.MaxValue;
            ILifetimeScope machineScope = null;
            var game = await SlotFactoryTests.StartAsync(host, server, slot377, typeof(Slot377Builder), new EventAggregator(), register: builder =>
            {
                builder.RegisterInstance(new RequestConveyorWithSessionCheck(server.Url, () => new HttpClient())).As<IRequestConveyorWithSessionCheck>();
                builder.RegisterType<AppServices>().As<Slots.Common.Scene.Resources.IFaceliftFeatureChecker>()
                    .As<Slots.Common.Scene.Resources.ISkinableUnitKeeper>().As<Slots.Common.FeatureChecker.IFeaturesChecker>().SingleInstance();
                builder.RegisterBuildCallback(container => container.ChildLifetimeScopeBeginning += (_, machine) =>
                    machine.LifetimeScope.ChildLifetimeScopeBeginning += (_, module) => machineScope ??= module.LifetimeScope);
            }, files: Slot417Files(), customConfig: Slot417Config, gameConfig: Slot442GameConfig);

            var machine = machineScope.Resolve<IGameStateMachine<SpinResponse>>();
            Assert.True(machine.ActiveStateIs("Idle"));
            var start = game.ResponseWrapper.REStartGameResponse;

            // Each cell's engine stops on its icon of the answer; the machine is idle again, the balance less the bet plus the win.
            var engines = machineScope.Resolve<IMultiReelEngine>().ReelEngines;
            host.OnGameThread(game.FooterComponent.Footer.SlotFooter.SpinButton.DoClick);
            host.RunUntil(() => ReelsStates.ActiveStateIs(game.ReelsGame.GameLogic, ReelsStates.Idle) && machine.ActiveStateIs("Idle")
                && machine.GetStop().CurrentResponse != start.SpinResponse && engines.All(engine => engine.GetStopedIconIndex(0, 0) >= 0), "the spin ends");
            var spin = machine.GetStop().CurrentResponse;
            for (var reel = 0; reel < 5; reel++)
            {
                for (var row = 0; row < 3; row++)
                {
                    // Its after-stop worker dims the scatters (10) and coins (11) that land out of the award zone (the
                    // stand-in's answers give none): their dimmed ids, 100 on.
                    var icon = spin.ViewReels[reel][row];
                    Assert.Equal(icon == 10 || icon == 11 ? icon + 100 : icon, engines[row * 5 + reel].GetStopedIconIndex(0, 0));
                }
            }
            Assert.Equal(GameServer.StartingBalance - configuration.Bets[0] + spin.WinAmount, server.Balance);
        }

        [Fact]
        public async Task Slot411_built_by_its_builder_through_the_factory_starts_and_spins()
        {
            // 411's module is 377's, which is 417's: 417's files and config serve.
            const int slot411 = 411;
            using var host = CheckedHost();
            await using var server = await GameServer.StartAsync(0, slot411);
            var configuration = server.Configuration(slot411);
            configuration.ScattersForFreeSpins = int.MaxValue;
            ILifetimeScope machineScope = null;
            // The action providers the machine builds (its workers take theirs as it starts).
            var providers = new List<ISlotActionProvider>();
            var game = await SlotFactoryTests.StartAsync(host, server, slot411, typeof(Slot411Builder), new EventAggregator(), register: builder =>
            {
                builder.RegisterInstance(new RequestConveyorWithSessionCheck(server.Url, () => new HttpClient())).As<IRequestConveyorWithSessionCheck>();
                builder.RegisterType<AppServices>().As<Slots.Common.Scene.Resources.IFaceliftFeatureChecker>()
                    .As<Slots.Common.Scene.Resources.ISkinableUnitKeeper>().As<Slots.Common.FeatureChecker.IFeaturesChecker>().SingleInstance();
                builder.RegisterBuildCallback(container => container.ChildLifetimeScopeBeginning += (_, machine) =>
                    machine.LifetimeScope.ChildLifetimeScopeBeginning += (_, module) =>
                    {
                        machineScope ??= module.LifetimeScope;
                        module.LifetimeScope.ResolveOperationBeginning += (_, resolve) => resolve.ResolveOperation.ResolveRequestBeginning += (_, request) =>
                            request.RequestContext.RequestCompleting += (_, done) =>
                            {
                                if (done.RequestContext.Instance is ISlotActionProvider provider)
                                {
                                    providers.Add(provider);
                                }
                            };
                    });
            }, files: Slot417Files(), customConfig: Slot417Config, gameConfig: Slot442GameConfig);

            var machine = machineScope.Resolve<IGameStateMachine<SpinResponse>>();
            Assert.True(machine.ActiveStateIs("Idle"));
            var start = game.ResponseWrapper.REStartGameResponse;

            // Each cell's engine stops on its icon of the answer; the machine is idle again, the balance less the bet plus the win.
            var engines = machineScope.Resolve<IMultiReelEngine>().ReelEngines;
            host.OnGameThread(game.FooterComponent.Footer.SlotFooter.SpinButton.DoClick);
            host.RunUntil(() => ReelsStates.ActiveStateIs(game.ReelsGame.GameLogic, ReelsStates.Idle) && machine.ActiveStateIs("Idle")
                && machine.GetStop().CurrentResponse != start.SpinResponse && engines.All(engine => engine.GetStopedIconIndex(0, 0) >= 0), "the spin ends");
            var spin = machine.GetStop().CurrentResponse;
            for (var reel = 0; reel < 5; reel++)
            {
                for (var row = 0; row < 3; row++)
                {
                    // Its after-stop worker dims the scatters (10) and coins (11) that land out of the award zone (the
                    // stand-in's answers give none): their dimmed ids, 100 on.
                    var icon = spin.ViewReels[reel][row];
                    Assert.Equal(icon == 10 || icon == 11 ? icon + 100 : icon, engines[row * 5 + reel].GetStopedIconIndex(0, 0));
                }
            }
            Assert.Equal(GameServer.StartingBalance - configuration.Bets[0] + spin.WinAmount, server.Balance);

            // Its start and stop workers play its own start and stop, which its module gives under 377's names, not 417's.
            Assert.Contains(providers, provider => provider.GetType() == typeof(Slot411StartRegularSpinActionProvider));
            Assert.Contains(providers, provider => provider.GetType() == typeof(Slot411RegularStopActionProvider));
            Assert.DoesNotContain(providers, provider => provider.GetType() == typeof(Slot417StartRegularSpinActionProvider)
                || provider.GetType() == typeof(Slot417StopRegularSpinActionProvider));
        }

        [Fact]
        public async Task Slot424_built_by_its_builder_through_the_factory_starts_and_spins()
        {
            const int slot424 = 424;
            using var host = CheckedHost();
            await using var server = await GameServer.StartAsync(0, slot424);
            var configuration = server.Configuration(slot424);
            var errors = new FeatureErrors();
            // Its start tells its mini's, minor's and major's multipliers (by their ids); its scene gives its panel's texts (the names its module's).
            (configuration.WheelJackpots[0], configuration.WheelJackpots[1], configuration.WheelJackpots[2]) = (10, 20, 50);
            var files = Slot424Files();
            files["slot/scene.object"] += "\nnode jackpot_BG" + string.Concat(new[] { "mini", "minor", "major" }.Select(jackpot => $"\ntext jackpot_{jackpot} @jackpot_BG"));
            // Its cash icon (15) is worth 3 (the start's scatters' paytable tells it); its icons' price text (the shared cash icons' name).
            configuration.ReSpinsStickyIcons[15] = 3;
            // Its mystery icons (12): reels 0 and 2 all of them.
            (configuration.Reels[0], configuration.Reels[2]) = (new List<int> { 12 }, new List<int> { 12 });
            // Its scatters (10): two on reel 1, three none, four and five regular icons: the two its anticipation asks before reels 2 to 4.
            configuration.Reels[1] = new List<int> { 10, 10, 1, 2, 3, 4 };
            configuration.Reels[3] = configuration.Reels[4] = new List<int> { 1, 2, 3, 4, 5, 6 };
            files["slot/icons.object"] = string.Concat(new[] { 1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 15 }.Select(icon => $"node icon_{icon}\ncontrol icon_{icon}_anim win\n"))
                + "text price_text @icon_15\ntext price_text @icon_15_anim";
            var (game, machineScope) = await StartSlot424Async(host, server, files, errors);

            // Its generic state machine rests at idle on the start its route answered, its jackpot panel (its slot data's items)
            // showing each one's multiplier times the bet.
            var machine = machineScope.Resolve<IGameStateMachine<SpinResponse>>();
            Assert.True(machine.ActiveStateIs("Idle"));
            var start = game.ResponseWrapper.REStartGameResponse;
            Assert.Equal(new[] { 10, 20, 50 }.Select(multiplier => (multiplier * configuration.Bets[0]).ToString("N0", System.Globalization.CultureInfo.InvariantCulture)),
                new[] { "mini", "minor", "major" }.Select(jackpot => ReelsEngine.V2ToV3Migration.GameComponentExtensions.FindById<AbstractTextRendererNode>(
                    machineScope.Resolve<ZALVETIA.Machines.Slot.Scene.ISlotSceneProvider>().SlotScene, "jackpot_" + jackpot).TextRenderer.Text));

            // A spin's answer is split over the engines of its reels' heights (each reel at 6 rows: engines 0, 4, 8, 12
            // and 16): each stops on its reel, a mystery icon drawn as its config maps it (reel 0's engines by the first reel's
            // mapping); the machine is idle again, the server's balance less the bet and plus the win.
            var engines = machineScope.Resolve<IMultiReelEngine>().ReelEngines;
            var (holder, overlays) = WatchAnticipators(machineScope, "anticipators_bg_0", "anticipator_bg_0_1");
            host.OnGameThread(game.FooterComponent.Footer.SlotFooter.SpinButton.DoClick);
            host.RunUntil(() => ReelsStates.ActiveStateIs(game.ReelsGame.GameLogic, ReelsStates.Idle) && machine.ActiveStateIs("Idle")
                && machine.GetStop().CurrentResponse != start.SpinResponse && engines.All(engine => engine.GetStopedIconIndex(0, 0) >= 0), "the spin ends");
            var spin = machine.GetStop().CurrentResponse;
            // Reels 2 to 4 anticipate the two scatters as they stop: each one's overlay over the reel (its offset by the reel), shown and
            // then taken out.
            var offset = machineScope.Resolve<ZALVETIA.Machines.Slot.Slot.Slot424.StickyIcons.Slot424ReelOffsetProvider>().GetSlotReelOffset();
            Assert.Equal(new[] { 2, 3, 4 }.Select(reel => (new Vector2D(offset * reel, 0), "show,default")),
                overlays.Select(overlay => (overlay.Position, string.Join(",", overlay.Events))));
            Assert.Empty(holder.Children);
            for (var reel = 0; reel < 5; reel++)
            {
                for (var row = 0; row < 6; row++)
                {
                    Assert.Equal(spin.ViewReels[reel][row] != 12 ? spin.ViewReels[reel][row] : reel == 0 ? 8 : 7, engines[reel * 4].GetStopedIconIndex(0, row));
                }
            }
            Assert.Equal(GameServer.StartingBalance - configuration.Bets[0] + spin.WinAmount, server.Balance);

            // Its cash icon shows what it pays at the bet, static and animated, and at the new bet as the bet changes at idle.
            IEnumerable<string> Cash() => new[] { false, true }.Select(animated => ((AbstractNode)engines[0].IconModel.Icon(15, animated))
                .FindById<AbstractTextRendererNode>("price_text").TextRenderer.Text);
            Assert.Equal(new[] { $"{3 * configuration.Bets[0]}", $"{3 * configuration.Bets[0]}" }, Cash());
            host.OnGameThread(game.FooterComponent.Footer.SlotFooter.IncreaseButton.DoClick);
            host.RunUntil(() => Cash().All(text => text == $"{3 * configuration.Bets[1]}"), "the cash icon follows the bet");
            Assert.Empty(errors.Errors);
        }

        [Theory]
        [InlineData("ReSpins", "Stop,BeginRespins,Respins,Stop,Respins,Stop,Respins,Stop,EndOfRespins,Idle")]
        [InlineData("InstantWin", "Stop,InstantWinState,Idle")]
        [InlineData("FreeSpins", "Stop,Scatter,FreeSpin,Stop,FreeSpin,Stop,EndOfFreeSpins,Idle")]
        [InlineData("FreeSpins", "FreeSpin,Stop,EndOfFreeSpins,Idle", true)]
        [InlineData("ReSpins", "Respins,Stop,Respins,Stop,EndOfRespins,Idle", true)]
        [InlineData("ReSpinsInFreeSpins", "Stop,Scatter,FreeSpin,Stop,BeginRespins,Respins,Stop,Respins,Stop,Respins,Stop,EndOfRespins,FreeSpin,Stop,EndOfFreeSpins,Idle")]
        [InlineData("ReSpinsInFreeSpins", "Respins,Stop,Respins,Stop,EndOfRespins,FreeSpin,Stop,EndOfFreeSpins,Idle", true)]
        public async Task Slot424s_features_play_from_a_spin_or_the_start_to_their_end_and_idle(string feature, string steps, bool recovered = false)
        {
            const int slot424 = 424;
            using var host = CheckedHost();
            await using var server = await GameServer.StartAsync(0, slot424);
            var configuration = server.Configuration(slot424);
            // Its re-spins: every paid spin gives three; its instant win: every paid spin wins one (five times its bet); its free
            // spins: a paid spin's scatters (10) down reels 2 to 4 win two, which win none (none counts as scatters once it stops);
            // reel 0's icons (1) each win on their own, so that every spin wins.
            configuration.ReSpinsForIcons = feature == "ReSpins" ? 0 : int.MaxValue;
            configuration.InstantWinForIcons = feature == "InstantWin" ? 0 : int.MaxValue;
            configuration.FreeSpinsWon = 2;
            if (feature.EndsWith("FreeSpins"))
            {
                configuration.Reels = new[] { new List<int> { 1 }, new List<int> { 4 }, new List<int> { 10 }, new List<int> { 10 }, new List<int> { 10 } }.ToList();
                configuration.Prizes[1] = new[] { 1, 1, 1, 1, 1 };
            }
            // (the instant win's spin wins nothing else)
            if (feature == "InstantWin")
                foreach (var icon in configuration.Prizes.Keys.ToList())
                    configuration.Prizes[icon] = new int[5];
            // Its re-spins' sticky cash icons (15, worth nothing): all of reel 0's, some of reel 1's, told as the cells they newly hold,
            // each boosted twice; the last re-spin wins the social jackpot (forty times the bet), but where recovered; in free spins,
            // the first free spin gives them.
            if (feature.StartsWith("ReSpins"))
            {
                configuration.FreeSpinsReSpins = feature == "ReSpinsInFreeSpins";
                (configuration.ReSpinsStickyIcons, configuration.ReSpinsNewStickyIcons, configuration.ReSpinsBoostMultiplier) = (new Dictionary<int, int> { [15] = 0 }, true, 2);
                configuration.ReSpinsSocialJackpot = recovered ? 0 : 40;
                configuration.Reels[0] = new List<int> { 15 };
                configuration.Reels[1] = configuration.Reels[1].ConvertAll(icon => icon == 1 ? 15 : icon);
            }
            // Recovered: the paid spin and the first free spin (or re-spin) played before the start (the player left the machine), one
            // free spin (two re-spins) left; in free spins, the paid spin, the free spin that gives three re-spins and the first of them.
            configuration.ScattersForFreeSpins = feature.EndsWith("FreeSpins") ? 3 : int.MaxValue;
            using var http = new HttpClient();
            foreach (var route in !recovered ? new string[0] : feature == "ReSpinsInFreeSpins" ? new[] { "spin", "freeSpin", "reSpin" }
                : new[] { "spin", feature == "FreeSpins" ? "freeSpin" : "reSpin" })
            {
                configuration.ReSpinsForIcons = feature == "ReSpinsInFreeSpins" ? (route == "freeSpin" ? 0 : int.MaxValue) : configuration.ReSpinsForIcons;
                var body = $"{{\"betToken\": \"{configuration.Bets[0]}\", \"requestGUID\": \"{route}\"}}";
                (await http.PostAsync($"{server.Url}/{slot424}/{route}", new StringContent(body))).EnsureSuccessStatusCode();
                configuration.ScattersForFreeSpins = int.MaxValue;
            }
            var errors = new FeatureErrors();
            var (game, machineScope) = await StartSlot424Async(host, server, Slot424Files(), errors);
            configuration.ScattersForFreeSpins = feature.EndsWith("FreeSpins") && !recovered ? 3 : int.MaxValue;
            var machine = machineScope.Resolve<IGameStateMachine<SpinResponse>>();
            var visited = new List<string>();
            foreach (var state in new[] { "Stop", "InstantWinState", "Scatter", "FreeSpin", "EndOfFreeSpins", "BeginRespins", "Respins", "EndOfRespins", "Idle" })
            {
                machine.GetState<Evtero.Fsm.BaseState>(state).Entering += () => visited.Add(state);
            }
            machine.GetState<Evtero.Fsm.BaseState>("Stop").Entering += () => configuration.ScattersForFreeSpins = int.MaxValue;
            // (in free spins, the first free spin gives the re-spins)
            if (feature == "ReSpinsInFreeSpins")
                machine.GetState<Evtero.Fsm.BaseState>("FreeSpin").Entering += () => configuration.ReSpinsForIcons = visited.Contains("Respins") ? int.MaxValue : 0;
            // The re-spins' engines (one a cell, of its reel's height) as the last re-spin stops them, and its view's cells.
            var activator = machineScope.Resolve<ZALVETIA.Machines.Slot.Slot.Slot424.ReelEngine.Slot424EngineActivator>();
            var (stopped, told, view, landed) = (new List<int>(), new List<int>(), new List<List<int>>(), new List<Evtero.Point>());
            // (and the sticky icons stuck over their cells as their end begins, with the multipliers the boost shows on them)
            var sticky = machineScope.Resolve<ZALVETIA.Machines.Shared.Slot.Components.StickyIcons.IStickyIconController>();
            var (stuck, recoveredStuck) = (new List<(Evtero.Point Cell, string Icon)>(), new List<(Evtero.Point Cell, string Icon)>());
            IEnumerable<(Evtero.Point, string)> Stuck() => sticky.ExistingPositions.Select(cell => sticky.GetIcon<ZALVETIA.Machines.Slot.Slot.Slot424.InstantWin.Slot424StickyIconUiControl>(cell))
                .Select(icon => (icon.CurrentPosition, icon.Id + " " + icon.Node.BfSearch<Evtero.Scene.V3.MultilineBitmapTextNode>("multiplier_txt").TextRenderer.Text));
            // (recovered: those the start held, as its recovery ends)
            machine.GetState<Evtero.Fsm.BaseState>("Respins").Entering += () => recoveredStuck.AddRange(recovered && recoveredStuck.Count == 0 ? Stuck() : new (Evtero.Point, string)[0]);
            machine.GetState<Evtero.Fsm.BaseState>("EndOfRespins").Entering += () =>
            {
                stuck.AddRange(Stuck());
                (view, landed) = (machine.GetStop().CurrentResponse.ViewReels,
                    machineScope.Resolve<IResponseProvider<ZALVETIA.Machines.Slot.Slot.Slot424.Model.Slot424MaasSpinModel>>().Current.NewStickyIcons?.Positions ?? landed);
                foreach (var (cell, engine) in activator.ActiveReSpinEnginePosition)
                {
                    stopped.Add(engine.GetStopedIconIndex(0, 0));
                    told.Add(machine.GetStop().CurrentResponse.ViewReels[cell.X][cell.Y]);
                }
            };

            // The spin begins them (its start popup, the re-spins' engines on its view), each re-spin starts and stops them on its
            // answer, and their end (its popup) goes back to the base engines and idle, the re-spins' win paid.
            // (and the won jackpots' popups seen on the way: their win)
            static IEnumerable<Evtero.Scene.V2.SceneObject> All(Evtero.Scene.V2.SceneObject node) => node.Children.SelectMany(All).Prepend(node);
            var jackpots = new HashSet<string>();
            bool Seen()
            {
                foreach (var popup in host.Game.Children.OfType<Evtero.Scene.V2.SceneObject>().SelectMany(All).OfType<Evtero.Scene.V2ToV3Migration.SceneObject2Node>()
                    .Select(popup => popup.Node).Where(popup => popup.BfSearch<ButtonNode>("close_button") != null))
                    jackpots.Add(popup.BfSearch<BitmapTextNode>("win_text").TextRenderer.Text);
                return true;
            }
            if (!recovered)
                host.OnGameThread(game.FooterComponent.Footer.SlotFooter.SpinButton.DoClick);
            host.RunUntil(() => Seen() && visited.Contains("Idle") && ReelsStates.ActiveStateIs(game.ReelsGame.GameLogic, ReelsStates.Idle), "the feature ends in idle");
            Assert.Equal(steps.Split(','), visited);
            Assert.Equal(feature.StartsWith("ReSpins") ? 30 : 0, stopped.Count);
            Assert.Equal(told, stopped);
            // Each cell that an answer made sticky shows its icon stuck over it from the next re-spin on: as they end, every cell the
            // last re-spin's view holds a cash icon on but those it landed, each showing the boost's multiplier (but where a free spin
            // gave them: its answer's route reads no cells held, so those it landed stand unstuck; README).
            if (recovered || feature != "ReSpinsInFreeSpins")
                Assert.Equal(Enumerable.Range(0, 30).Select(cell => new Evtero.Point(cell / 6, cell % 6)).Where(cell => feature.StartsWith("ReSpins") && view[cell.X][cell.Y] == 15)
                    .Except(landed), stuck.Select(icon => icon.Cell).OrderBy(cell => cell.X * 6 + cell.Y));
            Assert.All(stuck.Concat(recoveredStuck), icon => Assert.Equal("15 X2", icon.Icon));
            Assert.Equal(recovered && feature.StartsWith("ReSpins"), recoveredStuck.Count > 0);
            // The social jackpot the last re-spin won: its popup with its win, the footer's total the re-spins' win with it.
            Assert.Equal(feature.StartsWith("ReSpins") && !recovered ? new[] { $"{40 * configuration.Bets[0]:N0}" } : new string[0], jackpots);
            if (feature == "ReSpins")
                Assert.Equal(machine.GetStop().CurrentResponse.WinAmount, machineScope.Resolve<ZALVETIA.Machines.Shared.Slot.Footer.IFooterFreeSpinsTotalWinController>().CurrentTotalWin);
            // The instant win counted into the footer's win once, as its state's worker plays it to its end.
            if (feature == "InstantWin")
                Assert.Equal(5 * configuration.Bets[0],
                    machineScope.Resolve<ZALVETIA.Machines.Shared.Slot.Footer.WinAmount.FooterWinAmountController>().CurrentWinAmount);
            Assert.Equal(server.Balance, machineScope.Resolve<GameSession>().CurrentCoins);
            Assert.Empty(errors.Errors);
        }

        /// <summary>424's machine built by its builder through the factory on its scene and config, each reel at its tallest (6
        /// rows), no free spins given: the game and its module's scope.</summary>
        private static async Task<(GraphicsSlotGame<BaseReelsGame> Game, ILifetimeScope Scope)> StartSlot424Async(MiniGameHost host, GameServer server,
            Dictionary<string, string> files, FeatureErrors errors)
        {
            var configuration = server.Configuration(424);
            configuration.ScattersForFreeSpins = int.MaxValue;
            ILifetimeScope machineScope = null;
            var game = await SlotFactoryTests.StartAsync(host, server, 424, typeof(Slot424Builder), new EventAggregator(), register: builder =>
            {
                // As the program's bootstrapper registers its game and its feature errors' stream.
                builder.RegisterInstance(host.Game).As<Game>().ExternallyOwned();
                builder.RegisterInstance(errors).As<Slots.Common.Analytics.EventStreaming.IFeaturesErrorsEventStream>();
                // (and the plugin screen that shows the machine: the popups' stage)
                builder.RegisterInstance(new PluginScreen(new ComponentManager(host.Game), host.Game));
                builder.RegisterInstance(new RequestConveyorWithSessionCheck(server.Url, () => new HttpClient())).As<IRequestConveyorWithSessionCheck>();
                builder.RegisterType<AppServices>().As<Slots.Common.Scene.Resources.IFaceliftFeatureChecker>()
                    .As<Slots.Common.Scene.Resources.ISkinableUnitKeeper>().As<Slots.Common.FeatureChecker.IFeaturesChecker>().SingleInstance();
                builder.RegisterBuildCallback(container => container.ChildLifetimeScopeBeginning += (_, machine) =>
                    machine.LifetimeScope.ChildLifetimeScopeBeginning += (_, module) => machineScope ??= module.LifetimeScope);
            }, files: files, customConfig: Slot424Config, gameConfig: Slot442GameConfig);
            return (game, machineScope);
        }

        // 401's builder adds 424's components on 424's module; 418's builder and module are 401's; 384's module is 424's
        // with its own server API and answers; 311's module is 424's with its own config and fake reels.
        [Theory]
        [InlineData(401, typeof(Slot401Builder))]
        [InlineData(418, typeof(Slot418Builder))]
        [InlineData(384, typeof(Slot384Builder))]
        [InlineData(311, typeof(Slot311Builder))]
        public async Task Slot401_418_384_and_311_built_by_their_builders_through_the_factory_start_and_spin(int slot401, System.Type builderType)
        {
            using var host = CheckedHost();
            await using var server = await GameServer.StartAsync(0, slot401);
            // No free spins; its field and start as the stand-in gives the machines on 424's module: 5 reels of 6 rows, the
            // scatters' paytable in 424's shape.
            var configuration = server.Configuration(slot401);
            configuration.ScattersForFreeSpins = int.MaxValue;
            ILifetimeScope machineScope = null;
            var errors = new FeatureErrors();
            var game = await SlotFactoryTests.StartAsync(host, server, slot401, builderType, new EventAggregator(), register: builder =>
            {
                // As the program registers them: its game and the plugin screen that shows the machine (384's start popup's stage).
                builder.RegisterInstance(host.Game).As<Game>().ExternallyOwned();
                builder.RegisterInstance(new PluginScreen(new ComponentManager(host.Game), host.Game));
                builder.RegisterInstance(errors).As<Slots.Common.Analytics.EventStreaming.IFeaturesErrorsEventStream>();
                builder.RegisterInstance(new RequestConveyorWithSessionCheck(server.Url, () => new HttpClient())).As<IRequestConveyorWithSessionCheck>();
                builder.RegisterType<AppServices>().As<Slots.Common.Scene.Resources.IFaceliftFeatureChecker>()
                    .As<Slots.Common.Scene.Resources.ISkinableUnitKeeper>().As<Slots.Common.FeatureChecker.IFeaturesChecker>().SingleInstance();
                builder.RegisterBuildCallback(container => container.ChildLifetimeScopeBeginning += (_, machine) =>
                    machine.LifetimeScope.ChildLifetimeScopeBeginning += (_, module) => machineScope ??= module.LifetimeScope);
            }, files: new Dictionary<string, string>(Slot424Files())
            {
                // 384's start popup (414's), which starts in its start's animation.
                ["slot/popups/start_slot/scene.object"] = "control root *start",
            }, customConfig: Slot424Config, gameConfig: Slot442GameConfig);

            var machine = machineScope.Resolve<IGameStateMachine<SpinResponse>>();
            Assert.True(machine.ActiveStateIs("Idle"));
            var start = game.ResponseWrapper.REStartGameResponse;

            // Each reel's engine of its height stops on its reel; idle again, the balance less the bet plus the win.
            var engines = machineScope.Resolve<IMultiReelEngine>().ReelEngines;
            host.OnGameThread(game.FooterComponent.Footer.SlotFooter.SpinButton.DoClick);
            host.RunUntil(() => ReelsStates.ActiveStateIs(game.ReelsGame.GameLogic, ReelsStates.Idle) && machine.ActiveStateIs("Idle")
                && machine.GetStop().CurrentResponse != start.SpinResponse && engines.All(engine => engine.GetStopedIconIndex(0, 0) >= 0), "the spin ends");
            var spin = machine.GetStop().CurrentResponse;
            for (var reel = 0; reel < 5; reel++)
            {
                for (var row = 0; row < 6; row++)
                {
                    Assert.Equal(spin.ViewReels[reel][row], engines[reel * 4].GetStopedIconIndex(0, row));
                }
            }
            Assert.Equal(GameServer.StartingBalance - configuration.Bets[0] + spin.WinAmount, server.Balance);
            Assert.Empty(errors.Errors);
        }

        /// <summary>
        /// 311's puzzle progressive (its answers' milestone "Puzzle", whose one puzzle of 3 pieces its start tells, the stand-in's
        /// MilestoneSteps): a paid spin telling 2 pieces opens its popup with the update (2/3), shown and marked so; one telling 3
        /// completes its last puzzle and opens the bonus popup (3/3), which plays its win and clears the progressive; each to idle.
        /// </summary>
        [Fact]
        public async Task Slot311_spins_moving_its_puzzle_progressive_open_its_popup_and_its_bonus_popup_as_the_last_puzzle_completes()
        {
            const int slot311 = 311;
            using var host = CheckedHost();
            await using var server = await GameServer.StartAsync(0, slot311);
            var configuration = server.Configuration(slot311);
            configuration.ScattersForFreeSpins = int.MaxValue;
            // Its reels win nothing: each spin plays the regular spin's way to idle.
            configuration.Reels = new[] { new List<int> { 1 }, new List<int> { 4 }, new List<int> { 1 }, new List<int> { 4 }, new List<int> { 1 } }.ToList();
            configuration.MilestoneSteps = new Dictionary<string, List<int>> { ["Puzzle"] = new List<int> { 3 } };
            configuration.SpinMilestones = new Dictionary<string, int> { ["Puzzle"] = 2 };
            ILifetimeScope machineScope = null;
            var errors = new FeatureErrors();
            var game = await SlotFactoryTests.StartAsync(host, server, slot311, typeof(Slot311Builder), new EventAggregator(), register: builder =>
            {
                // As the program registers them: its game, its feature errors' stream and the plugin screen that shows the machine.
                builder.RegisterInstance(host.Game).As<Game>().ExternallyOwned();
                builder.RegisterInstance(errors).As<Slots.Common.Analytics.EventStreaming.IFeaturesErrorsEventStream>();
                builder.RegisterInstance(new PluginScreen(new ComponentManager(host.Game), host.Game));
                builder.RegisterInstance(new RequestConveyorWithSessionCheck(server.Url, () => new HttpClient())).As<IRequestConveyorWithSessionCheck>();
                builder.RegisterType<AppServices>().As<Slots.Common.Scene.Resources.IFaceliftFeatureChecker>()
                    .As<Slots.Common.Scene.Resources.ISkinableUnitKeeper>().As<Slots.Common.FeatureChecker.IFeaturesChecker>().SingleInstance();
                builder.RegisterBuildCallback(container => container.ChildLifetimeScopeBeginning += (_, machine) =>
                    machine.LifetimeScope.ChildLifetimeScopeBeginning += (_, module) => machineScope ??= module.LifetimeScope);
            }, files: new Dictionary<string, string>(Slot424Files())
            {
                ["slot/popups/start_slot/scene.object"] = "control root *start",
                ["slot/popups/puzzle/scene.object"] = "control root\ncontrol puzzle puzzle_0 win\ncontrol piece_0 show\ncontrol piece_1 show\ncontrol piece_2 show\ntext progress_text",
            }, customConfig: Slot424Config, gameConfig: Slot442GameConfig);
            var machine = machineScope.Resolve<IGameStateMachine<SpinResponse>>();
            var progressive = machineScope.Resolve<ZALVETIA.Machines.Slot.Slot.Slot311.Progressive.Slot311ProgressiveProvider>();

            // The popup over the game (held by its bridge to the older scene): the texts it showed, its puzzle's states.
            static IEnumerable<Evtero.Scene.V2.SceneObject> All(Evtero.Scene.V2.SceneObject node) => node.Children.SelectMany(All).Prepend(node);
            Evtero.Scene.V3.ContainerNode Popup() => host.Game.Children.OfType<Evtero.Scene.V2.SceneObject>().SelectMany(All)
                .OfType<Evtero.Scene.V2ToV3Migration.SceneObject2Node>().Select(popup => popup.Node as Evtero.Scene.V3.ContainerNode)
                .FirstOrDefault(popup => popup?.BfSearch<BitmapTextNode>("progress_text") != null);
            // Each spin played until its popup has closed at idle (the machine idles as its way there begins).
            var shown = new List<string>();
            void Spin(System.Func<bool> done)
            {
                shown.Clear();
                host.OnGameThread(game.FooterComponent.Footer.SlotFooter.SpinButton.DoClick);
                host.RunUntil(() =>
                {
                    var popup = Popup();
                    var text = popup?.BfSearch<BitmapTextNode>("progress_text").TextRenderer.Text;
                    var won = popup != null && Evtero.Ext.CommonNodeExtensions.GetCurrentStateId(popup.BfSearch<ControlNode>("puzzle")) == "win" ? " win" : "";
                    if (popup != null && (shown.Count == 0 || shown[^1] != text + won))
                        shown.Add(text + won);
                    return popup == null && done() && machine.ActiveStateIs("Idle") && ReelsStates.ActiveStateIs(game.ReelsGame.GameLogic, ReelsStates.Idle);
                }, "the spin's popup closes at idle");
            }

            Spin(() => progressive.Previous.currentProgress == 2);
            Assert.Equal(new[] { "2/3" }, shown);
            configuration.SpinMilestones["Puzzle"] = 3;
            Spin(() => progressive.Current.currentProgress == 0);
            Assert.Equal("3/3 win", shown.Last());
            Assert.Empty(errors.Errors);
        }

        /// <summary>
        /// 384's free spins: a paid spin's scatters (10, down reels 2 to 4) win two, whose mode its selection popup asks; the mode
        /// pressed is sent on the route the answer names next (the stand-in's FreeSpinsModeSelection), whose answer begins them in
        /// that mode; they play to their end and idle.
        /// </summary>
        [Fact]
        public async Task Slot384s_free_spins_play_in_the_mode_chosen_on_their_selection_popup()
        {
            const int slot384 = 384;
            using var host = CheckedHost();
            await using var server = await GameServer.StartAsync(0, slot384);
            var configuration = server.Configuration(slot384);
            configuration.Reels = new[] { new List<int> { 1 }, new List<int> { 4 }, new List<int> { 10 }, new List<int> { 10 }, new List<int> { 10 } }.ToList();
            (configuration.ScattersForFreeSpins, configuration.FreeSpinsWon, configuration.FreeSpinsModeSelection) = (3, 2, true);
            ILifetimeScope machineScope = null;
            var errors = new FeatureErrors();
            var game = await SlotFactoryTests.StartAsync(host, server, slot384, typeof(Slot384Builder), new EventAggregator(), register: builder =>
            {
                // As the program registers them: its game, its feature errors' stream and the plugin screen that shows the machine.
                builder.RegisterInstance(host.Game).As<Game>().ExternallyOwned();
                builder.RegisterInstance(errors).As<Slots.Common.Analytics.EventStreaming.IFeaturesErrorsEventStream>();
                builder.RegisterInstance(new PluginScreen(new ComponentManager(host.Game), host.Game));
                builder.RegisterInstance(new RequestConveyorWithSessionCheck(server.Url, () => new HttpClient())).As<IRequestConveyorWithSessionCheck>();
                builder.RegisterType<AppServices>().As<Slots.Common.Scene.Resources.IFaceliftFeatureChecker>()
                    .As<Slots.Common.Scene.Resources.ISkinableUnitKeeper>().As<Slots.Common.FeatureChecker.IFeaturesChecker>().SingleInstance();
                builder.RegisterBuildCallback(container => container.ChildLifetimeScopeBeginning += (_, machine) =>
                    machine.LifetimeScope.ChildLifetimeScopeBeginning += (_, module) => machineScope ??= module.LifetimeScope);
            }, files: new Dictionary<string, string>(Slot424Files())
            {
                ["slot/popups/start_slot/scene.object"] = "control root *start",
                ["slot/popups/select_freespins/scene.object"] = "control root show hide\ntext freespins_text\nbutton mode_0_button\nbutton mode_1_button\nbutton mode_2_button",
            }, customConfig: Slot424Config, gameConfig: Slot442GameConfig);
            var machine = machineScope.Resolve<IGameStateMachine<SpinResponse>>();
            var modes = machineScope.Resolve<ZALVETIA.Machines.Slot.Slot.Slot384.Providers.FreeSpins.ISlot384FreeSpinModeProvider>();
            var visited = new List<string>();
            foreach (var state in new[] { "Stop", "Scatter", "FreeSpin", "EndOfFreeSpins", "Idle" })
            {
                machine.GetState<Evtero.Fsm.BaseState>(state).Entering += () => visited.Add(state + (state is "Stop" or "FreeSpin" ? modes.GetCurrentMode().ToString() : ""));
            }
            machine.GetState<Evtero.Fsm.BaseState>("Stop").Entering += () => configuration.ScattersForFreeSpins = int.MaxValue;

            // The popup over the game (a node of the newer form held by its bridge to the older scene); its second mode pressed.
            static IEnumerable<Evtero.Scene.V2.SceneObject> All(Evtero.Scene.V2.SceneObject node) => node.Children.SelectMany(All).Prepend(node);
            ButtonNode Mode() => host.Game.Children.OfType<Evtero.Scene.V2.SceneObject>().SelectMany(All)
                .OfType<Evtero.Scene.V2ToV3Migration.SceneObject2Node>().Select(popup => popup.Node.BfSearch<ButtonNode>("mode_1_button"))
                .FirstOrDefault(button => button != null);
            host.OnGameThread(game.FooterComponent.Footer.SlotFooter.SpinButton.DoClick);
            host.RunUntil(() => Mode() != null, "the selection opens");
            host.OnGameThread(() => System.Threading.SynchronizationContext.Current.Post(_ => Mode().DoClick(), null));
            host.RunUntil(() => visited.Contains("Idle") && ReelsStates.ActiveStateIs(game.ReelsGame.GameLogic, ReelsStates.Idle), "the free spins end in idle");
            Assert.Equal(new[] { "Stop0", "Scatter", "FreeSpin2", "Stop0", "FreeSpin0", "Stop0", "EndOfFreeSpins", "Idle" }, visited);
            Assert.Equal(server.Balance, machineScope.Resolve<GameSession>().CurrentCoins);
            Assert.Empty(errors.Errors);
        }

        /// <summary>
        /// 376's module is 424's with its own answers and wild progress by bet, 425's builder and module 376's: the start shows the
        /// progress bar's length popup, whose second length (15) is pressed and kept for the spins; a spin then plays as 401's.
        /// </summary>
        [Theory]
        [InlineData(376, typeof(Slot376Builder))]
        [InlineData(425, typeof(Slot425Builder))]
        public async Task Slot376_and_425_built_by_their_builders_through_the_factory_choose_their_progress_length_start_and_spin(int slot376, System.Type builderType)
        {
            using var host = CheckedHost();
            await using var server = await GameServer.StartAsync(0, slot376);
            var configuration = server.Configuration(slot376);
            configuration.ScattersForFreeSpins = int.MaxValue;
            var (game, machineScope, errors) = await StartSlot376Async(host, server, slot376, builderType, new AppServices(), "item_1_button");
            Assert.Equal(15, machineScope.Resolve<ZALVETIA.Machines.Shared.SharedServices.ISlotSharedDataStorage>().Get("ActiveProgression", 0));

            var machine = machineScope.Resolve<IGameStateMachine<SpinResponse>>();
            var start = game.ResponseWrapper.REStartGameResponse;
            var engines = machineScope.Resolve<IMultiReelEngine>().ReelEngines;
            host.OnGameThread(game.FooterComponent.Footer.SlotFooter.SpinButton.DoClick);
            host.RunUntil(() => ReelsStates.ActiveStateIs(game.ReelsGame.GameLogic, ReelsStates.Idle) && machine.ActiveStateIs("Idle")
                && machine.GetStop().CurrentResponse != start.SpinResponse && engines.All(engine => engine.GetStopedIconIndex(0, 0) >= 0), "the spin ends");
            var spin = machine.GetStop().CurrentResponse;
            for (var reel = 0; reel < 5; reel++)
            {
                for (var row = 0; row < 6; row++)
                {
                    Assert.Equal(spin.ViewReels[reel][row], engines[reel * 4].GetStopedIconIndex(0, row));
                }
            }
            Assert.Equal(GameServer.StartingBalance - configuration.Bets[0] + spin.WinAmount, server.Balance);
            Assert.Empty(errors.Errors);
        }

        /// <summary>
        /// 376's wild progress by bet: the shortest length (10) chosen, each paid spin moves its bet's progress one step (the
        /// stand-in's ProgressByBet), shown on the bar and the cells; the tenth fills it: its wilds stick over the cells its answer
        /// replaces, the buy bonus button hidden (its feature on), and the bar and the cells start again.
        /// </summary>
        [Fact]
        public async Task Slot376s_wild_progress_moves_as_spins_go_and_sticks_its_wilds_once_full()
        {
            const int slot376 = 376;
            using var host = CheckedHost();
            await using var server = await GameServer.StartAsync(0, slot376);
            server.Configuration(slot376).ScattersForFreeSpins = int.MaxValue;
            var (game, machineScope, errors) = await StartSlot376Async(host, server, slot376, typeof(Slot376Builder), new BuyBonusFeature(), "item_0_button");
            var footer = game.FooterComponent.Footer.SlotFooter;
            var State = Slot376States(machineScope);
            var machine = machineScope.Resolve<IGameStateMachine<SpinResponse>>();
            for (var spins = 1; spins <= 10; spins++)
            {
                var before = machine.GetStop().CurrentResponse;
                host.OnGameThread(footer.SpinButton.DoClick);
                host.RunUntil(() => machine.ActiveStateIs("Idle") && machine.GetStop().CurrentResponse != before && !footer.SpinButton.Disabled
                    && (spins < 10 ? State($"item_0_{spins - 1}") == "win" && State($"progress_cell_{spins - 1}") == "show" : State("sticky_wild_0_0") == "hide"), "spin " + spins);
                Assert.Equal("default", State($"item_0_{spins}"));
                // (the buy bonus button, its feature on, hidden once the bar is full)
                Assert.Equal(spins < 10 ? "idle" : "hide", State("buy_bonus_button"));
            }
            // The full bar's wilds stuck over the top row's cells and gone; the bar and the cells empty again.
            host.RunUntil(() => Enumerable.Range(0, 10).All(item => State($"item_0_{item}") == "default" && State($"progress_cell_{item}") == "default"), "the progress starts again");
            Assert.All(Enumerable.Range(0, 5), reel => Assert.Equal("hide", State($"sticky_wild_{reel}_0")));
            Assert.Equal("idle", State("sticky_wild_0_1"));
            Assert.Empty(errors.Errors);
        }

        /// <summary>
        /// 376's progress is kept by bet: two spins at the first bet, the bet raised shows its own (none), lowered again the first
        /// bet's two steps, drawn as they stand (static).
        /// </summary>
        [Fact]
        public async Task Slot376s_wild_progress_is_kept_by_bet_and_shown_again_as_the_bet_comes_back()
        {
            const int slot376 = 376;
            using var host = CheckedHost();
            await using var server = await GameServer.StartAsync(0, slot376);
            server.Configuration(slot376).ScattersForFreeSpins = int.MaxValue;
            var (game, machineScope, _) = await StartSlot376Async(host, server, slot376, typeof(Slot376Builder), new AppServices(), "item_0_button");
            var footer = game.FooterComponent.Footer.SlotFooter;
            var State = Slot376States(machineScope);
            var machine = machineScope.Resolve<IGameStateMachine<SpinResponse>>();
            for (var spins = 1; spins <= 2; spins++)
            {
                var before = machine.GetStop().CurrentResponse;
                host.OnGameThread(footer.SpinButton.DoClick);
                host.RunUntil(() => machine.ActiveStateIs("Idle") && machine.GetStop().CurrentResponse != before && !footer.SpinButton.Disabled
                    && State($"item_0_{spins - 1}") == "win", "spin " + spins);
            }
            host.OnGameThread(footer.IncreaseButton.DoClick);
            host.RunUntil(() => State("item_0_0") == "default" && State("item_0_1") == "default" && State("progress_cell_0") == "default", "the raised bet's progress shows");
            host.OnGameThread(footer.DecreaseButton.DoClick);
            host.RunUntil(() => State("item_0_0") == "static" && State("item_0_1") == "static" && State("progress_cell_1") == "static", "the first bet's progress shows again");
            Assert.Equal("default", State("item_0_2"));
        }

        /// <summary>
        /// 376's progress under way at the start (two spins at the first bet, asked with the length 15 before it): its start tells it,
        /// so no length popup shows; the bar shows its length and its two steps, its button off, and the next spin moves it on.
        /// </summary>
        [Fact]
        public async Task Slot376s_progress_under_way_at_the_start_is_shown_without_the_length_popup()
        {
            const int slot376 = 376;
            using var host = CheckedHost();
            await using var server = await GameServer.StartAsync(0, slot376);
            var configuration = server.Configuration(slot376);
            configuration.ScattersForFreeSpins = int.MaxValue;
            using var http = new HttpClient();
            foreach (var guid in new[] { "first", "second" })
            {
                var body = $"{{\"betToken\": \"{configuration.Bets[0]}\", \"requestGUID\": \"{guid}\", \"activeProgression\": 15}}";
                (await http.PostAsync($"{server.Url}/{slot376}/spin", new StringContent(body))).EnsureSuccessStatusCode();
            }
            var (game, machineScope, errors) = await StartSlot376Async(host, server, slot376, typeof(Slot376Builder), new AppServices(), null);
            var State = Slot376States(machineScope);
            host.RunUntil(() => State("item_0_1") == "static" && State("spin_progress") == "show_15" && State("spin_progress_button") == "disabled", "the progress shows");
            Assert.Equal("default", State("item_0_2"));

            var machine = machineScope.Resolve<IGameStateMachine<SpinResponse>>();
            host.OnGameThread(game.FooterComponent.Footer.SlotFooter.SpinButton.DoClick);
            host.RunUntil(() => machine.ActiveStateIs("Idle") && State("item_0_2") == "win", "the next spin moves it on");
            Assert.Empty(errors.Errors);
        }

        /// <summary>
        /// 376's buy bonus button, its feature on (Slot376BuyBonus): hidden as the free spins' start popup opens and shown again as
        /// their end popup closes (a paid spin's scatters, 10 down reels 2 to 4, win two, as 424's).
        /// </summary>
        [Fact]
        public async Task Slot376s_buy_bonus_button_hides_while_free_spins_play_and_shows_again_after()
        {
            const int slot376 = 376;
            using var host = CheckedHost();
            await using var server = await GameServer.StartAsync(0, slot376);
            var configuration = server.Configuration(slot376);
            configuration.Reels = new[] { new List<int> { 1 }, new List<int> { 4 }, new List<int> { 10 }, new List<int> { 10 }, new List<int> { 10 } }.ToList();
            (configuration.ScattersForFreeSpins, configuration.FreeSpinsWon) = (3, 2);
            var (game, machineScope, _) = await StartSlot376Async(host, server, slot376, typeof(Slot376Builder), new BuyBonusFeature(), "item_0_button");
            var footer = game.FooterComponent.Footer.SlotFooter;
            var State = Slot376States(machineScope);
            var machine = machineScope.Resolve<IGameStateMachine<SpinResponse>>();
            var inFreeSpins = new List<string>();
            machine.GetState<Evtero.Fsm.BaseState>("Stop").Entering += () => configuration.ScattersForFreeSpins = int.MaxValue;
            machine.GetState<Evtero.Fsm.BaseState>("FreeSpin").Entering += () => inFreeSpins.Add(State("buy_bonus_button"));
            host.OnGameThread(footer.SpinButton.DoClick);
            host.RunUntil(() => inFreeSpins.Count == 2 && machine.ActiveStateIs("Idle") && !footer.SpinButton.Disabled && State("buy_bonus_button") == "show", "the free spins end");
            Assert.Equal(new[] { "hide", "hide" }, inFreeSpins);
        }

        /// <summary>The user's features: 376's buy bonus on.</summary>
        private sealed class BuyBonusFeature : Slots.Common.FeatureChecker.IFeaturesChecker
        {
            public event System.Action OnFeaturesStatusUpdated
            {
                add { }
                remove { }
            }

            public bool IsEnabled(Slots.Common.FeatureChecker.FeatureType feature) => feature == Slots.Common.FeatureChecker.FeatureType.Slot376BuyBonus;
        }

        /// <summary>
        /// 376's (or 425's) machine built by its builder through the factory on 376's files and 424's config, with the user's features
        /// given; its start's length popup's button pressed once its buttons are on (where one is given), and the game back to its spins.
        /// </summary>
        private static async Task<(GraphicsSlotGame<BaseReelsGame> Game, ILifetimeScope Scope, FeatureErrors Errors)> StartSlot376Async(MiniGameHost host,
            GameServer server, int slot, System.Type builderType, Slots.Common.FeatureChecker.IFeaturesChecker features, string lengthButton)
        {
            ILifetimeScope machineScope = null;
            var errors = new FeatureErrors();
            var game = await SlotFactoryTests.StartAsync(host, server, slot, builderType, new EventAggregator(), register: builder =>
            {
                builder.RegisterInstance(host.Game).As<Game>().ExternallyOwned();
                builder.RegisterInstance(new PluginScreen(new ComponentManager(host.Game), host.Game));
                builder.RegisterInstance(errors).As<Slots.Common.Analytics.EventStreaming.IFeaturesErrorsEventStream>();
                builder.RegisterInstance(new RequestConveyorWithSessionCheck(server.Url, () => new HttpClient())).As<IRequestConveyorWithSessionCheck>();
                builder.RegisterType<AppServices>().As<Slots.Common.Scene.Resources.IFaceliftFeatureChecker>().As<Slots.Common.Scene.Resources.ISkinableUnitKeeper>().SingleInstance();
                builder.RegisterInstance(features).As<Slots.Common.FeatureChecker.IFeaturesChecker>();
                builder.RegisterBuildCallback(container => container.ChildLifetimeScopeBeginning += (_, machine) =>
                    machine.LifetimeScope.ChildLifetimeScopeBeginning += (_, module) => machineScope ??= module.LifetimeScope);
            }, files: Slot376Files(), customConfig: Slot424Config, gameConfig: Slot442GameConfig);

            static IEnumerable<Evtero.Scene.V2.SceneObject> All(Evtero.Scene.V2.SceneObject node) => node.Children.SelectMany(All).Prepend(node);
            ButtonNode Length() => host.Game.Children.OfType<Evtero.Scene.V2.SceneObject>().SelectMany(All)
                .OfType<Evtero.Scene.V2ToV3Migration.SceneObject2Node>().Select(popup => popup.Node.BfSearch<ButtonNode>(lengthButton))
                .FirstOrDefault(button => button != null);
            if (lengthButton != null)
            {
                host.RunUntil(() => Length() is { Disabled: false }, "the length popup opens");
                host.OnGameThread(() => System.Threading.SynchronizationContext.Current.Post(_ => Length().DoClick(), null));
            }
            host.RunUntil(() => Length() == null && !game.FooterComponent.Footer.SlotFooter.SpinButton.Disabled, "the length is chosen and the spins let go");
            return (game, machineScope, errors);
        }

        /// <summary>The state of a node of 376's slot scene, by its id.</summary>
        private static System.Func<string, string> Slot376States(ILifetimeScope machineScope)
        {
            var scene = machineScope.Resolve<ZALVETIA.Machines.Slot.Scene.ISlotSceneProvider>().SlotScene;
            return id => ReelsEngine.V2ToV3Migration.GameComponentExtensions.FindById<ControlNode>(scene, id).StateMachine.GetActiveStates().FirstOrDefault()?.Id;
        }

        [Fact]
        public async Task Slot450_built_by_its_builder_through_the_factory_starts_and_spins()
        {
            const int slot450 = 450;
            using var host = CheckedHost();
            await using var server = await GameServer.StartAsync(0, slot450);
            // Its field as the stand-in gives it: 5 reels of 5 rows; no free spins; a scatter (10) on each of its first two reels,
            // which the next reels anticipate as they stop.
            var configuration = server.Configuration(slot450);
            configuration.ScattersForFreeSpins = int.MaxValue;
            configuration.Reels[0] = configuration.Reels[1] = new List<int> { 10, 1, 2, 3, 4 };
            ILifetimeScope machineScope = null;
            var errors = new FeatureErrors();
            var game = await SlotFactoryTests.StartAsync(host, server, slot450, typeof(Slot450Builder), new EventAggregator(), register: builder =>
            {
                // As the program registers them: its game, its feature errors' stream and the plugin screen that shows the machine.
                builder.RegisterInstance(host.Game).As<Game>().ExternallyOwned();
                builder.RegisterInstance(errors).As<Slots.Common.Analytics.EventStreaming.IFeaturesErrorsEventStream>();
                builder.RegisterInstance(new PluginScreen(new ComponentManager(host.Game), host.Game));
                builder.RegisterInstance(new RequestConveyorWithSessionCheck(server.Url, () => new HttpClient())).As<IRequestConveyorWithSessionCheck>();
                builder.RegisterType<AppServices>().As<Slots.Common.Scene.Resources.IFaceliftFeatureChecker>()
                    .As<Slots.Common.Scene.Resources.ISkinableUnitKeeper>().As<Slots.Common.FeatureChecker.IFeaturesChecker>().SingleInstance();
                builder.RegisterBuildCallback(container => container.ChildLifetimeScopeBeginning += (_, machine) =>
                    machine.LifetimeScope.ChildLifetimeScopeBeginning += (_, module) => machineScope ??= module.LifetimeScope);
            }, files: new Dictionary<string, string>(Slot450Files())
            {
                // Its welcome popup, which starts in its start's animation, and its welcome sound.
                ["slot/popups/start_slot/scene.object"] = "control root *start\nnode welcome",
                ["slot/sounds.object"] = Slot450Files()["slot/sounds.object"] + "\nsound sound_welcome",
            }, customConfig: Slot450Config, gameConfig: Slot442GameConfig);

            // Its generic state machine rests at idle on the start its route answered.
            var machine = machineScope.Resolve<IGameStateMachine<SpinResponse>>();
            static IEnumerable<Evtero.Scene.V2.SceneObject> All(Evtero.Scene.V2.SceneObject node) => node.Children.SelectMany(All).Prepend(node);
            bool Welcome() => host.Game.Children.OfType<Evtero.Scene.V2.SceneObject>().SelectMany(All).Any(node => node.Id == "welcome");
            // Its welcome sound plays as the slot has started; its welcome popup shows over the started slot and closes by its structure
            // (its start animation's end), at idle.
            var welcomed = 0;
            ((Evtero.Scene.V3.ContainerNode)((ZALVETIA.Machines.Slot.EnvironmentComponents.MachineEnvironment)game.ReelsGame.GameEnvironment).SoundsScene)
                .BfSearch<Evtero.Scene.V3.SoundPlayerNode>("sound_welcome").Player.PlayingFinished += () => welcomed++;
            host.RunUntil(Welcome, "the welcome popup shows");
            host.RunUntil(() => !Welcome(), "the welcome popup closes");
            host.RunUntil(() => welcomed == 1, "the welcome sound plays");
            Assert.True(machine.ActiveStateIs("Idle"));
            var start = game.ResponseWrapper.REStartGameResponse;

            // A spin's answer goes to its one engine, which stops on it; the machine is idle again, the server's balance
            // less the bet and plus the win.
            var engine = machineScope.Resolve<IMultiReelEngine>().ReelEngines[0];
            host.OnGameThread(game.FooterComponent.Footer.SlotFooter.SpinButton.DoClick);
            host.RunUntil(() => ReelsStates.ActiveStateIs(game.ReelsGame.GameLogic, ReelsStates.Idle) && machine.ActiveStateIs("Idle")
                && machine.GetStop().CurrentResponse != start.SpinResponse && engine.GetStopedIconIndex(0, 0) >= 0, "the spin ends");
            var spin = machine.GetStop().CurrentResponse;
            for (var reel = 0; reel < 5; reel++)
            {
                for (var row = 0; row < 5; row++)
                {
                    Assert.Equal(spin.ViewReels[reel][row], engine.GetStopedIconIndex(reel, row));
                }
            }
            Assert.Equal(GameServer.StartingBalance - configuration.Bets[0] + spin.WinAmount, server.Balance);
            Assert.Empty(errors.Errors);
        }

        [Fact]
        public async Task Slot450s_free_spins_play_from_a_spin_to_their_end_and_idle_and_pay_their_wins_once()
        {
            const int slot450 = 450;
            using var host = CheckedHost();
            await using var server = await GameServer.StartAsync(0, slot450);
            // Its field as Slot450_built_...'s; a paid spin's scatters (10) down reels 2 to 4 give three free spins, which give no more
            // (none counts as scatters once it stops). Reel 0's icons (1) each win on their own, so that every spin wins.
            var configuration = server.Configuration(slot450);
            configuration.FreeSpinsWon = 3;
            configuration.Reels = configuration.Reels.Select((strip, reel) => strip.ConvertAll(icon => reel >= 2 ? 10 : reel == 0 || icon == 10 ? 1 : icon)).ToList();
            configuration.Prizes[1] = new[] { 1, 1, 1, 1, 1 };
            // Its frames and coins (as Slot450s_coins_...'s): the paid spin's frame icons (14) down reel 1 frame its cells at the bet; the
            // first free spin's down reel 3 frame its cells in the free spins' own frames, the second's coin (12) on one of them spreads over
            // the five (each a coin of value 3, its icon 20), the frames staying, the third shows neither.
            (configuration.FrameIcon, configuration.CoinIcon, configuration.CoinValues) = (14, 12, new Dictionary<int, int> { [20] = 3 });
            configuration.Reels[1] = new List<int> { 14 };
            var freeSpinsReel3 = new[] { new List<int> { 14 }, new List<int> { 12, 2, 3, 4, 5 }, new List<int> { 2 } };
            ILifetimeScope machineScope = null;
            var errors = new FeatureErrors();
            // Its free spins' trigger and end popups (their names its modules'; the frames' text and start button the trigger's), its
            // frame lines one a cell (the scatters' frames are those of their cells).
            var files = Slot450Files();
            files["slot/frame_lines.polyline"] = Slot442Lines(25, 5);
            foreach (var popup in new[] { "start_freespins", "end_freespins", "end_freespins_nowin" })
                files[$"slot/popups/{popup}/scene.object"] = "control root show hide\ntext freespins_text\ntext win_text\ntext frames_text\nbutton start_button";
            files["slot/popups/start_slot/scene.object"] = "control root *start";
            foreach (var scene in Slot450StickyScenes)
                files[scene.Key] = scene.Value;
            var game = await SlotFactoryTests.StartAsync(host, server, slot450, typeof(Slot450Builder), new EventAggregator(), register: builder =>
            {
                // As the program registers them: its game, its feature errors' stream and the plugin screen that shows the machine.
                builder.RegisterInstance(host.Game).As<Game>().ExternallyOwned();
                builder.RegisterInstance(errors).As<Slots.Common.Analytics.EventStreaming.IFeaturesErrorsEventStream>();
                builder.RegisterInstance(new PluginScreen(new ComponentManager(host.Game), host.Game));
                builder.RegisterInstance(new RequestConveyorWithSessionCheck(server.Url, () => new HttpClient())).As<IRequestConveyorWithSessionCheck>();
                builder.RegisterType<AppServices>().As<Slots.Common.Scene.Resources.IFaceliftFeatureChecker>()
                    .As<Slots.Common.Scene.Resources.ISkinableUnitKeeper>().As<Slots.Common.FeatureChecker.IFeaturesChecker>().SingleInstance();
                builder.RegisterBuildCallback(container => container.ChildLifetimeScopeBeginning += (_, machine) =>
                    machine.LifetimeScope.ChildLifetimeScopeBeginning += (_, module) => machineScope ??= module.LifetimeScope);
            }, files: files, customConfig: Slot450Config, gameConfig: Slot442GameConfig);
            var machine = machineScope.Resolve<IGameStateMachine<SpinResponse>>();
            var (visited, wins) = Slot409Watched(machine, "Stop", "Scatter", "FreeSpin", "EndOfFreeSpins", "Idle");
            var stops = 0;
            machine.GetState<Evtero.Fsm.BaseState>("Stop").Entering += () => (configuration.ScattersForFreeSpins, configuration.Reels[1], configuration.Reels[3])
                = (int.MaxValue, new List<int> { 2 }, freeSpinsReel3[System.Math.Min(stops++, 2)]);
            var frames = machineScope.ResolveNamed<ZALVETIA.Machines.Shared.Slot.Components.StickyIcons.IStickyIconController>("FramesStickyController");
            var coins = machineScope.ResolveNamed<ZALVETIA.Machines.Shared.Slot.Components.StickyIcons.IStickyIconController>("CoinsStickyController");
            var (prices, framed) = (new HashSet<(Evtero.Point, string)>(), new List<Evtero.Point>());
            machine.GetState<Evtero.Fsm.BaseState>("EndOfFreeSpins").Entering += () => framed.AddRange(frames.ExistingPositions);
            bool Seen()
            {
                prices.UnionWith(coins.ExistingPositions.Select(cell => (cell, coins.GetIcon<ZALVETIA.Machines.Slot.Slot.Slot450.Features.Coins.UI.Slot450CoinUiControl>(cell)
                    .Node.BfSearch<Evtero.Scene.V3.MultilineBitmapTextNode>("coin_txt").TextRenderer.Text)).Where(coin => !string.IsNullOrEmpty(coin.Item2)));
                return true;
            }

            // The paid spin's scatters begin the free spins (its trigger popup shown), which the machine asks for itself to their end
            // and idle; the balance the server's less the bet and plus the spin's and free spins' wins (the last free spin's tells
            // them all, its coins' with them), as the session holds it. The second free spin's coins show their price (its value times
            // the bet); the free spins' frames stand on reel 3 as they end, the bet's on reel 1 again at idle.
            host.OnGameThread(game.FooterComponent.Footer.SlotFooter.SpinButton.DoClick);
            host.RunUntil(() => Seen() && visited.Contains("Idle") && ReelsStates.ActiveStateIs(game.ReelsGame.GameLogic, ReelsStates.Idle), "the free spins end in idle");
            Assert.Equal(new[] { "Stop", "Scatter", "FreeSpin", "Stop", "FreeSpin", "Stop", "FreeSpin", "Stop", "EndOfFreeSpins", "Idle" }, visited);
            var reel3 = Enumerable.Range(0, 5).Select(row => new Evtero.Point(3, row)).ToList();
            Assert.Equal(reel3.Select(cell => (cell, (3 * configuration.Bets[0]).ToString())), prices.OrderBy(coin => coin.Item1.Y));
            Assert.Equal(reel3, framed.OrderBy(cell => cell.Y));
            Assert.Equal(Enumerable.Range(0, 5).Select(row => new Evtero.Point(1, row)), frames.ExistingPositions.OrderBy(cell => cell.Y));
            Assert.Equal(GameServer.StartingBalance - configuration.Bets[0] + wins[0] + wins[^1], server.Balance);
            Assert.Equal(server.Balance, machineScope.Resolve<GameSession>().CurrentCoins);
            Assert.Empty(errors.Errors);
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public async Task Slot450s_coins_landed_on_its_frames_spread_over_them_and_pay_their_prizes_to_idle(bool jackpotCoins)
        {
            const int slot450 = 450;
            using var host = CheckedHost();
            await using var server = await GameServer.StartAsync(0, slot450);
            // Its field as Slot450_built_...'s, no free spins; a paid spin's frame icons (14) down reel 1 frame its cells at the bet, and the
            // next spin's coin (12) on one of them spreads over the five, each a coin of value 3 (its icon, 20, invented; or its coins'
            // config's mini jackpot coin, 29).
            var configuration = server.Configuration(slot450);
            configuration.ScattersForFreeSpins = int.MaxValue;
            (configuration.FrameIcon, configuration.CoinIcon, configuration.CoinValues) = (14, 12, new Dictionary<int, int> { [jackpotCoins ? 29 : 20] = 3 });
            configuration.Reels[1] = new List<int> { 14 };
            ILifetimeScope machineScope = null;
            var errors = new FeatureErrors();
            // Its frames', frame icons' and coins' scenes.
            var files = Slot450Files();
            foreach (var scene in Slot450StickyScenes)
                files[scene.Key] = scene.Value;
            files["slot/popups/start_slot/scene.object"] = "control root *start";
            // (A jackpot coin's states by its jackpot's name, and the mini's popup.)
            files["slot/sticky/coin.object"] = files["slot/sticky/coin.object"].Replace("hide_prize", "hide_prize show_mini win_mini hide_mini");
            files["slot/popups/jackpot_mini/scene.object"] = "control root show hide\ntext win_text\nbutton close_button";
            var game = await SlotFactoryTests.StartAsync(host, server, slot450, typeof(Slot450Builder), new EventAggregator(), register: builder =>
            {
                // As the program registers them: its game, its feature errors' stream and the plugin screen that shows the machine.
                builder.RegisterInstance(host.Game).As<Game>().ExternallyOwned();
                builder.RegisterInstance(errors).As<Slots.Common.Analytics.EventStreaming.IFeaturesErrorsEventStream>();
                builder.RegisterInstance(new PluginScreen(new ComponentManager(host.Game), host.Game));
                builder.RegisterInstance(new RequestConveyorWithSessionCheck(server.Url, () => new HttpClient())).As<IRequestConveyorWithSessionCheck>();
                builder.RegisterType<AppServices>().As<Slots.Common.Scene.Resources.IFaceliftFeatureChecker>()
                    .As<Slots.Common.Scene.Resources.ISkinableUnitKeeper>().As<Slots.Common.FeatureChecker.IFeaturesChecker>().SingleInstance();
                builder.RegisterBuildCallback(container => container.ChildLifetimeScopeBeginning += (_, machine) =>
                    machine.LifetimeScope.ChildLifetimeScopeBeginning += (_, module) => machineScope ??= module.LifetimeScope);
            }, files: files, customConfig: Slot450Config, gameConfig: Slot442GameConfig);
            var machine = machineScope.Resolve<IGameStateMachine<SpinResponse>>();
            var (visited, wins) = Slot409Watched(machine, "Stop");
            var ended = SpinsToIdleEnded(machineScope);
            var frames = machineScope.ResolveNamed<ZALVETIA.Machines.Shared.Slot.Components.StickyIcons.IStickyIconController>("FramesStickyController");
            var coins = machineScope.ResolveNamed<ZALVETIA.Machines.Shared.Slot.Components.StickyIcons.IStickyIconController>("CoinsStickyController");
            var prices = new HashSet<(Evtero.Point, string)>();
            var popups = new Dictionary<object, string>();
            static IEnumerable<Evtero.Scene.V2.SceneObject> All(Evtero.Scene.V2.SceneObject node) => node.Children.SelectMany(All).Prepend(node);
            bool Idle(int spins)
            {
                prices.UnionWith(coins.ExistingPositions.Select(cell => (cell, coins.GetIcon<ZALVETIA.Machines.Slot.Slot.Slot450.Features.Coins.UI.Slot450CoinUiControl>(cell)
                    .Node.BfSearch<Evtero.Scene.V3.MultilineBitmapTextNode>("coin_txt").TextRenderer.Text)).Where(coin => !string.IsNullOrEmpty(coin.Item2)));
                // (Each jackpot popup shown, by its node, with its win.)
                foreach (var popup in host.Game.Children.OfType<Evtero.Scene.V2.SceneObject>().SelectMany(All).OfType<Evtero.Scene.V2ToV3Migration.SceneObject2Node>()
                    .Select(popup => popup.Node).Where(popup => popup.BfSearch<ButtonNode>("close_button") != null))
                    popups[popup] = popup.BfSearch<BitmapTextNode>("win_text").TextRenderer.Text;
                return ended() == spins && ReelsStates.ActiveStateIs(game.ReelsGame.GameLogic, ReelsStates.Idle);
            }

            // The first spin frames reel 1's cells; the second's coin spreads over them, each coin showing its price (its value times the
            // bet), paid in the spin's win, and the frames they took are gone; the balance the server's, as the session holds it.
            host.OnGameThread(game.FooterComponent.Footer.SlotFooter.SpinButton.DoClick);
            host.RunUntil(() => Idle(1), "the first spin ends in idle");
            var reel1 = Enumerable.Range(0, 5).Select(row => new Evtero.Point(1, row)).ToList();
            Assert.Equal(reel1, frames.ExistingPositions.OrderBy(cell => cell.Y));
            configuration.Reels[1] = new List<int> { 12, 1, 2, 3, 4 };
            host.OnGameThread(game.FooterComponent.Footer.SlotFooter.SpinButton.DoClick);
            host.RunUntil(() => Idle(2), "the second spin ends in idle");
            Assert.Equal(reel1.Select(cell => (cell, (3 * configuration.Bets[0]).ToString())), prices.OrderBy(coin => coin.Item1.Y));
            Assert.Empty(frames.ExistingPositions);
            // Jackpot coins: each shows the mini's popup (its config's id 0 for its name), which wins the coin's price.
            Assert.Equal(jackpotCoins ? Enumerable.Repeat((3 * configuration.Bets[0]).ToString("N0", System.Globalization.CultureInfo.InvariantCulture), 5) : new string[0], popups.Values);
            var spin = machineScope.Resolve<IResponseProvider<ZALVETIA.Machines.Slot.Slot.Slot450.Model.Slot450MaasSpinModel>>().Current;
            Assert.Equal(5, spin.CoinIconReplacements.Count);
            Assert.Equal(GameServer.StartingBalance - 2 * configuration.Bets[0] + wins[0] + wins[1], server.Balance);
            Assert.True(wins[1] >= 5 * 3 * configuration.Bets[0]);
            Assert.Equal(server.Balance, machineScope.Resolve<GameSession>().CurrentCoins);
            Assert.Empty(errors.Errors);
            Assert.Empty(host.LoggedErrors);
        }

        [Theory]
        [InlineData(false, false, false, false)]
        [InlineData(true, false, false, false)]
        [InlineData(false, true, false, false)]
        [InlineData(false, false, true, false)]
        [InlineData(false, false, false, true)]
        [InlineData(false, false, false, true, true)]
        public async Task Slot450s_wheel_plays_from_a_spin_or_the_start_its_coin_free_spins_or_jackpot_prize_to_its_end_and_idle(bool freeSpins, bool recovered, bool superWheel, bool jackpot, bool spinAgain = false)
        {
            const int slot450 = 450;
            using var host = CheckedHost();
            await using var server = await GameServer.StartAsync(0, slot450);
            // Its field as Slot450_built_...'s, no free spins; a paid spin's wheel icons (9) down reels 2 to 4 start its wheel, whose
            // wedges are coins (2 and 5 bets), or its free spins' wedge (seven free spins with two frames, a prize its wheel's config knows), or its jackpot's (its major, id 2,
            // whose multiplier of the bet the start tells).
            var configuration = server.Configuration(slot450);
            configuration.ScattersForFreeSpins = int.MaxValue;
            configuration.WheelIcon = 9;
            configuration.WheelForIcons = 15;
            configuration.WheelCoins = freeSpins || jackpot && !spinAgain ? new List<int>() : new List<int> { 2, 5 };
            // (Spun again: its first answer a coin wedge, which spins it again, its next its jackpot's.)
            configuration.WheelCoinsSpinAgain = spinAgain ? 1 : 0;
            // (Played from a spin with no jackpot won: the start tells its mini's multiplier, id 0, whose wedge is gone from the wheel that the spin starts.)
            configuration.WheelJackpots = jackpot ? new Dictionary<int, long> { [2] = 250 } : recovered || freeSpins ? new Dictionary<int, long>() : new Dictionary<int, long> { [0] = 100 };
            configuration.WheelFreeSpins = freeSpins ? new Dictionary<string, int> { ["FS_WITH_2_FRAMES"] = 7 } : new Dictionary<string, int>();
            configuration.Reels = configuration.Reels.Select((strip, reel) => reel >= 2 ? strip.ConvertAll(_ => 9) : strip).ToList();
            // Super wheel: the spin's answer tells its meter at its win (milestone 5, its config's win state and offset), so the wheel is
            // its super wheel.
            configuration.SpinMilestones = superWheel ? new Dictionary<string, int> { ["superWheel"] = 5 } : new Dictionary<string, int>();
            // Recovered: the paid spin that started the wheel played before the start (the player left the machine on its wheel); the
            // lobby's session holds the balance it left.
            using var http = new HttpClient();
            if (recovered)
                (await http.PostAsync($"{server.Url}/{slot450}/spin", new StringContent($"{{\"betToken\": \"{configuration.Bets[0]}\", \"requestGUID\": \"1\"}}"))).EnsureSuccessStatusCode();
            var before = server.Balance;
            var session = new GameSession();
            session.UpdateData(null, new UserStatusModel { BalanceInCoins = before });
            ILifetimeScope machineScope = null;
            var errors = new FeatureErrors();
            // Its wheel (its wedges' nodes, each with its coins' text, and its spin button: their names its config's, invented) and its
            // start and end popups and the free spins' (their names its controllers'), the character's throw, its frame lines one a cell,
            // its jackpot panel's major (its module's nodes), the major's popup and its welcome popup.
            var files = Slot450Files();
            files["slot/frame_lines.polyline"] = Slot442Lines(25, 5);
            files["slot/scene.object"] = files["slot/scene.object"].Replace("control character idle_0", "control character idle_0 throw").Replace("button wheel_spin_button", "button wheel_spin_button on off")
                + "\ncontrol wheel show spin default" + string.Concat(Enumerable.Range(0, 3).Select(item => $"\ncontrol item_{item} wh_0 @wheel\ntext coins_text @item_{item}"))
                + "\nnode jackpot\ntext jackpot_major @jackpot";
            files["slot/popups/jackpot_major/scene.object"] = "control root show hide\ntext win_text\nbutton close_button";
            files["slot/popups/start_slot/scene.object"] = "control root *start";
            foreach (var popup in new[] { "start_wheel", "end_win", "start_freespins", "end_freespins", "end_freespins_nowin" })
                files[$"slot/popups/{popup}/scene.object"] = "control root show hide\ntext total_win_text\ntext freespins_text\ntext win_text\ntext frames_text\nbutton back_button\nbutton start_button";
            var game = await SlotFactoryTests.StartAsync(host, server, slot450, typeof(Slot450Builder), new EventAggregator(), register: builder =>
            {
                // As the program registers them: its game, its feature errors' stream and the plugin screen that shows the machine.
                builder.RegisterInstance(host.Game).As<Game>().ExternallyOwned();
                builder.RegisterInstance(errors).As<Slots.Common.Analytics.EventStreaming.IFeaturesErrorsEventStream>();
                builder.RegisterInstance(new PluginScreen(new ComponentManager(host.Game), host.Game));
                builder.RegisterInstance(new RequestConveyorWithSessionCheck(server.Url, () => new HttpClient())).As<IRequestConveyorWithSessionCheck>();
                builder.RegisterType<AppServices>().As<Slots.Common.Scene.Resources.IFaceliftFeatureChecker>()
                    .As<Slots.Common.Scene.Resources.ISkinableUnitKeeper>().As<Slots.Common.FeatureChecker.IFeaturesChecker>().SingleInstance();
                builder.RegisterBuildCallback(container => container.ChildLifetimeScopeBeginning += (_, machine) =>
                    machine.LifetimeScope.ChildLifetimeScopeBeginning += (_, module) => machineScope ??= module.LifetimeScope);
            }, files: files, session: session, customConfig: Slot450Config, gameConfig: Slot442GameConfig);
            var machine = machineScope.Resolve<IGameStateMachine<SpinResponse>>();
            var (visited, wins) = Slot409Watched(machine, "Stop", "Bonus", "Scatter", "FreeSpin", "EndOfFreeSpins", "RegularSpin", "Idle");
            var super = new List<bool>();
            machine.GetState<Evtero.Fsm.BaseState>("Bonus").Entering += () => super.Add(machineScope.Resolve<ZALVETIA.Machines.Core.Conditions.IConditionProvider>()
                .GetCondition<ZALVETIA.Machines.Core.Conditions.ICondition>("IsSuperWheelTrigger").IsSatisfied());

            // The paid spin starts the wheel, which, its spin button left, spins itself and pays its coins, or begins its free spins (its
            // trigger popup shown), played to their end; the machine goes back to idle, the balance the server's less the bet and plus the
            // spin's and the wheel's wins (the free spins', the last's telling them all), as the session holds it; the footer's win the coins'.
            // Recovered, the start plays the wheel left open (its recovery, entered as the machine starts) to its end and idle, its coins paid once.
            // Its jackpot: the panel shows its multiplier times the bet, the wheel's jackpot popup that amount won.
            static IEnumerable<Evtero.Scene.V2.SceneObject> All(Evtero.Scene.V2.SceneObject node) => node.Children.SelectMany(All).Prepend(node);
            var popups = new HashSet<string>();
            var totals = new HashSet<string>();
            bool Seen()
            {
                var shown = host.Game.Children.OfType<Evtero.Scene.V2.SceneObject>().SelectMany(All).OfType<Evtero.Scene.V2ToV3Migration.SceneObject2Node>().Select(popup => popup.Node).ToList();
                popups.UnionWith(shown.Where(popup => popup.BfSearch<ButtonNode>("close_button") != null).Select(popup => popup.BfSearch<BitmapTextNode>("win_text").TextRenderer.Text));
                totals.UnionWith(shown.Select(popup => popup.BfSearch<BitmapTextNode>("total_win_text")?.TextRenderer.Text).Where(text => !string.IsNullOrEmpty(text)));
                return true;
            }
            string Panel() => ReelsEngine.V2ToV3Migration.GameComponentExtensions.FindById<AbstractTextRendererNode>(
                machineScope.Resolve<ZALVETIA.Machines.Slot.Scene.ISlotSceneProvider>().SlotScene, "jackpot_major").TextRenderer.Text;
            var pool = (250 * configuration.Bets[0]).ToString("N0", System.Globalization.CultureInfo.InvariantCulture);
            Assert.Equal(jackpot ? pool : "0", Panel());
            if (jackpot)
            {
                // A bet changed at idle: the panel shows the multiplier times the new bet, and times the first again as it is changed back.
                host.OnGameThread(game.FooterComponent.Footer.SlotFooter.IncreaseButton.DoClick);
                host.RunUntil(() => Panel() == (250 * configuration.Bets[1]).ToString("N0", System.Globalization.CultureInfo.InvariantCulture), "the panel follows the bet");
                host.OnGameThread(game.FooterComponent.Footer.SlotFooter.DecreaseButton.DoClick);
                host.RunUntil(() => Panel() == pool, "the panel follows the bet back");
            }
            configuration.WheelJackpots.Remove(0);
            if (!recovered)
                host.OnGameThread(game.FooterComponent.Footer.SlotFooter.SpinButton.DoClick);
            host.RunUntil(() => Seen() && visited.Contains("Idle") && ReelsStates.ActiveStateIs(game.ReelsGame.GameLogic, ReelsStates.Idle), "the wheel ends in idle");
            Assert.Equal(recovered ? new[] { "Idle" } : freeSpins ? new[] { "Stop", "Bonus", "Scatter" }.Concat(Enumerable.Repeat(new[] { "FreeSpin", "Stop" }, 7).SelectMany(step => step)).Concat(new[] { "EndOfFreeSpins", "Idle" }).ToArray()
                : new[] { "Stop", "Bonus", "RegularSpin", "Idle" }, visited);
            Assert.Equal(recovered ? new bool[0] : new[] { superWheel }, super);
            var last = machineScope.Resolve<IResponseProvider<ZALVETIA.Machines.Slot.Slot.Slot450.Model.Slot450MaasSpinModel>>().Current;
            var won = freeSpins ? wins[^1] : last.WinAmount + (spinAgain ? last.FreeSpinAccumulatedWin : 0);
            Assert.Equal(jackpot ? new[] { pool } : new string[0], popups);
            // The wheel's end popup (none after its free spins, where it paid only a jackpot or in its recovery) shows its coins, not the mini's amount.
            Assert.Equal(freeSpins || jackpot && !spinAgain || recovered ? new string[0] : new[] { won.ToString("#,0", System.Globalization.CultureInfo.InvariantCulture) }, totals);
            Assert.Equal(jackpot ? pool : "0", Panel());
            if (!freeSpins)
            {
                Assert.Contains(won, jackpot && !spinAgain ? new[] { 250 * configuration.Bets[0] } : new[] { 2, 5 }.Select(bets => ((jackpot ? 250 : 0) + bets) * configuration.Bets[0]));
                Assert.Equal(won, machineScope.Resolve<ZALVETIA.Machines.Shared.Slot.Footer.WinAmount.FooterWinAmountController>().CurrentWinAmount);
            }
            Assert.Equal((recovered ? before : GameServer.StartingBalance - configuration.Bets[0] + wins[0]) + won, server.Balance);
            Assert.Equal(server.Balance, machineScope.Resolve<GameSession>().CurrentCoins);
            Assert.Empty(errors.Errors);
            Assert.Empty(host.LoggedErrors);
        }

        [Theory]
        [InlineData(369, typeof(Slot369Builder))]
        [InlineData(405, typeof(Slot405Builder))]
        public async Task Slot369_and_405_built_by_their_builders_through_the_factory_start_and_spin(int slot369, System.Type builderType)
        {
            using var host = CheckedHost();
            await using var server = await GameServer.StartAsync(0, slot369);
            var configuration = server.Configuration(slot369);
            // (no scatters' free spins, nor 405's wheel)
            (configuration.ScattersForFreeSpins, configuration.WheelForIcons) = (int.MaxValue, int.MaxValue);
            ILifetimeScope machineScope = null;
            var game = await SlotFactoryTests.StartAsync(host, server, slot369, builderType, new EventAggregator(), register: builder =>
            {
                builder.RegisterInstance(host.Game).As<Game>().ExternallyOwned();
                builder.RegisterInstance(new RequestConveyorWithSessionCheck(server.Url, () => new HttpClient())).As<IRequestConveyorWithSessionCheck>();
                builder.RegisterType<AppServices>().As<Slots.Common.Scene.Resources.IFaceliftFeatureChecker>()
                    .As<Slots.Common.Scene.Resources.ISkinableUnitKeeper>().As<Slots.Common.FeatureChecker.IFeaturesChecker>().SingleInstance();
                builder.RegisterBuildCallback(container => container.ChildLifetimeScopeBeginning += (_, machine) =>
                    machine.LifetimeScope.ChildLifetimeScopeBeginning += (_, module) => machineScope ??= module.LifetimeScope);
            }, files: Slot369Files(), customConfig: "{JackpotConfig: {TypeToIdMapping: {MINI: 0, MINOR: 1, MAJOR: 2, MEGA: 3}}}", gameConfig: Slot442GameConfig);

            // Its generic state machine rests at idle on the start its route answered; a spin's answer on its spin route stops
            // its reels on the answer's field, the machine idle again, the server's balance less the bet and plus the win.
            var machine = machineScope.Resolve<IGameStateMachine<SpinResponse>>();
            Assert.True(machine.ActiveStateIs("Idle"));
            var start = game.ResponseWrapper.REStartGameResponse;
            host.OnGameThread(game.FooterComponent.Footer.SlotFooter.SpinButton.DoClick);
            host.RunUntil(() => ReelsStates.ActiveStateIs(game.ReelsGame.GameLogic, ReelsStates.Idle) && machine.ActiveStateIs("Idle")
                && machine.GetStop().CurrentResponse != start.SpinResponse && game.ReelsGame.ReelEngine.GetStopedEntity(0, 0) != null, "the spin ends");
            var spin = machine.GetStop().CurrentResponse;
            for (var reel = 0; reel < 5; reel++)
            {
                for (var row = 0; row < 3; row++)
                {
                    Assert.Equal(spin.ViewReels[reel][row], game.ReelsGame.ReelEngine.GetStopedIconIndex(reel, row));
                }
            }
            Assert.Equal(GameServer.StartingBalance - configuration.Bets[0] + spin.WinAmount, server.Balance);
        }

        /// <summary>369's and 405's files: their scene (its reels' icons and lines' holders, its info button) and its frame lines.</summary>
        private static Dictionary<string, string> Slot369Files() => new Dictionary<string, string>
        {
            ["slot/scene.object"] = "node icons_holder 500x300\nnode lines_holder 500x300\nbutton btn_info",
            ["slot/frame_lines.polyline"] = Slot442Lines(20, 5),
        };

        [Fact]
        public async Task Slot408_built_by_its_builder_through_the_factory_starts_and_spins()
        {
            const int slot408 = 408;
            using var host = CheckedHost();
            await using var server = await GameServer.StartAsync(0, slot408);
            var configuration = server.Configuration(slot408);
            configuration.ScattersForFreeSpins = int.MaxValue;
            // Its first three reels all of one icon: every line wins, the last (20, as the stand-in numbers lines from 1) too.
            for (var reel = 0; reel < 3; reel++)
                configuration.Reels[reel] = configuration.Reels[reel].ConvertAll(_ => 1);
            ILifetimeScope machineScope = null;
            var game = await SlotFactoryTests.StartAsync(host, server, slot408, typeof(Slot408Builder), new EventAggregator(), register: builder =>
            {
                builder.RegisterInstance(host.Game).As<Game>().ExternallyOwned();
                builder.RegisterInstance(new RequestConveyorWithSessionCheck(server.Url, () => new HttpClient())).As<IRequestConveyorWithSessionCheck>();
                builder.RegisterType<AppServices>().As<Slots.Common.Scene.Resources.IFaceliftFeatureChecker>()
                    .As<Slots.Common.Scene.Resources.ISkinableUnitKeeper>().As<Slots.Common.FeatureChecker.IFeaturesChecker>().SingleInstance();
                builder.RegisterBuildCallback(container => container.ChildLifetimeScopeBeginning += (_, machine) =>
                    machine.LifetimeScope.ChildLifetimeScopeBeginning += (_, module) => machineScope ??= module.LifetimeScope);
            }, files: Slot408Files(), gameConfig: Slot442GameConfig.Replace("\"regularSpinConfig\": {", "\"regularSpinConfig\": {\"blinkDuration\": 20, "));

            // Its generic state machine rests at idle on the start its route answered.
            var machine = machineScope.Resolve<IGameStateMachine<SpinResponse>>();
            Assert.True(machine.ActiveStateIs("Idle"));
            var start = game.ResponseWrapper.REStartGameResponse;

            // A spin's answer, on its routes, goes to its one engine: its reels stop on the answer; the machine is idle again,
            // the server's balance less the bet and plus the win.
            var engine = machineScope.Resolve<IMultiReelEngine>().ReelEngines[0];
            host.OnGameThread(game.FooterComponent.Footer.SlotFooter.SpinButton.DoClick);
            host.RunUntil(() => ReelsStates.ActiveStateIs(game.ReelsGame.GameLogic, ReelsStates.Idle) && machine.ActiveStateIs("Idle")
                && machine.GetStop().CurrentResponse != start.SpinResponse && engine.GetStopedIconIndex(0, 0) >= 0, "the spin ends");
            var spin = machine.GetStop().CurrentResponse;
            for (var reel = 0; reel < 5; reel++)
            {
                for (var row = 0; row < 3; row++)
                {
                    Assert.Equal(spin.ViewReels[reel][row], engine.GetStopedIconIndex(reel, row));
                }
            }
            Assert.Equal(GameServer.StartingBalance - configuration.Bets[0] + spin.WinAmount, server.Balance);
            // Its win lines play to their end (its blinks made short): all drawn (the line model's last among them, the stand-in's line 20), then one by one.
            var renderer = machineScope.Resolve<ZALVETIA.Machines.Core.ReelsSceneObjects.IReelsLinesObject>();
            var lastLine = machineScope.Resolve<ZALVETIA.Machines.Shared.Slot.EnvironmentComponents.Decorators.ILineModelProvider>().LineModel.GetLine(19);
            var drawn = false;
            host.RunUntil(() => (drawn |= renderer.DrawableLines.Contains(lastLine)) && renderer.DrawableLines.Count == 0, "the win lines end");
            Assert.Empty(host.LoggedErrors);
        }

        /// <summary>408's files: its scene (its engine's icon holder and lines' holder, its watermarks' holders, its info
        /// button) and its engine's frame lines.</summary>
        private static Dictionary<string, string> Slot408Files() => new Dictionary<string, string>
        {
            ["slot/scene.object"] = "node icons_holder_0 500x300\nnode lines_holder_0 500x300\nnode frame_holder_top 500x300\n"
                + "node frame_holder_bottom 500x300\nbutton btn_info",
            ["slot/frame_lines_0.polyline"] = Slot442Lines(20, 5),
            // (its watermarks' scenes)
            ["slot/frame/frame_top.object"] = "control root",
            ["slot/frame/frame_bottom.object"] = "control root",
        };

        [Fact]
        public async Task Slot451_built_by_its_builder_through_the_factory_starts_and_spins()
        {
            const int slot451 = 451;
            using var host = CheckedHost();
            await using var server = await GameServer.StartAsync(0, slot451);
            // Its field: 5 reels of 3 rows, no free spins; its last reel all scatters (its config's blue ones), the others none.
            var configuration = server.Configuration(slot451);
            configuration.ScattersForFreeSpins = int.MaxValue;
            configuration.Reels = configuration.Reels.ConvertAll(strip => strip.ConvertAll(icon => icon == configuration.ScatterIcon ? 1 : icon));
            configuration.Reels[4] = configuration.Reels[4].ConvertAll(_ => configuration.ScatterIcon);
            ILifetimeScope machineScope = null;
            var errors = new FeatureErrors();
            var game = await SlotFactoryTests.StartAsync(host, server, slot451, typeof(Slot451Builder), new EventAggregator(), register: builder =>
            {
                // As the program's bootstrapper registers its game and its feature errors' stream.
                builder.RegisterInstance(host.Game).As<Game>().ExternallyOwned();
                builder.RegisterInstance(errors).As<Slots.Common.Analytics.EventStreaming.IFeaturesErrorsEventStream>();
                builder.RegisterInstance(new RequestConveyorWithSessionCheck(server.Url, () => new HttpClient())).As<IRequestConveyorWithSessionCheck>();
                builder.RegisterType<AppServices>().As<Slots.Common.Scene.Resources.IFaceliftFeatureChecker>()
                    .As<Slots.Common.Scene.Resources.ISkinableUnitKeeper>().As<Slots.Common.FeatureChecker.IFeaturesChecker>().SingleInstance();
                builder.RegisterBuildCallback(container => container.ChildLifetimeScopeBeginning += (_, machine) =>
                    machine.LifetimeScope.ChildLifetimeScopeBeginning += (_, module) => machineScope ??= module.LifetimeScope);
            }, files: Slot451Files(), customConfig: Slot451Config, gameConfig: Slot442GameConfig);

            // Its generic state machine rests at idle on the start its route answered.
            var machine = machineScope.Resolve<IGameStateMachine<SpinResponse>>();
            Assert.True(machine.ActiveStateIs("Idle"));
            var start = game.ResponseWrapper.REStartGameResponse;

            // A spin's answer goes to its regular engine, which stops on it; its scatters fly to their bowl, which plays its
            // hit; the machine is idle again, the server's balance less the bet and plus the win.
            var engine = machineScope.Resolve<IMultiReelEngine>().ReelEngines[0];
            var scene = machineScope.Resolve<ZALVETIA.Machines.Slot.Scene.ISlotSceneProvider>().SlotScene;
            string State(string id) => ReelsEngine.V2ToV3Migration.GameComponentExtensions.FindById<ControlNode>(scene, id).StateMachine.GetActiveStates().FirstOrDefault()?.Id;
            host.OnGameThread(game.FooterComponent.Footer.SlotFooter.SpinButton.DoClick);
            host.RunUntil(() => ReelsStates.ActiveStateIs(game.ReelsGame.GameLogic, ReelsStates.Idle) && machine.ActiveStateIs("Idle")
                && machine.GetStop().CurrentResponse != start.SpinResponse && engine.GetStopedIconIndex(0, 0) >= 0 && State("hit_anim") == "hit", "the spin ends");
            // Each scatter's own fly item (its cell's, row by row) flew; the others did not.
            Assert.Equal(new[] { 4, 9, 14 }, Enumerable.Range(0, 15).Where(item => State($"item_{item}") == "anim"));
            var spin = machine.GetStop().CurrentResponse;
            for (var reel = 0; reel < 5; reel++)
            {
                for (var row = 0; row < 3; row++)
                {
                    Assert.Equal(spin.ViewReels[reel][row], engine.GetStopedIconIndex(reel, row));
                }
            }
            Assert.Equal(GameServer.StartingBalance - configuration.Bets[0] + spin.WinAmount, server.Balance);
            Assert.Empty(errors.Errors);
        }

        [Fact]
        public async Task Slot451_win_lines_play_the_reel_sounds_of_their_spins_kind()
        {
            const int slot451 = 451;
            using var host = CheckedHost();
            await using var server = await GameServer.StartAsync(0, slot451);
            ILifetimeScope machineScope = null;
            await SlotFactoryTests.StartAsync(host, server, slot451, typeof(Slot451Builder), new EventAggregator(), register: builder =>
            {
                builder.RegisterInstance(host.Game).As<Game>().ExternallyOwned();
                builder.RegisterInstance(new FeatureErrors()).As<Slots.Common.Analytics.EventStreaming.IFeaturesErrorsEventStream>();
                builder.RegisterInstance(new RequestConveyorWithSessionCheck(server.Url, () => new HttpClient())).As<IRequestConveyorWithSessionCheck>();
                builder.RegisterType<AppServices>().As<Slots.Common.Scene.Resources.IFaceliftFeatureChecker>()
                    .As<Slots.Common.Scene.Resources.ISkinableUnitKeeper>().As<Slots.Common.FeatureChecker.IFeaturesChecker>().SingleInstance();
                builder.RegisterBuildCallback(container => container.ChildLifetimeScopeBeginning += (_, machine) =>
                    machine.LifetimeScope.ChildLifetimeScopeBeginning += (_, module) => machineScope ??= module.LifetimeScope);
            }, files: Slot451Files(), customConfig: Slot451Config, gameConfig: Slot442GameConfig);

            // The regular spin's win lines play the regular reel sounds, the single slot's free spins' lines the free spins' ones.
            static object Sounds(object provider) => provider.GetType().GetField("_soundModel", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(provider);
            Assert.Same(machineScope.ResolveNamed<ZALVETIA.Machines.Core.Sounds.IReelSoundModel>("RegularSounds"),
                Sounds(machineScope.Resolve<ISlotActionProvider<ZALVETIA.Machines.Slot.Actions.Lines.WinLineActionType>>()));
            Assert.Same(machineScope.ResolveNamed<ZALVETIA.Machines.Core.Sounds.IReelSoundModel>("FreeSpinsSounds"),
                Sounds(machineScope.ResolveKeyed<ISlotActionProvider<ZALVETIA.Machines.Slot.Actions.Lines.WinLineActionType>>("SingleSlot")));
        }

        /// <summary>
        /// The kinds of 451's free spins (the bowls its scatters fill, each on a reel from the last on), begun as the mini game's
        /// answer gives them (their background, and the double grid's switch for the kinds with yellow), the flights that its
        /// kind's processors play (its scatters' fly items, on the single grid or each field of the double one, the free spins'
        /// and end steps, with the multiplier or not), and its multiplier's text at the end (as its milestones told it).
        /// </summary>
        [Theory]
        [InlineData(0, new[] { "blue" }, "Stop,MiniGame,blue anim,BeginFreeSpins,static,fs,FreeSpin,Stop,FreeSpin,blue anim_mult,win,Stop,EndOfFreeSpins,blue anim_mult,win,default,bg,Idle", "7x")]
        [InlineData(2, new[] { "red" }, "Stop,MiniGame,red anim,BeginFreeSpins,fs,FreeSpin,Stop,FreeSpin,red anim,Stop,EndOfFreeSpins,red anim,default,bg,Idle", "1x")]
        [InlineData(4, new[] { "blue", "red" }, "Stop,MiniGame,red anim,blue anim,BeginFreeSpins,static,fs,FreeSpin,Stop,FreeSpin,red anim,blue anim,Stop,EndOfFreeSpins,red anim,blue anim_mult,win,default,bg,Idle", "7x")]
        [InlineData(1, new[] { "yellow" }, "Stop,MiniGame,yellow anim,BeginFreeSpins,fs_double,slot_1 show,FreeSpin,Stop,FreeSpin,yellow left anim,yellow right anim,Stop,EndOfFreeSpins,bg,slot_1 hide,Idle", null)]
        [InlineData(3, new[] { "blue", "yellow" }, "Stop,MiniGame,yellow anim,blue anim,BeginFreeSpins,static,fs_double,slot_1 show,FreeSpin,Stop,FreeSpin,yellow left anim,yellow right anim,blue left anim_mult,blue right anim_mult,win,Stop,EndOfFreeSpins,default,bg,slot_1 hide,Idle", "7x")]
        [InlineData(5, new[] { "yellow", "red" }, "Stop,MiniGame,red anim,yellow anim,BeginFreeSpins,fs_double,slot_1 show,FreeSpin,Stop,FreeSpin,red left anim,red right anim,yellow left anim,yellow right anim,Stop,EndOfFreeSpins,bg,slot_1 hide,Idle", null)]
        [InlineData(6, new[] { "blue", "red", "yellow" }, "Stop,MiniGame,yellow anim,red anim,blue anim,BeginFreeSpins,static,fs_double,slot_1 show,FreeSpin,Stop,FreeSpin,yellow left anim,yellow right anim,red left anim,red right anim,blue left anim,blue right anim,Stop,EndOfFreeSpins,default,bg,slot_1 hide,Idle", "1x")]
        // Its wheel's super jackpot icon (62) on each free spin: the red post- and end processors spin the wheel to its sector and
        // show the jackpot with the free spins' multiplier.
        [InlineData(4, new[] { "blue", "red" }, "Stop,MiniGame,red anim,blue anim,BeginFreeSpins,static,fs,FreeSpin,Stop,FreeSpin,red anim,blue anim,Stop,EndOfFreeSpins,red anim,blue anim_mult,win,default,bg,Idle", "7x", 62)]
        public async Task Slot451_plays_the_mini_game_a_spin_opens_and_its_free_spins_of_its_bowls_kind_back_to_idle(int mode, string[] bowls, string steps, string multiplier, int wheelIcon = 0)
        {
            const int slot451 = 451;
            using var host = CheckedHost();
            await using var server = await GameServer.StartAsync(0, slot451);
            // Every paid spin opens its mini game, which gives two free spins; no scatters' free spins; its last reels all of the
            // row's scatters (blue: 10, the one with the multiplier; red: 14, yellow: 15, invented), which fill their bowls.
            var configuration = server.Configuration(slot451);
            configuration.ScattersForFreeSpins = int.MaxValue;
            configuration.MiniGameForIcons = 0;
            configuration.FreeSpinsWon = 2;
            configuration.OrbIcons[14] = "red";
            configuration.OrbIcons[15] = "yellow";
            var icons = new Dictionary<string, int> { ["blue"] = 10, ["red"] = 14, ["yellow"] = 15 };
            configuration.Reels = configuration.Reels.ConvertAll(strip => strip.ConvertAll(icon => icon == configuration.ScatterIcon ? 1 : icon));
            // No line wins.
            configuration.Prizes.Clear();
            for (var bowl = 0; bowl < bowls.Length; bowl++)
                configuration.Reels[4 - bowl] = configuration.Reels[4 - bowl].ConvertAll(_ => icons[bowls[bowl]]);
            // The wheel's icon once on the first reel of each spin.
            if (wheelIcon != 0)
                configuration.Reels[0] = new List<int> { wheelIcon, 1, 1 };
            ILifetimeScope machineScope = null;
            var errors = new FeatureErrors();
            var files = Slot451Files();
            // Its wheel's popup (the wheel's sectors' nodes, item_N, play their win) and its jackpots' popups (their extra multiplier).
            files["slot/popups/wheel/scene.object"] = "control wheel_container show hide\nnode wheel" + string.Concat(Enumerable.Range(0, 8).Select(item => $"\ncontrol item_{item} win @wheel"));
            foreach (var jackpot in new[] { "mini", "minor", "major", "grand", "super" })
                files[$"slot/popups/jackpot_{jackpot}/scene.object"] = "control root show hide\ntext win_text\nbutton close_button\ntext multiplier_text\ncontrol multiplier_dynamic play hide";
            // Its mini game's choice popup: the free spins' modes, the two items to choose from.
            files["game451/slot/popups/choosefeature/bonusPopup.object"] = "control FS_popups 0 1 2 3 4 5 6 default\nnode items\nbutton item_0 @items\nbutton item_1 @items\n"
                + "control select_sound mute play";
            // Its free spins' multiplier, the slot's background and its grids (slot_N, its modes'), which the free spins' processors switch;
            // its scatters' fly items (the blue single grid's are its files'), a cell's each, on the single grid and the double one.
            files["slot/scene.object"] += "\ncontrol multiplier_counter static default win\ntext txt_multiplier @multiplier_counter\ncontrol slot_ctrl bg fs fs_double"
                + "\ncontrol slot_0 show hide\ncontrol slot_1 show hide" + string.Concat(new[] { ("red", 15), ("yellow", 15), ("blue_double", 30), ("red_double", 30), ("yellow_double", 30) }
                    .Select(fly => $"\nnode travel_scat_{fly.Item1}" + string.Concat(Enumerable.Range(0, fly.Item2).Select(item => $"\ncontrol item_{item} anim anim_mult @travel_scat_{fly.Item1}"))));
            // Its free spins' start and end popups (with a win and without).
            foreach (var popup in new[] { "start_freespins", "end_freespins", "end_freespins_nowin" })
                files[$"slot/popups/{popup}/scene.object"] = "control root show hide\ntext freespins_text\ntext win_text";
            var scatters = Slot451Config.Replace("ScatIcons: [10], BgScatIcons: [10], ScatIconsByColor: {blue: 10}, ScatColorsById: {10: 'blue'}, BowlsTagByIconId: {10: 'blue'}",
                "RedScatId: 14, GoldScatId: 15, ScatIcons: [10, 14, 15], BgScatIcons: [10, 14, 15], ScatIconsByColor: {blue: 10, red: 14, yellow: 15}, "
                + "ScatColorsById: {10: 'blue', 14: 'red', 15: 'yellow'}, BowlsTagByIconId: {10: 'blue', 14: 'red', 15: 'yellow'}");
            var game = await SlotFactoryTests.StartAsync(host, server, slot451, typeof(Slot451Builder), new EventAggregator(), register: builder =>
            {
                // As the program registers them: its game and the plugin screen that shows the machine (the popup's stage).
                builder.RegisterInstance(host.Game).As<Game>().ExternallyOwned();
                builder.RegisterInstance(new PluginScreen(new ComponentManager(host.Game), host.Game));
                builder.RegisterInstance(errors).As<Slots.Common.Analytics.EventStreaming.IFeaturesErrorsEventStream>();
                builder.RegisterInstance(new RequestConveyorWithSessionCheck(server.Url, () => new HttpClient())).As<IRequestConveyorWithSessionCheck>();
                builder.RegisterType<AppServices>().As<Slots.Common.Scene.Resources.IFaceliftFeatureChecker>()
                    .As<Slots.Common.Scene.Resources.ISkinableUnitKeeper>().As<Slots.Common.FeatureChecker.IFeaturesChecker>().SingleInstance();
                builder.RegisterBuildCallback(container => container.ChildLifetimeScopeBeginning += (_, machine) =>
                    machine.LifetimeScope.ChildLifetimeScopeBeginning += (_, module) => machineScope ??= module.LifetimeScope);
            }, files: files, customConfig: scatters, gameConfig: Slot442GameConfig);
            var machine = machineScope.Resolve<IGameStateMachine<SpinResponse>>();
            var visited = new List<string>();
            foreach (var state in new[] { "Stop", "MiniGame", "BeginFreeSpins", "Scatter", "FreeSpin", "EndOfFreeSpins", "Idle" })
            {
                machine.GetState<Evtero.Fsm.BaseState>(state).Entering += () => visited.Add(state);
            }
            // Each scatter's flight (its fly item's animation, the last row's: on the single grid, the double one's left and right fields),
            // the multiplier's animations, the background and the double grid's switch in their steps' order (the paid spin's plain
            // flight plays unawaited: Slot451_built_... has it).
            var scene = machineScope.Resolve<ZALVETIA.Machines.Slot.Scene.ISlotSceneProvider>().SlotScene;
            ControlNode Control(string id) => ReelsEngine.V2ToV3Migration.GameComponentExtensions.FindById<ControlNode>(scene, id);
            string State(string id) => Control(id).StateMachine.GetActiveStates().FirstOrDefault()?.Id;
            void Watch(ControlNode control, string name) => control.StateMachine.EventPosted += animation => visited.Add($"{name}{((Evtero.Events.ParamEvent<string>)animation).Param}");
            foreach (var (bowl, reel) in bowls.Select((bowl, index) => (bowl, 4 - index)))
            {
                foreach (var (holder, item, name) in new[] { ("", 10 + reel, ""), ("_double", 20 + reel, " left"), ("_double", 25 + reel, " right") })
                    Watch(ReelsEngine.V2ToV3Migration.GameComponentExtensions.FindById<ContainerNode>(scene, $"travel_scat_{bowl}{holder}").FindById<ControlNode>($"item_{item}"), $"{bowl}{name} ");
            }
            Watch(Control("multiplier_counter"), "");
            Watch(Control("slot_ctrl"), "");
            Watch(Control("slot_1"), "slot_1 ");

            // The spin stops into the mini game, whose popup (showing the kind the spin told) the player answers with the first item.
            host.OnGameThread(game.FooterComponent.Footer.SlotFooter.SpinButton.DoClick);
            static IEnumerable<Evtero.Scene.V2.SceneObject> All(Evtero.Scene.V2.SceneObject node) => node.Children.SelectMany(All).Prepend(node);
            Evtero.Scene.V3.AbstractNode Popup() => host.Game.Children.OfType<Evtero.Scene.V2.SceneObject>().SelectMany(All)
                .OfType<Evtero.Scene.V2ToV3Migration.SceneObject2Node>().Select(popup => popup.Node).FirstOrDefault(popup => popup.BfSearch<ButtonNode>("item_0") != null);
            host.RunUntil(() => Popup() != null, "the mini game's popup opens");
            Assert.Equal(mode.ToString(), Popup().BfSearch<ControlNode>("FS_popups").StateMachine.GetActiveStates().FirstOrDefault()?.Id);
            host.OnGameThread(() => System.Threading.SynchronizationContext.Current.Post(_ => Popup().BfSearch<ButtonNode>("item_0").DoClick(), null));

            // Its answer (the mini game's route, the player's choice sent) gives the free spins of that kind, which play to their end
            // and idle; its end processor sets the multiplier and background back to the base game's. Seen on the way: each wheel's
            // won sector, each jackpot's popup (its extra multiplier, the win it counts up to) and the footer's highest win.
            var wheels = new Dictionary<Evtero.Scene.V3.AbstractNode, string>();
            var jackpots = new Dictionary<Evtero.Scene.V3.AbstractNode, string>();
            var footer = machineScope.Resolve<ZALVETIA.Machines.Shared.Slot.Footer.WinAmount.FooterWinAmountController>();
            long footerWin = 0;
            bool Seen()
            {
                foreach (var popup in host.Game.Children.OfType<Evtero.Scene.V2.SceneObject>().SelectMany(All).OfType<Evtero.Scene.V2ToV3Migration.SceneObject2Node>().Select(popup => popup.Node))
                {
                    var won = popup.BfSearch<ControlNode>("wheel_container") == null ? null : Enumerable.Range(0, 8).Select(item => popup.BfSearch<ControlNode>($"item_{item}"))
                        .FirstOrDefault(item => item.StateMachine.GetActiveStates().FirstOrDefault()?.Id == "win");
                    if (won != null)
                        wheels[popup] = won.Id;
                    if (popup.BfSearch<BitmapTextNode>("multiplier_text") is { } text)
                        jackpots[popup] = $"{text.TextRenderer.Text} {popup.BfSearch<BitmapTextNode>("win_text").TextRenderer.Text}";
                }
                footerWin = System.Math.Max(footerWin, footer.CurrentWinAmount);
                return true;
            }
            host.RunUntil(() => Seen() && visited.Contains("EndOfFreeSpins") && machine.ActiveStateIs("Idle") && ReelsStates.ActiveStateIs(game.ReelsGame.GameLogic, ReelsStates.Idle)
                && State("slot_ctrl") == "bg", "the free spins end in idle");
            // The kind's processors: the free spins' begin (its multiplier static, its background, the double grid's switch), the first
            // free spin's post-processor (its stop back to the next free spin) and the end processor, each its flights (with the
            // multiplier or not) and the multiplier's win where its milestone moved (the yellow kinds' and yellow-red's none).
            Assert.Equal(steps, string.Join(",", visited));
            Assert.Equal(mode, machine.GetStop().CurrentResponse.freeSpinModeId);
            Assert.Equal(multiplier == null ? "idle" : "default", State("multiplier_counter"));
            Assert.Equal(multiplier, Control("multiplier_counter").FindById<BitmapTextNode>("txt_multiplier").TextRenderer.Text);
            // A double grid's fields (its engines 1 and 2) stopped on the last free spin's two fields (its reels 0-4 and 5-9).
            var spin = machine.GetStop().CurrentResponse;
            var engines = machineScope.Resolve<IMultiReelEngine>().ReelEngines;
            Assert.Equal(server.Configuration(slot451).TwoFieldOrbModes.Contains(mode) ? 10 : 5, spin.ViewReels.Count);
            for (var reel = 0; reel < spin.ViewReels.Count && spin.ViewReels.Count == 10; reel++)
            {
                Assert.Equal(spin.ViewReels[reel], Enumerable.Range(0, 3).Select(row => engines[1 + reel / 5].GetStopedIconIndex(reel % 5, row)));
            }
            // Each free spin's wheel stopped on its icon's sector (62's first, 1), its super jackpot shown with the free spins'
            // multiplier as that spin left it (4, then 7: three multiplier scatters a free spin) and counted up to its prize (100
            // times the bet) times it; the footer's win and the balance the jackpots' sum, the session's coins the server's.
            var prize = 100 * configuration.Bets[0];
            Assert.Equal(wheelIcon == 0 ? new string[0] : new[] { "item_1", "item_1" }, wheels.Values);
            Assert.Equal(wheelIcon == 0 ? new string[0] : new[] { $"x4 {prize * 4:N0}", $"x7 {prize * 7:N0}" }, jackpots.Values);
            Assert.Equal(wheelIcon == 0 ? 0 : prize * 11, footerWin);
            Assert.Equal(GameServer.StartingBalance - configuration.Bets[0] + footerWin, server.Balance);
            Assert.Equal(server.Balance, machineScope.Resolve<GameSession>().CurrentCoins);
            Assert.Empty(errors.Errors);
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        [InlineData(true, true)]
        public async Task Slot421_built_by_its_builder_through_the_factory_starts_and_spins(bool beltAwards, bool beltProgress = false)
        {
            const int slot421 = 421;
            using var host = CheckedHost();
            await using var server = await GameServer.StartAsync(0, slot421);
            // Its field: 5 reels of 3 rows, no free spins; its prize belts as the stand-in holds them. Belt awards: reel 1 all
            // scatters (10), none on the others, each winning the coin prize of the belt over it (position 2: twice the bet; with the
            // belt's progress, the stand-in's BeltProgress, the spin moves the belt one prize, position 3: three times the bet).
            var configuration = server.Configuration(slot421);
            configuration.ScattersForFreeSpins = int.MaxValue;
            configuration.BeltAwards = beltAwards;
            configuration.BeltProgress = beltProgress;
            if (beltAwards)
                configuration.Reels = configuration.Reels.Select((strip, reel) => strip.ConvertAll(icon => reel == 1 ? 10 : icon == 10 ? 9 : icon)).ToList();
            ILifetimeScope machineScope = null;
            // The player's session as the lobby leaves it (421's start takes the player's status from it).
            var session = new GameSession();
            session.UpdateData(null, new UserStatusModel { BalanceInCoins = GameServer.StartingBalance });
            var game = await SlotFactoryTests.StartAsync(host, server, slot421, typeof(Slot421Builder), new EventAggregator(), register: builder =>
            {
                // As the program's bootstrapper registers its game (421's watermark draws on it).
                builder.RegisterInstance(host.Game).As<Game>().ExternallyOwned();
                builder.RegisterInstance(new RequestConveyorWithSessionCheck(server.Url, () => new HttpClient())).As<IRequestConveyorWithSessionCheck>();
                builder.RegisterType<AppServices>().As<Slots.Common.Scene.Resources.IFaceliftFeatureChecker>()
                    .As<Slots.Common.Scene.Resources.ISkinableUnitKeeper>().As<Slots.Common.FeatureChecker.IFeaturesChecker>().SingleInstance();
                builder.RegisterBuildCallback(container => container.ChildLifetimeScopeBeginning += (_, machine) =>
                    machine.LifetimeScope.ChildLifetimeScopeBeginning += (_, module) => machineScope ??= module.LifetimeScope);
            }, files: Slot421Files(), session: session, customConfig: Slot421Config, gameConfig: Slot442GameConfig);

            // Its game asks the screen for the orientation its builder factory starts it in.
            Assert.Equal(Slots.Common.Screen.GameOrientation.Portrait, host.Game.ScreenManager.Orientation);
            // Its generic state machine rests at idle on the start its route answered, its prize bar's carts on the start's belt.
            var machine = machineScope.Resolve<IGameStateMachine<SpinResponse>>();
            Assert.True(machine.ActiveStateIs("Idle"));
            var start = game.ResponseWrapper.REStartGameResponse;
            Assert.Equal(System.Linq.Enumerable.Range(1, configuration.BeltPrizes),
                machineScope.Resolve<ZALVETIA.Machines.Slot.Slot.Slot421.PrizeBar.Slot421PrizeBarCacheIdsProvider>().PozitionIndexes);

            // A spin's answer lands on its reels; the machine is idle again (its stop's workers done: the scatters' prizes shown),
            // the server's balance less the bet and plus the win (the belt's prizes in it), as the session holds it.
            var idle = false;
            machine.GetState<Evtero.Fsm.BaseState>("Idle").Entered += () => idle = true;
            host.OnGameThread(game.FooterComponent.Footer.SlotFooter.SpinButton.DoClick);
            var footer = machineScope.Resolve<ZALVETIA.Machines.Shared.Slot.Footer.IFooterFreeSpinsTotalWinController>();
            var totals = new List<long>();
            host.RunUntil(() =>
            {
                if (footer.CurrentTotalWin != 0 && footer.CurrentTotalWin != totals.LastOrDefault())
                    totals.Add(footer.CurrentTotalWin);
                return ReelsStates.ActiveStateIs(game.ReelsGame.GameLogic, ReelsStates.Idle) && idle;
            }, "the spin ends");
            var spin = machine.GetStop().CurrentResponse;
            for (var reel = 0; reel < 5; reel++)
            {
                for (var row = 0; row < 3; row++)
                {
                    Assert.Equal(spin.ViewReels[reel][row], game.ReelsGame.ReelEngine.GetStopedIconIndex(reel, row));
                }
            }
            Assert.Equal(GameServer.StartingBalance - configuration.Bets[0] + spin.WinAmount, server.Balance);
            Assert.Equal(beltAwards, machineScope.Resolve<ZALVETIA.Machines.Core.Conditions.IConditionProvider>()
                .GetCondition<ZALVETIA.Machines.Core.Conditions.ICondition>("IsScatterFeature").IsSatisfied());
            // The footer's total counts each scatter's prize up in turn (the belt's over its reel) to the spin's win.
            var prize = (beltProgress ? 3 : 2) * configuration.Bets[0];
            Assert.Equal(beltAwards ? new[] { prize, 2 * prize, 3 * prize } : new long[0], totals);
            if (beltAwards)
                Assert.Equal(3 * prize, spin.WinAmount);
            // Its prize bar's carts moved one prize as the spin started.
            Assert.Equal(System.Linq.Enumerable.Range(2, configuration.BeltPrizes - 1).Append(1),
                machineScope.Resolve<ZALVETIA.Machines.Slot.Slot.Slot421.PrizeBar.Slot421PrizeBarCacheIdsProvider>().PozitionIndexes);
            Assert.Equal(server.Balance, machineScope.Resolve<GameSession>().CurrentCoins);
            Assert.Empty(host.LoggedErrors);
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public async Task Slot421s_free_spins_play_from_a_spin_or_the_start_to_their_end_and_idle_and_pay_their_wins_once(bool recovered)
        {
            const int slot421 = 421;
            using var host = CheckedHost();
            await using var server = await GameServer.StartAsync(0, slot421);
            // Its field as Slot421_built_...'s; a paid spin's scatters (10) down reels 2 to 4 give two free spins, which give no more
            // (none counts as scatters once it stops). Reel 0's icons (1) each win on their own, so that every spin wins.
            var configuration = server.Configuration(slot421);
            configuration.FreeSpinsWon = 2;
            configuration.Reels = configuration.Reels.Select((strip, reel) => strip.ConvertAll(icon => reel >= 2 ? 10 : reel == 0 || icon == 10 ? 1 : icon)).ToList();
            configuration.Prizes[1] = new[] { 1, 1, 1, 1, 1 };
            // Recovered: the paid spin and the first free spin played before the start (the player left the machine), one left.
            using var http = new HttpClient();
            foreach (var (route, body) in recovered ? new[] { ("spin", $"{{\"betToken\": \"{configuration.Bets[0]}\", \"requestGUID\": \"1\"}}"), ("freeSpin", "{\"requestGUID\": \"2\"}") } : new (string, string)[0])
            {
                (await http.PostAsync($"{server.Url}/{slot421}/{route}", new StringContent(body))).EnsureSuccessStatusCode();
                configuration.ScattersForFreeSpins = int.MaxValue;
            }
            ILifetimeScope machineScope = null;
            // The lobby's session holds the balance as the spins played before the start left it (the server's).
            var session = new GameSession();
            session.UpdateData(null, new UserStatusModel { BalanceInCoins = server.Balance });
            var files = Slot421Files();
            foreach (var popup in new[] { "start_freespins", "end_freespins", "end_freespins_nowin" })
                files[$"slot/popups/{popup}/scene.object"] = "control root show hide\ntext freespins_text\ntext win_text";
            var game = await SlotFactoryTests.StartAsync(host, server, slot421, typeof(Slot421Builder), new EventAggregator(), register: builder =>
            {
                builder.RegisterInstance(host.Game).As<Game>().ExternallyOwned();
                builder.RegisterInstance(new PluginScreen(new ComponentManager(host.Game), host.Game));
                builder.RegisterInstance(new RequestConveyorWithSessionCheck(server.Url, () => new HttpClient())).As<IRequestConveyorWithSessionCheck>();
                builder.RegisterType<AppServices>().As<Slots.Common.Scene.Resources.IFaceliftFeatureChecker>()
                    .As<Slots.Common.Scene.Resources.ISkinableUnitKeeper>().As<Slots.Common.FeatureChecker.IFeaturesChecker>().SingleInstance();
                builder.RegisterBuildCallback(container => container.ChildLifetimeScopeBeginning += (_, machine) =>
                    machine.LifetimeScope.ChildLifetimeScopeBeginning += (_, module) => machineScope ??= module.LifetimeScope);
            }, files: files, session: session, customConfig: Slot421Config, gameConfig: Slot442GameConfig);
            var machine = machineScope.Resolve<IGameStateMachine<SpinResponse>>();
            var visited = new List<string>();
            foreach (var state in new[] { "Stop", "FreeSpin", "EndOfFreeSpins", "Idle" })
                machine.GetState<Evtero.Fsm.BaseState>(state).Entering += () => visited.Add(state);
            var wins = new List<long>();
            machine.GetState<Evtero.Fsm.BaseState>("Stop").Entering += () =>
            {
                configuration.ScattersForFreeSpins = int.MaxValue;
                wins.Add(machine.GetStop().CurrentResponse.WinAmount);
            };

            if (!recovered)
                host.OnGameThread(game.FooterComponent.Footer.SlotFooter.SpinButton.DoClick);
            host.RunUntil(() => visited.Contains("Idle") && ReelsStates.ActiveStateIs(game.ReelsGame.GameLogic, ReelsStates.Idle), "the free spins end in idle");
            Assert.Equal(new[] { "Stop", "FreeSpin", "Stop", "FreeSpin", "Stop", "EndOfFreeSpins", "Idle" }.Skip(recovered ? 3 : 0), visited);
            if (!recovered)
                Assert.Equal(GameServer.StartingBalance - configuration.Bets[0] + wins.Sum(), server.Balance);
            Assert.Equal(server.Balance, machineScope.Resolve<GameSession>().CurrentCoins);
            Assert.Empty(host.LoggedErrors);
        }

        [Fact]
        public async Task Slot421s_wheel_plays_from_a_spin_its_coin_prize_to_its_end_and_idle()
        {
            const int slot421 = 421;
            using var host = CheckedHost();
            await using var server = await GameServer.StartAsync(0, slot421);
            // Its field as Slot421_built_...'s, no free spins; a paid spin's icons 9 down reels 2 to 4 start its wheel, whose wedges
            // are coins (2 and 5 bets).
            var configuration = server.Configuration(slot421);
            configuration.ScattersForFreeSpins = int.MaxValue;
            configuration.WheelIcon = 9;
            configuration.WheelForIcons = 9;
            configuration.WheelCoins = new List<int> { 2, 5 };
            configuration.Reels = configuration.Reels.Select((strip, reel) => reel >= 2 ? strip.ConvertAll(_ => 9) : strip).ToList();
            ILifetimeScope machineScope = null;
            var session = new GameSession();
            session.UpdateData(null, new UserStatusModel { BalanceInCoins = GameServer.StartingBalance });
            // Its wheel (its container's rest state, the turning wheel, its wedges' nodes with their coins' texts, its spin button's
            // states, its background sound: their names its classes') and its start and end popups (their ids its controllers').
            var files = Slot421Files();
            files["slot/scene.object"] = files["slot/scene.object"].Replace("control wheel_container show hide", "control wheel_container show hide default")
                .Replace("button spin_button", "button spin_button up dis") + "\nnode wheel @wheel_content"
                + string.Concat(Enumerable.Range(0, 2).Select(item => $"\ncontrol item_{item} win static @wheel_content\ntext coin_text_{item} @wheel_content"));
            files["slot/sounds.object"] = "control bonus_wheel_bg sound stop_sound";
            foreach (var popup in new[] { "startWheelPopup", "endWheelPopup" })
                files[$"slot/popups/bonus_wheel/{popup}.object"] = "control root show hide\nmtext spin_count_text\nmtext total_win_text\nbutton start_button\nbutton back_button";
            var game = await SlotFactoryTests.StartAsync(host, server, slot421, typeof(Slot421Builder), new EventAggregator(), register: builder =>
            {
                builder.RegisterInstance(host.Game).As<Game>().ExternallyOwned();
                builder.RegisterInstance(new PluginScreen(new ComponentManager(host.Game), host.Game));
                builder.RegisterInstance(new RequestConveyorWithSessionCheck(server.Url, () => new HttpClient())).As<IRequestConveyorWithSessionCheck>();
                builder.RegisterType<AppServices>().As<Slots.Common.Scene.Resources.IFaceliftFeatureChecker>()
                    .As<Slots.Common.Scene.Resources.ISkinableUnitKeeper>().As<Slots.Common.FeatureChecker.IFeaturesChecker>().SingleInstance();
                builder.RegisterBuildCallback(container => container.ChildLifetimeScopeBeginning += (_, machine) =>
                    machine.LifetimeScope.ChildLifetimeScopeBeginning += (_, module) => machineScope ??= module.LifetimeScope);
            }, files: files, session: session, customConfig: Slot421Config, gameConfig: Slot442GameConfig);
            var machine = machineScope.Resolve<IGameStateMachine<SpinResponse>>();
            var (visited, wins) = Slot409Watched(machine, "Stop", "Bonus", "Idle");

            // The paid spin starts the wheel, which, its spin button left, spins itself onto the wedge the server drew and pays its
            // coins; the machine goes back to idle, the balance the server's less the bet and plus the spin's and the wheel's wins, as
            // the session holds it. Its start popup shows the wheel's counter that the server tells (the stand-in's 0).
            static IEnumerable<Evtero.Scene.V2.SceneObject> All(Evtero.Scene.V2.SceneObject node) => node.Children.SelectMany(All).Prepend(node);
            var counters = new HashSet<string>();
            bool Seen()
            {
                counters.UnionWith(host.Game.Children.OfType<Evtero.Scene.V2.SceneObject>().SelectMany(All).OfType<Evtero.Scene.V2ToV3Migration.SceneObject2Node>()
                    .Select(popup => popup.Node.BfSearch<TextBlockRendererNode>("spin_count_text")?.TextRenderer.Text).Where(text => !string.IsNullOrEmpty(text)));
                return true;
            }
            host.OnGameThread(game.FooterComponent.Footer.SlotFooter.SpinButton.DoClick);
            host.RunUntil(() => Seen() && visited.Contains("Idle") && ReelsStates.ActiveStateIs(game.ReelsGame.GameLogic, ReelsStates.Idle), "the wheel ends in idle");
            Assert.Equal(new[] { "Stop", "Bonus", "Idle" }, visited);
            Assert.Contains("0", counters);
            var wheel = machineScope.Resolve<IResponseProvider<ZALVETIA.Machines.Slot.Slot.Slot421.Model.Slot421MaasSpinModel>>().Current;
            Assert.Contains(wheel.WinAmount, new[] { 2 * configuration.Bets[0], 5 * configuration.Bets[0] });
            Assert.Equal(GameServer.StartingBalance - configuration.Bets[0] + wins[0] + wheel.WinAmount, server.Balance);
            Assert.Equal(server.Balance, machineScope.Resolve<GameSession>().CurrentCoins);
            Assert.Empty(host.LoggedErrors);
        }

        /// <summary>421's files: its scene (its icon holder, its prize bar's first two carts' holders, its backgrounds, its info
        /// button and tooltip, its precog).</summary>
        private static Dictionary<string, string> Slot421Files() => new Dictionary<string, string>
        {
            ["slot/scene.object"] = "node icons_holder 500x300\nnode slot_start\nnode nudge_holder\nnode cartHolder_0\nnode cartHolder_1\nnode belt_prizes\ncontrol bg_sides\ncontrol bg_0\ncontrol bg_1\n"
                + "control wheel_container show hide\nnode wheel_content\nbutton spin_button\n"
                + "button btn_info\ncontrol tooltip show hide\nbutton tooltip_btn\ncontrol precog show hide",
            // (its prize bar's carts, with the nodes and states Slot421CartUi posts; its watermark's scene)
            ["slot/features/cart.object"] = string.Join("\n", Enumerable.Range(0, 4).Select(skin => $"control cart_{skin}_states idle_00 move_out move move_in win"))
                + "\ncontrol item show_0 show_1 show_2 show_3\ncontrol value_0_states coins jackpots freespins\ncontrol value show hide_coin\ntext Coin_text",
            ["slot/frame/frame_top.object"] = "control root",
        };

        /// <summary>421's settings: its view of 5 reels of 3 rows, its icons as the stand-in's reels hold them (invented ids for
        /// its own icons), its prize bar's carts (as many as its belt holds).</summary>
        private static readonly string Slot421Config = "{ParamsConfig: {ReelCount: 5, LineCount: 3}, IconsConfig: {RegularIcons: [1, 2, 3, 4, 5, 6, 7, 8, 9], "
            + "WildIcons: [11], PriorityIconIds: [], ScatterIconId: 10, MinLine: 0, MaxLine: 2}, "
            + "CartsConfig: {BeltPrizesContainerId: \"belt_prizes\", QueueSize: 2, InitialCartsCount: 5, IndexOffset: 1, CartInTunnelIndex: 0}, "
            // Its precog: the scene's node and state its stop worker plays on a big win (invented, as 424's).
            + "PrecogConfig: {PrecogId: 'precog', AnimationState: 'show', WinMultiplier: 10}, "
            // Its super free spins' meter: the milestone it reads (its name invented; the stand-in tells none, so the meter stays).
            + "SuperFreeSpinMeterConfig: {Key: 'superFreeSpins'}, "
            // Its wheel: its turns' speeds and times, its sectors (the stand-in's two wedges) and its idle time before it spins itself.
            + "WheelConfig: {PreIdleAccelerateDuration: 200, IdleRotationsPerSecond: 0.5, AccelerateDuration: 200, RotationsPerSecond: 2, RotationDuration: 300, "
            + "DecelerateDuration: 300, StoppingPhase1PerSecond: 1.5, Stopping1To2Duration: 200, StoppingPhase2PerSecond: 1, Stopping2To3Duration: 200, "
            + "StoppingPhase3PerSecond: 0.8, Stopping3ToAnticipationDuration: 200, AnticipationPerSecond: 0.5, MinAngle: 20, MaxAngle: 40, StopDuration: 400, "
            + "WheelSectors: [{ServerId: 0}, {ServerId: 1}], IdleTime: 100}}";

        /// <summary>The program's feature errors' stream (its Android one): the errors the machine's features report.</summary>
        private sealed class FeatureErrors : Slots.Common.Analytics.EventStreaming.IFeaturesErrorsEventStream
        {
            public readonly List<string> Errors = new List<string>();

            public void LogFeatureError(Slots.Common.Analytics.EventStreaming.GameErrorsEventType type, string message, object error) => Errors.Add($"{type}: {message} {error}");
        }

        /// <summary>424's files: its scene (the icon holders of its reels' engines, one per reel and height, and of its re-spins'
        /// cells, its lines' holder, its reels' background, its info button and tooltip) and its engines' frame lines.</summary>
        /// <summary>
        /// 376's scene: 424's, with its progress' bar (`spin_progress`: its lengths' states and three rows of 20 items), its cells' marks,
        /// sticky wilds, its buy bonus button and its length popup (names invented).
        /// </summary>
        private static Dictionary<string, string> Slot376Files()
        {
            var files = Slot424Files();
            files["slot/scene.object"] += "\ncontrol spin_progress show dimmed hide show_0 show_1 show_2 show_10 show_15 show_20"
                + string.Concat(Enumerable.Range(0, 60).Select(item => $"\ncontrol item_{item / 20}_{item % 20} default win static @spin_progress"))
                // (its progress' marks on the cells and its sticky wilds over them)
                + string.Concat(Enumerable.Range(0, 30).Select(cell => $"\ncontrol progress_cell_{cell} show static full default\ncontrol sticky_wild_{cell / 6}_{cell % 6} show anim hide"));
            files["slot/scene.object"] += "\ncontrol buy_bonus_button show hide\ncontrol spin_progress_button disabled";
            files["slot/popups/progress_selection/scene.object"] = "control root show hide\nbutton item_0_button win\nbutton item_1_button win\nbutton item_2_button win";
            return files;
        }

        private static Dictionary<string, string> Slot424Files()
        {
            var files = new Dictionary<string, string>
            {
                ["slot/scene.object"] = string.Join("\n", System.Linq.Enumerable.Select(System.Linq.Enumerable.Range(0, 110), engine => $"node icons_holder_{engine} 100x100"))
                    + "\nnode lines_holder_0 500x600\nnode sticky_holder 500x600\ncontrol reel_bg_0 show hide rs_1 default\nbutton btn_info\ncontrol tooltip show hide\nbutton tooltip_btn\ncontrol precog show hide\nnode anticipators_bg_0"
                    // (its re-spins' reels' backgrounds, by their heights)
                    + string.Concat(Enumerable.Range(1, 5).Select(reel => $"\ncontrol reel_rs_{reel} 1 2 3 4 @reel_bg_0"))
                    // (its re-spins' counter, its count and its label)
                    + "\ncontrol rs_counter show default win\ntext txt_respins @rs_counter\ncontrol spins spin spins @rs_counter"
                    // (its scatters' flights: each reel height's holder, an item a cell of the view at that height)
                    + string.Concat(Enumerable.Range(3, 4).Select(height => $"\ncontrol travel_scat_holder_{height}"
                        + string.Concat(Enumerable.Range(0, 5 * height).Select(item => $"\ncontrol item_{item} anim^ @travel_scat_holder_{height}")))),
                ["slot/sounds.object"] = "sound start_spin\nsound stop_reel\ncontrol anticipationStart\nsound anticipationStart_player @anticipationStart\ncontrol trail_sound trail",
                ["slot/anticipators/scene.object"] = "control anticipator_bg_0_1 show default",
                // Its re-spins' popups (the single structure's).
                ["slot/popups/start_respins/scene.object"] = "control root show hide\ntext respin_text\nbutton start_button",
                ["slot/popups/end_respins/scene.object"] = "control root show hide\ntext win_text\ntext respin_text",
                // Its re-spins' sticky icon (the names its control's, invented).
                ["slot/sticky_icon/scene.object"] = "control root ~show_multiplier default\nmtext multiplier_txt",
            };
            for (var engine = 0; engine < 110; engine++)
                files[$"slot/frame_lines_{engine}.polyline"] = Slot442Lines(1, 1);
            // Its social jackpot's popup (the shared jackpot popup's, of the type its id 4 maps to).
            files["slot/popups/jackpot_mega/scene.object"] = "control root show hide\ntext win_text\nbutton close_button";
            // Its free spins' popups (the separate popups').
            foreach (var popup in new[] { "start_freespins", "end_freespins", "end_freespins_nowin" })
                files[$"slot/popups/{popup}/scene.object"] = "control root show hide\ntext freespins_text\ntext win_text\nbutton start_button";
            return files;
        }

        /// <summary>424's settings: its view of 5 reels of 6 rows, its reels 3 to 6 icons high, its icons as the stand-in's reels
        /// hold them (invented ids for its own icons).</summary>
        private static readonly string Slot424Config = "{ParamsConfig: {ReelCount: 5, LineCount: 6}, IconsConfig: {MaxIconsOnReel: 6, MinIconsOnReel: 3, "
            + "IconCountOnReel: [3, 4, 5, 6], ScatterIcons: [10], FreeSpinSymbols: [10], RegularIcons: [1, 2, 3, 4, 5, 6, 7, 8, 9], WildIcons: [11], "
            + "PriorityIconIds: [], CashIcons: [15], NoIcon: 0, EmptyIconId: 0, MysteryIconId: 13, JackpotIconsMapping: {}, MysteryByIcons: {12: [7]}, "
            + "FirstReelMysteryByIcons: {12: [8]}, IconsIdsByTag: {}, JackpotIconsByIconsCountOnReel: {}}, "
            // Its re-spins' cells: each height's reels config (its base engine's), the cells a reel of each height takes, each reel's cells.
            + "EngineToConfigMapping: {6: 0, 5: 1, 4: 2, 3: 3}, PossibleEngineRequests: [6, 5, 4, 3], RangeStarts: [20, 38, 56, 74, 92], RangeEnds: [37, 55, 73, 91, 109], "
            // Its re-spins' reels all 6 high (every head icon up to 1000), a cell's blank (0) unless it holds a sticky cash icon (15),
            // the base engines' icons after them the regular ones.
            + "EngineSizeByIcon: {6: 1000}, BlankIconsMapping: {6: 0}, StickyIconsMapping: {6: [15]}, EngineIconMapping: {6: [1, 2, 3, 4, 5, 6, 7, 8, 9]}, "
            // Its precog: the scene's node and state it plays on a big win (invented).
            + "PrecogConfig: {PrecogId: 'precog', AnimationState: 'show', WinMultiplier: 10}}";

        // 390's module is 409's (its family's): its job runs on 409's scene and configs.
        [Theory]
        [InlineData(409, typeof(Slot409Builder))]
        [InlineData(390, typeof(Slot390Builder))]
        [InlineData(430, typeof(Slot430Builder))]
        public async Task Slot409_and_390_built_by_their_builders_through_the_factory_start_and_spin(int slot409, System.Type builderType)
        {
            using var host = CheckedHost();
            await using var server = await GameServer.StartAsync(0, slot409);
            var configuration = server.Configuration(slot409);
            var (game, machineScope) = await StartSlot409Async(host, server, slot409, builderType, Slot409Files(), new FeatureErrors());

            // Its generic state machine rests at idle on the start its route answered.
            var machine = machineScope.Resolve<IGameStateMachine<SpinResponse>>();
            Assert.True(machine.ActiveStateIs("Idle"));
            var start = game.ResponseWrapper.REStartGameResponse;

            // Before any spin its base grid's engine (the first) shows the start's view (row by row) on every reel, but for
            // 409's first row, which its fake reels' initializer fills with regular icons as it initializes.
            var engine = machineScope.Resolve<IMultiReelEngine>().ReelEngines[0];
            var regular = machineScope.Resolve<ZALVETIA.Machines.Slot.Slot.Slot409.Configs.Slot409IconsConfig>().RegularIcons;
            for (var reel = 0; reel < 5; reel++)
            {
                Assert.Contains(engine.GetStopedIconIndex(reel, 0), slot409 == 409 ? regular : new[] { start.InitialReels[0][reel] });
                for (var row = 1; row < 3; row++)
                {
                    Assert.Equal(start.InitialReels[row][reel], engine.GetStopedIconIndex(reel, row));
                }
            }

            // A spin's answer lands on its base grid's engine: its reels stop on the answer; the machine is
            // idle again, the server's balance less the bet and plus the win, as the session holds it.
            host.OnGameThread(game.FooterComponent.Footer.SlotFooter.SpinButton.DoClick);
            host.RunUntil(() => ReelsStates.ActiveStateIs(game.ReelsGame.GameLogic, ReelsStates.Idle) && machine.ActiveStateIs("Idle")
                && machine.GetStop().CurrentResponse != start.SpinResponse, "the spin ends");
            var spin = machine.GetStop().CurrentResponse;
            for (var reel = 0; reel < 5; reel++)
            {
                for (var row = 0; row < 3; row++)
                {
                    Assert.Equal(spin.ViewReels[reel][row], engine.GetStopedIconIndex(reel, row));
                }
            }
            Assert.Equal(GameServer.StartingBalance - configuration.Bets[0] + spin.WinAmount, server.Balance);
            Assert.Equal(server.Balance, machineScope.Resolve<GameSession>().CurrentCoins);
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        [InlineData(true, 1)] // its re-spins with multipliers (mode 1)
        [InlineData(false, 0, 430)] // 430's, on 409's, without the sticky icons (its begin plays no chests' flow, which counts the spin's scatters' worth)
        public async Task Slot409s_regular_re_spins_play_from_a_spin_to_their_end_and_idle(bool stickyIcons, int mode = 0, int slot409 = 409)
        {
            using var host = CheckedHost();
            await using var server = await GameServer.StartAsync(0, slot409);
            var configuration = server.Configuration(slot409);
            // Every paid spin gives three re-spins, of no mode told: 409's regular re-spins (mode 0), drawn from its strips (none
            // of its sticky icons). With them: the spin shows three green scatters (reel 0's strip of them), which give the re-spins
            // and stick; the first re-spin lands brown chests down reel 1 and black ones down reel 2, on blanks, which stick too.
            configuration.ReSpinsForIcons = stickyIcons ? 3 : 0;
            configuration.ReSpinsReels.Clear();
            if (stickyIcons)
            {
                configuration.Reels[0] = configuration.Reels[0].ConvertAll(_ => 13);
                configuration.ReSpinsReels.AddRange(new[] { 0, 18, 19, 0, 0 }.Select(icon => Enumerable.Repeat(icon, 10).ToList()));
            }
            // Mode 1's multipliers, dealt by the spin that gives them: x2 under row 0's brown chest, x3 under row 1's black one (each
            // taken by its chest, its reward that many times), x5 on a blank of row 2, which stays to the end.
            configuration.ReSpinsMode = mode;
            if (mode == 1)
                configuration.ReSpinsMultipliers = new Dictionary<int, int> { [1] = 2, [7] = 3, [13] = 5 };

            var errors = new FeatureErrors();
            var files = Slot409ReSpinsFiles();
            var (game, machineScope) = await StartSlot409Async(host, server, slot409, slot409 == 430 ? typeof(Slot430Builder) : typeof(Slot409Builder), files, errors);
            var machine = machineScope.Resolve<IGameStateMachine<SpinResponse>>();
            var engines = machineScope.Resolve<IMultiReelEngine>().ReelEngines;
            int[] Grid() => Enumerable.Range(0, 15).Select(cell => engines[0].GetStopedIconIndex(cell / 3, cell % 3)).ToArray();
            var (visited, wins) = Slot409Watched(machine, "Stop", "BeginRespins", "Respins", "EndOfRespins", "Idle");
            // The base grid as the spin that gives them stops it (its answer's view), and the re-spins' rows (engines 4 to 6) as
            // the last re-spin stops them (its view's rows).
            int[] spun = null, given = null;
            machine.GetState<Evtero.Fsm.BaseState>("BeginRespins").Entering += () =>
            {
                spun = Grid();
                given = machine.GetStop().CurrentResponse.ViewReels.SelectMany(reel => reel).ToArray();
            };
            var rows = new List<int>();
            var last = new List<int>();
            var sticky = configuration.ReSpinsStickyIcons.Keys.ToList();
            machine.GetState<Evtero.Fsm.BaseState>("EndOfRespins").Entering += () =>
            {
                var view = machine.GetStop().CurrentResponse.ViewReels;
                rows.AddRange(Enumerable.Range(0, 15).Select(cell => engines[4 + cell / 5].GetStopedIconIndex(cell % 5, 0)));
                // (a sticky icon's cell emptied under it)
                last.AddRange(Enumerable.Range(0, 15).Select(cell => sticky.Contains(view[cell % 5][cell / 5]) ? 0 : view[cell % 5][cell / 5]));
            };
            // The sticky icons as the last re-spin stops (its chests opened): each cell's (reel, row), its holder, tag and coins, and
            // as the last answer tells them: each sticky icon's cell, the scatters' worth (their value times the bet) and the chests'
            // rewards; the footer's win then.
            var stuck = new List<(int, int, string, string, double)>();
            var told = new List<(int, int, string, string, double)>();
            long footerWin = 0;
            machine.GetState<Evtero.Fsm.BaseState>("Stop").Entering += () =>
            {
                var answer = machineScope.Resolve<IResponseProvider<ZALVETIA.Machines.Slot.Slot.Slot409.Model.Slot409MaasSpinModel>>().Current;
                if (!visited.Contains("BeginRespins") || answer.ReSpinCount > 0)
                    return;
                stuck.AddRange(Slot409Drawn(machineScope, "StickyRegularReSpins"));
                var view = machine.GetStop().CurrentResponse.ViewReels;
                told.AddRange(Enumerable.Range(0, 15).Where(cell => sticky.Contains(view[cell / 3][cell % 3])).Select(cell => (cell / 3, cell % 3,
                    $"sticky_icons_holder_{4 + cell % 3}", view[cell / 3][cell % 3] == 13 ? "scatter_green" : configuration.ChestKinds[view[cell / 3][cell % 3]].ToLowerInvariant() + "_chest",
                    (double)(view[cell / 3][cell % 3] == 13 ? configuration.ReSpinsStickyIcons[13] * configuration.Bets[0] : answer.ChestRewards.CollectedChests.Single(chest => chest.Position.Reel == cell / 3 && chest.Position.Line == cell % 3).Reward))));
                footerWin = machineScope.Resolve<ZALVETIA.Machines.Shared.Slot.Footer.WinAmount.FooterWinAmountController>().CurrentWinAmount;
            };
            var multipliers = Slot409Multipliers(machine, machineScope, "StickyRegularReSpinsWithMultiplier", visited);

            // The spin begins them (its start popup closing by itself), each re-spin starts and stops its rows, and their end
            // (its popup) switches back to the base grid, filled anew with regular icons by the background icons' setter, to idle.
            host.OnGameThread(game.FooterComponent.Footer.SlotFooter.SpinButton.DoClick);
            // (the reels game back at its idle too: a paid spin may follow)
            host.RunUntil(() => visited.Contains("Idle") && ReelsStates.ActiveStateIs(game.ReelsGame.GameLogic, ReelsStates.Idle), "the re-spins end in idle");
            Assert.Equal(new[] { "Stop", "BeginRespins", "Respins", "Stop", "Respins", "Stop", "Respins", "Stop", "EndOfRespins", "Idle" }, visited);
            Assert.Equal(given, spun);
            Assert.Equal(last, rows);
            // Each sticky icon the answers held drawn over its cell in its row's holder, of its kind, each chest with what it collected
            // (a brown one the scatters, a black one the scatters and the other chests), their wins in the footer.
            Assert.Equal(told, stuck);
            Assert.Equal(stickyIcons ? 9 : 0, stuck.Count);
            if (stickyIcons)
                Assert.Equal(wins.Sum(), footerWin);
            // Mode 1's multipliers as the answer before told them: the spin's three, the chests' two taken on the first re-spin (their
            // chests' rewards that many times, as told), the last gone at the end.
            Assert.Equal(multipliers.Told.SkipLast(1).Append(new List<(int, int, int)>()), multipliers.Drawn);
            Assert.Equal(mode == 1 ? new[] { 3, 1, 1, 0 } : new[] { 0, 0, 0, 0 }, multipliers.Drawn.Select(drawn => drawn.Count));
            Assert.NotEqual(spun, Grid());
            AssertSlot409BackOnItsBaseGrid(server, machineScope, wins, errors);
        }

        /// <summary>
        /// A re-spin whose answer lost the sticky icons that 409's machine holds (the giving spin's green scatters) opens its something
        /// went wrong popup (its sticky icons' controller, made by the machine's scope with the machine's environment) as it stops; its
        /// ok button closes it, the rest of that re-spin's play is cancelled (the controller's throw) and the next re-spins play to idle.
        /// </summary>
        [Fact]
        public async Task Slot409s_re_spin_that_lost_its_sticky_icons_opens_the_something_went_wrong_popup_until_its_ok_button_closes_it()
        {
            using var host = CheckedHost();
            await using var server = await GameServer.StartAsync(0, 409);
            var configuration = server.Configuration(409);
            // (as the regular re-spins' sticky row: the spin's three green scatters give the re-spins and stick; the first re-spin lost them)
            configuration.ReSpinsForIcons = 3;
            configuration.Reels[0] = configuration.Reels[0].ConvertAll(_ => 13);
            configuration.ReSpinsReels.Clear();
            configuration.ReSpinsReels.AddRange(new[] { 0, 18, 19, 0, 0 }.Select(icon => Enumerable.Repeat(icon, 10).ToList()));
            configuration.ReSpinsStickyIconsLost = 1;
            var files = Slot409ReSpinsFiles();
            files[ZALVETIA.Machines.Shared.Popups.SomethingWentWrong.SlotSomethingWentWrongPopupController.ScenePath] = "control root\nbutton ok_button";
            var (game, machineScope) = await StartSlot409Async(host, server, 409, typeof(Slot409Builder), files, new FeatureErrors());
            var machine = machineScope.Resolve<IGameStateMachine<SpinResponse>>();
            var (visited, _) = Slot409Watched(machine, "Stop", "BeginRespins", "Respins", "EndOfRespins", "Idle");
            System.Action Ok() => game.Children.OfType<Evtero.Scene.V2.SceneObject>().SelectMany(scene => scene.FindByType<Evtero.Scene.V2.Widgets.Button>())
                .FirstOrDefault(button => button.Id == "ok_button") is { } ok ? ok.DoClick : null;

            host.OnGameThread(game.FooterComponent.Footer.SlotFooter.SpinButton.DoClick);
            host.RunUntil(() => Ok() != null, "the popup opens");
            Assert.Equal(new[] { "Stop", "BeginRespins", "Respins", "Stop" }, visited);
            host.OnGameThread(Ok());
            host.RunUntil(() => Ok() == null && visited.Contains("Idle"), "the popup closes and the re-spins end");
            Assert.Equal(new[] { "Stop", "BeginRespins", "Respins", "Stop", "Respins", "Stop", "Respins", "Stop", "EndOfRespins", "Idle" }, visited);
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public async Task Slot409s_re_spins_from_free_spins_stick_the_giant_scatter_and_play_to_the_free_spins_end_and_idle(bool doubleGrid)
        {
            const int slot409 = 409;
            using var host = CheckedHost();
            await using var server = await GameServer.StartAsync(0, slot409);
            var configuration = server.Configuration(slot409);
            var errors = new FeatureErrors();
            var files = doubleGrid ? Slot409DoubleGridFiles() : Slot409ReSpinsFiles();
            // The giant sticky icons' holder (the double grid's, one a grid; their names the modules') and the giant green scatter's
            // scene by its tag; the free spins' popups.
            files["slot/scene.object"] += doubleGrid ? "\nnode sticky_icons_giant_left 500x300\nnode sticky_icons_giant_right 500x300" : "\nnode sticky_icons_giant_holder 500x300";
            files["game409/slot/sticky_icons/scatter_green_giant.object"] = "control root anim win idle highlight\ntext coin_txt";
            foreach (var popup in new[] { "start_freespins", "end_freespins", "end_freespins_nowin" })
                files[$"slot/popups/{popup}/scene.object"] = "control root show hide\ntext freespins_text\ntext win_text";
            var (game, machineScope) = await StartSlot409Async(host, server, slot409, typeof(Slot409Builder), files, errors);
            // A paid spin shows the scatters (10) down reels 2 and 3, which give two free spins, and green scatters down reel 1; each
            // free spin's giant icon (reels 1 to 3) is a green scatter, whose nine cells give three re-spins; the first re-spin of
            // each lands brown chests down reel 0 and black ones down reel 4 (of each grid: the theory's second row plays them on the
            // double grid, mode 2, the giant standing on both). No line wins.
            configuration.ReSpinsMode = doubleGrid ? 2 : 0;
            configuration.ScattersForFreeSpins = 3;
            configuration.FreeSpinsWon = 2;
            configuration.ReSpinsForIcons = 9;
            configuration.Prizes.Clear();
            configuration.Reels = configuration.Reels.Select((strip, reel) => strip.ConvertAll(icon => reel == 1 ? 13 : reel is 2 or 3 ? 10 : icon == 10 ? 1 : icon)).ToList();
            configuration.ReSpinsReels.Clear();
            configuration.ReSpinsReels.AddRange(new[] { 18, 0, 0, 0, 19 }.Select(icon => Enumerable.Repeat(icon, 10).ToList()));
            var machine = machineScope.Resolve<IGameStateMachine<SpinResponse>>();
            var engines = machineScope.Resolve<IMultiReelEngine>().ReelEngines;
            var answers = machineScope.Resolve<IResponseProvider<ZALVETIA.Machines.Slot.Slot.Slot409.Model.Slot409MaasSpinModel>>();
            var (visited, wins) = Slot409Watched(machine, "Stop", "Scatter", "FreeSpin", "BeginRespins", "Respins", "EndOfRespins", "EndOfFreeSpins", "Idle");
            // The free spins' engines (1 to 3) shown again as the second free spin asks.
            var freeSpinsGrid = new List<bool>();
            machine.GetState<Evtero.Fsm.BaseState>("FreeSpin").Entering += () => freeSpinsGrid.Add(Enumerable.Range(0, 13).All(engine => engines[engine].Active == engine is >= 1 and <= 3));
            // As each round's last re-spin stops: the re-spins' engines shown (the single grid's rows, 4 to 6, or the double one's, 7 to
            // 12), the giant sticky icon (one a grid) and the re-spins' sticky icons drawn (each its cell, holder, tag and coins) and the
            // footer's win, and as the answers tell them: the giant's, its nine cells' worth as the free spin paid them, and each sticky
            // cell's of the last answer's view (the giant's cells take its icon; the right grid's reels after the left's, its rows'
            // holders 10 to 12), a scatter's worth its value times the bet, a chest's what it collected.
            var grids = doubleGrid ? 2 : 1;
            var reSpinsGrid = new List<bool>();
            var stuck = new List<(int, int, string, string, double)>();
            var told = new List<(int, int, string, string, double)>();
            var footer = new List<(long, long)>();
            machine.GetState<Evtero.Fsm.BaseState>("EndOfRespins").Entering += () =>
            {
                footer.Add((wins.Sum(), machineScope.Resolve<ZALVETIA.Machines.Shared.Slot.Footer.WinAmount.FooterWinAmountController>().CurrentWinAmount));
                reSpinsGrid.Add(Enumerable.Range(0, 13).All(engine => engines[engine].Active == (doubleGrid ? engine >= 7 : engine is >= 4 and <= 6)));
                stuck.AddRange((doubleGrid ? new[] { "GiantStickyDoubleRs", "StickyDoubleReSpins" } : new[] { "GiantStickyRegularRs", "StickyRegularReSpins" })
                    .SelectMany(name => Slot409Drawn(machineScope, name)));
                var view = machine.GetStop().CurrentResponse.ViewReels;
                told.AddRange(doubleGrid ? new[] { (1, 0, "sticky_icons_giant_left", "scatter_green_giant", wins[wins.Count - 2] / 2.0),
                    (6, 0, "sticky_icons_giant_right", "scatter_green_giant", wins[wins.Count - 2] / 2.0) } : new[] { (1, 0, "sticky_icons_giant_holder", "scatter_green_giant", (double)wins[wins.Count - 2]) });
                told.AddRange(Enumerable.Range(0, 15 * grids).Select(cell => (reel: cell / 3, row: cell % 3, icon: view[cell / 3][cell % 3])).Select(cell => (cell.reel, cell.row,
                    $"sticky_icons_holder_{(doubleGrid ? 7 + cell.row + 3 * (cell.reel / 5) : 4 + cell.row)}", cell.icon == 13 ? "scatter_green" : configuration.ChestKinds[cell.icon].ToLowerInvariant() + "_chest",
                    (double)(cell.icon == 13 ? configuration.ReSpinsStickyIcons[13] * configuration.Bets[0]
                        : answers.Current.ChestRewards.CollectedChests.Single(chest => chest.Position.Reel == cell.reel && chest.Position.Line == cell.row).Reward))));
            };

            // The paid spin's scatters begin the free spins; each free spin's giant scatter begins re-spins on the re-spins' rows, its
            // giant icon stuck over its cells, which play to their end, back to the free spins, the last into their end and idle.
            host.OnGameThread(game.FooterComponent.Footer.SlotFooter.SpinButton.DoClick);
            host.RunUntil(() => visited.Contains("Idle") && ReelsStates.ActiveStateIs(game.ReelsGame.GameLogic, ReelsStates.Idle), "the free spins end in idle");
            var round = new[] { "Stop", "BeginRespins", "Respins", "Stop", "Respins", "Stop", "Respins", "Stop", "EndOfRespins" };
            Assert.Equal(new[] { "Stop", "Scatter", "FreeSpin" }.Concat(round).Append("FreeSpin").Concat(round).Append("Idle"), visited);
            Assert.Equal(new[] { false, true }, freeSpinsGrid);
            Assert.Equal(new[] { true, true }, reSpinsGrid);
            Assert.Equal(told, stuck);
            Assert.Equal(configuration.ReSpinsStickyIcons[13] * 9 * configuration.Bets[0] * grids, wins[1]);
            // The footer's win, as each round ends: the free spins' so far.
            Assert.All(footer, win => Assert.Equal(win.Item1, win.Item2));
            // Back on the base grid, filled with regular icons; the balance the server's less the bet and plus the free spins' and
            // re-spins' wins, as the last answer told the machine.
            AssertSlot409BackOnItsBaseGrid(server, machineScope, wins, errors);
        }

        [Theory]
        [InlineData(2)]
        [InlineData(3)] // its double grid's re-spins with multipliers (mode 3)
        public async Task Slot409s_double_grid_re_spins_play_their_blue_and_white_scatters_and_white_chests_to_their_end_and_idle(int mode)
        {
            const int slot409 = 409;
            using var host = CheckedHost();
            await using var server = await GameServer.StartAsync(0, slot409);
            var configuration = server.Configuration(slot409);
            // Every paid spin gives three re-spins of the double grid (mode 2): its green (13), white (15) and blue (14) scatters down
            // reels 0, 3 and 4 stand on both grids; the first re-spin lands brown chests down reel 1 and white ones down reel 2 of
            // each grid. No line wins.
            configuration.ReSpinsForIcons = 3;
            configuration.ReSpinsMode = mode;
            // Mode 3's multipliers, dealt by the spin that gives them: x2 under the left grid's brown chest of row 0, x3 under the right
            // one's white chest of row 1 (each taken by its chest), x5 on the right one's white scatter of row 2, which stays to the end.
            if (mode == 3)
                configuration.ReSpinsMultipliers = new Dictionary<int, int> { [1] = 2, [22] = 3, [28] = 5 };
            configuration.Prizes.Clear();
            configuration.Reels = configuration.Reels.Select((strip, reel) => strip.ConvertAll(icon => reel switch { 0 => 13, 3 => 15, 4 => 14, _ => icon == 10 ? 1 : icon })).ToList();
            configuration.ReSpinsReels.Clear();
            configuration.ReSpinsReels.AddRange(new[] { 0, 18, 20, 0, 0 }.Select(icon => Enumerable.Repeat(icon, 10).ToList()));
            var errors = new FeatureErrors();
            var (game, machineScope) = await StartSlot409Async(host, server, slot409, typeof(Slot409Builder), Slot409DoubleGridFiles(), errors);
            var machine = machineScope.Resolve<IGameStateMachine<SpinResponse>>();
            var engines = machineScope.Resolve<IMultiReelEngine>().ReelEngines;
            var answers = machineScope.Resolve<IResponseProvider<ZALVETIA.Machines.Slot.Slot.Slot409.Model.Slot409MaasSpinModel>>();
            var (visited, wins) = Slot409Watched(machine, "Stop", "BeginRespins", "Respins", "EndOfRespins", "Idle");
            var multipliers = Slot409Multipliers(machine, machineScope, "StickyDoubleReSpinsWithMultiplier", visited);
            // As the last re-spin stops: the double grid's engines shown (7 to 12), their rows as it stopped them, the sticky icons
            // drawn (each its cell, holder, tag and coins) and the footer's win; and as the last answer tells them: its view's rows
            // (a sticky icon's cell emptied under it), each sticky cell of its view (the right grid's reels after the left's, its rows'
            // holders 10 to 12), a scatter worth its value times the bet, a chest what it collected.
            var sticky = configuration.ReSpinsStickyIcons.Keys.ToList();
            var tags = new Dictionary<int, string> { [13] = "scatter_green", [14] = "scatter_blue", [15] = "scatter_white", [18] = "brown_chest", [20] = "white_chest" };
            bool doubleGrid = false;
            int[] rows = null, last = null;
            var stuck = new List<(int, int, string, string, double)>();
            var told = new List<(int, int, string, string, double)>();
            long footerWin = 0;
            machine.GetState<Evtero.Fsm.BaseState>("EndOfRespins").Entering += () =>
            {
                doubleGrid = Enumerable.Range(0, 13).All(engine => engines[engine].Active == engine >= 7);
                var view = machine.GetStop().CurrentResponse.ViewReels;
                rows = Enumerable.Range(0, 30).Select(cell => engines[7 + cell / 10 % 3 + 3 * (cell % 10 / 5)].GetStopedIconIndex(cell % 5, 0)).ToArray();
                last = Enumerable.Range(0, 30).Select(cell => sticky.Contains(view[cell % 10][cell / 10]) ? 0 : view[cell % 10][cell / 10]).ToArray();
                stuck.AddRange(Slot409Drawn(machineScope, "StickyDoubleReSpins"));
                told.AddRange(Enumerable.Range(0, 30).Select(cell => (reel: cell / 3, row: cell % 3, icon: view[cell / 3][cell % 3])).Where(cell => sticky.Contains(cell.icon))
                    .Select(cell => (cell.reel, cell.row, $"sticky_icons_holder_{7 + cell.row + 3 * (cell.reel / 5)}", tags[cell.icon],
                        (double)(configuration.ChestKinds.ContainsKey(cell.icon) ? answers.Current.ChestRewards.CollectedChests.Single(chest => chest.Position.Reel == cell.reel
                            && chest.Position.Line == cell.row).Reward : configuration.ReSpinsStickyIcons[cell.icon] * configuration.Bets[0]))));
                footerWin = machineScope.Resolve<ZALVETIA.Machines.Shared.Slot.Footer.WinAmount.FooterWinAmountController>().CurrentWinAmount;
            };

            // The spin begins them on the double grid, each re-spin starts and stops both grids' rows, and their end goes back to the
            // base grid and idle.
            host.OnGameThread(game.FooterComponent.Footer.SlotFooter.SpinButton.DoClick);
            host.RunUntil(() => visited.Contains("Idle") && ReelsStates.ActiveStateIs(game.ReelsGame.GameLogic, ReelsStates.Idle), "the re-spins end in idle");
            Assert.Equal(new[] { "Stop", "BeginRespins", "Respins", "Stop", "Respins", "Stop", "Respins", "Stop", "EndOfRespins", "Idle" }, visited);
            Assert.True(doubleGrid);
            Assert.Equal(last, rows);
            // The scatters of each colour on both grids, the brown chests with their grid's scatters, the white ones with everything
            // held on both grids; their wins in the footer.
            Assert.Equal(told, stuck);
            Assert.Equal(30, stuck.Count);
            Assert.Equal(wins.Sum(), footerWin);
            // Mode 3's multipliers as the answer before told them: the spin's three, the chests' two taken on the first re-spin (their
            // chests' rewards that many times, as told), the last gone at the end.
            Assert.Equal(multipliers.Told.SkipLast(1).Append(new List<(int, int, int)>()), multipliers.Drawn);
            Assert.Equal(mode == 3 ? new[] { 3, 1, 1, 0 } : new[] { 0, 0, 0, 0 }, multipliers.Drawn.Select(drawn => drawn.Count));
            AssertSlot409BackOnItsBaseGrid(server, machineScope, wins, errors);
        }

        /// <summary>
        /// 409's re-spins under way as it starts (the player left after the spin that gave them and the first re-spin: the stand-in's
        /// start tells the two left, their sticky icons on its field and the chests' rewards): the machine recovers them on its
        /// re-spins' grid, its sticky icons drawn with their worth, and plays the two left to their end and idle.
        /// </summary>
        [Theory]
        [InlineData(409)]
        [InlineData(430)] // (430's, on 409's: its re-spins' recovery on its own state machine's transitions from InitGame)
        public async Task Slot409s_re_spins_under_way_are_recovered_as_it_starts_and_play_to_their_end_and_idle(int slot409)
        {
            using var host = CheckedHost();
            await using var server = await GameServer.StartAsync(0, slot409);
            var configuration = server.Configuration(slot409);
            // As the regular re-spins' second row: a paid spin's three green scatters down reel 0 give three re-spins, the first of
            // which lands brown chests down reel 1 and black ones down reel 2.
            configuration.ScattersForFreeSpins = int.MaxValue;
            configuration.ReSpinsForIcons = 3;
            configuration.Reels[0] = configuration.Reels[0].ConvertAll(_ => 13);
            configuration.ReSpinsReels.Clear();
            configuration.ReSpinsReels.AddRange(new[] { 0, 18, 19, 0, 0 }.Select(icon => Enumerable.Repeat(icon, 10).ToList()));
            // (the spin and the re-spin the player made before leaving the machine: the last one's answer)
            using var http = new HttpClient();
            var played = new List<Newtonsoft.Json.Linq.JObject>();
            foreach (var (route, body) in new[] { ("spin", $"{{\"betToken\": \"{configuration.Bets[0]}\", \"requestGUID\": \"1\"}}"), ("reSpin", "{\"requestGUID\": \"2\"}") })
                played.Add(Newtonsoft.Json.Linq.JObject.Parse(await (await http.PostAsync($"{server.Url}/{slot409}/{route}", new StringContent(body))).Content.ReadAsStringAsync()));

            var errors = new FeatureErrors();
            var (game, machineScope) = await StartSlot409Async(host, server, slot409, slot409 == 430 ? typeof(Slot430Builder) : typeof(Slot409Builder), Slot409ReSpinsFiles(), errors);
            var machine = machineScope.Resolve<IGameStateMachine<SpinResponse>>();
            var engines = machineScope.Resolve<IMultiReelEngine>().ReelEngines;
            var (visited, wins) = Slot409Watched(machine, "Stop", "Respins", "EndOfRespins", "Idle");
            // As the machine asks the first re-spin left (its recovery over): the engines shown and the sticky icons drawn (each its
            // cell, holder, tag and worth).
            List<int> recovered = null;
            List<(int, int, string, string, double)> stuck = null;
            machine.GetState<Evtero.Fsm.BaseState>("MakeRequest").Entering += () =>
            {
                recovered ??= Enumerable.Range(0, 13).Where(engine => engines[engine].Active).ToList();
                stuck ??= Slot409Drawn(machineScope, "StickyRegularReSpins").ToList();
            };
            // As the last answer told them: each sticky icon's cell, holder, tag and worth (a scatter its value times the bet, a chest
            // what it collected).
            var view = played[1]["GameField"]["Reels"];
            var told = Enumerable.Range(0, 15).Select(cell => (reel: cell % 5, row: cell / 5, icon: (int)view[cell / 5][cell % 5])).Where(cell => cell.icon is 13 or 18 or 19)
                .Select(cell => (cell.reel, cell.row, $"sticky_icons_holder_{4 + cell.row}", cell.icon == 13 ? "scatter_green" : cell.icon == 18 ? "brown_chest" : "black_chest",
                    cell.icon == 13 ? configuration.ReSpinsStickyIcons[13] * (double)configuration.Bets[0] : (double)played[1]["ChestRewards"]["CollectedChests"]
                        .Single(chest => (string)chest["Position"] == $"{cell.row},{cell.reel}")["Reward"])).OrderBy(icon => icon).ToList();

            // The two re-spins left, each asked by the machine, to their end and idle.
            host.RunUntil(() => visited.Contains("Idle") && ReelsStates.ActiveStateIs(game.ReelsGame.GameLogic, ReelsStates.Idle), "the re-spins end in idle");
            Assert.Equal(new[] { 4, 5, 6 }, recovered);
            Assert.Equal(told, stuck);
            Assert.Equal(9, stuck.Count);
            Assert.Equal(new[] { "Respins", "Stop", "Respins", "Stop", "EndOfRespins", "Idle" }, visited);
            // The end went through: the sticky icons removed; back on the base grid, filled with regular icons (no spin has stopped it
            // since the start); the balance the server's less the bet and plus the wins of the spin played before the start and of the
            // re-spins (the last tells them all, the one played before the start too), as the last answer told the machine and as the
            // session holds it; no feature error.
            Assert.Empty(Slot409Drawn(machineScope, "StickyRegularReSpins"));
            AssertSlot409BackOnItsBaseGrid(server, machineScope, wins.Append((long)played[0]["WinInfo"]["WinAmount"]).ToList(), errors);
        }

        [Fact]
        public async Task Slot409s_free_spins_under_way_are_recovered_as_it_starts_and_play_to_their_end_and_idle()
        {
            const int slot409 = 409;
            using var host = CheckedHost();
            await using var server = await GameServer.StartAsync(0, slot409);
            var configuration = server.Configuration(slot409);
            // A paid spin's scatters (10) down reels 2 and 3 give three free spins (no more scatters on the other reels), the first of
            // which the player played before leaving the machine (the last answer's); no re-spins. Reel 0's icons (1) each win on
            // their own, so that every spin wins.
            configuration.FreeSpinsWon = 3;
            configuration.Reels = configuration.Reels.Select((strip, reel) => strip.ConvertAll(icon => reel is 2 or 3 ? 10 : reel == 0 || icon == 10 ? 1 : icon)).ToList();
            configuration.Prizes[1] = new[] { 1, 1, 1, 1, 1 };
            using var http = new HttpClient();
            var played = new List<Newtonsoft.Json.Linq.JObject>();
            foreach (var (route, body) in new[] { ("spin", $"{{\"betToken\": \"{configuration.Bets[0]}\", \"requestGUID\": \"1\"}}"), ("freeSpin", "{\"requestGUID\": \"2\"}") })
                played.Add(Newtonsoft.Json.Linq.JObject.Parse(await (await http.PostAsync($"{server.Url}/{slot409}/{route}", new StringContent(body))).Content.ReadAsStringAsync()));

            var errors = new FeatureErrors();
            var files = Slot409ReSpinsFiles();
            foreach (var popup in new[] { "start_freespins", "end_freespins", "end_freespins_nowin" })
                files[$"slot/popups/{popup}/scene.object"] = "control root show hide\ntext freespins_text\ntext win_text";
            var (game, machineScope) = await StartSlot409Async(host, server, slot409, typeof(Slot409Builder), files, errors);
            var machine = machineScope.Resolve<IGameStateMachine<SpinResponse>>();
            var engines = machineScope.Resolve<IMultiReelEngine>().ReelEngines;
            var (visited, wins) = Slot409Watched(machine, "Stop", "FreeSpin", "EndOfFreeSpins", "Idle");
            // The free spins' engines (1 to 3) shown as the machine asks each free spin left.
            var freeSpinsGrid = new List<bool>();
            machine.GetState<Evtero.Fsm.BaseState>("MakeRequest").Entering += () => freeSpinsGrid.Add(Enumerable.Range(0, 13).All(engine => engines[engine].Active == engine is >= 1 and <= 3));

            // The two free spins left, each asked by the machine on the free spins' engines, to their end; the machine and its reels
            // game in idle (the reels game's free spins' recovery, where the start led it, left for its idle: a paid spin follows).
            host.RunUntil(() => visited.Contains("Idle") && ReelsStates.ActiveStateIs(game.ReelsGame.GameLogic, ReelsStates.Idle), "the free spins end in idle");
            Assert.Equal(new[] { "FreeSpin", "Stop", "FreeSpin", "Stop", "EndOfFreeSpins", "Idle" }, visited);
            Assert.Equal(new[] { true, true }, freeSpinsGrid);
            // Back on the base grid (engine 0 alone); the balance the server's less the bet and plus the wins of the spins played before
            // and after the start, as the last answer told the machine and as the session holds it; no feature error.
            Assert.True(Enumerable.Range(0, 13).All(engine => engines[engine].Active == (engine == 0)));
            Assert.Equal(GameServer.StartingBalance - configuration.Bets[0] + played.Sum(answer => (long)answer["WinInfo"]["WinAmount"]) + wins.Sum(), server.Balance);
            Assert.Equal(server.Balance, machineScope.Resolve<IResponseProvider<ZALVETIA.Machines.Slot.Slot.Slot409.Model.Slot409MaasSpinModel>>().Current.BalanceInCoins);
            Assert.Equal(server.Balance, machineScope.Resolve<GameSession>().CurrentCoins);
            Assert.Empty(errors.Errors);
        }

        /// <summary>409's files with its re-spins' (see Slot409Files).</summary>
        private static Dictionary<string, string> Slot409ReSpinsFiles()
        {
            var files = Slot409Files();
            // The re-spins' nodes: the precog its spin's stop plays (node and state invented, as its config's), the re-spins'
            // panel with its chests and the counter (their names its module's and panel's), the re-spins' win sound; the sticky
            // icons' holders over the re-spins' rows (their names the sticky module's) and the icons' scenes by their tags, with
            // their coins' text (its name theirs; their states their control's events), the anticipation the scatters start (its
            // scene's node and sound theirs) at the paths they name, the scatters' flights' nodes (each cell's, its colour's state;
            // their holder invented) and sound; the panel's chests play their animation again on each chest.
            files["slot/scene.object"] += "\ncontrol precog anim\ncontrol respin_panel show default\ncontrol black_chest anim^ highlight static hide @respin_panel"
                + "\ntext txt @black_chest\ncontrol brown_chest anim^ highlight static hide @respin_panel\ntext txt @brown_chest\ncontrol rs_counter show hide win\ntext txt_reSpins @rs_counter"
                + "\nnode sticky_icons_holder_4 500x100\nnode sticky_icons_holder_5 500x100\nnode sticky_icons_holder_6 500x100\nnode anticipators_bg_0\ncontrol scat_holder"
                + string.Concat(Enumerable.Range(0, 15).Select(cell => $"\ncontrol item_{cell} green blue white @scat_holder"));
            foreach (var tag in new[] { "scatter_green", "brown_chest", "black_chest" })
                files[$"game409/slot/sticky_icons/{tag}.object"] = "control root anim win idle highlight\ntext coin_txt";
            // The re-spins' multipliers and their frames over the rows, in their holders, and their scenes (names theirs).
            files["slot/scene.object"] += string.Concat(Enumerable.Range(4, 3).Select(engine => $"\nnode sticky_multiplier_icons_holder_{engine} 500x100\nnode anim_icons_holder_{engine} 500x100"));
            files["game409/slot/sticky_icons/multiplier.object"] = "control root show highlight default\nmtext multiplier_text";
            files["game409/slot/sticky_icons/frame.object"] = "control root show default";
            files["game409/slot/anticipators/scene.object"] = "control anticipator_bg_0_1 show default";
            files["slot/sounds.object"] = "sound scatterWin_sound\ncontrol anticipationStart\nsound anticipationStart_player @anticipationStart\ncontrol trail_sound trail default";
            files["slot/popups/start_respins/scene.object"] = "control root show hide\ntext respin_text";
            files["slot/popups/end_respins/scene.object"] = "control root show hide\ntext win_text\ntext respin_text";
            return files;
        }

        /// <summary>
        /// 409's files with its double grid's re-spins' (see Slot409ReSpinsFiles): the sticky icons', multipliers' and frames' holders over its rows (their names
        /// the module's), its grids' panels with their chests and the middle one's white chest, its grids' counters (their names its
        /// module's and panels'), the blue and white scatters' and the white chest's scenes by their tags.
        /// </summary>
        private static Dictionary<string, string> Slot409DoubleGridFiles()
        {
            var files = Slot409ReSpinsFiles();
            files["slot/scene.object"] += string.Concat(Enumerable.Range(7, 6).Select(engine => $"\nnode sticky_icons_holder_{engine} 500x100"
                + $"\nnode sticky_multiplier_icons_holder_{engine} 500x100\nnode anim_icons_holder_{engine} 500x100"))
                + string.Concat(new[] { "left", "right" }.Select(side => $"\ncontrol respin_panel_{side} show default" + string.Concat(new[] { "black", "brown" }.Select(chest =>
                    $"\ncontrol {chest}_chest anim^ highlight static hide @respin_panel_{side}\ntext txt @{chest}_chest")) + $"\ncontrol rs_counter_{side} show hide win\ntext txt_reSpins @rs_counter_{side}"))
                + "\ncontrol respin_panel_middle show default\ncontrol white_chest anim^ highlight static hide @respin_panel_middle\ntext txt @white_chest";
            foreach (var tag in new[] { "scatter_blue", "scatter_white", "white_chest" })
                files[$"game409/slot/sticky_icons/{tag}.object"] = "control root anim win idle highlight\ntext coin_txt";
            return files;
        }

        /// <summary>409's (or its family's) machine built by its builder through the factory on its scene and configs, no free
        /// spins given, its start's scatter icons in its answers' shape: the game and its module's scope.</summary>
        /// <summary>The states of 409's machine entered, in order, and each stop's win (a re-spin's the re-spins' so far: the round's
        /// last stands for them all).</summary>
        /// <summary>How many times the machine's way from a regular spin to idle has ended (its workers: the spin's features, win lines
        /// and footer, which play on after the machine enters idle).</summary>
        private static System.Func<int> SpinsToIdleEnded(ILifetimeScope machineScope)
        {
            var ended = 0;
            ((Evtero.Fsm.AbstractTransition)machineScope.Resolve<ZALVETIA.Machines.Core.BaseGame.GenericStateMachine.IStateMachineTransitionHolder>().GetTransition(
                ZALVETIA.Machines.Core.BaseGame.GenericStateMachine.TransitionIndex.FromType<ZALVETIA.Machines.Core.BaseGame.GameStateMachine.Transitions.RegularSpinToIdle<SpinResponse>>(
                "RegularSpin", "Idle"))).Finished += () => ended++;
            return () => ended;
        }

        private static (List<string> Visited, List<long> Wins) Slot409Watched(IGameStateMachine<SpinResponse> machine, params string[] states)
        {
            var visited = new List<string>();
            var wins = new List<long>();
            foreach (var state in states)
            {
                machine.GetState<Evtero.Fsm.BaseState>(state).Entering += () => visited.Add(state);
            }
            var (reSpin, reSpinBefore) = (false, false);
            if (machine.HasState("Respins"))
                machine.GetState<Evtero.Fsm.BaseState>("Respins").Entering += () => reSpin = true;
            machine.GetState<Evtero.Fsm.BaseState>("Stop").Entering += () =>
            {
                if (reSpin && reSpinBefore)
                    wins.RemoveAt(wins.Count - 1);
                wins.Add(machine.GetStop().CurrentResponse.WinAmount);
                (reSpinBefore, reSpin) = (reSpin, false);
            };
            return (visited, wins);
        }

        /// <summary>
        /// 409's re-spins' multipliers that its named controller draws (each its cell and value) as each re-spin stops, before its own
        /// play, and as the re-spins end (at idle), and as each answer tells them.
        /// </summary>
        private static (List<List<(int, int, int)>> Drawn, List<List<(int, int, int)>> Told) Slot409Multipliers(IGameStateMachine<SpinResponse> machine,
            ILifetimeScope machineScope, string controller, List<string> visited)
        {
            var multipliers = machineScope.ResolveNamed<ZALVETIA.Machines.Shared.Slot.Components.StickyIcons.IStickyIconController>(controller);
            var answers = machineScope.Resolve<IResponseProvider<ZALVETIA.Machines.Slot.Slot.Slot409.Model.Slot409MaasSpinModel>>();
            var (drawn, told) = (new List<List<(int, int, int)>>(), new List<List<(int, int, int)>>());
            void Drawn() => drawn.Add(multipliers.GetIcons<ZALVETIA.Machines.Slot.Slot.Slot409.ReSpins.Sticky.MultiplierReSpins.Slot409MultiplierUiControl>()
                .Select(icon => (icon.IconIndex.Reel, icon.IconIndex.Line, icon.MultiplierValue)).OrderBy(icon => icon).ToList());
            machine.GetState<Evtero.Fsm.BaseState>("Stop").Entering += () =>
            {
                if (visited.Contains("BeginRespins"))
                    Drawn();
                told.Add((answers.Current.Multipliers?.MultiplierModels ?? new List<ZALVETIA.Machines.Slot.Slot.Slot409.Model.Multiplier.Slot409MultiplierModel>())
                    .Select(model => (model.IconIndex.Reel, model.IconIndex.Line, model.Value)).OrderBy(icon => icon).ToList());
            };
            machine.GetState<Evtero.Fsm.BaseState>("Idle").Entering += Drawn;
            return (drawn, told);
        }

        /// <summary>The sticky icons 409's named controller draws: each its cell, holder, tag and coins.</summary>
        private static IEnumerable<(int, int, string, string, double)> Slot409Drawn(ILifetimeScope machineScope, string controller) =>
            machineScope.ResolveNamed<ZALVETIA.Machines.Shared.Slot.Components.StickyIcons.IStickyIconController>(controller)
                .GetIcons<ZALVETIA.Machines.Slot.Slot.Slot409.ReSpins.Sticky.Slot409StickyIconUiControl>()
                .Select(icon => (icon.IconIndex.Reel, icon.IconIndex.Line, icon.Node.Parent.Id, icon.Id, icon.CoinsValue)).OrderBy(icon => icon);

        /// <summary>
        /// Back on 409's base grid (engine 0 alone), filled with regular icons; the balance the server's less the bet and plus the
        /// stops' wins, as the last answer told the machine and as the session holds it; no feature error.
        /// </summary>
        private static void AssertSlot409BackOnItsBaseGrid(GameServer server, ILifetimeScope machineScope, List<long> wins, FeatureErrors errors)
        {
            var configuration = server.Configuration(409);
            var engines = machineScope.Resolve<IMultiReelEngine>().ReelEngines;
            Assert.True(Enumerable.Range(0, 13).All(engine => engines[engine].Active == (engine == 0)));
            var regular = machineScope.Resolve<ZALVETIA.Machines.Slot.Slot.Slot409.Configs.Slot409IconsConfig>().RegularIcons;
            Assert.All(Enumerable.Range(0, 15), cell => Assert.Contains(engines[0].GetStopedIconIndex(cell / 3, cell % 3), regular));
            Assert.Equal(GameServer.StartingBalance - configuration.Bets[0] + wins.Sum(), server.Balance);
            Assert.Equal(server.Balance, machineScope.Resolve<IResponseProvider<ZALVETIA.Machines.Slot.Slot.Slot409.Model.Slot409MaasSpinModel>>().Current.BalanceInCoins);
            Assert.Equal(server.Balance, machineScope.Resolve<GameSession>().CurrentCoins);
            Assert.Empty(errors.Errors);
        }

        private static async Task<(GraphicsSlotGame<BaseReelsGame> Game, ILifetimeScope Scope)> StartSlot409Async(MiniGameHost host, GameServer server,
            int slot409, System.Type builderType, Dictionary<string, string> files, FeatureErrors errors)
        {
            var configuration = server.Configuration(slot409);
            configuration.ScattersForFreeSpins = int.MaxValue;
            ILifetimeScope machineScope = null;
            var game = await SlotFactoryTests.StartAsync(host, server, slot409, builderType, new EventAggregator(), register: builder =>
            {
                builder.RegisterInstance(new RequestConveyorWithSessionCheck(server.Url, () => new HttpClient())).As<IRequestConveyorWithSessionCheck>();
                builder.RegisterType<AppServices>().As<Slots.Common.Scene.Resources.IFaceliftFeatureChecker>()
                    .As<Slots.Common.Scene.Resources.ISkinableUnitKeeper>().As<Slots.Common.FeatureChecker.IFeaturesChecker>().SingleInstance();
                // As the program registers them: its game, its feature errors' stream and the plugin screen that shows the
                // machine (the popups' stage).
                builder.RegisterInstance(host.Game).As<Evtero.Game>();
                builder.RegisterInstance(errors).As<Slots.Common.Analytics.EventStreaming.IFeaturesErrorsEventStream>();
                builder.RegisterInstance(new ZALVETIA.Common.UserInterface.Plugin.PluginScreen(
                    new Slots.Common.Scene.Components.ComponentManager(host.Game), host.Game));
                builder.RegisterBuildCallback(container => container.ChildLifetimeScopeBeginning += (_, machine) =>
                    machine.LifetimeScope.ChildLifetimeScopeBeginning += (_, module) => machineScope ??= module.LifetimeScope);
            }, files: files, gameConfig: Slot442GameConfig);
            return (game, machineScope);
        }

        [Fact]
        public async Task Slot414_built_by_its_builder_through_the_factory_starts_and_spins()
        {
            const int slot414 = 414;
            using var host = CheckedHost();
            await using var server = await GameServer.StartAsync(0, slot414);
            var configuration = server.Configuration(slot414);
            // The start tells the left pot's bowl past its second checkpoint (5), the right's none.
            configuration.StartProgressState["left_bowl"] = new List<int> { 0, 5 };
            // Its start tells its mini's, minor's and major's multipliers (by their ids).
            (configuration.WheelJackpots[0], configuration.WheelJackpots[1], configuration.WheelJackpots[2]) = (10, 20, 50);
            var (game, machineScope) = await StartSlot414Async(host, server);

            // A plain start shows its start popup over the slot, which closes as its start's animation ends.
            static IEnumerable<Evtero.Scene.V2.SceneObject> All(Evtero.Scene.V2.SceneObject node) => node.Children.SelectMany(All).Prepend(node);
            bool StartPopup() => host.Game.Children.OfType<Evtero.Scene.V2.SceneObject>().SelectMany(All)
                .Any(node => node.StateMachine?.GetActiveStates().Any(state => state.Id == "start") == true);
            host.RunUntil(StartPopup, "the start popup shows");
            host.RunUntil(() => !StartPopup(), "the start popup closes");

            // Its generic state machine rests at idle on the start its route answered, its pots filled as the start tells them (their
            // thresholds' indexes).
            var machine = machineScope.Resolve<IGameStateMachine<SpinResponse>>();
            Assert.True(machine.ActiveStateIs("Idle"));
            var start = game.ResponseWrapper.REStartGameResponse;
            // Its jackpot panels, the base game's and the free spins' and re-spins' (its local statistics' items), show each one's
            // multiplier times the bet.
            string[] Panel() => new[] { "jackpot_panel_base", "jackpot_panel_extended" }.SelectMany(panel => new[] { "mini", "minor", "major" }.Select(jackpot =>
                ReelsEngine.V2ToV3Migration.GameComponentExtensions.FindById<AbstractTextRendererNode>(ReelsEngine.V2ToV3Migration.GameComponentExtensions.FindById<ContainerNode>(
                    machineScope.Resolve<ZALVETIA.Machines.Slot.Scene.ISlotSceneProvider>().SlotScene, panel), "jackpot_" + jackpot).TextRenderer.Text)).ToArray();
            string[] Amounts(long bet) => Enumerable.Repeat(new[] { 10, 20, 50 }, 2).SelectMany(multipliers => multipliers)
                .Select(multiplier => (multiplier * bet).ToString("N0", System.Globalization.CultureInfo.InvariantCulture)).ToArray();
            Assert.Equal(Amounts(configuration.Bets[0]), Panel());
            string Pot(string pot) => ReelsEngine.V2ToV3Migration.GameComponentExtensions.FindById<ControlNode>(
                machineScope.Resolve<ZALVETIA.Machines.Slot.Scene.ISlotSceneProvider>().SlotScene, pot).StateMachine.GetActiveStates().FirstOrDefault()?.Id;
            host.RunUntil(() => Pot("pot_left") != "idle", "the pots are filled");
            Assert.Equal(new[] { "pot_1", "pot_0" }, new[] { Pot("pot_left"), Pot("pot_right") });

            // A spin's answer lands on its base game's engine (the first); the machine is idle again, the server's balance
            // less the bet and plus the win.
            var engine = machineScope.Resolve<IMultiReelEngine>().ReelEngines[0];
            host.OnGameThread(game.FooterComponent.Footer.SlotFooter.SpinButton.DoClick);
            host.RunUntil(() => ReelsStates.ActiveStateIs(game.ReelsGame.GameLogic, ReelsStates.Idle) && machine.ActiveStateIs("Idle")
                && machine.GetStop().CurrentResponse != start.SpinResponse, "the spin ends");
            var spin = machine.GetStop().CurrentResponse;
            for (var reel = 0; reel < 5; reel++)
            {
                for (var row = 0; row < 5; row++)
                {
                    Assert.Equal(spin.ViewReels[reel][row], engine.GetStopedIconIndex(reel, row));
                }
            }
            Assert.Equal(GameServer.StartingBalance - configuration.Bets[0] + spin.WinAmount, server.Balance);
            // Its re-spins' begin, end and recovery workers are made in its scope (their fake reels' controller is the machine's).
            Assert.NotNull(machineScope.Resolve<ZALVETIA.Machines.Slot.Slot.Slot414.ReSpins.Workers.Slot414BeginReSpinsWorker>());
            foreach (var worker in new[] { "EndOfReSpins", "ReSpinsRecovery" })
            {
                Assert.NotNull(machineScope.ResolveNamed<ZALVETIA.Machines.Shared.Slot.WorkersInfra.Workers.IWorker>(worker));
            }

            // A spin that gives re-spins runs its re-spins' begin workers (the footer to busy, the progression beside the
            // win lines, the begin: its start popup, tapped as a player would), its re-spins' starts and stops, each going on
            // from its stop, and their end (its end popup) back to idle; the session's coins the server's balance, the re-spins'
            // win paid as they end (each re-spin wins three of a kind on every line). Its progression, beside its win lines, fills the
            // left pot past its next checkpoint (10) as the answer tells it, its lion puffing up: the spin's first reel all cash icons
            // (12), five from its 5.
            configuration.ReSpinsForIcons = 0;
            (configuration.ProgressIcon, configuration.ProgressCheckPoints["left_bowl"]) = (12, new List<int> { 0, 5, 10 });
            configuration.Reels[0] = Enumerable.Repeat(12, 5).ToList();
            var leftLion = new List<string>();
            configuration.ReSpinsReels.AddRange(new[] { 1, 1, 1, 2, 2 }.Select(icon => new List<int> { icon }));
            var visited = new List<string>();
            foreach (var state in new[] { "Stop", "BeginRespins", "Respins", "EndOfRespins", "Idle" })
            {
                machine.GetState<Evtero.Fsm.BaseState>(state).Entering += () => visited.Add(state);
            }
            ButtonNode StartButton() => host.Game.Children.OfType<Evtero.Scene.V2.SceneObject>().SelectMany(All)
                .OfType<Evtero.Scene.V2ToV3Migration.SceneObject2Node>().Select(popup => popup.Node.BfSearch<ButtonNode>("start_button"))
                .FirstOrDefault(button => button != null);
            var popupShown = false;
            host.OnGameThread(game.FooterComponent.Footer.SlotFooter.SpinButton.DoClick);
            host.RunUntil(() =>
            {
                leftLion.Add(Pot("lion_left_bowl"));
                var button = StartButton();
                if (button != null)
                {
                    popupShown = true;
                    host.OnGameThread(() => System.Threading.SynchronizationContext.Current.Post(_ => button.DoClick(), null));
                }

                return visited.Contains("Idle") && ReelsStates.ActiveStateIs(game.ReelsGame.GameLogic, ReelsStates.Idle);
            }, "the re-spins end in idle");
            Assert.True(popupShown);
            Assert.Contains("puff_up", leftLion);
            // The left pot stands at its new checkpoint (10: its state pot_2) as the re-spins (of no lion's mode) end.
            Assert.Equal("pot_2", Pot("pot_left"));
            Assert.Equal(new[] { "Stop", "BeginRespins", "Respins", "Stop", "Respins", "Stop", "Respins", "Stop", "EndOfRespins", "Idle" }, visited);
            Assert.Equal(server.Balance, machineScope.Resolve<GameSession>().CurrentCoins);

            // A bet changed at idle: the panel shows the multipliers times the new bet.
            host.OnGameThread(game.FooterComponent.Footer.SlotFooter.IncreaseButton.DoClick);
            host.RunUntil(() => Panel().SequenceEqual(Amounts(configuration.Bets[1])), "the panel follows the bet");
        }

        /// <summary>
        /// 414's re-spins under way as it starts (the player left after the spin that gave three and the first re-spin): the machine
        /// recovers them, plays the two left to their end and idle, and pays their whole win.
        /// </summary>
        [Fact]
        public async Task Slot414s_re_spins_under_way_are_recovered_as_it_starts_and_pay_their_whole_win()
        {
            const int slot414 = 414;
            using var host = CheckedHost();
            await using var server = await GameServer.StartAsync(0, slot414);
            var configuration = server.Configuration(slot414);
            // A paid spin gives three re-spins, each winning on every line (as in its first test).
            (configuration.ScattersForFreeSpins, configuration.ReSpinsForIcons) = (int.MaxValue, 0);
            configuration.ReSpinsReels.AddRange(new[] { 1, 1, 1, 2, 2 }.Select(icon => new List<int> { icon }));
            using var http = new HttpClient();
            foreach (var (route, body) in new[] { ("spin", $"{{\"betToken\": \"{configuration.Bets[0]}\", \"requestGUID\": \"1\"}}"), ("reSpin", "{\"requestGUID\": \"2\"}") })
                (await http.PostAsync($"{server.Url}/{slot414}/{route}", new StringContent(body))).EnsureSuccessStatusCode();

            var (game, machineScope) = await StartSlot414Async(host, server);
            var machine = machineScope.Resolve<IGameStateMachine<SpinResponse>>();
            var visited = new List<string>();
            foreach (var state in new[] { "EndOfRespins", "Idle" })
                machine.GetState<Evtero.Fsm.BaseState>(state).Entering += () => visited.Add(state);
            host.RunUntil(() => visited.Contains("Idle") && ReelsStates.ActiveStateIs(game.ReelsGame.GameLogic, ReelsStates.Idle), "the re-spins end in idle");
            Assert.Equal(new[] { "EndOfRespins", "Idle" }, visited);
            Assert.Equal(server.Balance, machineScope.Resolve<GameSession>().CurrentCoins);
        }

        /// <summary>
        /// 414's re-spins of the right lion's mode with chips: a paid spin's cash icons (12) down reel 0 give three re-spins and stick
        /// as chips, each with its prizes by side as the answers' ScatValues tell them; the lion's mode shows each chip's right prize
        /// times the bet on its coin, and the re-spins end paying them: the server's win the chips' right prizes, the session's coins
        /// its balance. In the second row the first re-spin upgrades them to both lions' (the stand-in told so as they begin): the
        /// upgrade worker shows each coin's left prize too (the left lion waking, both roaring), and both sides are paid. In the third
        /// the second chip's right prize is the minor's id (1): the end of re-spins shows the minor's popup, its panel's amount (its
        /// multiplier times the bet, at the test config's jackpot multiplier 1), and the server pays it; its coin shows the id times the
        /// bet (the coin's text counts a jackpot only below Mini's id, 0 here).
        /// </summary>
        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        [InlineData(false, true)]
        public async Task Slot414s_re_spins_of_a_lions_mode_show_their_chips_values_and_pay_them_as_they_end(bool upgraded, bool jackpot = false)
        {
            const int slot414 = 414;
            using var host = CheckedHost();
            await using var server = await GameServer.StartAsync(0, slot414);
            var configuration = server.Configuration(slot414);
            // (its start tells its mini's, minor's and major's multipliers, by their ids)
            (configuration.WheelJackpots[0], configuration.WheelJackpots[1], configuration.WheelJackpots[2]) = (10, 20, 50);
            var (game, machineScope) = await StartSlot414Async(host, server);
            (configuration.ReSpinsForIcons, configuration.ReSpinsMode) = (0, 2);
            configuration.Reels[0] = Enumerable.Repeat(12, 5).ToList();
            configuration.ReSpinsStickyIcons[12] = 0;
            configuration.ReSpinsChips[12] = new List<(long, long)> { (5, 7), (4, jackpot ? 1 : 6) };
            configuration.ReSpinsReels.AddRange(Enumerable.Repeat(new List<int> { 1 }, 5));
            var machine = machineScope.Resolve<IGameStateMachine<SpinResponse>>();
            if (upgraded)
                machine.GetState<Evtero.Fsm.BaseState>("BeginRespins").Entering += () => configuration.ReSpinsMode = 3;
            var coins = new List<string[]>();
            machine.GetState<Evtero.Fsm.BaseState>("EndOfRespins").Entering += () => coins.AddRange(machineScope
                .Resolve<ZALVETIA.Machines.Shared.Slot.Components.StickyIcons.IStickyIconController>()
                .GetIcons<ZALVETIA.Machines.Slot.Slot.Slot367.Features.Respins.Sticky.Slot367StickyIconUiControl>().OrderBy(coin => coin.CurrentPosition.Y)
                .Select(coin => new[] { "right_coin_txt", "left_coin_txt" }.Select(text =>
                    ReelsEngine.V2ToV3Migration.GameComponentExtensions.FindById<AbstractTextRendererNode>(coin.Node, text).TextRenderer.Text).ToArray()));
            var (visited, _) = Slot409Watched(machine, "EndOfRespins", "Idle");
            static IEnumerable<Evtero.Scene.V2.SceneObject> All(Evtero.Scene.V2.SceneObject node) => node.Children.SelectMany(All).Prepend(node);
            ButtonNode StartButton() => host.Game.Children.OfType<Evtero.Scene.V2.SceneObject>().SelectMany(All)
                .OfType<Evtero.Scene.V2ToV3Migration.SceneObject2Node>().Select(popup => popup.Node.BfSearch<ButtonNode>("start_button"))
                .FirstOrDefault(button => button != null);

            var popups = new List<string>();

            host.OnGameThread(game.FooterComponent.Footer.SlotFooter.SpinButton.DoClick);
            host.RunUntil(() =>
            {
                if (StartButton() is { } button)
                    host.OnGameThread(() => System.Threading.SynchronizationContext.Current.Post(_ => button.DoClick(), null));
                popups.AddRange(host.Game.Children.OfType<Evtero.Scene.V2.SceneObject>().SelectMany(All).OfType<Evtero.Scene.V2ToV3Migration.SceneObject2Node>()
                    .Select(popup => popup.Node.BfSearch<ButtonNode>("close_button") != null ? popup.Node.BfSearch<BitmapTextNode>("win_text").TextRenderer.Text : null)
                    .Where(text => !string.IsNullOrEmpty(text) && !popups.Contains(text)));
                return visited.Contains("Idle") && ReelsStates.ActiveStateIs(game.ReelsGame.GameLogic, ReelsStates.Idle);
            }, "the re-spins end in idle");
            Assert.Equal(new[] { (7, 5), (6, 4), (7, 5), (6, 4), (7, 5) }.Select(prizes => new[] { jackpot && prizes.Item1 == 6 ? "100" : $"{prizes.Item1}00", upgraded ? $"{prizes.Item2}00" : null }), coins);
            Assert.Equal(jackpot ? new[] { "2,000" } : new string[0], popups);
            Assert.Equal(GameServer.StartingBalance - configuration.Bets[0] + (upgraded ? 5600 : jackpot ? 6100 : 3300), server.Balance);
            Assert.Equal(server.Balance, machineScope.Resolve<GameSession>().CurrentCoins);
        }

        /// <summary>
        /// 414's free spins: a paid spin's scatters give two, told by their start popup, which play on the free spins' engine (1) to
        /// their end, their whole win told by their end popup, back on the base game's (0), and idle; each spin's win paid once. In
        /// the second row the first free spin's scatters win two more, told by the re-trigger's popup (its own scene).
        /// </summary>
        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public async Task Slot414s_free_spins_play_from_a_spin_to_their_end_and_idle_and_pay_their_wins_once(bool reTriggered)
        {
            const int slot414 = 414;
            using var host = CheckedHost();
            await using var server = await GameServer.StartAsync(0, slot414);
            var (game, machineScope) = await StartSlot414Async(host, server);
            // The paid spin's scatters (10) down reels 3 and 4 give the free spins, which give no more (none counts as scatters once it
            // stops). Reel 0's icons (1) each win on their own, so that every spin wins.
            var configuration = server.Configuration(slot414);
            (configuration.ScattersForFreeSpins, configuration.FreeSpinsWon) = (3, 2);
            configuration.Reels = configuration.Reels.Select((strip, reel) => strip.ConvertAll(icon => reel >= 3 ? 10 : reel == 0 || icon == 10 ? 1 : icon)).ToList();
            configuration.Prizes[1] = new[] { 1, 1, 1, 1, 1 };
            var machine = machineScope.Resolve<IGameStateMachine<SpinResponse>>();
            var (visited, wins) = Slot409Watched(machine, "Stop", "Scatter", "FreeSpin", "EndOfFreeSpins", "Idle");
            machine.GetState<Evtero.Fsm.BaseState>("Stop").Entering += () => configuration.ScattersForFreeSpins =
                reTriggered && visited.Count(state => state == "Stop") < 2 ? 3 : int.MaxValue;
            var engines = machineScope.Resolve<IMultiReelEngine>().ReelEngines;
            var onFreeSpinsEngine = false;
            machine.GetState<Evtero.Fsm.BaseState>("EndOfFreeSpins").Entering += () => onFreeSpinsEngine = engines[1].Active && !engines[0].Active;

            // The popups' texts as they show (the start's free spins, the end's win), each in its own scene.
            static IEnumerable<Evtero.Scene.V2.SceneObject> All(Evtero.Scene.V2.SceneObject node) => node.Children.SelectMany(All).Prepend(node);
            var told = new Dictionary<string, string>();
            void Told(string text) => told[text] = host.Game.Children.OfType<Evtero.Scene.V2.SceneObject>().SelectMany(All)
                .OfType<Evtero.Scene.V2ToV3Migration.SceneObject2Node>().Select(popup => popup.Node.BfSearch<Evtero.Scene.V3.MultilineBitmapTextNode>(text))
                .FirstOrDefault(node => node != null)?.TextRenderer.Text ?? told.GetValueOrDefault(text);
            var reTriggerShown = false;

            host.OnGameThread(game.FooterComponent.Footer.SlotFooter.SpinButton.DoClick);
            host.RunUntil(() =>
            {
                Told("freespins_text");
                Told("win_text");
                reTriggerShown |= host.Game.Children.OfType<Evtero.Scene.V2.SceneObject>().SelectMany(All)
                    .OfType<Evtero.Scene.V2ToV3Migration.SceneObject2Node>().Any(popup => popup.Node.BfSearch<ContainerNode>("retrigger") != null);
                return visited.Contains("Idle") && ReelsStates.ActiveStateIs(game.ReelsGame.GameLogic, ReelsStates.Idle);
            }, "the free spins end in idle");
            Assert.Equal(reTriggered
                ? new[] { "Stop", "Scatter", "FreeSpin", "Stop", "Scatter", "FreeSpin", "Stop", "FreeSpin", "Stop", "FreeSpin", "Stop", "EndOfFreeSpins", "Idle" }
                : new[] { "Stop", "Scatter", "FreeSpin", "Stop", "FreeSpin", "Stop", "EndOfFreeSpins", "Idle" }, visited);
            Assert.True(onFreeSpinsEngine && engines[0].Active && !engines[1].Active);
            Assert.Equal(reTriggered, reTriggerShown);
            Assert.Equal("2", told["freespins_text"]);
            Assert.Equal(wins.Skip(1).Sum().ToString("#,0", System.Globalization.CultureInfo.InvariantCulture), told["win_text"]);
            Assert.Equal(GameServer.StartingBalance - configuration.Bets[0] + wins.Sum(), server.Balance);
            Assert.Equal(server.Balance, machineScope.Resolve<GameSession>().CurrentCoins);
        }

        /// <summary>
        /// 414's free spins under way as it starts (the player left after the spin that gave two and the first free spin): the machine
        /// recovers them on the free spins' engine, plays the one left to their end, back on the base game's, and idle, and pays
        /// their whole win once.
        /// </summary>
        [Fact]
        public async Task Slot414s_free_spins_under_way_are_recovered_as_it_starts_and_pay_their_whole_win_once()
        {
            const int slot414 = 414;
            using var host = CheckedHost();
            await using var server = await GameServer.StartAsync(0, slot414);
            // A paid spin gives two free spins, every spin wins (as in the test above).
            var configuration = server.Configuration(slot414);
            configuration.FreeSpinsWon = 2;
            configuration.Reels = configuration.Reels.Select((strip, reel) => strip.ConvertAll(icon => reel >= 3 ? 10 : reel == 0 || icon == 10 ? 1 : icon)).ToList();
            configuration.Prizes[1] = new[] { 1, 1, 1, 1, 1 };
            using var http = new HttpClient();
            foreach (var (route, body) in new[] { ("spin", $"{{\"betToken\": \"{configuration.Bets[0]}\", \"requestGUID\": \"1\"}}"), ("freeSpin", "{\"requestGUID\": \"2\"}") })
            {
                (await http.PostAsync($"{server.Url}/{slot414}/{route}", new StringContent(body))).EnsureSuccessStatusCode();
                configuration.ScattersForFreeSpins = int.MaxValue;
            }

            var (game, machineScope) = await StartSlot414Async(host, server);
            var machine = machineScope.Resolve<IGameStateMachine<SpinResponse>>();
            var (visited, _) = Slot409Watched(machine, "EndOfFreeSpins", "Idle");
            var engines = machineScope.Resolve<IMultiReelEngine>().ReelEngines;
            var onFreeSpinsEngine = false;
            machine.GetState<Evtero.Fsm.BaseState>("EndOfFreeSpins").Entering += () => onFreeSpinsEngine = engines[1].Active && !engines[0].Active;
            host.RunUntil(() => visited.Contains("Idle") && ReelsStates.ActiveStateIs(game.ReelsGame.GameLogic, ReelsStates.Idle), "the free spins end in idle");
            Assert.Equal(new[] { "EndOfFreeSpins", "Idle" }, visited);
            Assert.True(onFreeSpinsEngine && engines[0].Active && !engines[1].Active);
            Assert.Equal(server.Balance, machineScope.Resolve<GameSession>().CurrentCoins);
        }

        /// <summary>414 started through the factory on its scene (with its re-spins' nodes and popups) and config.</summary>
        private static async Task<(GraphicsSlotGame<BaseReelsGame> Game, ILifetimeScope Scope)> StartSlot414Async(MiniGameHost host, GameServer server)
        {
            // Its field as the stand-in gives it: 5 reels of 5 rows; no free spins.
            var configuration = server.Configuration(414);
            configuration.ScattersForFreeSpins = int.MaxValue;
            ILifetimeScope machineScope = null;
            var game = await SlotFactoryTests.StartAsync(host, server, 414, typeof(Slot414Builder), new EventAggregator(), register: builder =>
            {
                builder.RegisterInstance(new RequestConveyorWithSessionCheck(server.Url, () => new HttpClient())).As<IRequestConveyorWithSessionCheck>();
                builder.RegisterType<AppServices>().As<Slots.Common.Scene.Resources.IFaceliftFeatureChecker>()
                    .As<Slots.Common.Scene.Resources.ISkinableUnitKeeper>().As<Slots.Common.FeatureChecker.IFeaturesChecker>().SingleInstance();
                // As the program registers them: its game and the plugin screen that shows the machine (the popups' stage).
                builder.RegisterInstance(host.Game).As<Evtero.Game>();
                builder.RegisterInstance(new ZALVETIA.Common.UserInterface.Plugin.PluginScreen(
                    new Slots.Common.Scene.Components.ComponentManager(host.Game), host.Game));
                builder.RegisterBuildCallback(container => container.ChildLifetimeScopeBeginning += (_, machine) =>
                    machine.LifetimeScope.ChildLifetimeScopeBeginning += (_, module) => machineScope ??= module.LifetimeScope);
            }, files: new Dictionary<string, string>(Slot414Files())
            {
                // Its re-spins' end trails into the footer, its win boxes (their texts, their sound) and its pots (their names 414's;
                // states invented).
                ["slot/scene.object"] = Slot414Files()["slot/scene.object"] + "\ncontrol footer_splash win\ncontrol ray_footer_left play play_extended"
                    + "\ncontrol ray_footer_right play play_extended\ncontrol winboxes pos_1 pos_2 hide\ncontrol winbox_left intro hide"
                    + "\ncontrol winbox_right intro hide\ntext txt_winbox_left\ntext txt_winbox_right\ncontrol pot_left default pot_0 pot_1 pot_2 pot_1_2\ncontrol pot_right default pot_0 pot_1\ncontrol lion_left_bowl puff_up roar roar_respin wake_up\ncontrol lion_right_bowl roar roar_respin"
                    // (its jackpot panels, their items' texts: the names its module's)
                    + string.Concat(new[] { "base", "extended" }.Select(panel => $"\nnode jackpot_panel_{panel}"
                        + string.Concat(new[] { "mini", "minor", "major" }.Select(jackpot => $"\ntext jackpot_{jackpot} @jackpot_panel_{panel}")))),
                ["slot/sounds.object"] = "control winbox\nsound winbox_player @winbox",
                ["slot/popups/start_respins/scene.object"] = "control root show idle hide\ntext respin_text\nbutton start_button",
                // (its end popup closes as its idle ends, the single structure's way; the placeholder's root rests in idle)
                ["slot/popups/end_respins/scene.object"] = "control root show hide\ntext win_text\ntext respin_text",
                // Its free spins' start popup and end popup (the separate popups'), each with its text.
                ["slot/popups/start_freespins/scene.object"] = "control root show hide\nmtext freespins_text",
                ["slot/popups/end_freespins/scene.object"] = "control root show hide\nmtext win_text",
                ["slot/popups/retrigger_freespins/scene.object"] = "control root show hide\nmtext freespins_text\nnode retrigger",
                // (the minor's popup, which a jackpot chip's end of re-spins shows)
                ["slot/popups/jackpot_minor/scene.object"] = "control root show hide\ntext win_text\nbutton close_button",
                // Its re-spins' chips' coin (its scene, texts and states 367's coin's, all invented).
                ["slot/sticky_coin/scene.object"] = "control root static_empty reveal landing both_static left_static right_static left_prize right_prize"
                    + " left_after_right right_after_left left_boosted right_boosted left_collected right_collected\ntext left_coin_txt\ntext right_coin_txt",
                // Its start popup, which starts in its start's animation.
                ["slot/popups/start_slot/scene.object"] = "control root *start",
            }, customConfig: Slot414Config, gameConfig: Slot442GameConfig);
            return (game, machineScope);
        }

        // 393's builder adds 367's components on 367's module.
        [Theory]
        [InlineData(367, typeof(Slot367Builder))]
        [InlineData(393, typeof(Slot393Builder))]
        public async Task Slot367_and_393_built_by_their_builders_through_the_factory_start_and_spin(int slot367, System.Type builderType)
        {
            using var host = CheckedHost();
            await using var server = await GameServer.StartAsync(0, slot367);
            // Its field, as 414's (built on its parts), as the stand-in gives it: 5 reels of 5 rows; no free spins.
            var configuration = server.Configuration(slot367);
            configuration.ScattersForFreeSpins = int.MaxValue;
            ILifetimeScope machineScope = null;
            var game = await SlotFactoryTests.StartAsync(host, server, slot367, builderType, new EventAggregator(), register: builder =>
            {
                builder.RegisterInstance(new RequestConveyorWithSessionCheck(server.Url, () => new HttpClient())).As<IRequestConveyorWithSessionCheck>();
                builder.RegisterType<AppServices>().As<Slots.Common.Scene.Resources.IFaceliftFeatureChecker>()
                    .As<Slots.Common.Scene.Resources.ISkinableUnitKeeper>().As<Slots.Common.FeatureChecker.IFeaturesChecker>().SingleInstance();
                // As the program registers them: its game and the plugin screen that shows the machine (the start popup's stage).
                builder.RegisterInstance(host.Game).As<Evtero.Game>();
                builder.RegisterInstance(new ZALVETIA.Common.UserInterface.Plugin.PluginScreen(
                    new Slots.Common.Scene.Components.ComponentManager(host.Game), host.Game));
                builder.RegisterBuildCallback(container => container.ChildLifetimeScopeBeginning += (_, machine) =>
                    machine.LifetimeScope.ChildLifetimeScopeBeginning += (_, module) => machineScope ??= module.LifetimeScope);
            }, files: new Dictionary<string, string>(Slot414Files()) { ["slot/popups/start_slot/scene.object"] = "control root *start" },
                customConfig: Slot414Config, gameConfig: Slot442GameConfig);

            var machine = machineScope.Resolve<IGameStateMachine<SpinResponse>>();
            Assert.True(machine.ActiveStateIs("Idle"));
            var start = game.ResponseWrapper.REStartGameResponse;

            // A spin's answer lands on its base game's engine; the machine is idle again, the balance less the bet plus the win.
            var engine = machineScope.Resolve<IMultiReelEngine>().ReelEngines[0];
            host.OnGameThread(game.FooterComponent.Footer.SlotFooter.SpinButton.DoClick);
            host.RunUntil(() => ReelsStates.ActiveStateIs(game.ReelsGame.GameLogic, ReelsStates.Idle) && machine.ActiveStateIs("Idle")
                && machine.GetStop().CurrentResponse != start.SpinResponse, "the spin ends");
            var spin = machine.GetStop().CurrentResponse;
            for (var reel = 0; reel < 5; reel++)
            {
                for (var row = 0; row < 5; row++)
                {
                    Assert.Equal(spin.ViewReels[reel][row], engine.GetStopedIconIndex(reel, row));
                }
            }
            Assert.Equal(GameServer.StartingBalance - configuration.Bets[0] + spin.WinAmount, server.Balance);
        }

        /// <summary>414's files: its scene (its base game's, free spins' and re-spins' cells' engines' icon holders, its info
        /// button, its background) and its engines' frame lines.</summary>
        private static Dictionary<string, string> Slot414Files()
        {
            var files = new Dictionary<string, string>
            {
                ["slot/scene.object"] = string.Join("\n", System.Linq.Enumerable.Select(System.Linq.Enumerable.Range(0, 4), engine => $"node icons_holder_{engine} 500x500"))
                    + "\nbutton btn_info\ncontrol background regular free_spins respins",
            };
            for (var engine = 0; engine < 4; engine++)
                files[$"slot/frame_lines_{engine}.polyline"] = Slot442Lines(engine < 2 ? 25 : 1, engine < 2 ? 5 : 2);
            return files;
        }

        /// <summary>414's settings: its view of 5 reels of 5 rows, the base game's and free spins' engines (0, 1) and one
        /// re-spins' cell of each grid (2, 3), its icons as the stand-in's reels hold them (invented ids for its own icons),
        /// its jackpots' ids, its pots' bowls and thresholds (invented).</summary>
        private static readonly string Slot414Config = "{ParamsConfig: {ReelCount: 5, LineCount: 5}, IconsConfig: {EmptyIconId: 0, "
            + "RespinEmptyIconId: 0, RespinCashIconId: 12, RegularIcons: [1, 2, 3, 4, 5, 6, 7, 8, 9], HighIcons: [7, 8, 9], WildIcons: [11], "
            + "FreeSpinsIcons: [10], CashIconIds: [12]}, ExtendedConfig: {ReelsHeight: [5, 5, 5, 5, 5], ReSpinReelsHeight: [1], "
            + "ExtendedReSpinReelsHeight: [1]}, SwitcherConfig: {SlotSwitchers: [{GameMode: 0, EngineIndexes: [0]}, {GameMode: 1, EngineIndexes: [1]}, "
            + "{GameMode: 2, EngineIndexes: [2]}, {GameMode: 3, EngineIndexes: [3]}], EngineToSlotPositionMapping: {2: {X: 0, Y: 0}, 3: {X: 0, Y: 0}}}, StickyConfig: {Holder: \"icons_holder_2\"}, "
            + "GeneralConfig: {JackpotMultiplier: 1}, JackpotConfig: {TypeToIdMapping: {Mini: 0, Minor: 1, Major: 2, SocialJackpot: 3}}, ProgressionConfig: {LeftBowlKey: \"left_bowl\", "
            + "RightBowlKey: \"right_bowl\", LeftThreshold: [0, 5, 10], RightThreshold: [0, 5, 10]}}";

        /// <summary>409's files: its scene (its engines' icon holders: the base grid, the free spins' side reels and giant
        /// icon, the re-spins' rows; its info button) and its engines' frame lines.</summary>
        private static Dictionary<string, string> Slot409Files()
        {
            var files = new Dictionary<string, string>
            {
                ["slot/scene.object"] = string.Join("\n", System.Linq.Enumerable.Select(System.Linq.Enumerable.Range(0, 13), engine => $"node icons_holder_{engine} 500x300"))
                    + "\nbutton btn_info",
            };
            for (var engine = 0; engine < 13; engine++)
                files[$"slot/frame_lines_{engine}.polyline"] = Slot442Lines(engine == 0 ? 20 : 1, engine is 1 or 2 or 3 ? 2 : 5);
            return files;
        }

        /// <summary>417's files: its scene (its cells' engines' and its animation engine's icon holders, its lines' holder, its
        /// info button and tooltip) and its engines' frame lines.</summary>
        private static Dictionary<string, string> Slot417Files()
        {
            var files = new Dictionary<string, string>
            {
                ["slot/scene.object"] = string.Join("\n", System.Linq.Enumerable.Select(System.Linq.Enumerable.Range(0, 15), engine => $"node icons_holder_{engine} 100x100"))
                    + "\nnode icons_holder_15 500x300\nnode lines_holder_0 500x300\nbutton btn_info\ncontrol tooltip show hide\nbutton tooltip_btn",
                ["slot/frame_lines_15.polyline"] = Slot442Lines(20, 5),
                // The spin's sounds its own stop plays.
                ["slot/sounds.object"] = "sound start_spin\nsound stop_reel",
            };
            for (var engine = 0; engine < 15; engine++)
                files[$"slot/frame_lines_{engine}.polyline"] = Slot442Lines(1, 2);
            return files;
        }

        /// <summary>Watches a machine's anticipators' holder: each overlay laid in it, where, and the events its control is posted.</summary>
        private static (ContainerNode Holder, List<(Vector2D Position, List<string> Events)> Overlays) WatchAnticipators(ILifetimeScope machineScope,
            string holderId, string controlId)
        {
            var holder = ReelsEngine.V2ToV3Migration.GameComponentExtensions.FindById<ContainerNode>(
                machineScope.Resolve<ZALVETIA.Machines.Slot.Scene.ISlotSceneProvider>().SlotScene, holderId);
            var overlays = new List<(Vector2D Position, List<string> Events)>();
            holder.ComponentAdded += overlay =>
            {
                var events = new List<string>();
                ((ContainerNode)overlay).FindById<ControlNode>(controlId).StateMachine.EventPosted += e => events.Add(((Evtero.Events.ParamEvent<string>)e).Param);
                overlays.Add((overlay.TransformModel.Position, events));
            };
            return (holder, overlays);
        }

        /// <summary>417's settings: its view of 5 reels of 3 rows, a cell engine each (0 to 14) and its animation engine (15), its
        /// icons as the stand-in's reels hold them (invented ids for its own icons).</summary>
        private static readonly string Slot417Config = "{IconsConfig: {CoinIcon: 11, ScatIcon: 10, Joker: 12, BlankIcon: 0, MysteryIcon: 13, ExtraRespinIcon: 14, "
            + "WildIcons: [12], DimmedWildIcons: [112], RegularIcons: [1, 2, 3, 4, 5, 6, 7, 8, 9], DimmedRegularIcons: [], CoinIcons: [11], CashIcons: [15], "
            + "DimmedCashIcons: [115], JackpotIcons: [], DimmedJackpotIcons: [], ScatIcons: [10], DimmedScatIcons: [110], ExtraRespinIcons: [14], PriorityIconIds: []}, "
            + "ParamsConfig: {ReelCount: 5, LineCount: 3, AnimEngineIndex: 15, RegularEnginesIndexes: [" + string.Join(", ", System.Linq.Enumerable.Range(0, 15))
            + "], RegularEngineCount: 15, IconIdColorToDimOffset: 100}, AnticipationConfig: {RegularScatWinAnticipationReel: 2, AnticipationConfiguration: {Duration: 300}, "
            + "RegularScatWinAnticipationCalculatorConfig: {ReelIndexLimit: {Min: 2, Max: 4}, IconCountLimit: {Min: 2, Max: 2}}}}";

        /// <summary>442's files: its scene (its regular engine's and its cells' engines' icon holders, its info button and tooltip,
        /// its sticky icons' holder) and its engines' frame lines.</summary>
        private static Dictionary<string, string> Slot442Files()
        {
            var files = new Dictionary<string, string>
            {
                ["slot/scene.object"] = "node icons_holder_0 500x300\n" + string.Join("\n", System.Linq.Enumerable.Select(System.Linq.Enumerable.Range(1, 30), engine => $"node icons_holder_{engine} 100x100"))
                    + "\nnode sticky_holder 500x300\nbutton btn_info\ncontrol tooltip show hide\nbutton tooltip_btn",
                ["slot/frame_lines_0.polyline"] = Slot442Lines(20, 6),
                // Its start popup (414's), which starts in its start's animation.
                ["slot/popups/start_slot/scene.object"] = "control root *start",
            };
            for (var engine = 1; engine <= 30; engine++)
                files[$"slot/frame_lines_{engine}.polyline"] = Slot442Lines(1, 2);
            return files;
        }

        /// <summary>An engine's frame lines (the multi-engine convention's files): its lines across its reels.</summary>
        private static string Slot442Lines(int lines, int reels) => "{\"lines\":[" + string.Join(",", System.Linq.Enumerable.Select(
            System.Linq.Enumerable.Range(0, lines), line => "{\"points\":[" + string.Join(",", System.Linq.Enumerable.Select(System.Linq.Enumerable.Range(0, reels),
                reel => $"{{\"point\":{{\"x\":{reel * 100},\"y\":{line * 10}}},\"color\":{{\"r\":255,\"g\":255,\"b\":255,\"a\":255}}}}")) + "]}")) + "]}";

        /// <summary>442's reels' config: its strips (the stand-in's icons) for its regular, free and re-spins.</summary>
        private static readonly string Slot442GameConfig = "{" + string.Join(", ", System.Linq.Enumerable.Select(new[] { "regularSpinConfig", "freeSpinConfig", "reSpinConfig" },
            section => $"\"{section}\": {{\"spinedReels\": [" + string.Join(", ", System.Linq.Enumerable.Repeat("[1, 2, 3, 4, 5, 6, 7, 8, 9, 10]", 6)) + "]}")) + "}";

        /// <summary>442's settings: its view of 6 reels of 5 rows (its regular engine's), one engine a cell for its
        /// re-spins, its icons as the stand-in's reels hold them (invented ids for its own icons).</summary>
        private static readonly string Slot442Config = "{IconsConfig: {EmptyIconId: 0, TallWildSymbol: 12, NoIcon: 13, CreditIcon: 14, UpgradeIcon: 15, "
            + "WildIcons: [11], RegularIcons: [1, 2, 3, 4, 5, 6, 7, 8, 9], LowIcons: [1, 2, 3], MediumIcons: [4, 5, 6], HighIcons: [7, 8, 9], "
            + "FreeSpinSymbols: [10], ScatterIcons: [10], PriorityIconIds: [], CreditIcons: [14], UpgradeIcons: [15], RespinPlusIcons: []}, "
            + "ParamsConfig: {ReelCount: 6, LineCount: 5, RegularEngineIndex: 0}, StickyConfig: {Holder: \"sticky_holder\"}, "
            + "SwitcherConfig: {BaseGameMode: 0, ReSpinMode: 1, SlotSwitchers: [{GameMode: 0, EngineIndexes: [0]}, "
            + "{GameMode: 1, EngineIndexes: [" + string.Join(", ", System.Linq.Enumerable.Range(1, 30)) + "]}]}, FakeReelsConfig: {PayTable: [{id: 14, name: 'credit', prizes: [250]}]}}";

        /// <summary>450's frames', frame icons' and coins' scenes (their states and nodes their controls'; a coin's arrows one a rhombus side).</summary>
        private static readonly Dictionary<string, string> Slot450StickyScenes = new Dictionary<string, string>
        {
            ["slot/sticky/frame.object"] = "control root level_1_static",
            ["slot/sticky/frame_icon.object"] = "control root anim default",
            ["slot/sticky/coin.object"] = "control root jump show_prize win_prize hide_prize\nmtext coin_txt\nmtext multiplier_txt"
                + string.Concat(new[] { "n", "ne", "se", "s", "sw", "nw" }.Select(side => $"\ncontrol coin_{side} show")),
        };

        /// <summary>450's files: its scene (its engine's icon holder, its lines' holder, its info button and tooltip, its
        /// anticipators' holder), its engine's frame lines, its anticipator's scene and sound.</summary>
        private static Dictionary<string, string> Slot450Files() => new Dictionary<string, string>
        {
            ["slot/scene.object"] = "node icons_holder_0 500x500\nnode lines_holder_0 500x500\nnode frames_holder 500x500\nnode coins_holder 500x500\ncontrol character idle_0\nbutton btn_info\ncontrol tooltip show hide\nbutton tooltip_btn\nbutton wheel_spin_button"
                + "\nnode anticipators_0",
            ["slot/frame_lines_0.polyline"] = Slot442Lines(20, 5),
            // Its anticipation (two scatters land at times): the reel's overlay and its sound.
            ["slot/anticipators/scene.object"] = "control anticipator_bg_0 show default",
            ["slot/sounds.object"] = "control anticipationStart\nsound anticipationStart_player @anticipationStart",
        };

        /// <summary>450's settings: its view of 5 reels of 5 rows, its icons as the stand-in's reels hold them (invented ids
        /// for its own icons).</summary>
        private static readonly string Slot450Config = "{params: {ReelCount: 5, LineCount: 5, RegularEngineIndex: 0, WinLinesCount: 20, ReelsHeight: [5, 5, 5, 5, 5]}, "
            + "icons: {ScatterIcons: [10], RegularIcons: [1, 2, 3, 4, 5, 6, 7, 8, 9], WildIcons: [11], Coins: [12], MysteryIconId: 13, FrameIconId: 14, "
            + "EmptyIconId: 0, JackpotIconsMapping: {}}, "
            // Its character (idle animations far apart, past the test's end), its frames' and coins' holders.
            + "character: {CharacterId: \"character\", CharacterIdleAnimationCount: 1, AnimationDuration: 1000, IdleAnimationMinInterval: 600000, "
            + "IdleAnimationMaxInterval: 600000}, frames: {FramesHolder: \"frames_holder\", FramesUpgradeHolder: \"frames_holder\", "
            + "FramesIconHolder: \"frames_holder\"}, coins: {CoinsHolder: \"coins_holder\", CoinId: 12}, "
            // Its wheel's nodes, its fake wedges and its idle time before it spins itself (the machines' config is read once a slot).
            + "wheel: {SpinButtonId: \"wheel_spin_button\", SpinButtonActiveStateId: \"on\", SpinButtonDisabledStateId: \"off\", RegularWheelContentId: \"wheel\", "
            + "SuperWheelContentId: \"wheel\", PrizeCoinTextId: \"coins_text\", RegularWheelPrizeFakeReelsCount: 3, SuperWheelPrizeFakeReelsCount: 3, PrizesShownCount: 1, "
            + "RegularWheelWonPrizeId: 1, SuperWheelWonPrizeId: 1, IdleTime: 100}, "
            // Its super wheel's meter: the milestone it reads, its win state and offset (names and values invented).
            + "meter: {MilestoneName: \"superWheel\", MilestoneWinStateId: 4, MilestoneIndexIntegrationOffset: 1}}";

        /// <summary>451's files: its scene (its three engines' icon and lines' holders, its info button and tooltip, its bowls) and its
        /// engines' frame lines.</summary>
        private static Dictionary<string, string> Slot451Files()
        {
            var files = new Dictionary<string, string>
            {
                ["slot/scene.object"] = string.Join("\n", System.Linq.Enumerable.Select(System.Linq.Enumerable.Range(0, 3), engine => $"node icons_holder_{engine} 500x300\nnode lines_holder_{engine} 500x300"))
                    + "\nbutton btn_info\ncontrol tooltip show hide\nbutton tooltip_btn"
                    // Its blue scatters' fly items (one a cell) and its bowls, the blue one with its hit.
                    + "\nnode travel_scat_blue" + string.Concat(System.Linq.Enumerable.Range(0, 15).Select(item => $"\ncontrol item_{item} anim anim_mult @travel_scat_blue"))
                    + string.Concat(new[] { "blue", "red", "yellow", "multiplier" }.Select(bowl => $"\ncontrol {bowl} state_0 state_1 state_2 state_3 default win"))
                    + "\ncontrol hit_anim hit @blue",
            };
            for (var engine = 0; engine < 3; engine++)
                files[$"slot/frame_lines_{engine}.polyline"] = Slot442Lines(25, 5);
            return files;
        }

        /// <summary>451's settings: its view of 5 reels of 3 rows, its icons as the stand-in's reels hold them (invented ids
        /// for its own icons), its scatters, its jackpot popup's pause and count-up to the extra multiplier's win (invented).</summary>
        private static readonly string Slot451Config = "{ParamsConfig: {ReelCount: 5, LineCount: 3, RegularEngineIndex: 0}, "
            + "ReelStopConfig: {AfterJackpotPopupDelay: 200, AdditionalMultiplierJackpotPopupDelay: 500}, "
            + "IconsConfig: {ScatterIcons: [10], FreeSpinSymbols: [10], RegularIcons: [1, 2, 3, 4, 5, 6, 7, 8, 9], WildIcons: [11], PriorityIconIds: [], "
            + "ReSpinPrizeIcons: [12], MysteryIcon: 13, NoIcon: 0, EmptyIconId: 0, EmptyScatIcon: 0, JackpotIconsMapping: {}}, "
            + "ScatterConfig: {FlyDelay: 100, BlueScatId: 10, BlueScatWithMultId: 10, ScatIcons: [10], BgScatIcons: [10], ScatIconsByColor: {blue: 10}, ScatColorsById: {10: 'blue'}, "
            + "BowlsTagByIconId: {10: 'blue'}}}";

        /// <summary>What the program's machines module registers for the machines: no facelift, no lobby V2, no feature on.</summary>
        private sealed class AppServices : Slots.Common.Scene.Resources.IFaceliftFeatureChecker, Slots.Common.Scene.Resources.ISkinableUnitKeeper,
            Slots.Common.FeatureChecker.IFeaturesChecker
        {
            public event System.Action OnFeaturesStatusUpdated
            {
                add => value?.Invoke();
                remove { }
            }

            public bool FaceliftEnabled() => false;

            public bool IsLobbyV2Enabled() => false;

            public bool IsEnabled(Slots.Common.FeatureChecker.FeatureType feature) => false;
        }

        public class Slot9000Builder : DynamicGameStateMachineIocBuilder<Module>
        {
            public Slot9000Builder(SlotBootstrapper bootstrapper) : base(bootstrapper)
            {
            }

            protected override void AddComponentsInternal()
            {
                // As the MAAS machines' builders do.
                base.AddComponentsInternal();
                Bootstrapper
                    .RemoveComponent<CommonWildActivatorComponent>()
                    .RemoveComponent<AnticipatorsActivatorComponent>()
                    .RemoveComponent<StartBonusComponent>()
                    .ConfigureMaasComponents();
            }
        }

        /// <summary>The machine module's scope, as the test looks into it.</summary>
        private sealed class MachineScope
        {
            public ILifetimeScope Scope { get; set; }
        }

        /// <summary>The machine's module (as the MAAS machines' modules: the game state machine's set): the MAAS common module,
        /// its spin route and its answer's converters.</summary>
        public class Module : DynamicGameStateMachineBuilderModule
        {
            protected override void Load(ContainerBuilder builder)
            {
                base.Load(builder);
                builder.RegisterModule<MaasCommonSlotBuilderModule>();
                // The re-spins' behaviours and the re-spins state machine, as the machines' state machine modules register them.
                builder.RegisterType<ReSpinGameStateMachineBehavior<SpinResponse>>().As<IStateMachineBehavior>().InstancePerLifetimeScope();
                builder.RegisterType<ReSpinsFixStateMachineBehavior<SpinResponse>>().As<IStateMachineBehavior>().InstancePerLifetimeScope();
                builder.RegisterType<RespinsGenericGameStateMachineAdapter<SpinResponse>>().AsSelf().As<IRespinsStateMachine<SpinResponse>>()
                    .As<IGameStateMachine<SpinResponse>>().InstancePerLifetimeScope();
                builder.RegisterBuildCallback(scope => scope.Resolve<MachineScope>().Scope = scope);
                builder.RegisterType<NetAPIProviderFactory>().As<IProviderFactory>().InstancePerLifetimeScope().OnActivated(e =>
                {
                    e.Instance.Register(new SpinRouteProvider(e.Context.Resolve<ViewReelsProvider>(), e.Context.Resolve<WinLinesProvider>()));
                    e.Instance.Register(new SpinResponseProvider());
                    var start = new StartRouteProvider(e.Context.Resolve<ViewReelsProvider>());
                    e.Instance.Register<StartAnswer, StartModel>(start);
                    e.Instance.Register<StartModel, Slots.Common.API.Model.Machine.StartGameResponse>(start);
                });
                builder.RegisterType<WritableResponseProvider<SpinModel>>()
                    .As<IWritableResponseProvider<SpinModel>>().As<IResponseProvider<SpinModel>>().InstancePerLifetimeScope();
                builder.RegisterType<RouteConfiguration>().As<IMaasRequestRouteConfiguration>().InstancePerLifetimeScope();
                builder.RegisterType<DtoConfiguration>().As<IMaasRequestDtoConfiguration>().InstancePerLifetimeScope();
            }
        }

        private class SpinBody : IGuidRequestDto
        {
            public string RequestGuid { get; set; }
        }

        private class SpinAnswer
        {
            public NextRouteModel Route { get; set; }

            public GameField GameField { get; set; }

            public Combinations Combinations { get; set; }

            public WinInfo WinInfo { get; set; }

            public DefaultReSpinsCounters ReSpins { get; set; }
        }

        private class WinInfo
        {
            public long WinAmount { get; set; }
        }

        public class SpinModel : IRouteResponse
        {
            public string NextRoute { get; set; }

            public List<List<int>> ViewReels { get; set; }

            public List<Line> WinLines { get; set; }

            public long WinAmount { get; set; }

            public int ReSpinsLeft { get; set; }

            public int TotalReSpins { get; set; }
        }

        /// <summary>The spin route: a spin at the first bet's token, posted to the server's MAAS route.</summary>
        private class RouteConfiguration : MaasRequestRouteConfiguration
        {
            public RouteConfiguration(MaasRequestBuilderFactory builderFactory, IRequestConveyorWithSessionCheck conveyor,
                ICurrentSlotIdStorage slot, IMaasBetService bets) : base(builderFactory)
            {
                var api = new SpinApi(conveyor, slot.CurrentSlotId);
                Request<SpinModel, SpinAnswer, SpinBody>("spin", async body => await api.SpinAsync(await bets.GetBetTokenAsync(100), body.RequestGuid))
                    .WithCommonDecorators()
                    .WithSpinAdapt()
                    .BuildAndRegister(this);
                Request<SpinModel, SpinAnswer, SpinBody>("reSpin", body => api.ReSpinAsync(body.RequestGuid))
                    .WithCommonDecorators()
                    .WithSpinAdapt()
                    .BuildAndRegister(this);
                Request<StartModel, StartAnswer>("start", api.StartAsync)
                    .WithCommonDecorators()
                    .WithStartGameAdapt()
                    .BuildAndRegister(this);
            }
        }

        private class DtoConfiguration : MaasRequestDtoConfiguration
        {
            public DtoConfiguration(MaasRequestDtoBuilderFactory builderFactory) : base(builderFactory)
            {
                DtoForRoute<SpinBody>("spin", b => b.SetAutoGuid());
                DtoForRoute<SpinBody>("reSpin", b => b.SetAutoGuid());
            }
        }

        private sealed class SpinApi : ApiBaseWithSessionCheck
        {
            private readonly ApiCommunication.Network.RpcAddress _spin;
            private readonly ApiCommunication.Network.RpcAddress _start;
            private readonly ApiCommunication.Network.RpcAddress _reSpin;

            public SpinApi(IRequestConveyorWithSessionCheck requestConveyor, int slotId)
                : base(requestConveyor, new EmptyServerCommunicator(ServerType.Maas))
            {
                _spin = CreateAddressPost($"{slotId}/spin");
                _start = CreateAddressPost($"{slotId}/startGame");
                _reSpin = CreateAddressPost($"{slotId}/reSpin");
            }

            public Task<StartAnswer> StartAsync() =>
                RequestConveyor.MakeRequestAsync<StartAnswer>(_start, () => new object(), JsonConvert.SerializeObject, "application/json");

            public Task<SpinAnswer> SpinAsync(string betToken, string requestGuid) =>
                RequestConveyor.MakeRequestAsync<SpinAnswer>(_spin, () => new DefaultMaasSpinRequest { betToken = betToken, requestGUID = requestGuid },
                    JsonConvert.SerializeObject, "application/json");

            public Task<SpinAnswer> ReSpinAsync(string requestGuid) =>
                RequestConveyor.MakeRequestAsync<SpinAnswer>(_reSpin, () => new DefaultMaasSpinRequest { requestGUID = requestGuid },
                    JsonConvert.SerializeObject, "application/json");
        }

        private class SpinRouteProvider : IProvider<SpinAnswer, SpinModel>
        {
            private readonly ViewReelsProvider _reels;
            private readonly WinLinesProvider _lines;

            public SpinRouteProvider(ViewReelsProvider reels, WinLinesProvider lines)
            {
                _reels = reels;
                _lines = lines;
            }

            public SpinModel ConvertObject(SpinAnswer obj)
            {
                var model = new SpinModel();
                Map(obj, model);
                return model;
            }

            /// <summary>The server's field turned reel by reel, its combinations' positions on that many reels.</summary>
            public void Map(SpinAnswer source, SpinModel target)
            {
                target.NextRoute = source.Route.Next;
                target.ViewReels = _reels.ConvertObject(source.GameField).Transpose();
                target.WinLines = _lines.ConvertObject(source.Combinations);
                target.WinAmount = source.WinInfo.WinAmount;
                // (As the machines read the re-spins' counter: its first.)
                var counter = source.ReSpins?.Counters?.FirstOrDefault();
                target.ReSpinsLeft = counter?.CurrentAmount ?? 0;
                target.TotalReSpins = counter?.TotalAmount ?? 0;
            }
        }

        private class StartAnswer
        {
            public NextRouteModel Route { get; set; }

            public GameField GameField { get; set; }

            public UserStatusModel UserStatus { get; set; }
        }

        public class StartModel : IRouteResponse
        {
            public string NextRoute { get; set; }

            public List<List<int>> ViewReels { get; set; }

            public UserStatusModel UserStatus { get; set; }
        }

        /// <summary>The start's field as the server deals it (row by row), and as the server's common start its rows and the player's status.</summary>
        private class StartRouteProvider : IProvider<StartAnswer, StartModel>, IProvider<StartModel, Slots.Common.API.Model.Machine.StartGameResponse>
        {
            private readonly ViewReelsProvider _reels;

            public StartRouteProvider(ViewReelsProvider reels) => _reels = reels;

            public StartModel ConvertObject(StartAnswer obj)
            {
                var model = new StartModel();
                Map(obj, model);
                return model;
            }

            public void Map(StartAnswer source, StartModel target)
            {
                target.NextRoute = source.Route.Next;
                target.ViewReels = _reels.ConvertObject(source.GameField);
                target.UserStatus = source.UserStatus;
            }

            public Slots.Common.API.Model.Machine.StartGameResponse ConvertObject(StartModel obj)
            {
                var response = new Slots.Common.API.Model.Machine.StartGameResponse();
                Map(obj, response);
                return response;
            }

            public void Map(StartModel source, Slots.Common.API.Model.Machine.StartGameResponse target)
            {
                target.reelsToSpin = source.ViewReels;
                target.lastSpinResult = new Slots.Common.API.Model.Machine.SpinResult { viewReels = target.reelsToSpin, winLines = new() };
                target.userStatus = source.UserStatus;
                target.bonusGameCompleted = true;
            }
        }

        private class SpinResponseProvider : IProvider<SpinModel, SpinResponse>
        {
            public SpinResponse ConvertObject(SpinModel obj)
            {
                var response = new SpinResponse();
                Map(obj, response);
                return response;
            }

            public void Map(SpinModel source, SpinResponse target)
            {
                target.ViewReels = source.ViewReels;
                target.WinLines = source.WinLines;
                target.WinAmount = source.WinAmount;
                target.ReSpinCount = source.ReSpinsLeft;
                target.TotalReSpins = source.TotalReSpins;
                target.FreeSpins = new ReelsEngine.BaseGame.ReelNetAPI.FreeSpin();
            }
        }
    }
}

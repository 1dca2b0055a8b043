/*
 * Starts a slot machine in a MiniGameHost against a local GameServer through
 * SlotFactoryTests.StartAsync, then checks that framework parts work together on a running game.
 * Each test uses a nested builder that adds one component to the game state machine's default set,
 * or a multi-engine builder. Every change to game state goes through host.OnGameThread. Each wait
 * is a host.RunUntil on a condition, so the asserts that follow see the game only after the host
 * has pumped frames up to that point. Builders that store themselves in a static Last let a test
 * reach the components the factory made from them.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using System.Linq;
using Autofac;
using ReelsEngine;
using ReelsEngine.BaseGame;
using Slots.Common;
using StandIns;
using Xunit;
using ZALVETIA.Machines.Shared.BootstrapperModules;
using Evtero.Scene.V3;
using ZALVETIA.Machines.Shared.OutOfcoins;
using ZALVETIA.Machines.Shared.Popups.Paytable;
using ZALVETIA.Machines.Shared.Popups.StartSlot;
using ZALVETIA.Machines.Shared.Slot.ScatterGameSelector.Popup;
using ZALVETIA.Machines.Shared.Slot.EnvironmentComponents.Decorators;
using ZALVETIA.Machines.Shared.Slot.Factory.Components;
using ZALVETIA.Machines.Slot.Factory;
using ZALVETIA.Machines.Slot.Factory.Components;
using ZALVETIA.Machines.Slot.MultiEngine;
using ZALVETIA.Machines.Slot.SlotCommon;

namespace Machines.Tests
{
    public class FrameworkJoinsTests : CheckedHosts
    {
        /// <summary>A machine (the factory finds its builder by its number) on the game state machine's set with the out-of-coins popup, as the MAAS machines' builders add it.</summary>
        public class Slot9001Builder : DynamicGameStateMachineIocBuilder<DynamicGameStateMachineBuilderModule>
        {
            public Slot9001Builder(SlotBootstrapper bootstrapper) : base(bootstrapper)
            {
            }

            /// <summary>
            /// Calling the base first keeps the game state machine's default components; the
            /// override only adds to that set.
            /// </summary>
            protected override void AddComponentsInternal()
            {
                base.AddComponentsInternal();
                Bootstrapper.AddComponent<OutOfCoinsComponent>();
            }
        }

        [Fact]
        public async Task A_spin_the_coins_cannot_pay_opens_the_out_of_coins_popup_and_spins_once_the_player_has_coins()
        {
            using var host = new MiniGameHost();
            await using var server = await GameServer.StartAsync(0, 9001);
            // (no free spins: a random scatter's would hold the spin's end, not what this checks)
            server.Configuration(9001).ScattersForFreeSpins = int.MaxValue;
            var session = new GameSession();
            var game = await SlotFactoryTests.StartAsync(host, server, 9001, typeof(Slot9001Builder), new EventAggregator(), session: session);
            // Filled by the OutOfCoins handler with the awaiter the popup holds the spin on; the
            // test releases it later to let the spin go on.
            Awaiter popup = null;
            // Counts how often the popup opens, so the final assert can show that resuming the
            // spin did not open it a second time.
            var opened = 0;
            game.OutOfCoins += awaiter =>
            {
                popup = awaiter;
                opened++;
            };
            // The machine spins on its game state machine.
            var machine = game.ReelsGame.GameEnvironment.GetGameStateMachine<ReelsEngine.BaseGame.GameStateMachine.GameStateMachine<ReelsEngine.BaseGame.ReelNetAPI.SpinResponse>>();
            var spins = 0;
            // Counts entries into the Stop state; the wait below pairs this with Idle, because
            // Stop alone does not mean the spin has settled.
            machine.Stop.Entered += () => spins++;

            // Adds the negative of the current coins, which leaves the session at zero, so the
            // next spin cannot be paid.
            host.OnGameThread(() => session.AddToCoinsFromSlot(-session.CurrentCoins));
            host.OnGameThread(game.FooterComponent.Footer.SlotFooter.SpinButton.DoClick);
            host.RunUntil(() => popup != null, "the out-of-coins popup opens");
            // The server balance is unchanged while the popup is open, so the held spin has not
            // yet been charged on the server.
            Assert.Equal(GameServer.StartingBalance, server.Balance);

            // The host's popup closes once the player has coins again: the spin goes ahead.
            host.OnGameThread(() =>
            {
                session.AddToCoinsFromSlot(GameServer.StartingBalance);
                popup.Release();
            });
            // Waits for exactly one Stop followed by a return to Idle, that is, one completed spin
            // after the release.
            host.RunUntil(() => spins == 1 && machine.ActiveStateIs(machine.Idle.Id), "the spin ends");
            Assert.Equal(1, opened);
            // Expected balance: the starting balance, less the 100 * 20 the expression takes for
            // the single spin, plus that spin's win; with a winAmount of 0 it ends 2000 below the
            // start.
            Assert.Equal(GameServer.StartingBalance - 100 * 20 + game.ResponseWrapper.SpinResult.winAmount, server.Balance);
        }
    
        /// <summary>A machine's pick popup that names no scene of its own, as machines 81, 83 and 93 write theirs.</summary>
        private class MachinePickPopup : ScatterGameSelectorPopup
        {
            /// <summary>
            /// Passes the node to the base and overrides nothing, so the popup's scene can only
            /// come from what the base names.
            /// </summary>
            public MachinePickPopup(ContainerNode node) : base(node)
            {
            }
        }

        [Fact]
        public async Task A_machine_popup_naming_no_scene_is_built_from_the_scene_its_base_names()
        {
            using var host = new MiniGameHost();
            await using var server = await GameServer.StartAsync(0, 9001);
            // The only scene resource supplied sits at the base popup's path and lists a control
            // and a button by name, so the popup can only find those nodes by loading that path.
            var game = await SlotFactoryTests.StartAsync(host, server, 9001, typeof(Slot9001Builder), new EventAggregator(),
                new Dictionary<string, string> { ["slot/popups/scatter/scene.object"] = "control item_0\nbutton start_button" });

            MachinePickPopup popup = null;
            // Built on the game thread; popup is assigned inside the lambda and read only after
            // OnGameThread has run it.
            host.OnGameThread(() => popup = game.SlotUiControlFactory.CreateAndInitialize<MachinePickPopup>());

            // start_button exists only in the scene registered at the base's path, so finding it
            // shows that path was used.
            Assert.NotNull(popup.SceneObject.BfSearch<AbstractNode>("start_button"));
        }
    
        /// <summary>A machine whose start runs the steps its modules register, as the MAAS machines' builders add it.</summary>
        public class Slot9002Builder : DynamicGameStateMachineIocBuilder<DynamicGameStateMachineBuilderModule>
        {
            public Slot9002Builder(SlotBootstrapper bootstrapper) : base(bootstrapper)
            {
            }

            protected override void AddComponentsInternal()
            {
                base.AddComponentsInternal();
                // Adds the slot start component; its steps come from the IStartSlotController
                // registrations the test makes.
                Bootstrapper.AddComponent<StartSlotComponent>();
            }
        }

        /// <summary>
        /// A start step that records its name as soon as it begins and then stays unfinished until
        /// the given task completes, so the test can see whether a later step waits for it.
        /// </summary>
        private sealed class StartStep : IStartSlotController
        {
            private readonly List<string> _steps;
            private readonly string _name;
            private readonly Task _until;

            public StartStep(List<string> steps, string name, Task until)
            {
                _steps = steps;
                _name = name;
                _until = until;
            }

            public async Task StartAsync(CancellationToken token)
            {
                // Recorded before the await, so the name appears even while the step is still
                // pending.
                _steps.Add(_name);
                await _until;
            }
        }

        [Fact]
        public async Task The_slot_start_runs_the_machine_start_steps_one_after_the_other()
        {
            using var host = new MiniGameHost();
            await using var server = await GameServer.StartAsync(0, 9002);
            var steps = new List<string>();
            var choice = new TaskCompletionSource<bool>();
            // Extra Autofac registrations: the start module, and two steps registered as
            // IStartSlotController in the order choice then popup, the order the asserts expect
            // them to run.
            await SlotFactoryTests.StartAsync(host, server, 9002, typeof(Slot9002Builder), new EventAggregator(), register: builder =>
            {
                builder.RegisterModule<StartSlotPopupModule>();
                builder.RegisterInstance(new StartStep(steps, "choice", choice.Task)).As<IStartSlotController>();
                builder.RegisterInstance(new StartStep(steps, "popup", Task.CompletedTask)).As<IStartSlotController>();
            });

            // Only "choice" can be in the list here: its task is still pending, so the start must
            // not have begun "popup".
            host.RunUntil(() => steps.Count > 0, "the start's first step runs");
            Assert.Equal(new[] { "choice" }, steps);
            // Completing the task lets the "choice" step's await finish, which is what should let
            // the start move on to "popup".
            choice.SetResult(true);
            host.RunUntil(() => steps.Count > 1, "the next step runs once the first has ended");
            Assert.Equal(new[] { "choice", "popup" }, steps);
        }
    
        /// <summary>A slot of two reel engines side by side over the answer's five reels: three and two.</summary>
        private sealed class TwoEnginesParams : MultiEngineSlotParams
        {
            public TwoEnginesParams() : base(-1, -1)
            {
                // Set in the constructor so that DefineSlotParams can hand the same convention to
                // each engine's params.
                ResourceConvention = new MultiEngineResourceNameConvention();
            }

            /// <summary>
            /// The whole view is 5 reels wide and 3 rows high; the two engines below split it 3 +
            /// 2.
            /// </summary>
            protected override Evtero.Size ViewReelsSize => new Evtero.Size(5, 3);

            protected override void DefineSlotParams()
            {
                // The first engine gets three columns and the second gets two; the order of the
                // Params entries is the order of the engines.
                Params.Add(new DefaultGraphicsSlotParams { SlotColumns = 3, SlotRows = 3, ResourceConvention = ResourceConvention, SceneVersion = SceneVersion });
                Params.Add(new DefaultGraphicsSlotParams { SlotColumns = 2, SlotRows = 3, ResourceConvention = ResourceConvention, SceneVersion = SceneVersion });
            }

            protected override void DefineMapReels()
            {
                // Rectangles at x 0 and x 3 with widths 3 and 2 place the engines side by side,
                // covering view columns 0–2 and 3–4 of the 5 × 3 view.
                ReelMappings.Add(new MultiEngineReelMapping(new Evtero.Rectangle(0, 0, 3, 3), ViewReelsSize));
                ReelMappings.Add(new MultiEngineReelMapping(new Evtero.Rectangle(3, 0, 2, 3), ViewReelsSize));
            }
        }

        /// <summary>A multi-engine machine on the multi-engine builder, as the machines of several engines build theirs.</summary>
        public class Slot9003Builder : MultiEngineComponentsBuilder
        {
            /// <summary>The builder the factory made last (the test looks at the engines its components made).</summary>
            internal static Slot9003Builder Last;

            /// <summary>
            /// Every construction overwrites Last, so after the factory has run it points to the
            /// builder that game used.
            /// </summary>
            public Slot9003Builder() => Last = this;

            /// <summary>
            /// The params are made through PostConstructionFactory rather than with new alone.
            /// </summary>
            public override IGraphicsSlotParams GetSlotParameters() => PostConstructionFactory.Create(() => new TwoEnginesParams());
        }

        [Fact]
        public async Task A_multi_engine_machine_starts_with_an_engine_laid_over_each_part_of_its_view_and_spins_them_all()
        {
            using var host = new MiniGameHost();
            await using var server = await GameServer.StartAsync(0, 9003);
            // (no free spins: a random scatter's would hold the spin's end, not what this checks)
            server.Configuration(9003).ScattersForFreeSpins = int.MaxValue;
            // The slot scene gives each engine, by index 0 and 1, an icon holder and an animated
            // icon holder; their widths 300 and 200 are in the same 3:2 ratio as the engines'
            // columns.
            var game = await SlotFactoryTests.StartAsync(host, server, 9003, typeof(Slot9003Builder), new EventAggregator(),
                new Dictionary<string, string>
                {
                    ["slot/scene.object"] = "node icons_holder_0 300x300\nnode anim_icons_holder_0 300x300\nnode icons_holder_1 200x300\nnode anim_icons_holder_1 200x300",
                    ["slot/frame_lines_0.polyline"] = "{\"lines\":[]}",
                    ["slot/frame_lines_1.polyline"] = "{\"lines\":[]}",
                    // The reels' stop sound each engine's regular stop plays on each reel.
                    ["slot/sounds.object"] = "sound stop_reel",
                });
            // The builder has exactly one multi-engine reel component; Single fails the test if
            // there are none or several.
            var engines = Slot9003Builder.Last.GetComponents().OfType<ZALVETIA.Machines.Shared.Slot.MultiEngine.MultiEngineReelEngineComponent>().Single().ReelEngines;

            // The engines come in Params order, with 3 and 2 reels.
            Assert.Equal(new[] { 3, 2 }, engines.Select(engine => engine.ReelConfig.ReelCount));
            // Each engine's last reel has a symbol standing on row 2 right after start, so each
            // engine laid out its initial reels.
            Assert.All(engines, engine => Assert.NotNull(engine.GetStopedEntity(engine.ReelConfig.ReelCount - 1, 2)));

            // A spin through its game state machine stops each engine on its part of the answer's view.
            var machine = game.ReelsGame.GameEnvironment.GetGameStateMachine<ReelsEngine.BaseGame.GameStateMachine.GameStateMachine<ReelsEngine.BaseGame.ReelNetAPI.SpinResponse>>();
            var spins = 0;
            machine.Stop.Entered += () => spins++;
            host.OnGameThread(game.FooterComponent.Footer.SlotFooter.SpinButton.DoClick);
            // Besides one Stop and a return to Idle, each engine's last reel must have a symbol
            // standing on row 0, so the reels have finished stopping and not only the state
            // machine.
            host.RunUntil(() => spins == 1 && machine.ActiveStateIs(machine.Idle.Id)
                && engines.All(engine => engine.GetStopedEntity(engine.ReelConfig.ReelCount - 1, 0) != null), "the spin ends and the reels stop");
            var view = game.ResponseWrapper.SpinResult.viewReels;
            // view[0] holds row 0 of all five reels; view reel r maps to engine r / 3, column r %
            // 3. For example, reel 4 maps to engine 1, column 1, and reel 2 maps to engine 0,
            // column 2.
            Assert.Equal(view[0], Enumerable.Range(0, 5).Select(reel => engines[reel / 3].GetStopedIconIndex(reel % 3, 0)));
        }
    
        /// <summary>A machine with the footer's paytable, as the MAAS machines' builders add it.</summary>
        public class Slot9004Builder : DynamicGameStateMachineIocBuilder<DynamicGameStateMachineBuilderModule>
        {
            public Slot9004Builder(SlotBootstrapper bootstrapper) : base(bootstrapper)
            {
            }

            protected override void AddComponentsInternal()
            {
                base.AddComponentsInternal();
                // Adds the paytable popup that the footer's paytable button opens.
                Bootstrapper.AddComponent<PaytablePopupComponent>();
            }
        }

        [Fact]
        public async Task The_footer_paytable_button_opens_the_paytable_over_the_game_until_back_to_game()
        {
            using var host = new MiniGameHost();
            await using var server = await GameServer.StartAsync(0, 9004);
            // The paytable scene only needs its back button; the footer scene lists each node the
            // footer looks up by name, including paytable_button.
            var game = await SlotFactoryTests.StartAsync(host, server, 9004, typeof(Slot9004Builder), new EventAggregator(),
                new Dictionary<string, string>
                {
                    ["slot/paytable/scene.object"] = "button backtogame.button",
                    ["Footer/sceneFooter.object"] = "text win_text\ntext total_bet_text\ntext freespins_text\ncontrol win_holder\ncontrol freespin_holder\n"
                        + "control collectibles_holder\ncontrol upgrade_btn_info_tooltip_holder\nbutton spin_button\nbutton stop_button\n"
                        + "button increase_button\nbutton decrease_button\nbutton paytable_button",
                }, builder => builder.RegisterModule<PaytableModule>());
            // The paytable's scene put over the game (a node of the newer form held by its bridge to the older scene).
            Evtero.Scene.V3.Widgets.ButtonNode Back() => game.Children.OfType<Evtero.Scene.V2ToV3Migration.SceneObject2Node>()
                .Select(popup => popup.Node.BfSearch<Evtero.Scene.V3.Widgets.ButtonNode>(PaytablePopupController.CloseButtonName))
                .FirstOrDefault(button => button != null);

            host.OnGameThread(game.FooterComponent.Footer.SlotFooter.PaytableButton.DoClick);
            host.RunUntil(() => Back() != null, "the paytable opens over the game");
            host.OnGameThread(() => Back().DoClick());
            // Waiting for Back() to be null shows the paytable scene was taken off the game after
            // its back button was clicked.
            host.RunUntil(() => Back() == null, "the paytable closes");
            // Closing the paytable must not log a "Double dispose" warning, which would mean its
            // teardown ran twice.
            Assert.DoesNotContain(host.LoggedWarnings, warning => warning.StartsWith("Double dispose"));
        }

        /// <summary>A machine on the game state machine's set, its components kept for the test.</summary>
        public class Slot9005Builder : DynamicGameStateMachineIocBuilder<DynamicGameStateMachineBuilderModule>
        {
            /// <summary>
            /// Overwritten by each construction, so it points to the builder of the last game
            /// started.
            /// </summary>
            public static Slot9005Builder Last;

            public Slot9005Builder(SlotBootstrapper bootstrapper) : base(bootstrapper) => Last = this;
        }

        [Fact]
        public async Task The_win_lines_reach_the_machines_line_actions_in_their_core_form()
        {
            using var host = new MiniGameHost();
            await using var server = await GameServer.StartAsync(0, 9005);
            var game = await SlotFactoryTests.StartAsync(host, server, 9005, typeof(Slot9005Builder), new EventAggregator());
            // The game state machine's default set holds exactly one lines decorator.
            var lines = Slot9005Builder.Last.GetComponents().OfType<LinesDecoratorComponent>().Single();
            var environment = game.ReelsGame.GameEnvironment;

            // The decorator also serves as a line model provider; its model is read through the
            // core lines interface.
            ZALVETIA.Machines.Core.Lines.ILineModel model = ((ILineModelProvider)lines).LineModel;
            Assert.Equal(20, model.LineCount);
            // Assert.Same checks reference identity: the decorator's model returns the
            // environment's own line object, not an equal copy.
            Assert.Same(environment.LineModel.GetLine(3), model.GetLine(3));
            // The drawable lines seen through the core lines interface are the same list object as
            // the environment's line renderer holds.
            Assert.Same(environment.LineRenderObject.DrawableLines, ((ZALVETIA.Machines.Core.ReelsSceneObjects.IReelsLinesObject)lines).DrawableLines);
        }

        /// <summary>A popup a machine shows through the slot's popup controller, as 113's and 213's jackpot popups.</summary>
        private sealed class ScenePopup : ZALVETIA.Machines.Slot.Components.PopupsComponents.ISlotPopup
        {
            public ScenePopup(Evtero.Components.GameComponent sceneObject) => SceneObject = sceneObject;

            public Evtero.Components.GameComponent SceneObject { get; }

            /// <summary>
            /// The popup counts as finished once the test completes this source.
            /// </summary>
            public TaskCompletionSource<bool> ShowCompletionSource { get; } = new TaskCompletionSource<bool>();
        }

        [Fact]
        public async Task A_slot_popup_shows_its_scene_over_the_game_until_it_has_finished()
        {
            using var host = new MiniGameHost();
            await using var server = await GameServer.StartAsync(0, 9005);
            var aggregator = new EventAggregator();
            var game = await SlotFactoryTests.StartAsync(host, server, 9005, typeof(Slot9005Builder), aggregator);
            // A bare control node on the host's game serves as the popup's scene; the id only
            // names it.
            var popup = new ScenePopup(new ControlNode(host.Game) { Id = "popup" });
            // True while one of the game's bridged scenes wraps this popup's scene object.
            bool Over() => host.Game.Children.OfType<Evtero.Scene.V2ToV3Migration.SceneObject2Node>().Any(bridge => bridge.Node == popup.SceneObject);

            Task shown = null;
            // The controller gets the same aggregator the game was started with; the returned task
            // is kept so the test can check when ShowAsync finishes.
            host.OnGameThread(() => shown = new ZALVETIA.Machines.Slot.Components.PopupsComponents.SlotPopupController(aggregator).ShowAsync(popup));
            host.RunUntil(Over, "the popup shows over the game");
            // ShowAsync must still be pending while the scene is shown, because the popup has not
            // finished yet.
            Assert.False(shown.IsCompleted);
            host.OnGameThread(() => popup.ShowCompletionSource.SetResult(true));
            // After the completion source is set, the scene must leave the game and the task must
            // complete.
            host.RunUntil(() => !Over() && shown.IsCompleted, "the popup goes once it has finished");
        }
    }
}

/*
 * Tests that popup controllers registered by a machine's module show their scenes over a running
 * game and then close them. StartAsync starts a game server and a hosted game built with
 * Slot9006Builder, and the module's build callback stores the resulting scope in a static field.
 * Each test resolves controllers from that scope, posts popup calls onto the game thread, and
 * polls the game's scene tree through Over until a node appears or disappears. Each popup's scene
 * is supplied as placeholder text keyed by its content path.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Autofac;
using Evtero.Scene.V3;
using Evtero.Scene.V3.Widgets;
using Slots.Common;
using Slots.Common.FeatureChecker;
using StandIns;
using Xunit;
using ZALVETIA.Machines;
using ZALVETIA.Machines.Shared.BootstrapperModules;
using ZALVETIA.Machines.Shared.Popups;
using ZALVETIA.Machines.Shared.Popups.ExtraWin.Controllers;
using ZALVETIA.Machines.Shared.Popups.ExtraWin.Controllers.Show;
using ZALVETIA.Machines.Shared.Popups.ReSpins.Data.Start;
using ZALVETIA.Machines.Shared.Popups.ReSpins.Structures.SplitedPopups.Start;
using ZALVETIA.Machines.Shared.Slot.Factory.Components;
using ZALVETIA.Machines.Slot.Factory.Components;

namespace Machines.Tests
{
#pragma warning disable CS0618 // the split re-spins popups are obsolete, and still shown by machines that register them
    public class PopupControllersTests : CheckedHosts
    {
        /// <summary>A machine whose module registers the extra win's custom popups and the split re-spins' start popup.</summary>
        public class Slot9006Builder : DynamicGameStateMachineIocBuilder<PopupsModule>
        {
            public Slot9006Builder(SlotBootstrapper bootstrapper) : base(bootstrapper)
            {
            }
        }

        public class PopupsModule : DynamicGameStateMachineBuilderModule
        {
            /// <summary>
            /// Holds the scope of the most recent container built with this module, and each
            /// StartAsync overwrites it. A test must therefore resolve from it only after its own
            /// start has finished.
            /// </summary>
            public static ILifetimeScope Scope;

            protected override void Load(ContainerBuilder builder)
            {
                base.Load(builder);
                // The big win controller is built for ExtraWinType.BigWin, and the first test
                // expects a MegaWin request to this same controller to come back already
                // completed.
                builder.RegisterType<CustomBigWinPopupController>().WithParameter(TypedParameter.From(ExtraWinType.BigWin)).As<IExtraWinController>();
                // The open generic lets any closed ShowCustomExtraWinPopupController<T> be
                // resolved, and ExternallyOwned keeps the container from disposing the instances
                // it hands out.
                builder.RegisterGeneric(typeof(ShowCustomExtraWinPopupController<>)).ExternallyOwned();
                builder.RegisterType<SplitedPopupsReSpinsStartPopupController>().ExternallyOwned();
                // IsEnabled returns false for every feature, so no feature counts as switched on
                // while the popups run.
                builder.RegisterInstance(new NoFeatures()).As<IFeaturesChecker>();
                // Runs once the container is built and captures its root scope for the tests to
                // resolve from.
                builder.RegisterBuildCallback(scope => Scope = scope);
            }
        }

        private sealed class NoFeatures : IFeaturesChecker
        {
            /// <summary>
            /// The empty initial handler lets the event be invoked without a null check, and
            /// nothing here raises it.
            /// </summary>
            public event Action OnFeaturesStatusUpdated = () => { };

            public bool IsEnabled(FeatureType feature) => false;
        }

        /// <summary>
        /// The caller owns both results and disposes them; 9006 is the machine id the builder and
        /// the scenes belong to.
        /// </summary>
        private static async Task<(MiniGameHost host, GameServer server)> StartAsync(Dictionary<string, string> scenes)
        {
            var host = new MiniGameHost();
            var server = await GameServer.StartAsync(0, 9006);
            // As the program registers them: its game and the plugin screen that shows the machine (the popups' stage).
            await SlotFactoryTests.StartAsync(host, server, 9006, typeof(Slot9006Builder), new EventAggregator(), scenes, builder =>
            {
                builder.RegisterInstance(host.Game).As<Evtero.Game>();
                builder.RegisterInstance(new ZALVETIA.Common.UserInterface.Plugin.PluginScreen(
                    new Slots.Common.Scene.Components.ComponentManager(host.Game), host.Game));
            });
            return (host, server);
        }

        /// <summary>The popups' nodes over the game (nodes of the newer form held by their bridges to the older scene).</summary>
        private static T Over<T>(MiniGameHost host, string id) where T : AbstractNode
        {
            // Yields the node first and then all its descendants, depth first.
            static IEnumerable<Evtero.Scene.V2.SceneObject> All(Evtero.Scene.V2.SceneObject node) => node.Children.SelectMany(All).Prepend(node);
            // Only bridge objects found anywhere under the game are searched, each by a
            // breadth-first search of its node. The result is null when no popup holds the id,
            // which the tests use to detect both opening and closing.
            return host.Game.Children.OfType<Evtero.Scene.V2.SceneObject>().SelectMany(All).OfType<Evtero.Scene.V2ToV3Migration.SceneObject2Node>()
                .Select(popup => popup.Node.BfSearch<T>(id)).FirstOrDefault(node => node != null);
        }

        [Fact]
        public async Task A_big_win_shows_the_custom_big_win_popup_over_the_game_until_its_celebration_has_played()
        {
            var (host, server) = await StartAsync(new Dictionary<string, string>
            {
                ["slot/popups/custom_big_win/scene.object"] = "control root show\nnode big_win_title",
            });
            using var _ = host;
            await using var __ = server;
            var controller = PopupsModule.Scope.Resolve<IExtraWinController>();

            Task shown = null;
            // A MegaWin request to the big-win controller finishes at once, and nothing is shown.
            host.OnGameThread(() => Assert.True(controller.ProcessExtraWinAsync(ExtraWinType.MegaWin, CancellationToken.None).IsCompleted));
            // The call is posted, so it starts when the game thread next runs queued work, and
            // shown stays null until then. That is why the checks below test shown for null first.
            host.OnGameThread(() => SynchronizationContext.Current.Post(_ => shown = controller.ProcessExtraWinAsync(ExtraWinType.BigWin, CancellationToken.None), null));
            host.RunUntil(() => Over<AbstractNode>(host, "big_win_title") != null, "the big win popup shows over the game");
            host.RunUntil(() => shown != null && shown.IsCompleted && Over<AbstractNode>(host, "big_win_title") == null, "the popup closes once it has played");
            // The popup must finish without fault or cancellation, not merely finish.
            Assert.True(shown.IsCompletedSuccessfully);
        }

        [Fact]
        public async Task The_split_re_spins_start_popup_shows_the_re_spins_and_closes_on_its_start_button()
        {
            var (host, server) = await StartAsync(new Dictionary<string, string>
            {
                ["slot/popups/start_respins/scene.object"] = "control root respins last_respin hide\ntext respin_text\nbutton start_button",
            });
            using var _ = host;
            await using var __ = server;
            var popups = PopupsModule.Scope.Resolve<IMachineOpenPopupManager>();

            Task shown = null;
            // The data object carries 3 re-spins, and the call's result type is Unit.
            host.OnGameThread(() => SynchronizationContext.Current.Post(_ => shown = popups.OpenPopupAsync<SplitedPopupsReSpinsStartPopupController,
                StartReSpinPopupDto, Evtero.Unit>(new StartReSpinPopupDto(3), CancellationToken.None), null));
            host.RunUntil(() => Over<ButtonNode>(host, "start_button") != null, "the start popup shows over the game");
            // The popup writes the re-spin count from its data into the text node, so 3 is shown
            // as "3".
            Assert.Equal("3", Over<TextRendererNode>(host, "respin_text").TextRenderer.Text);
            // The button appears only after the posted call has run, so shown is set here, and the
            // popup is still waiting for its click.
            Assert.False(shown.IsCompleted);

            // The click is posted onto the game thread like the opening call.
            host.OnGameThread(() => SynchronizationContext.Current.Post(_ => Over<ButtonNode>(host, "start_button").DoClick(), null));
            // The scene's root lists a "hide" state, and the popup is expected to leave the game
            // only after passing through it.
            host.RunUntil(() => shown != null && shown.IsCompleted && Over<ButtonNode>(host, "start_button") == null, "the popup closes through its hide");
        }
    }
#pragma warning restore CS0618
}

/*
 * Builds small scene trees of control nodes whose state machines switch between four named states
 * on a string event. The counter controller is resolved through 409's double re-spins module,
 * while the panel is constructed directly. Both tests then read back the nodes' current states or
 * the chests' text, with a null platform and no synchronization context in place.
 */
using System.Linq;
using System.Threading;
using Autofac;
using Evtero;
using Evtero.Components;
using Evtero.Ext;
using Evtero.Fsm;
using Evtero.Platform.Null;
using Evtero.Rules;
using Evtero.Scene.V3;
using Slots.Common;
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Slot.Scene;
using ZALVETIA.Machines.Slot.Slot.Slot409.Model;
using ZALVETIA.Machines.Slot.Slot.Slot409.Model.Chest;
using ZALVETIA.Machines.Slot.Slot.Slot409.Module;
using ZALVETIA.Machines.Slot.Slot.Slot409.ReSpins.Counter;
using ZALVETIA.Machines.Slot.Slot.Slot409.ReSpins.Panel;
using Xunit;

namespace Machines.Tests
{
    /// <summary>
    /// 409's re-spins' counters and chests' panels, as its double re-spins' module registers them: the counter controller
    /// shows both grids' counters, and a panel's chest adds to its own amount.
    /// </summary>
    public class Slot409ReSpinsPanelTests
    {
        /// <summary>
        /// Supplies the scene root through SlotScene; SoundScene is left unset.
        /// </summary>
        private sealed class Scene : ISlotSceneProvider
        {
            public GameComponent SlotScene { get; set; }

            public GameComponent SoundScene { get; set; }
        }

        /// <summary>
        /// Every state can be reached from every state, itself included, by a parameter event
        /// carrying the target's id, so "show" or "win" can follow any state. The machine is
        /// started before the node is returned.
        /// </summary>
        private static ControlNode Node(Game game, string id)
        {
            var node = new ControlNode(game) { Id = id };
            var machine = new ExclusiveState();
            var states = new[] { "idle", "show", "hide", "win" }.Select(s => new ExclusiveState(machine) { Id = s }).ToList();
            foreach (var from in states)
                foreach (var to in states)
                    new RuleTransition(to, from) { Rule = new ParameterRule<string>(to.Id) };
            node.StateMachine = machine;
            machine.Start();
            return node;
        }

        [Fact]
        public void Slot409s_double_re_spins_counter_controller_shows_both_grids_counters()
        {
            using var platform = new NullPlatform(new NullPlatformOptions());
            using var game = new SlotsGame(platform);
            // No synchronization context is current for the rest of the test, so any code that
            // captures one finds none.
            SynchronizationContext.SetSynchronizationContext(null);
            var root = new ContainerNode(game) { Id = "root" };
            var left = Node(game, "rs_counter_left");
            var right = Node(game, "rs_counter_right");
            root.AddChild(left);
            root.AddChild(right);

            var builder = new ContainerBuilder();
            builder.RegisterModule<Slot409DoubleReSpinsModule>();
            // The controller finds its counter nodes by id under this root.
            builder.RegisterInstance(new Scene { SlotScene = root }).As<ISlotSceneProvider>();
            // Both response providers are registered empty, because the module's registrations
            // take them even though no answer is read here.
            builder.RegisterInstance(new WritableResponseProvider<Slot409MaasSpinModel>()).As<IResponseProvider<Slot409MaasSpinModel>>();
            builder.RegisterInstance(new WritableResponseProvider<Slot409MaasStartGameModel>()).As<IResponseProvider<Slot409MaasStartGameModel>>();
            using var container = builder.Build();
            using var scope = container.BeginLifetimeScope();

            // A single Show call is expected to move both grids' counter nodes into "show".
            scope.Resolve<Slot409DoubleReSpinsCounterController>().Show();
            Assert.Equal("show", left.GetCurrentStateId());
            Assert.Equal("show", right.GetCurrentStateId());
        }

        [Fact]
        public void Slot409s_re_spins_panel_adds_to_a_chest_its_own_amount()
        {
            using var platform = new NullPlatform(new NullPlatformOptions());
            using var game = new SlotsGame(platform);
            SynchronizationContext.SetSynchronizationContext(null);
            var root = new ContainerNode(game) { Id = "root" };
            var panel = Node(game, "respin_panel_left");
            root.AddChild(panel);
            // Each chest node gets a child text node "txt" and is placed under the panel. The
            // dictionary maps each chest's id to its text node, so the assertions read what the
            // panel wrote.
            var texts = new[] { "black_chest", "brown_chest" }.ToDictionary(chest => chest, chest =>
            {
                var node = Node(game, chest);
                var text = new BitmapTextNode(game, null) { Id = "txt" };
                node.AddChild(text);
                panel.AddChild(node);
                return text;
            });
            // The panel is built for grid "GRID_0" on the node respin_panel_left, with a black and
            // a brown chest. Its chest nodes are the ones added above.
            var reSpinsPanel = new Slot409ReSpinsPanel("GRID_0", "respin_panel_left", new Scene { SlotScene = root }, Slot409ChestType.Black, Slot409ChestType.Brown);
            string Text(string chest) => texts[chest].TextRenderer.Text;

            // The chests' rewards as an answer tells them, then a chest's worth added to the black one.
            reSpinsPanel.SetValue(Slot409ChestType.Black, 10);
            reSpinsPanel.SetValue(Slot409ChestType.Brown, 4);
            // Adding to a chest sums with the value already set: 10 + 3 gives 13, and brown keeps
            // its 4.
            reSpinsPanel.AddValue(Slot409ChestType.Black, 3);

            Assert.Equal("13", Text("black_chest"));
            Assert.Equal("4", Text("brown_chest"));
        }
    }
}

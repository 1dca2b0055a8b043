/*
 * Builds the slot switch from Autofac registrations and checks it end to end. The registrations
 * supply a config that maps game mode 0 to engine 0 and mode 1 to engines 1 and 2, three reel
 * engines, and a scene root holding two slot nodes whose state machines move between "hide" and
 * "show". After the init component runs, Switch(1) and then SwitchAsync(0) are each checked: only
 * the mode's engines end up active, and slot_0 is expected to show for mode 0 and slot_1 for mode
 * 1.
 */
using System.Collections.Generic;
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
using ReelEngine = ZALVETIA.Machines.Core.ReelEngine;
using Slots.Common;
using ZALVETIA.Machines.Shared.Slot.Common.Environment;
using ZALVETIA.Machines.Shared.Slot.MultiEngine;
using ZALVETIA.Machines.Shared.Slot.MultiEngine.SlotSwitch;
using ZALVETIA.Machines.Slot;
using ZALVETIA.Machines.Slot.MultiEngine.SlotSwitch;
using ZALVETIA.Machines.Slot.Scene;
using ZALVETIA.Machines.Slot.Slot.Slot290.Config.Switcher;
using Xunit;

namespace Machines.Tests
{
    /// <summary>The multi-engine machines' slot switch, registered as the machines' modules register it.</summary>
    public class SlotSwitchTests
    {
        /// <summary>
        /// The ActiveState and InactiveState names match the two states that SlotNode builds.
        /// </summary>
        private sealed class SwitcherConfig : IDefaultSwitcherConfig
        {
            public IList<SlotSwitcherConfig> SlotSwitchers { get; } = new List<SlotSwitcherConfig>
            {
                new SlotSwitcherConfig { GameMode = 0, EngineIndexes = new[] { 0 }, ActiveState = "show", InactiveState = "hide" },
                new SlotSwitcherConfig { GameMode = 1, EngineIndexes = new[] { 1, 2 }, ActiveState = "show", InactiveState = "hide" },
            };
        }

        private sealed class Engines : IMultiReelEngine
        {
            public List<ReelEngine> ReelEngines { get; } = new List<ReelEngine>();
            /// <summary>
            /// FindIndex gives -1 when no engine is active; if several are active, it gives the
            /// first.
            /// </summary>
            public int GetActiveEngineIndex() => ReelEngines.FindIndex(e => e.Active);
            public void Update(GameTime gameTime) { }
        }

        private sealed class Scene : ISlotSceneProvider
        {
            public GameComponent SlotScene { get; set; }

            public GameComponent SoundScene { get; set; }
        }

        private static ControlNode SlotNode(Game game, string id)
        {
            var node = new ControlNode(game) { Id = id };
            var machine = new ExclusiveState();
            // Every state is created as a child of the one exclusive machine, so only one of them
            // is current at a time.
            var states = new[] { "hide", "show" }.Select(s => new ExclusiveState(machine) { Id = s }).ToList();
            // The nested loops add one transition per ordered pair, four in all, including each
            // state to itself. Each rule is built from its target's id, so a parameter of that id
            // reaches the target from either state.
            foreach (var from in states)
                foreach (var to in states)
                    new RuleTransition(to, from) { Rule = new ParameterRule<string>(to.Id) };
            node.StateMachine = machine;
            machine.Start();
            return node;
        }

        [Fact]
        public void SwitchingAModeShowsItsEnginesAndSceneAndRestsTheOthers()
        {
            using var platform = new NullPlatform(new NullPlatformOptions());
            using var game = new SlotsGame(platform);
            // Clearing the context keeps SwitchAsync's continuations from posting back to a
            // context that the blocking Wait below would hold up.
            SynchronizationContext.SetSynchronizationContext(null);
            var engines = new Engines();
            for (int i = 0; i < 3; i++)
                engines.ReelEngines.Add(new ReelEngine(game, null, null, null, new DefaultReelsConfig { ReelCount = 5, LineCount = 3 }, null));
            var root = new ContainerNode(game) { Id = "root" };
            var slot0 = SlotNode(game, "slot_0");
            var slot1 = SlotNode(game, "slot_1");
            root.AddChild(slot0);
            root.AddChild(slot1);

            var builder = new ContainerBuilder();
            // One SwitcherConfig instance serves both interfaces, so the index query below reads
            // the same two entries.
            builder.Register(c => new SwitcherConfig()).As<IDefaultSwitcherConfig>().As<ISlotSwitcherEngineConfig>().SingleInstance();
            builder.RegisterInstance(engines).As<IMultiReelEngine>();
            builder.RegisterInstance(new Scene { SlotScene = root }).As<ISlotSceneProvider>();
            builder.RegisterType<MultiModeSwitcherInitComponent>().InstancePerLifetimeScope();
            builder.RegisterType<DefaultMultiModeSlotSwitcher>().AsSelf().As<MultiModeSlotSwitcherBase>().As<IMultiModeSlotSwitcher>().InstancePerLifetimeScope();
            using var container = builder.Build();

            // Both types are per lifetime scope, so resolving from the root container gives each
            // its one shared instance.
            container.Resolve<MultiModeSwitcherInitComponent>().Initialize();
            var switcher = container.Resolve<IMultiModeSlotSwitcher>();

            switcher.Switch(1);
            // Mode 1 lists engines 1 and 2, which gives the flags false, true, true.
            Assert.Equal(new[] { false, true, true }, engines.ReelEngines.Select(e => e.Active));
            Assert.Equal("hide", slot0.GetCurrentStateId());
            Assert.Equal("show", slot1.GetCurrentStateId());
            Assert.Equal(new[] { 1, 2 }, container.Resolve<ISlotSwitcherEngineConfig>().GetModeEngineIndexes(1));

            // Wait blocks until the async switch back to mode 0 has finished, before its results
            // are checked.
            switcher.SwitchAsync(0, CancellationToken.None).Wait();
            Assert.Equal(new[] { true, false, false }, engines.ReelEngines.Select(e => e.Active));
            Assert.Equal("show", slot0.GetCurrentStateId());
            Assert.Equal("hide", slot1.GetCurrentStateId());
        }
    }
}

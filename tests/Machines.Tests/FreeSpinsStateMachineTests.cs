/*
 * Runs NewGameStateMachineComponent's free spins path without a server or a host. A subclass
 * answers spin requests from a queue of scripted responses, and a listener stands in for the free
 * spins' popups. The test builds a mostly null LoadContext and a MachineEnvironment, and wires in
 * the slot state listener and the popup event sender. It then steps the state machine by hand with
 * Resume while recording which states it passes through. Finally it releases the start popup's
 * awaiter and checks that the close event follows.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Evtero;
using Evtero.Platform.Null;
using ReelsEngine.BaseGame.GameStateMachine;
using ReelsEngine.BaseGame.ReelNetAPI;
using Slots.Common;
using Slots.Common.Plugin;
using ZALVETIA.Machines.Slot.Components;
using ZALVETIA.Machines.Slot.EnvironmentComponents;
using ZALVETIA.Machines.Slot.Events.SoundEvents;
using ZALVETIA.Machines.Slot.SlotCommon;
using ZALVETIA.Machines.Slot.SlotCommon.GameStateMachine;
using ZALVETIA.Machines.Slot.SlotEventSenders;

namespace Machines.Tests
{
    public class FreeSpinsStateMachineTests
    {
        /// <summary>The machine's state machine component, its spins answered from a script instead of the server.</summary>
        private class ScriptedStateMachineComponent : NewGameStateMachineComponent
        {
            /// <summary>
            /// The responses, in the order the spins ask for them; each request takes the next one.
            /// </summary>
            public readonly Queue<SpinResponse> Responses = new Queue<SpinResponse>();
            public int Requests;

            public override Task<SpinResponse> DoRequest()
            {
                Requests++;
                // Dequeue throws once the queue is empty, so a request beyond the script fails the
                // test.
                return Task.FromResult(Responses.Dequeue());
            }
        }

        /// <summary>The free spins' start popup: shown on their start, it holds them until the player closes it.</summary>
        private class StartPopup : IListener<ReelsEngine.EventArgs.FreeSpins.Start>, IListener<StartFreeSpinsClose>,
            IListener<ReelsEngine.EventArgs.FreeSpins.End>
        {
            public readonly List<string> Heard = new List<string>();
            public ReelsEngine.Awaiter Shown;

            public void Handle(ReelsEngine.EventArgs.FreeSpins.Start message)
            {
                Heard.Add("start");
                // AddRef holds the free spins' start until Release is called; the test calls it at
                // the end to let the close follow.
                Shown = message.Awaiter;
                Shown.AddRef();
            }

            public void Handle(StartFreeSpinsClose message) => Heard.Add("close");

            /// <summary>(Their end's popup holds the slot too; the test moves it on by hand.)</summary>
            public void Handle(ReelsEngine.EventArgs.FreeSpins.End message) => message.Awaiter.AddRef();
        }

        /// <summary>
        /// Builds a response that carries only free spins data: the remaining count, and whether
        /// this response begins them.
        /// </summary>
        private static SpinResponse Response(int freeSpins, bool begin = false)
        {
            return new SpinResponse { FreeSpins = new FreeSpin { Count = freeSpins, IsBegin = begin } };
        }

        [Fact]
        public void Free_spins_begin_play_their_spins_without_input_and_end_back_in_idle()
        {
            using var platform = new NullPlatform(new NullPlatformOptions());
            using var game = new DefaultGame(platform, 1);
            var features = new PluginFeatures();
            // Supplies only the graphics params, a ResponseWrapper sharing the features, the game,
            // the features and an EventAggregator; every other argument is null or default.
            var context = new LoadContext(null, null, null, new DefaultGraphicsSlotParams(), new ResponseWrapper(features), game, null,
                null, null, null, null, null, null, features, null, default, null, null, null, null, new EventAggregator(), null);
            var environment = new MachineEnvironment(context, null, null, null, null, null, null, null);
            var component = new ScriptedStateMachineComponent();
            // The environment is set before Load, which reads from it; GetGameStateMachine below
            // can then find the machine the component registered there.
            component.SetGameEnvironment(environment);
            component.Load(context);
            var machine = environment.GetGameStateMachine<GameStateMachine<SpinResponse>>();
            // The slot's state hears the free spins' start and end from the popups' event sender.
            var state = new SlotStateListener();
            var sender = new PopupEventSenderComponent();
            // Each part is given the environment, loaded, has its state machine hooks set up and
            // is subscribed, in that order.
            foreach (var part in new SlotComponent[] { state, sender })
            {
                part.SetGameEnvironment(environment);
                part.Load(context);
                part.InitializeStateMachine();
                part.Subscribe();
            }

            var popup = new StartPopup();
            context.EventAggregator.AddListener(popup);
            // The script: the first spin begins free spins with 2 left, the next leaves 1, and the
            // last leaves 0, which should end them. That makes three requests in all.
            component.Responses.Enqueue(Response(2, begin: true));
            component.Responses.Enqueue(Response(1));
            component.Responses.Enqueue(Response(0));

            // Starting with a response of 0 free spins puts the machine in Idle without any
            // request.
            machine.DoStart(Response(0));
            Assert.True(machine.ActiveStateIs("Idle"));
            var visited = new List<string>();
            var inFreeSpins = false;
            machine.DoSpin();
            // At most 12 steps. The loop stops once it has recorded more than one state and is
            // back in Idle, so the Idle reached right after start cannot end it early.
            for (var step = 0; step < 12 && !(visited.Count > 1 && machine.ActiveStateIs("Idle")); step++)
            {
                visited.Add(machine.ActiveStateIs("Stop") ? "Stop" : machine.ActiveStateIs("BeginFreeSpins") ? "BeginFreeSpins"
                    : machine.ActiveStateIs("FreeSpin") ? "FreeSpin" : machine.ActiveStateIs("EndOfFreeSpins") ? "EndOfFreeSpins"
                    : machine.ActiveStateIs("Idle") ? "Idle" : "other");
                // Accumulated, because the state listener reports free spins only while they are
                // in progress and is false again at the end.
                inFreeSpins |= state.IsFreeSpins;
                machine.Resume();
            }

            // Three requests means each scripted response was used and no more were asked for.
            Assert.Equal(3, component.Requests);
            Assert.Contains("BeginFreeSpins", visited);
            Assert.Contains("EndOfFreeSpins", visited);
            Assert.True(machine.ActiveStateIs("Idle"));
            Assert.True(inFreeSpins);
            Assert.False(state.IsFreeSpins);
            // The free spins' own scene shows once their start's popup has closed.
            Assert.Equal(new[] { "start" }, popup.Heard);
            popup.Shown.Release();
            // Polls for up to 5000 ms for the close event that should follow the release.
            Assert.True(System.Threading.SpinWait.SpinUntil(() => popup.Heard.Count == 2, 5000));
            Assert.Equal(new[] { "start", "close" }, popup.Heard);
        }
    }
}

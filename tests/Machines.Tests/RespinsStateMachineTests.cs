/*
 * Runs a respins machine's game state machine component, with its spin answers taken from a queue
 * instead of a server. One spin whose answers carry respin counts 2, 1 and 0 should make three
 * requests, pass through the begin and end of respins, and settle back in Idle.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Evtero;
using Evtero.Platform.Null;
using ReelsEngine.BaseGame.GameStateMachine;
using ReelsEngine.BaseGame.ReelNetAPI;
using Slots.Common;
using Slots.Common.Plugin;
using ZALVETIA.Machines.Slot.EnvironmentComponents;
using ZALVETIA.Machines.Slot.RespinsSlot;
using ZALVETIA.Machines.Slot.SlotCommon;

namespace Machines.Tests
{
    public class RespinsStateMachineTests
    {
        /// <summary>A respins machine's state machine component, its spins answered from a script instead of the server.</summary>
        private class ScriptedRespinStateMachineComponent : RespinStateMachineComponent
        {
            /// <summary>
            /// Answers are handed out in the order they were queued. Dequeue throws when the queue
            /// is empty, so exactly one answer is queued for each request the test expects.
            /// </summary>
            public readonly Queue<SpinResponse> Responses = new Queue<SpinResponse>();
            public int Requests;

            public override Task<SpinResponse> DoRequest()
            {
                Requests++;
                return Task.FromResult(Responses.Dequeue());
            }
        }

        private static SpinResponse Response(int respins)
        {
            // FreeSpins is given an empty object rather than being left null.
            return new SpinResponse { ReSpinCount = respins, FreeSpins = new FreeSpin() };
        }

        [Fact]
        public void Respins_begin_play_their_spins_without_input_and_end_back_in_idle()
        {
            using var platform = new NullPlatform(new NullPlatformOptions());
            using var game = new DefaultGame(platform, 1);
            var features = new PluginFeatures();
            // One PluginFeatures instance is shared by the response wrapper and the context, and
            // most other arguments are null.
            var context = new LoadContext(null, null, null, new DefaultGraphicsSlotParams(), new ResponseWrapper(features), game, null,
                null, null, null, null, null, null, features, null, default, null, null, null, null, new EventAggregator(), null);
            var environment = new MachineEnvironment(context, null, null, null, null, null, null, null);
            var component = new ScriptedRespinStateMachineComponent();
            // The environment is set before Load, and after loading the state machine is read back
            // from that environment.
            component.SetGameEnvironment(environment);
            component.Load(context);
            var machine = environment.GetGameStateMachine<GameStateMachine<SpinResponse>>();
            foreach (var respins in new[] { 2, 1, 0 })
            {
                component.Responses.Enqueue(Response(respins));
            }

            // The machine starts from an answer with no respins.
            machine.DoStart(Response(0));
            var visited = new List<string>();
            machine.DoSpin();
            // Stops once a state has been recorded and the machine is back in Idle; otherwise it
            // gives up after 16 steps. The check on visited keeps the loop from ending before the
            // spin has moved anything.
            for (var step = 0; step < 16 && !(visited.Count > 1 && machine.ActiveStateIs("Idle")); step++)
            {
                foreach (var state in new[] { "Stop", "BeginRespins", "Respins", "EndOfRespins" })
                {
                    if (machine.ActiveStateIs(state))
                    {
                        visited.Add(state);
                    }
                }
                // Each Resume moves the machine on from the state it is paused in.
                machine.Resume();
            }

            // Three requests are expected: one for the spin and one for each of the two respins
            // (counts 2 then 1), with the answer of 0 ending them.
            Assert.Equal(3, component.Requests);
            Assert.Contains("BeginRespins", visited);
            Assert.Contains("EndOfRespins", visited);
            Assert.True(machine.ActiveStateIs("Idle"));
        }
    }
}

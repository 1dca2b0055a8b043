/*
 * Assembles a generic game state machine in an Autofac container from the core behaviour, a queued
 * requestor and conditions that are all false, and then adds Slot409's module. One spin with
 * re-spin counts 2, 1 and 0 is driven by calling Resume until the machine reaches Idle. The test
 * checks the states it paused in, that every queued answer was used, and that the machine's
 * end-of-respins transition is the one the module registered.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Autofac;
using Evtero;
using ZALVETIA.Machines.Core.BaseGame.GameStateMachine;
using ZALVETIA.Machines.Core.BaseGame.GenericStateMachine;
using ZALVETIA.Machines.Core.Conditions;
using ZALVETIA.Machines.Core.ReelNetAPI;
using ConditionProvider = ZALVETIA.Machines.Shared.Slot.Common.ConditionProvider;
using ZALVETIA.Machines.Shared.Slot.RespinsSlot.StateMachine;
using ZALVETIA.Machines.Slot.Slot.Slot409.Module;
using FreeSpin = ReelsEngine.BaseGame.ReelNetAPI.FreeSpin;

namespace Machines.Tests
{
    /// <summary>
    /// Slot409's state machine module on the core behaviour, as the MAAS common module makes the machine: its own
    /// behaviour leads out of the extra win's and the re-spins' states, which the re-spins' behaviours it registers
    /// add, so they are applied first; the machine then plays a spin's re-spins to their end.
    /// </summary>
    public class Slot409StateMachineModuleTests
    {
        private class Requestor : ISpinRequestor<SpinResponse>
        {
            public readonly Queue<SpinResponse> Responses = new Queue<SpinResponse>();

            /// <summary>
            /// Dequeue throws once the queue is empty, so asking for more answers than were queued
            /// fails the test.
            /// </summary>
            public Task<SpinResponse> DoRequest() => Task.FromResult(Responses.Dequeue());
        }

        /// <summary>
        /// Every answer reports 2 total re-spins, and only the remaining count changes.
        /// </summary>
        private static SpinResponse Response(int reSpins) => new SpinResponse { ReSpinCount = reSpins, TotalReSpins = 2, FreeSpins = new FreeSpin() };

        [Fact]
        public void Slot409s_state_machine_plays_a_spins_re_spins_to_their_end()
        {
            var requestor = new Requestor();
            var conditions = new ConditionProvider();
            // Each of these conditions evaluates false, so the spin takes none of the extra win,
            // scatter or free spins branches.
            foreach (var condition in new[] { "IsExtraWin", "IsScatter", "IsFreeSpinsStart" })
            {
                ((IConditionProvider)conditions).RegisterCondition(condition, new FuncCondition(() => false));
            }

            var builder = new ContainerBuilder();
            builder.RegisterInstance(requestor).As<ISpinRequestor<SpinResponse>>();
            builder.RegisterInstance(conditions).As<IConditionProvider>();
            builder.RegisterType<ManualFramePulse>().As<IFramePulse>().SingleInstance();
            // Per-scope registrations let the machine, its behaviours and its holders share one
            // instance of each within the test's scope.
            builder.RegisterType<ResponseHolder<SpinResponse>>().InstancePerLifetimeScope();
            builder.RegisterType<StateMachineStateHolder>().As<IStateMachineStateHolder>().InstancePerLifetimeScope();
            builder.RegisterType<StateMachineTransitionHolder>().As<IStateMachineTransitionHolder>().InstancePerLifetimeScope();
            builder.RegisterType<CoreGameStateMachineBehavior<SpinResponse>>().As<IStateMachineBehavior>().InstancePerLifetimeScope();
            builder.RegisterType<GenericGameStateMachine<SpinResponse>>().AsSelf().InstancePerLifetimeScope();
            builder.RegisterModule<Slot409StateMachineModule>();
            using var container = builder.Build();
            using var scope = container.BeginLifetimeScope();
            // Resolved through the respins interface, which this test registers nowhere but the
            // module does.
            var machine = scope.Resolve<IRespinsStateMachine<SpinResponse>>();
            foreach (var reSpins in new[] { 2, 1, 0 })
            {
                requestor.Responses.Enqueue(Response(reSpins));
            }

            machine.DoStart(Response(0));
            machine.DoSpin();
            var visited = new List<string>();
            // Records the state the machine is paused in before each Resume, and stops at Idle or
            // after 8 steps.
            for (var step = 0; step < 8 && !machine.ActiveStateIs("Idle"); step++)
            {
                visited.Add(machine.GetActiveState().Id);
                machine.Resume();
            }

            // The machine pauses only in Stop: once for the spin and once for each re-spin (2 then
            // 1). The answer carrying 0 then leads on to Idle.
            Assert.Equal(new[] { "Stop", "Stop", "Stop" }, visited);
            Assert.True(machine.ActiveStateIs("Idle"));
            Assert.Empty(requestor.Responses);
            // The transition the machine exposes must be the same instance found between
            // EndOfRespins and Idle.
            Assert.Same(machine.EndRespinsToIdle, machine.GetTransition<ZALVETIA.Machines.Slot.RespinsSlot.Transitions.EndRespinsToIdle<SpinResponse>>("EndOfRespins", "Idle"));
        }
    }
}

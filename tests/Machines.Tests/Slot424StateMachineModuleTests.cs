/*
 * Builds the core generic game state machine with Slot424's module in an Autofac container, drives
 * it through one start and one spin, and records which of three states it enters on the way back
 * to idle. The requestor's queue gives the spin its single response, and that response's IsScatter
 * flag is the only thing the two cases change. Every condition is fixed, with the instant win
 * always triggered. The Entering handlers are attached before DoStart, and Resume is called until
 * the machine reports Idle.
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
using ZALVETIA.Machines.Slot.Slot.Slot424.Module;
using FreeSpin = ReelsEngine.BaseGame.ReelNetAPI.FreeSpin;

namespace Machines.Tests
{
    /// <summary>
    /// Slot424's state machine module on the core behaviour, as the MAAS common module makes the machine: a regular spin
    /// that wins instantly stops into the instant win's state, which leads on to idle as the stop would; a scatter spin
    /// does not play the instant win.
    /// </summary>
    public class Slot424StateMachineModuleTests
    {
        private class Requestor : ISpinRequestor<SpinResponse>
        {
            /// <summary>
            /// Dequeue throws on an empty queue, so each request the machine makes needs a response
            /// queued before it; the test queues one, for its one spin.
            /// </summary>
            public readonly Queue<SpinResponse> Responses = new Queue<SpinResponse>();

            public Task<SpinResponse> DoRequest() => Task.FromResult(Responses.Dequeue());
        }

        [Theory]
        [InlineData(false, new[] { "Stop", "InstantWinState" })]
        [InlineData(true, new[] { "Stop", "Scatter" })]
        public void An_instant_win_plays_its_state_after_the_stop_of_a_spin_that_is_no_scatter(bool scatter, string[] expected)
        {
            var requestor = new Requestor();
            var conditions = new ConditionProvider();
            // These names answer false in both cases, so the instant win condition registered
            // below is the only one that holds.
            foreach (var condition in new[] { "IsExtraWin", "IsScatter", "IsFreeSpinsStart" })
            {
                ((IConditionProvider)conditions).RegisterCondition(condition, new FuncCondition(() => false));
            }

            ((IConditionProvider)conditions).RegisterCondition("IsInstantWinTriggered", new FuncCondition(() => true));
            var builder = new ContainerBuilder();
            builder.RegisterInstance(requestor).As<ISpinRequestor<SpinResponse>>();
            builder.RegisterInstance(conditions).As<IConditionProvider>();
            builder.RegisterType<ManualFramePulse>().As<IFramePulse>().SingleInstance();
            builder.RegisterType<ResponseHolder<SpinResponse>>().InstancePerLifetimeScope();
            builder.RegisterType<StateMachineStateHolder>().As<IStateMachineStateHolder>().InstancePerLifetimeScope();
            builder.RegisterType<StateMachineTransitionHolder>().As<IStateMachineTransitionHolder>().InstancePerLifetimeScope();
            builder.RegisterType<CoreGameStateMachineBehavior<SpinResponse>>().As<IStateMachineBehavior>().InstancePerLifetimeScope();
            builder.RegisterType<GenericGameStateMachine<SpinResponse>>().AsSelf().InstancePerLifetimeScope();
            // The generic machine is registered only as itself, so resolving IGameStateMachine
            // below depends on this module's registrations.
            builder.RegisterModule<Slot424StateMachineModule>();
            using var container = builder.Build();
            using var scope = container.BeginLifetimeScope();
            var machine = scope.Resolve<IGameStateMachine<SpinResponse>>();
            requestor.Responses.Enqueue(new SpinResponse { IsScatter = scatter, FreeSpins = new FreeSpin() });

            var visited = new List<string>();
            foreach (var state in new[] { "Stop", "InstantWinState", "Scatter" })
            {
                machine.GetState<Evtero.Fsm.BaseState>(state).Entering += () => visited.Add(state);
            }

            machine.DoStart(new SpinResponse { FreeSpins = new FreeSpin() });
            machine.DoSpin();
            // Eight resumes bound the loop, so a machine that never reaches Idle ends the test at
            // the assertions instead of hanging it.
            for (var step = 0; step < 8 && !machine.ActiveStateIs("Idle"); step++)
            {
                machine.Resume();
            }

            // Sequence equality fails on an extra, missing or repeated state, so the order of the
            // entries is checked too.
            Assert.Equal(expected, visited);
            Assert.True(machine.ActiveStateIs("Idle"));
        }
    }
}

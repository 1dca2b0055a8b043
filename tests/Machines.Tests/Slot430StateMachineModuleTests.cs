/*
 * Wires the same core machine with Slot430's module and follows one spin from its stop through the
 * mini game into the start of free spins. Two conditions close over test state. The mini game
 * holds only after the spun flag is set and until the mini game's state has been entered, and free
 * spins start once it has. The order of visits therefore switches the conditions itself, and the
 * loop resumes the machine until BeginFreeSpins is active rather than idle.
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
using ZALVETIA.Machines.Slot.Slot.Slot390.Conditions;
using ZALVETIA.Machines.Slot.Slot.Slot430.Module;
using FreeSpin = ReelsEngine.BaseGame.ReelNetAPI.FreeSpin;

namespace Machines.Tests
{
    /// <summary>
    /// Slot430's state machine module on the core behaviour: a spin whose answer opens the mini game stops into the mini
    /// game's state, and the free spins it awards begin from there.
    /// </summary>
    public class Slot430StateMachineModuleTests
    {
        /// <summary>
        /// Hands the machine queued responses in order as already completed tasks, so the spin's
        /// request finishes without waiting.
        /// </summary>
        private class Requestor : ISpinRequestor<SpinResponse>
        {
            public readonly Queue<SpinResponse> Responses = new Queue<SpinResponse>();

            public Task<SpinResponse> DoRequest() => Task.FromResult(Responses.Dequeue());
        }

        [Fact]
        public void A_mini_game_plays_its_state_after_the_stop_and_the_free_spins_it_awards_begin_from_it()
        {
            var requestor = new Requestor();
            var conditions = new ConditionProvider();
            var visited = new List<string>();
            foreach (var condition in new[] { "IsExtraWin", "IsScatter", "OnStartCondition", "IsReSpinsStart" })
            {
                ((IConditionProvider)conditions).RegisterCondition(condition, new FuncCondition(() => false));
            }

            // These take the current and previous responses and answer false for both.
            foreach (var condition in new[] { "IsReSpinsRecovery", "IsReSpins" })
            {
                ((IConditionProvider)conditions).RegisterCondition(condition, new ResponseFuncCondition<SpinResponse>((current, previous) => false));
            }

            // The spin's answer opens the mini game (the start's does not); the free spins start once it has played.
            var spun = false;
            ((IConditionProvider)conditions).RegisterCondition(Slot390Constants.IsMiniGame, new FuncCondition(() => spun && !visited.Contains(Slot390Constants.MiniGame)));
            ((IConditionProvider)conditions).RegisterCondition("IsFreeSpinsStart", new FuncCondition(() => visited.Contains(Slot390Constants.MiniGame)));
            var builder = new ContainerBuilder();
            builder.RegisterInstance(requestor).As<ISpinRequestor<SpinResponse>>();
            builder.RegisterInstance(conditions).As<IConditionProvider>();
            builder.RegisterType<ManualFramePulse>().As<IFramePulse>().SingleInstance();
            builder.RegisterType<ResponseHolder<SpinResponse>>().InstancePerLifetimeScope();
            builder.RegisterType<StateMachineStateHolder>().As<IStateMachineStateHolder>().InstancePerLifetimeScope();
            builder.RegisterType<StateMachineTransitionHolder>().As<IStateMachineTransitionHolder>().InstancePerLifetimeScope();
            builder.RegisterType<CoreGameStateMachineBehavior<SpinResponse>>().As<IStateMachineBehavior>().InstancePerLifetimeScope();
            builder.RegisterType<GenericGameStateMachine<SpinResponse>>().AsSelf().InstancePerLifetimeScope();
            builder.RegisterModule<Slot430StateMachineModule>();
            using var container = builder.Build();
            using var scope = container.BeginLifetimeScope();
            var machine = scope.Resolve<IGameStateMachine<SpinResponse>>();
            // The single response for the spin; the start is given its own response directly
            // through DoStart.
            requestor.Responses.Enqueue(new SpinResponse { FreeSpins = new FreeSpin() });

            // The handlers fill visited, the same list the two closures read, so recording a
            // MiniGame entry turns IsMiniGame off and IsFreeSpinsStart on.
            foreach (var state in new[] { "Stop", Slot390Constants.MiniGame, "BeginFreeSpins" })
            {
                machine.GetState<Evtero.Fsm.BaseState>(state).Entering += () => visited.Add(state);
            }

            machine.DoStart(new SpinResponse { FreeSpins = new FreeSpin() });
            // Set between DoStart and DoSpin, so conditions checked during DoStart see no mini
            // game.
            spun = true;
            machine.DoSpin();
            // Eight resumes at most; the loop stops on BeginFreeSpins, the state expected last.
            for (var step = 0; step < 8 && !machine.ActiveStateIs("BeginFreeSpins"); step++)
            {
                machine.Resume();
            }

            // Exact order: Stop, then the mini game, then BeginFreeSpins, each entered once.
            Assert.Equal(new[] { "Stop", Slot390Constants.MiniGame, "BeginFreeSpins" }, visited);
        }
    }
}

/*
 * Builds the generic game state machine with Slot417's module and condition registrar, and spins
 * once with a big-win answer. The spin runs both with and without a personal jackpot reward in the
 * current spin model. Entries into Stop and ExtraWin are recorded in order and compared with the
 * expected path.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Autofac;
using Evtero;
using ZALVETIA.Machines.Core.BaseGame.GameStateMachine;
using ZALVETIA.Machines.Core.BaseGame.GenericStateMachine;
using ZALVETIA.Machines.Core.Conditions;
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Shared.Maas.Providers;
using ZALVETIA.Machines.Shared.Slot.Components.Jackpot.Modular.PersonalJackpotModule.Model;
using ZALVETIA.Machines.Slot.Slot.Slot417.Conditions;
using ZALVETIA.Machines.Slot.Slot.Slot417.Model;
using ZALVETIA.Machines.Slot.Slot.Slot417.Module;
using ConditionProvider = ZALVETIA.Machines.Shared.Slot.Common.ConditionProvider;
using FreeSpin = ReelsEngine.BaseGame.ReelNetAPI.FreeSpin;

namespace Machines.Tests
{
    /// <summary>
    /// Slot417's state machine module on the core behaviour, with its conditions as its registrar gives them: its own
    /// behaviour takes a regular spin's extra win to the extra win's state, unless the spin won a jackpot (its
    /// popups show the win instead).
    /// </summary>
    public class Slot417StateMachineModuleTests
    {
        private class Requestor : ISpinRequestor<SpinResponse>
        {
            /// <summary>
            /// Every request returns this same answer, which the test sets after the container is
            /// built.
            /// </summary>
            public SpinResponse Response;

            public Task<SpinResponse> DoRequest() => Task.FromResult(Response);
        }

        private class SpinModels : IResponseProvider<Slot417MaasSpinModel>
        {
            public Slot417MaasSpinModel Current { get; set; }

            /// <summary>
            /// There is never a previous model.
            /// </summary>
            public Slot417MaasSpinModel Previous => null;
        }

        /// <summary>
        /// Without a jackpot the spin goes Stop then ExtraWin; with one it only stops.
        /// </summary>
        [Theory]
        [InlineData(false, new[] { "Stop", "ExtraWin" })]
        [InlineData(true, new[] { "Stop" })]
        public void Slot417s_regular_spin_with_an_extra_win_goes_to_the_extra_win_unless_it_won_a_jackpot(bool jackpotWon, string[] expected)
        {
            var requestor = new Requestor();
            // The model starts with an empty personal jackpot, and a reward is added only when the
            // case wins one.
            var models = new SpinModels { Current = new Slot417MaasSpinModel { PersonalJackpot = new PersonalJackpotModel() } };
            if (jackpotWon)
            {
                models.Current.PersonalJackpot.RewardData.Add(new PersonalJackpotReward { JackpotId = 1, Amount = 500 });
            }

            var builder = new ContainerBuilder();
            builder.RegisterInstance(requestor).As<ISpinRequestor<SpinResponse>>();
            builder.RegisterInstance(models).As<IResponseProvider<Slot417MaasSpinModel>>();
            builder.RegisterType<ManualFramePulse>().As<IFramePulse>().SingleInstance();
            builder.RegisterType<ResponseHolder<SpinResponse>>().InstancePerLifetimeScope();
            // Exposes the held spin answer as Current, which the IsExtraWin condition below reads.
            builder.RegisterType<ResponseHolderProvider<SpinResponse>>().As<IResponseProvider<SpinResponse>>().InstancePerLifetimeScope();
            builder.RegisterType<Slot417ConditionRegistrar>().InstancePerLifetimeScope();
            // Built once per scope. IsExtraWin is registered first, true when the current answer's
            // WinType is "BIGWIN" and false when there is no answer, and then 417's registrar adds
            // its own conditions.
            builder.Register(c =>
            {
                var conditions = new ConditionProvider();
                var responses = c.Resolve<IResponseProvider<SpinResponse>>();
                ((IConditionProvider)conditions).RegisterCondition(ConditionConstants.IsExtraWin, new FuncCondition(() => responses.Current?.WinType == "BIGWIN"));
                c.Resolve<Slot417ConditionRegistrar>().RegisterConditions(conditions);
                return conditions;
            }).As<IConditionProvider>().InstancePerLifetimeScope();
            builder.RegisterType<StateMachineStateHolder>().As<IStateMachineStateHolder>().InstancePerLifetimeScope();
            builder.RegisterType<StateMachineTransitionHolder>().As<IStateMachineTransitionHolder>().InstancePerLifetimeScope();
            builder.RegisterType<CoreGameStateMachineBehavior<SpinResponse>>().As<IStateMachineBehavior>().InstancePerLifetimeScope();
            // Registered as itself and as the interface, so the module and the test get the same
            // per-scope machine.
            builder.RegisterType<GenericGameStateMachine<SpinResponse>>().AsSelf().As<IGameStateMachine<SpinResponse>>().InstancePerLifetimeScope();
            builder.RegisterModule<Slot417StateMachineModule>();
            using var container = builder.Build();
            using var scope = container.BeginLifetimeScope();
            var machine = scope.Resolve<IGameStateMachine<SpinResponse>>();
            requestor.Response = new SpinResponse { WinType = "BIGWIN", WinAmount = 5000, FreeSpins = new FreeSpin() };

            var visited = new List<string>();
            foreach (var state in new[] { "Stop", "ExtraWin" })
            {
                // Entering handlers record each state's name in the order the machine enters it.
                machine.GetState<Evtero.Fsm.BaseState>(state).Entering += () => visited.Add(state);
            }

            machine.DoStart(new SpinResponse { FreeSpins = new FreeSpin() });
            machine.DoSpin();
            // Resumes the machine until it is idle, at most 6 times.
            for (var step = 0; step < 6 && !machine.ActiveStateIs("Idle"); step++)
            {
                machine.Resume();
            }

            Assert.Equal(expected, visited);
            Assert.True(machine.ActiveStateIs("Idle"));
        }
    }
}

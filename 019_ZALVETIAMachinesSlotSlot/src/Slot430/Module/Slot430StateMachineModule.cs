/*
 * Registers Slot430's state machine pieces over SpinResponse. These are five IStateMachineBehavior
 * implementations (free-spin recovery, re-spin game, two further re-spin behaviors including extra
 * win, and the Slot430 behavior) plus the adapter that serves as the game state machine.
 */
using Autofac;
using ZALVETIA.Machines.Core.BaseGame.GenericStateMachine;
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Shared.Slot.RespinsSlot;
using ZALVETIA.Machines.Shared.Slot.RespinsSlot.ExtraWin;
using ZALVETIA.Machines.Shared.Slot.RespinsSlot.StateMachine;
using ZALVETIA.Machines.Slot.Slot.PierreMaas;

namespace ZALVETIA.Machines.Slot.Slot.Slot430.Module
{
    public class Slot430StateMachineModule : Autofac.Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            // Every behavior is registered as IStateMachineBehavior, so resolving
            // IEnumerable<IStateMachineBehavior> yields all five, in Autofac's registration order.
            builder.RegisterType<PierreMaassFsRecoveryBehavior<SpinResponse>>()
                .As<IStateMachineBehavior>()
                .InstancePerLifetimeScope();
            builder.RegisterType<ReSpinGameStateMachineBehavior<SpinResponse>>().As<IStateMachineBehavior>().InstancePerLifetimeScope();

            // One registration exposes the adapter as itself, as IRespinsStateMachine and as
            // IGameStateMachine. All three therefore resolve to the same instance within a
            // lifetime scope.
            builder.RegisterType<RespinsGenericGameStateMachineAdapter<SpinResponse>>().AsSelf().As<IRespinsStateMachine<SpinResponse>>()
                .As<Core.BaseGame.GenericStateMachine.IGameStateMachine<SpinResponse>>()
                .InstancePerLifetimeScope();

            builder.RegisterType<ReSpinsFixStateMachineBehavior<SpinResponse>>().As<IStateMachineBehavior>().InstancePerLifetimeScope();
            builder.RegisterType<ReSpinExtraWinStateMachineBehavior<SpinResponse>>().As<IStateMachineBehavior>().InstancePerLifetimeScope();
            builder.RegisterType<Slot430StateMachineBehavior<SpinResponse>>().As<IStateMachineBehavior>().InstancePerLifetimeScope();
        }
    }
}

/*
 * Registers four behaviours for this slot's state machine with Autofac, each as
 * IStateMachineBehavior and one per lifetime scope. Resolving all IStateMachineBehavior services
 * returns every registration; resolving a single one returns the last registered, which is the
 * slot's own behaviour.
 */
using Autofac;
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Slot.Slot.Slot421.StateMachine;
using ZALVETIA.Machines.Core.BaseGame.GenericStateMachine;
using ZALVETIA.Machines.Slot.Slot.PierreMaas;

namespace ZALVETIA.Machines.Slot.Slot.Slot421.Module
{
    public class Slot421StateMachineModule:Autofac.Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            // Free-spin recovery behaviour, bound to the shared SpinResponse type.
            builder
                .RegisterType<PierreMaassFsRecoveryBehavior<SpinResponse>>()
                .As<IStateMachineBehavior>()
                .InstancePerLifetimeScope();
            builder
                .RegisterType<EndOfFreeSpinsResumeStateMachineBehavior>()
                .As<IStateMachineBehavior>()
                .InstancePerLifetimeScope();
            
            // The extra win's states, whose transitions from EndOfFreeSpins, Stop and Bonus its own behaviour removes.
            builder
                .RegisterType<ExtraWinStateMachineBehavior<SpinResponse>>()
                .As<IStateMachineBehavior>()
                .InstancePerLifetimeScope();
            // Registered last, so this is the one Autofac returns when a single
            // IStateMachineBehavior is requested.
            builder
                .RegisterType<Slot421SlotStateMachineBehavior<SpinResponse>>()
                .As<IStateMachineBehavior>()
                .InstancePerLifetimeScope();
        }
    }
}

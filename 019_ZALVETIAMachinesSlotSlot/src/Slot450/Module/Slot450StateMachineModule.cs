using Autofac;
using ZALVETIA.Machines.Core.BaseGame.GenericStateMachine;
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Slot.Slot.PierreMaas;
using ZALVETIA.Machines.Slot.Slot.Slot450.StateMachine;

namespace ZALVETIA.Machines.Slot.Slot.Slot450.Module
{
    /// <summary>
    /// The machine's state machine behaviours (as 455's without re-spins): the extra win's (its own takes out the stop's way to it), free spins'
    /// recovery, the end of free spins' resume and its own (its scatter, bonus and bonus recovery states).
    /// </summary>
    public class Slot450StateMachineModule : Autofac.Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            builder.RegisterType<PierreMaassFsRecoveryBehavior<SpinResponse>>().As<IStateMachineBehavior>().InstancePerLifetimeScope();
            builder.RegisterType<EndOfFreeSpinsResumeStateMachineBehavior>().As<IStateMachineBehavior>().InstancePerLifetimeScope();
            builder.RegisterType<ExtraWinStateMachineBehavior<SpinResponse>>().As<IStateMachineBehavior>().InstancePerLifetimeScope();
            builder.RegisterType<Slot450SlotStateMachineBehavior<SpinResponse>>().As<IStateMachineBehavior>().InstancePerLifetimeScope();
        }
    }
}

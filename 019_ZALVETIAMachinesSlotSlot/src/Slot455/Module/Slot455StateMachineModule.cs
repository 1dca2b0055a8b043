using Autofac;
using ZALVETIA.Machines.Core.BaseGame.GenericStateMachine;
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Slot.Slot.PierreMaas;
using ZALVETIA.Machines.Slot.Slot.Slot455.StateMachine;

namespace ZALVETIA.Machines.Slot.Slot.Slot455.Module
{
    /// <summary>
    /// The machine's game state machine's behaviours, as the other MAAS machines' state machine modules register
    /// theirs: the free spins' recovery, the resume after free spins, the extra win and the machine's own (its bonus game's states).
    /// </summary>
    public class Slot455StateMachineModule : Autofac.Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            builder.RegisterType<PierreMaassFsRecoveryBehavior<SpinResponse>>().As<IStateMachineBehavior>().InstancePerLifetimeScope();
            builder.RegisterType<EndOfFreeSpinsResumeStateMachineBehavior>().As<IStateMachineBehavior>().InstancePerLifetimeScope();
            // The extra win's state, which the machine's own behaviour leads into after free spins.
            builder.RegisterType<ExtraWinStateMachineBehavior<SpinResponse>>().As<IStateMachineBehavior>().InstancePerLifetimeScope();
            builder.RegisterType<Slot455SlotStateMachineBehavior<SpinResponse>>().As<IStateMachineBehavior>().InstancePerLifetimeScope();
        }
    }
}

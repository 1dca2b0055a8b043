using Autofac;
using ZALVETIA.Machines.Core.BaseGame.GenericStateMachine;
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Shared.Slot.RespinsSlot.ExtraWin;
using ZALVETIA.Machines.Shared.Slot.RespinsSlot.StateMachine;
using ZALVETIA.Machines.Slot.Slot.PierreMaas;
using ZALVETIA.Machines.Slot.Slot.Slot442.StateMachine;

namespace ZALVETIA.Machines.Slot.Slot.Slot442.Module
{
    /// <summary>
    /// The machine's game state machine's behaviours (as the other
    /// MAAS machines' state machine modules register theirs): the free spins' recovery, the resume after free spins,
    /// the re-spins' states its re-spins' workers lead through, the extra win's state (Stop to ExtraWin before the
    /// re-spins) and the machine's own (the end of free spins into the extra win).
    /// </summary>
    public class Slot442StateMachineModule : Autofac.Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            builder.RegisterType<PierreMaassFsRecoveryBehavior<SpinResponse>>().As<IStateMachineBehavior>().InstancePerLifetimeScope();
            builder.RegisterType<EndOfFreeSpinsResumeStateMachineBehavior>().As<IStateMachineBehavior>().InstancePerLifetimeScope();
            builder.RegisterType<ReSpinGameStateMachineBehavior<SpinResponse>>().As<IStateMachineBehavior>().InstancePerLifetimeScope();
            builder.RegisterType<ReSpinExtraWinStateMachineBehavior<SpinResponse>>().As<IStateMachineBehavior>().InstancePerLifetimeScope();
            builder.RegisterType<Slot442SlotStateMachineBehavior<SpinResponse>>().As<IStateMachineBehavior>().InstancePerLifetimeScope();
        }
    }
}

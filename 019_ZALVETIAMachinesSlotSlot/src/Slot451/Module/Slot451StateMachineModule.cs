using Autofac;
using ZALVETIA.Machines.Core.BaseGame.GenericStateMachine;
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Shared.Slot.RespinsSlot.ExtraWin;
using ZALVETIA.Machines.Shared.Slot.RespinsSlot.StateMachine;
using ZALVETIA.Machines.Slot.Slot.PierreMaas;
using ZALVETIA.Machines.Slot.Slot.Slot451.StateMachine;

namespace ZALVETIA.Machines.Slot.Slot.Slot451.Module
{
    /// <summary>
    /// The machine's game state machine's behaviours (as 455's): the free spins'
    /// recovery, the resume after free spins, the re-spins' states (its re-spins' module's workers lead through them),
    /// the extra win's way into them and the machine's own (its scatter and free spins' states, the extra win after a
    /// re-spin on the last free spin).
    /// </summary>
    public class Slot451StateMachineModule : Autofac.Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            builder.RegisterType<PierreMaassFsRecoveryBehavior<SpinResponse>>().As<IStateMachineBehavior>().InstancePerLifetimeScope();
            builder.RegisterType<EndOfFreeSpinsResumeStateMachineBehavior>().As<IStateMachineBehavior>().InstancePerLifetimeScope();
            builder.RegisterType<ReSpinGameStateMachineBehavior<SpinResponse>>().As<IStateMachineBehavior>().InstancePerLifetimeScope();
            builder.RegisterType<ReSpinExtraWinStateMachineBehavior<SpinResponse>>().As<IStateMachineBehavior>().InstancePerLifetimeScope();
            builder.RegisterType<Slot451SlotStateMachineBehavior<SpinResponse>>().As<IStateMachineBehavior>().InstancePerLifetimeScope();
        }
    }
}

using Autofac;
using ZALVETIA.Machines.Core.BaseGame.GenericStateMachine;
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Shared.Slot.RespinsSlot.ExtraWin;
using ZALVETIA.Machines.Shared.Slot.RespinsSlot.StateMachine;
using ZALVETIA.Machines.Slot.Slot.PierreMaas;
using ZALVETIA.Machines.Slot.Slot.Slot455.StateMachine;

namespace ZALVETIA.Machines.Slot.Slot.Slot455.Module
{
    /// <summary>
    /// The machine's game state machine's behaviours, as the other MAAS machines' state machine modules register
    /// theirs: the free spins' recovery, the resume after free spins, the re-spins, the extra win and the machine's own (its bonus game's states).
    /// </summary>
    public class Slot455StateMachineModule : Autofac.Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            builder.RegisterType<PierreMaassFsRecoveryBehavior<SpinResponse>>().As<IStateMachineBehavior>().InstancePerLifetimeScope();
            builder.RegisterType<EndOfFreeSpinsResumeStateMachineBehavior>().As<IStateMachineBehavior>().InstancePerLifetimeScope();
            // The re-spins' states, which its re-spins' module's workers and its own behaviour lead through.
            builder.RegisterType<ReSpinGameStateMachineBehavior<SpinResponse>>().As<IStateMachineBehavior>().InstancePerLifetimeScope();
            // The extra win's state, which the machine's own behaviour leads into after free spins, and before the re-spins
            // that a spin with an extra win begins (its re-spins' module's workers on Stop to ExtraWin).
            builder.RegisterType<ReSpinExtraWinStateMachineBehavior<SpinResponse>>().As<IStateMachineBehavior>().InstancePerLifetimeScope();
            builder.RegisterType<Slot455SlotStateMachineBehavior<SpinResponse>>().As<IStateMachineBehavior>().InstancePerLifetimeScope();
        }
    }
}

using Autofac;
using ZALVETIA.Machines.Core.BaseGame.GenericStateMachine;
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Shared.Slot.RespinsSlot.ExtraWin;
using ZALVETIA.Machines.Shared.Slot.RespinsSlot.StateMachine;
using ZALVETIA.Machines.Slot.Slot.PierreMaas;
using ZALVETIA.Machines.Slot.Slot.Slot424.StateMachine;

namespace ZALVETIA.Machines.Slot.Slot.Slot424.Module
{
    /// <summary>
    /// The machine's behaviours on the game state machine, as 409's state machine module adds its own: the free spins' recovery's
    /// and the end of free spins' response told as they are entered (their ways out wait for it), its instant win's
    /// state after a stop, the re-spins' states and the extra win's way into them (its re-spins' module joins workers to their
    /// transitions, the extra win's to the begin of the re-spins among them), the free spins' begin, recovery and end into the
    /// re-spins' recovery where re-spins are left, and the re-spins' adapter of the machine.
    /// </summary>
    public class Slot424StateMachineModule : Autofac.Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            builder
                .RegisterType<PierreMaassFsRecoveryBehavior<SpinResponse>>()
                .As<IStateMachineBehavior>()
                .InstancePerLifetimeScope();

            builder
                .RegisterType<EndOfFreeSpinsResumeStateMachineBehavior>()
                .As<IStateMachineBehavior>()
                .InstancePerLifetimeScope();

            builder
                .RegisterType<Slot424SlotStateMachineBehavior<SpinResponse>>()
                .As<IStateMachineBehavior>()
                .InstancePerLifetimeScope();

            builder
                .RegisterType<ReSpinGameStateMachineBehavior<SpinResponse>>()
                .As<IStateMachineBehavior>()
                .InstancePerLifetimeScope();

            builder
                .RegisterType<ReSpinsFixStateMachineBehavior<SpinResponse>>()
                .As<IStateMachineBehavior>()
                .InstancePerLifetimeScope();

            builder
                .RegisterType<ReSpinExtraWinStateMachineBehavior<SpinResponse>>()
                .As<IStateMachineBehavior>()
                .InstancePerLifetimeScope();

            builder
                .RegisterType<RespinsGenericGameStateMachineAdapter<SpinResponse>>()
                .AsSelf()
                .As<IRespinsStateMachine<SpinResponse>>()
                .As<IGameStateMachine<SpinResponse>>()
                .InstancePerLifetimeScope();
        }
    }
}

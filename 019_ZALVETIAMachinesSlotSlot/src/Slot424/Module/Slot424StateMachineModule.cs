using Autofac;
using ZALVETIA.Machines.Core.BaseGame.GenericStateMachine;
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Slot.Slot.Slot424.StateMachine;

namespace ZALVETIA.Machines.Slot.Slot.Slot424.Module
{
    /// <summary>
    /// The machine's own state machine behaviour (the instant win's state after a stop) on the game state machine, as
    /// the MAAS machines' state machine modules add theirs.
    /// </summary>
    public class Slot424StateMachineModule : Autofac.Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            builder
                .RegisterType<Slot424SlotStateMachineBehavior<SpinResponse>>()
                .As<IStateMachineBehavior>()
                .InstancePerLifetimeScope();
        }
    }
}

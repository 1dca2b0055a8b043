/*
 * Registers the game state machine's behaviors, all as IStateMachineBehavior, along with the
 * adapter that serves as the respins and generic state machine. When the behaviors are resolved as
 * a collection, Autofac supplies them in registration order, so moving a registration changes that
 * sequence. All are scoped per lifetime scope.
 */
using Autofac;

using ZALVETIA.Machines.Core.BaseGame.GameStateMachine;
using ZALVETIA.Machines.Core.BaseGame.GenericStateMachine;
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Shared.Slot.RespinsSlot;
using ZALVETIA.Machines.Slot.Slot.Slot409.StateMachine;
using ZALVETIA.Machines.Shared.Slot.RespinsSlot.ExtraWin;
using ZALVETIA.Machines.Shared.Slot.RespinsSlot.StateMachine;
using ZALVETIA.Machines.Slot.Slot.PierreMaas;

namespace ZALVETIA.Machines.Slot.Slot.Slot409.Module
{
    public class Slot409StateMachineModule : Autofac.Module
    {
        protected override void Load(Autofac.ContainerBuilder builder)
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
                .RegisterType<Slot409StateMachineBehavior<SpinResponse>>()
                .As<IStateMachineBehavior>()
                .InstancePerLifetimeScope();
            
            builder
                .RegisterType<ReSpinGameStateMachineBehavior<SpinResponse>>()
                .As<IStateMachineBehavior>()
                .InstancePerLifetimeScope();
            
            // A single registration exposing the class and two interfaces means all three requests
            // return the same instance within a scope.
            builder
                .RegisterType<RespinsGenericGameStateMachineAdapter<SpinResponse>>()
                .AsSelf()
                .As<IRespinsStateMachine<SpinResponse>>()
                .As<IGameStateMachine<SpinResponse>>()
                .InstancePerLifetimeScope();

            builder
                .RegisterType<ReSpinsFixStateMachineBehavior<SpinResponse>>()
                .As<IStateMachineBehavior>()
                .InstancePerLifetimeScope();

            
            builder
                .RegisterType<ReSpinExtraWinStateMachineBehavior<SpinResponse>>()
                .As<IStateMachineBehavior>()
                .InstancePerLifetimeScope();
        }
    }
}

/*
 * Overrides Slot390 re-spin registrations with Slot430 choices. These are the idle re-spin
 * transition controller, the begin and recovery re-spin processors, and the composite worker used
 * when a re-spin stops; each is one instance per lifetime scope.
 */
using Autofac;
using Autofac.Core;
using ZALVETIA.Machines.Core.BaseGame.GenericStateMachine;
using ZALVETIA.Machines.Shared.Slot.RespinsSlot.ReSpinsWithModes;
using ZALVETIA.Machines.Shared.Slot.SlotCommon.GameStateMachine.Transitions;
using ZALVETIA.Machines.Shared.Slot.WorkersInfra.StateMachine;
using ZALVETIA.Machines.Shared.Slot.WorkersInfra.Workers;
using ZALVETIA.Machines.Slot.Slot.Slot390.Module;
using ZALVETIA.Machines.Slot.RespinsSlot.Transitions;

namespace ZALVETIA.Machines.Slot.Slot.Slot430.Module
{
    public class Slot430ReSpinsModule : Slot390ReSpinsModule
    {
        protected override void RegisterIdleRespinStates(ContainerBuilder builder)
        {
            // The controller gets the worker named "ReSpinStartSpinWithFooterUpdate" and the
            // transition index built from RespinsToMakeRequest with the names "Respins" and
            // "MakeRequest". Both are supplied as parameters, not resolved from unnamed
            // registrations.
            builder.RegisterType<WorkerTransitionController>().As<ITransitionController>()
                .WithParameter(
                    ResolvedParameter.ForNamed<IWorker>("ReSpinStartSpinWithFooterUpdate"))
                .WithParameter(TypedParameter.From(
                    TransitionIndex.FromType<RespinsToMakeRequest>("Respins", "MakeRequest")))
                .InstancePerLifetimeScope();
        }

        protected override void RegisterBeginRespinProcessor(ContainerBuilder builder, string reSpinsType)
        {
            // reSpinsType is passed as a typed string parameter, so it fills the processor's
            // string constructor argument; the recovery processor below is wired the same way.
            builder.RegisterType<Slot430BeginRegularReSpinsProcessor>()
                .As<IBeginReSpinsProcessor>()
                .WithParameter(TypedParameter.From(reSpinsType))
                .InstancePerLifetimeScope();
        }

        protected override void RegisterRecoveryRespinProcessor(ContainerBuilder builder, string reSpinsType)
        {
            builder.RegisterType<Slot430RegularRecoveryReSpinsProcessor>()
                .As<IRecoveryReSpinsProcessor>()
                .WithParameter(TypedParameter.From(reSpinsType))
                .InstancePerLifetimeScope();
        }

        protected override void RegisterRespinStopWorker(ContainerBuilder builder)
        {
            // The three named workers are given to the series worker in this order: footer to
            // busy-stop, the re-spin stop, then footer back to idle-spin. The result is registered
            // under the name "RespinCompositeStop".
            builder.Register(c => new CompositeSeriesWorker(new[]
            {
                c.ResolveNamed<IWorker>("Footer_UpdateState_ToBusyStop"),
                c.ResolveNamed<IWorker>("ReSpinStop"),
                c.ResolveNamed<IWorker>("Footer_UpdateState_ToIdleSpin"),
            })).Named<IWorker>("RespinCompositeStop").InstancePerLifetimeScope();
        }
    }
}

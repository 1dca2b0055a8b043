/*
 * Registers the five re-spin workers and the transition controllers that link each worker to one
 * state-machine step. Each worker is a CommonReSpinsWorker closed over one processor interface. It
 * gets its processor from whatever registration the container holds for that interface, such as
 * the Slot409RegularRsWithMultiplierModule below. Workers are registered only by name, and each
 * controller looks its worker up by the same constant from the nested Workers class. Everything is
 * scoped per lifetime scope, so controllers that name the same worker share one instance within a
 * scope.
 */
using Autofac;
using Autofac.Core;
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Shared.Slot.SlotCommon.GameStateMachine.Transitions;
using ZALVETIA.Machines.Shared.Slot.WorkersInfra.StateMachine;
using ZALVETIA.Machines.Shared.Slot.WorkersInfra.Workers;
using ZALVETIA.Machines.Slot.RespinsSlot.Transitions;
using ZALVETIA.Machines.Slot.Slot.Slot252.Transitions;
using ZALVETIA.Machines.Core.BaseGame.GenericStateMachine;
using ZALVETIA.Machines.Shared.Slot.RespinsSlot.ReSpinsWithModes;

namespace ZALVETIA.Machines.Slot.Slot.Slot409.Module
{
    public class Slot409ReSpinsCommonModule : Autofac.Module
    {
        protected override void Load(Autofac.ContainerBuilder builder)
        {
            base.Load(builder);

            RegisterCommonWorkers(builder);
        }

        private void RegisterCommonWorkers(Autofac.ContainerBuilder builder)
        {
            // Named<IWorker> without a plain As<IWorker> means these workers can only be resolved
            // by name; an unnamed IWorker request will not find them.
            builder
                .RegisterType<CommonReSpinsWorker<IBeginReSpinsProcessor>>()
                .Named<IWorker>(Workers.BeginReSpins)
                .InstancePerLifetimeScope();

            builder
                .RegisterType<CommonReSpinsWorker<IReSpinsProcessor>>()
                .Named<IWorker>(Workers.RespinProcess)
                .InstancePerLifetimeScope();

            builder
                .RegisterType<CommonReSpinsWorker<IEndReSpinsProcessor>>()
                .Named<IWorker>(Workers.EndReSpins)
                .InstancePerLifetimeScope();

            builder
                .RegisterType<CommonReSpinsWorker<IReSpinsPreProcessor>>()
                .Named<IWorker>(Workers.RespinPreProcess)
                .InstancePerLifetimeScope();

            builder
                .RegisterType<CommonReSpinsWorker<IRecoveryReSpinsProcessor>>()
                .Named<IWorker>(Workers.RespinsRecovery)
                .InstancePerLifetimeScope();

            // Every controller is registered as ITransitionController, so a consumer asking for
            // IEnumerable<ITransitionController> receives all six, while a single-instance resolve
            // gets the last one registered. ResolvedParameter fills the IWorker constructor
            // argument by name, and TypedParameter fills the TransitionIndex argument by its type.
            builder
                .RegisterType<WorkerTransitionController>()
                .As<ITransitionController>()
                .WithParameter(ResolvedParameter.ForNamed<IWorker>(Workers.BeginReSpins))
                .WithParameter(TypedParameter.From(TransitionIndex.FromType<BeginRespinsToRespins<SpinResponse>>("BeginRespins", "Respins")))
                .InstancePerLifetimeScope();

            builder
                .RegisterType<WorkerTransitionController>()
                .As<ITransitionController>()
                .WithParameter(ResolvedParameter.ForNamed<IWorker>(Workers.RespinPreProcess))
                .WithParameter(TypedParameter.From(TransitionIndex.FromType<RespinsToMakeRequest>("Respins", "MakeRequest")))
                .InstancePerLifetimeScope();

            // This controller and the next both use the RespinProcess worker and the state pair
            // MakeRequest to Stop; they differ only in the transition type passed to FromType.
            // Within one scope they therefore drive the same worker instance.
            builder
                .RegisterType<WorkerTransitionController>()
                .As<ITransitionController>()
                .WithParameter(ResolvedParameter.ForNamed<IWorker>(Workers.RespinProcess))
                .WithParameter(TypedParameter.From(TransitionIndex.FromType<MakeRequestToStopRespins<SpinResponse>>("MakeRequest", "Stop")))
                .InstancePerLifetimeScope();

            builder
                .RegisterType<WorkerTransitionController>()
                .As<ITransitionController>()
                .WithParameter(ResolvedParameter.ForNamed<IWorker>(Workers.RespinProcess))
                .WithParameter(TypedParameter.From(TransitionIndex.FromType<MakeRequestToEndRespins<SpinResponse>>("MakeRequest", "Stop")))
                .InstancePerLifetimeScope();

            builder
                .RegisterType<WorkerTransitionController>()
                .As<ITransitionController>()
                .WithParameter(ResolvedParameter.ForNamed<IWorker>(Workers.EndReSpins))
                .WithParameter(TypedParameter.From(TransitionIndex.FromType<StopToEndRespins<SpinResponse>>("Stop", "EndOfRespins")))
                .InstancePerLifetimeScope();

            // The recovery step uses a different controller class and the
            // Slot252InitToRespinsRecoveryTransition type, entering re-spins from InitGame rather
            // than from a normal spin.
            builder
                .RegisterType<WorkerTransitionFixTokenWorkaroundController>()
                .As<ITransitionController>()
                .WithParameter(ResolvedParameter.ForNamed<IWorker>(Workers.RespinsRecovery))
                .WithParameter(TypedParameter.From(TransitionIndex.FromType<Slot252InitToRespinsRecoveryTransition<SpinResponse>>("InitGame", "RespinsRecovery")))
                .InstancePerLifetimeScope();
        }

        /// <summary>
        /// Renaming a value here changes both the worker registration and every ResolvedParameter
        /// lookup that uses it, keeping the two sides matched.
        /// </summary>
        public class Workers
        {
            public const string BeginReSpins = "BeginReSpins";
            public const string EndReSpins = "EndReSpins";
            public const string RespinPreProcess = "RespinPreProcess";
            public const string RespinProcess = "RespinProcess";
            public const string RespinsRecovery = "RespinsRecovery";
        }
    }
}

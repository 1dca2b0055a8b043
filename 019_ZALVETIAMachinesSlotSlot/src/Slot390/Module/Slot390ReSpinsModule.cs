using Autofac;
using Autofac.Core;
using ZALVETIA.Machines.Core.BaseGame.GenericStateMachine;
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Shared.Slot.RespinsSlot.ReSpinsWithModes;
using ZALVETIA.Machines.Shared.Slot.SlotCommon.GameStateMachine.State;
using ZALVETIA.Machines.Shared.Slot.SlotCommon.GameStateMachine.Transitions;
using ZALVETIA.Machines.Shared.Slot.WorkersInfra.StateMachine;
using ZALVETIA.Machines.Shared.Slot.WorkersInfra.Workers;
using ZALVETIA.Machines.Slot.RespinsSlot.Transitions;
using ZALVETIA.Machines.Slot.Slot.Slot409.Module;
using Workers = ZALVETIA.Machines.Slot.Slot.Slot409.Module.Slot409ReSpinsCommonModule.Workers;

namespace ZALVETIA.Machines.Slot.Slot.Slot390.Module
{
    /// <summary>
    /// The re-spins of a machine of 390's family (430's overrides its hooks): 409's
    /// common re-spins' workers (each step runs the processor of the answer's kind) on the machine's state machine, and
    /// 409's regular re-spins (kind "0"), with the machine's own begin and recovery processors of that kind, its re-spin's
    /// start (on leaving Respins for MakeRequest) and its stop ("RespinCompositeStop", run on MakeRequest to Stop). Its
    /// hooks name 409's steps: "ReSpinStartSpinWithFooterUpdate" (the footer busy, then the kind's pre-processor, which
    /// starts the re-spin's reels) and "ReSpinStop" (the kind's processor, which stops them). A step's worker runs the
    /// first processor registered for a kind, so the machine's go before 409's. The re-spins resumed as the game starts
    /// play as RespinsRecovery is entered (430's state machine enters it by its own conditional transition, which hands
    /// the response on again once the state's worker is over, where the state is still the one active).
    /// </summary>
    public abstract class Slot390ReSpinsModule : Autofac.Module
    {
        private const string ReSpinsType = "0";

        protected override void Load(ContainerBuilder builder)
        {
            RegisterBeginRespinProcessor(builder, ReSpinsType);
            RegisterRecoveryRespinProcessor(builder, ReSpinsType);
            builder.RegisterModule<Slot409RegularReSpinsModule>();

            builder.RegisterType<CommonReSpinsWorker<IBeginReSpinsProcessor>>().Named<IWorker>(Workers.BeginReSpins).InstancePerLifetimeScope();
            builder.RegisterType<CommonReSpinsWorker<IReSpinsProcessor>>().Named<IWorker>("ReSpinStop").InstancePerLifetimeScope();
            builder.RegisterType<CommonReSpinsWorker<IEndReSpinsProcessor>>().Named<IWorker>(Workers.EndReSpins).InstancePerLifetimeScope();
            builder.RegisterType<CommonReSpinsWorker<IReSpinsPreProcessor>>().Named<IWorker>(Workers.RespinPreProcess).InstancePerLifetimeScope();
            builder.RegisterType<CommonReSpinsWorker<IRecoveryReSpinsProcessor>>().Named<IWorker>(Workers.RespinsRecovery).InstancePerLifetimeScope();
            builder.Register(c => new CompositeSeriesWorker(c.ResolveNamed<IWorker>("Footer_UpdateState_ToBusySpin"),
                    c.ResolveNamed<IWorker>(Workers.RespinPreProcess)))
                .Named<IWorker>("ReSpinStartSpinWithFooterUpdate").InstancePerLifetimeScope();
            RegisterIdleRespinStates(builder);
            RegisterRespinStopWorker(builder);

            RegisterTransition(builder, Workers.BeginReSpins, TransitionIndex.FromType<BeginRespinsToRespins<SpinResponse>>("BeginRespins", "Respins"));
            RegisterTransition(builder, "RespinCompositeStop", TransitionIndex.FromType<MakeRequestToStopRespins<SpinResponse>>("MakeRequest", "Stop"));
            RegisterTransition(builder, "RespinCompositeStop", TransitionIndex.FromType<MakeRequestToEndRespins<SpinResponse>>("MakeRequest", "Stop"));
            RegisterTransition(builder, Workers.EndReSpins, TransitionIndex.FromType<StopToEndRespins<SpinResponse>>("Stop", "EndOfRespins"));
            builder.RegisterType<WorkerStateMachineController>().As<IStateMachineStateController>()
                .WithParameter(ResolvedParameter.ForNamed<IWorker>(Workers.RespinsRecovery))
                .WithParameter(TypedParameter.From("RespinsRecovery"))
                .InstancePerLifetimeScope();
        }

        private static void RegisterTransition(ContainerBuilder builder, string worker, TransitionIndex transition)
        {
            builder.RegisterType<WorkerTransitionController>().As<ITransitionController>()
                .WithParameter(ResolvedParameter.ForNamed<IWorker>(worker))
                .WithParameter(TypedParameter.From(transition))
                .InstancePerLifetimeScope();
        }

        /// <summary>The re-spin's start, on leaving Respins for MakeRequest.</summary>
        protected abstract void RegisterIdleRespinStates(ContainerBuilder builder);

        /// <summary>The begin processor of the kind given.</summary>
        protected abstract void RegisterBeginRespinProcessor(ContainerBuilder builder, string reSpinsType);

        /// <summary>The recovery processor of the kind given.</summary>
        protected abstract void RegisterRecoveryRespinProcessor(ContainerBuilder builder, string reSpinsType);

        /// <summary>The re-spin's stop worker, "RespinCompositeStop".</summary>
        protected abstract void RegisterRespinStopWorker(ContainerBuilder builder);
    }
}

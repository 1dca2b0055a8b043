using Autofac;
using Autofac.Core;
using ZALVETIA.Machines.Core.BaseGame.GenericStateMachine;
using ZALVETIA.Machines.Core.BaseGame.GameStateMachine.Transitions;
using ZALVETIA.Machines.Core.Conditions;
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Shared.Slot.SlotCommon.GameStateMachine.Transitions;
using ZALVETIA.Machines.Shared.Slot.WorkersInfra.StateMachine;
using ZALVETIA.Machines.Shared.Slot.WorkersInfra.Workers;
using ZALVETIA.Machines.Slot.Slot.Slot311.Progressive;
using ZALVETIA.Machines.Slot.Slot.Slot311.Progressive.Progress;
using ZALVETIA.Machines.Slot.Slot.Slot311.Progressive.StatePopup;
using ZALVETIA.Machines.Slot.Slot.Slot384.Conditions;
using ZALVETIA.Machines.Slot.Slot.Slot424.Module;

namespace ZALVETIA.Machines.Slot.Slot.Slot311.Modules
{
    /// <summary>
    /// Slot311's game module: no file holds this machine's server API,
    /// params, state machine or workers, so the module is 424's (as 384's and 401's are), with 311's config sections
    /// and its fake reels (the spin config's strips, mystery icons shown as one icon, turned as 384's are). Its free
    /// spins' condition holds on answered spins only (384's registrar), as its fake reels ask for it when the game loads.
    /// Its puzzle progressive's popups open after a regular spin, on 424's way to idle.
    /// </summary>
    public class Slot311BuilderModule : Slot424MaasBuilderModule
    {
        protected override void Load(ContainerBuilder builder)
        {
            base.Load(builder);
            builder.RegisterModule<Slot311ConfigModule>();
            builder.RegisterModule<Slot311FakeReelsModule>();
            builder.RegisterType<Slot384ConditionRegistrar>().As<IConditionRegistrar>().InstancePerLifetimeScope();
            builder.RegisterType<Slot311ProgressiveProvider>().InstancePerLifetimeScope();
            builder.RegisterType<Slot311ProgressiveCalculatorWrapper>().InstancePerLifetimeScope();
            builder.RegisterType<Slot311RegularStateUpdateProgress>().InstancePerLifetimeScope();
            builder.RegisterType<Slot311ProgressiveStatePopupDataProvider>().InstancePerLifetimeScope();
            builder.RegisterType<Slot311ProgressivePopupLauncher>().InstancePerLifetimeScope();
            builder.RegisterType<Slot311ProgressivePopupWithUpdateController>().ExternallyOwned();
            builder.RegisterType<Slot311ProgressivePopupWithBonusController>().ExternallyOwned();
            builder.RegisterType<Slot311ProgressivePopupWorker>().InstancePerLifetimeScope();
            // Registered after 424's, so this one is the regular spin's way to idle: 424's, then the puzzle's popups.
            builder.RegisterType<WorkerTransitionController>().As<ITransitionController>()
                .WithParameter(new ResolvedParameter((p, c) => p.ParameterType == typeof(IWorker), (p, c) => new CompositeSeriesWorker(new IWorker[]
                {
                    c.ResolveNamed<IWorker>(Workers.RegularSpinToIdleWorker),
                    c.Resolve<Slot311ProgressivePopupWorker>()
                })))
                .WithParameter(TypedParameter.From(TransitionIndex.FromType<RegularSpinToIdle<SpinResponse>>("RegularSpin", "Idle")))
                .InstancePerLifetimeScope();
        }
    }
}

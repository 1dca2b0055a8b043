/*
 * Builds the shared free-spins setup for this slot. It registers two engine providers, one for the
 * single-grid mode and one for the double-grid mode, plus an aggregate over both. It also
 * registers the named start and stop action providers, the popup and indicator modules, and one
 * generic worker per processor interface. Each worker is then bound to a state or transition of
 * the game state machine. In spin order, the pre-process worker runs on FreeSpin to MakeRequest,
 * the process worker on MakeRequest to Stop, and the post-process worker on Stop to FreeSpin.
 * Recovery runs on InitGame to FreeSpinRecovery.
 */
using Autofac;
using Autofac.Core;
using ZALVETIA.Machines.Core.BaseGame.GameStateMachine.Transitions;
using ZALVETIA.Machines.Core.BaseGame.GenericStateMachine;
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Core.Sounds;
using ZALVETIA.Machines.Shared.Popups;
using ZALVETIA.Machines.Shared.Popups.FreeSpins.Modules.Infra;
using ZALVETIA.Machines.Shared.Popups.FreeSpins.Modules.Structure.SeparatePopups;
using ZALVETIA.Machines.Shared.Slot.Components.CustomFreeSpinsIndicator;
using ZALVETIA.Machines.Shared.Slot.EnvironmentComponents.Decorators;
using ZALVETIA.Machines.Shared.Slot.FreeSpinsSlot.FreeSpinsWithModes;
using ZALVETIA.Machines.Shared.Slot.MultiEngine;
using ZALVETIA.Machines.Shared.Slot.SlotCommon.GameStateMachine.State;
using ZALVETIA.Machines.Shared.Slot.SlotCommon.GameStateMachine.Transitions;
using ZALVETIA.Machines.Shared.Slot.SlotMode;
using ZALVETIA.Machines.Shared.Slot.WorkersInfra.StateMachine;
using ZALVETIA.Machines.Shared.Slot.WorkersInfra.Workers;
using ZALVETIA.Machines.Slot.Actions;
using ZALVETIA.Machines.Slot.MultiEngine;
using ZALVETIA.Machines.Slot.MultiEngine.SlotSwitch;
using ZALVETIA.Machines.Slot.Slot.Slot424.Footer;
using ZALVETIA.Machines.Slot.Slot.Slot451.ActionProviders;
using ZALVETIA.Machines.Slot.Slot.Slot451.Configs;
using ZALVETIA.Machines.Slot.Slot.Slot451.IconsSetter;

namespace ZALVETIA.Machines.Slot.Slot.Slot451.Module.FreeSpins
{
    public class Slot451CommonFreeSpinsModule : Autofac.Module
    {
        /// <summary>
        /// Registration names for the two mode engine providers built in RegisterIconsSetters; the
        /// aggregate provider resolves both by these names.
        /// </summary>
        public const string SingleGridFreeSpins = "SingleGridFreeSpins";
        public const string DoubleGridFreeSpins = "DoubleGridFreeSpins";
        /// <summary>
        /// Names of the action providers; Slot451BlueYellowFreeSpinsModule resolves them for its
        /// pre-processor and processor.
        /// </summary>
        public const string DoubleFsStartAction = "DoubleFsStartAction";
        public const string DoubleFsStopAction = "DoubleFsStopAction";

        /// <summary>
        /// Define workers keys
        /// </summary>
        public class Workers
        {
            /// <summary>
            /// These keys serve as IWorker registration names. BeginFreeSpins and EndOfFreeSpins
            /// are also passed as the state-name string to WorkerStateMachineController.
            /// </summary>
            public const string BeginFreeSpins = "BeginFreeSpins";
            public const string EndOfFreeSpins = "EndOfFreeSpins";
            public const string FreeSpinsPreProcess = "FreeSpinsPreProcess";
            public const string FreeSpinsProcess = "FreeSpinsProcess";
            public const string FreeSpinsRecovery = "FreeSpinsRecovery";
            public const string FreeSpinsPostProcess = "FreeSpinsPostProcess";
            public const string FreeSpinsReTriggerProcess = "FreeSpinsReTriggerProcess";
        }

        /// <summary>
        /// Several registrations below share the same service (IStateMachineStateController,
        /// ITransitionController). Autofac keeps all of them for enumerable resolution, and a
        /// single resolve gets the last one registered.
        /// </summary>
        protected override void Load(ContainerBuilder builder)
        {
            base.Load(builder);
            RegisterIconsSetters(builder);
            // Both action providers receive the IReelSoundModel named "FreeSpinsSounds". Resolving
            // either one fails if nothing is registered under that name.
            builder.RegisterType<Slot451DoubleFreeSpinsStartActionProvider>().Named<ZALVETIA.Machines.Slot.Actions.ISlotActionProvider>(DoubleFsStartAction).WithParameter(ResolvedParameter.ForNamed<ZALVETIA.Machines.Core.Sounds.IReelSoundModel>("FreeSpinsSounds")).InstancePerLifetimeScope();
            builder.RegisterType<Slot451DoubleFreeSpinsStopActionProvider>().Named<ZALVETIA.Machines.Slot.Actions.ISlotActionProvider>(DoubleFsStopAction).WithParameter(ResolvedParameter.ForNamed<ZALVETIA.Machines.Core.Sounds.IReelSoundModel>("FreeSpinsSounds")).InstancePerLifetimeScope();
            builder.RegisterModule<FreeSpinPopupsCommonModule>();
            // Start and end-with-win popups use ClosingActionsBefore, while re-trigger and
            // end-without-win use ClosingActionsAfter.
            builder.RegisterModule(new FreeSpinSeparatePopupsStartModule(PopupClosingStructureType.ClosingActionsBefore, false));
            builder.RegisterModule(new FreeSpinSeparatePopupsReTriggerModule(PopupClosingStructureType.ClosingActionsAfter));
            builder.RegisterModule(new FreeSpinSeparatePopupsEndWinModule(PopupClosingStructureType.ClosingActionsBefore));
            builder.RegisterModule(new FreeSpinSeparatePopupsEndNoWinModule(PopupClosingStructureType.ClosingActionsAfter));
            builder.RegisterModule(new CustomFreeSpinsIndicatorModule());
            // The config is exposed as itself, its base class and the interface, so all three
            // resolve to one instance per lifetime scope.
            builder.RegisterType<Slot451CustomFreeSpinsIndicatorConfig>().AsSelf().As<DefaultCustomFreeSpinsIndicatorConfig>().As<ICustomFreeSpinsIndicatorConfig>().InstancePerLifetimeScope();

            // Each worker is a CommonFreeSpinsWorker closed over one processor interface and named
            // with a Workers key. The controllers below use ResolvedParameter.ForNamed to choose
            // the exact worker they drive.
            builder.RegisterType<CommonFreeSpinsWorker<IBeginFreeSpinsProcessor>>()
                .Named<IWorker>(Workers.BeginFreeSpins)
                .InstancePerLifetimeScope();

            builder.RegisterType<CommonFreeSpinsWorker<IFreeSpinsProcessor>>()
                .Named<IWorker>(Workers.FreeSpinsProcess)
                .InstancePerLifetimeScope();

            builder.RegisterType<CommonFreeSpinsWorker<IFreeSpinsReTriggerProcessor>>()
                .Named<IWorker>(Workers.FreeSpinsReTriggerProcess)
                .InstancePerLifetimeScope();

            builder.RegisterType<CommonFreeSpinsWorker<IEndFreeSpinsProcessor>>()
                .Named<IWorker>(Workers.EndOfFreeSpins)
                .InstancePerLifetimeScope();

            builder.RegisterType<CommonFreeSpinsWorker<IFreeSpinsPreProcessor>>()
                .Named<IWorker>(Workers.FreeSpinsPreProcess)
                .InstancePerLifetimeScope();

            builder.RegisterType<CommonFreeSpinsWorker<IRecoveryFreeSpinsProcessor>>()
                .Named<IWorker>(Workers.FreeSpinsRecovery)
                .InstancePerLifetimeScope();

            builder
                .RegisterType<CommonFreeSpinsWorker<IFreeSpinsPostProcessor>>()
                .Named<IWorker>(Workers.FreeSpinsPostProcess)
                .InstancePerLifetimeScope();

            // Binds the begin worker to the state named "BeginFreeSpins". The TypedParameter
            // supplies that name to the constructor's string parameter.
            builder.RegisterType<WorkerStateMachineController>()
                .As<IStateMachineStateController>()
                .InstancePerLifetimeScope()
                .WithParameter(ResolvedParameter.ForNamed<IWorker>(Workers.BeginFreeSpins))
                .WithParameter(new TypedParameter(typeof(string), Workers.BeginFreeSpins));

            // The pre-process worker runs on the FreeSpin to MakeRequest transition, which is the
            // first step of each free spin.
            builder.RegisterType<WorkerTransitionController>()
                .As<ITransitionController>()
                .WithParameter(ResolvedParameter.ForNamed<IWorker>(Workers.FreeSpinsPreProcess))
                .WithParameter(new TypedParameter(typeof(TransitionIndex), TransitionIndex.FromType<FreeSpinToMakeRequest>("FreeSpin", "MakeRequest")))
                .InstancePerLifetimeScope();

            // The main processor worker runs on MakeRequest to Stop, the transition that carries
            // the SpinResponse of the request.
            builder.RegisterType<WorkerTransitionController>()
                .As<ITransitionController>()
                .WithParameter(ResolvedParameter.ForNamed<IWorker>(Workers.FreeSpinsProcess))
                .WithParameter(new TypedParameter(typeof(TransitionIndex), TransitionIndex.FromType<MakeRequestToStopFreeSpin<SpinResponse>>("MakeRequest", "Stop")))
                .InstancePerLifetimeScope();

            // Binds the end worker to the state named "EndOfFreeSpins".
            builder.RegisterType<WorkerStateMachineController>()
                .As<IStateMachineStateController>()
                .InstancePerLifetimeScope()
                .WithParameter(ResolvedParameter.ForNamed<IWorker>(Workers.EndOfFreeSpins))
                .WithParameter(new TypedParameter(typeof(string), Workers.EndOfFreeSpins));

            // The post-process worker runs on Stop to FreeSpin, which closes the loop back to the
            // next free spin.
            builder.RegisterType<WorkerTransitionController>()
                .As<ITransitionController>().InstancePerLifetimeScope()
                .WithParameter(ResolvedParameter.ForNamed<IWorker>(Workers.FreeSpinsPostProcess))
                .WithParameter(new TypedParameter(typeof(TransitionIndex), TransitionIndex.FromType<StopToFreeSpin<SpinResponse>>("Stop", "FreeSpin")));

            // The re-trigger worker is bound to a state named "Scatter", a literal rather than one
            // of the Workers keys.
            builder.RegisterType<WorkerStateMachineController>()
                .As<IStateMachineStateController>()
                .InstancePerLifetimeScope()
                .WithParameter(ResolvedParameter.ForNamed<IWorker>(Workers.FreeSpinsReTriggerProcess)).WithParameter(new TypedParameter(typeof(string), "Scatter"));

            // Recovery uses WorkerTransitionFixTokenWorkaroundController instead of
            // WorkerTransitionController, and it fires on InitGame to FreeSpinRecovery.
            builder.RegisterType<WorkerTransitionFixTokenWorkaroundController>().As<ITransitionController>()
                .WithParameter(ResolvedParameter.ForNamed<IWorker>(Workers.FreeSpinsRecovery))
                .WithParameter(new TypedParameter(typeof(TransitionIndex), TransitionIndex.FromType<InitToFreeSpinRecovery<SpinResponse>>("InitGame", "FreeSpinRecovery"))).InstancePerLifetimeScope();
        }

        /// <summary>
        /// Builds two DefaultModeEnginesProvider instances that differ only in the slot mode read
        /// from Slot451SwitcherConfig. Each is exposed under its mode name as both the concrete
        /// type and ISlotModeEnginesProvider.
        /// </summary>
        private void RegisterIconsSetters(ContainerBuilder builder)
        {
            builder.Register(c => new DefaultModeEnginesProvider(
                    c.Resolve<Slot451SwitcherConfig>().RegularSlotMode,
                    c.Resolve<ISlotSwitcherEngineConfig>(),
                    c.Resolve<IMultiReelEngine>(),
                    c.Resolve<IMultiEngineReelMapping>(),
                    c.Resolve<IResponseProvider<SpinResponse>>()))
                .Named<DefaultModeEnginesProvider>(SingleGridFreeSpins)
                .Named<ISlotModeEnginesProvider>(SingleGridFreeSpins)
                .InstancePerLifetimeScope();

            // Uses DoubleFreeSpinsMode in place of RegularSlotMode; the other four dependencies
            // are the same services as in the single-grid provider.
            builder.Register(c => new DefaultModeEnginesProvider(
                    c.Resolve<Slot451SwitcherConfig>().DoubleFreeSpinsMode,
                    c.Resolve<ISlotSwitcherEngineConfig>(),
                    c.Resolve<IMultiReelEngine>(),
                    c.Resolve<IMultiEngineReelMapping>(),
                    c.Resolve<IResponseProvider<SpinResponse>>()))
                .Named<DefaultModeEnginesProvider>(DoubleGridFreeSpins)
                .Named<ISlotModeEnginesProvider>(DoubleGridFreeSpins)
                .InstancePerLifetimeScope();

            // The aggregate takes an array with the single-grid provider first and the double-grid
            // provider second. Both are resolved by name, so each registration above must keep
            // exactly that name.
            builder.Register(c => new DefaultModeEngineAggregationProvider(
                new ISlotModeEnginesProvider[]
                {
                    c.ResolveNamed<ISlotModeEnginesProvider>(SingleGridFreeSpins),
                    c.ResolveNamed<ISlotModeEnginesProvider>(DoubleGridFreeSpins)
                })).As<DefaultModeEngineAggregationProvider>().InstancePerLifetimeScope();

            // Registered only as its own concrete type, so callers must resolve
            // Slot451RandomIconsSetter directly.
            builder.RegisterType<Slot451RandomIconsSetter>().InstancePerLifetimeScope();
        }
    }
}

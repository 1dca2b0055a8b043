/*
 * Registers the Slot442 re-spins feature with Autofac: re-spin start and stop action providers,
 * the multi-mode switcher, the popups, sticky-icon handling, value providers, and a set of named
 * workers tied to state-machine transitions. Workers are registered by name and composed into
 * composite workers. Transition and state controllers then receive those workers as constructor
 * arguments through named parameters. The transitions cover stop to begin re-spins, directly or
 * through extra win, then re-spins to request and request to stop, plus recovery and
 * end-of-re-spins states. Nearly everything is one instance per lifetime scope, so collaborators
 * in one scope share the same providers.
 */
using Autofac;
using Autofac.Core;
using ZALVETIA.Machines.Core;
using ZALVETIA.Machines.Core.BaseGame.GameStateMachine.Transitions.ExtraWin;
using ZALVETIA.Machines.Core.BaseGame.GenericStateMachine;
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Core.Sounds;
using ZALVETIA.Machines.Shared.Popups;
using ZALVETIA.Machines.Shared.Popups.ReSpins.Controllers;
using ZALVETIA.Machines.Shared.Popups.ReSpins.Controllers.SingleStructure;
using ZALVETIA.Machines.Shared.Popups.ReSpins.Data.End;
using ZALVETIA.Machines.Shared.Popups.ReSpins.Modules.Infra;
using ZALVETIA.Machines.Shared.Popups.ReSpins.Modules.Structure.SingleStructure;
using ZALVETIA.Machines.Shared.Slot.Components.MovableIcons;
using ZALVETIA.Machines.Shared.Slot.Components.MultiEngineHelper;
using ZALVETIA.Machines.Shared.Slot.Components.SkippableToken;
using ZALVETIA.Machines.Shared.Slot.Components.StickyIcons;
using ZALVETIA.Machines.Shared.Slot.MultiEngine.SlotSwitch;
using ZALVETIA.Machines.Shared.Slot.SlotCommon.GameStateMachine.State;
using ZALVETIA.Machines.Shared.Slot.SlotCommon.GameStateMachine.Transitions;
using ZALVETIA.Machines.Shared.Slot.WorkersInfra.StateMachine;
using ZALVETIA.Machines.Shared.Slot.WorkersInfra.Workers;
using ZALVETIA.Machines.Shared.SharedSlot.Environment;
using ZALVETIA.Machines.Shared.SlotGame.Balance;
using ZALVETIA.Machines.Shared.Scene.Environments.EventStreams;
using ZALVETIA.Machines.Slot.Actions;
using ZALVETIA.Machines.Slot.MultiEngine.SlotSwitch;
using ZALVETIA.Machines.Slot.RespinsSlot.Transitions;
using ZALVETIA.Machines.Slot.Scene;
using ZALVETIA.Machines.Slot.Slot.Slot414.ReSpins;
using ZALVETIA.Machines.Slot.Slot.Slot442.ActionProviders;
using ZALVETIA.Machines.Slot.Slot.Slot442.Configs;
using ZALVETIA.Machines.Slot.Slot.Slot442.Features.Respins;
using ZALVETIA.Machines.Slot.Slot.Slot442.Features.Respins.Popups;
using ZALVETIA.Machines.Slot.Slot.Slot442.Features.Respins.Sticky;
using ZALVETIA.Machines.Slot.Slot.Slot442.Features.Respins.Workers;
using Evtero;

namespace ZALVETIA.Machines.Slot.Slot.Slot442.Module
{
    /// <summary>
    /// This module contain all the slot setup components.
    /// Add or remove lines to affect the slot behavior. 
    /// </summary>
    public class Slot442ReSpinsModule : Autofac.Module
    {
        /// <summary>
        /// These strings are the keys under which the two re-spin action providers are registered
        /// and later injected into the start and stop workers. They act only as keys, so the
        /// registration and the injection must use the same constant.
        /// </summary>
        private static class ActionProviders
        {
            public const string ReSpinStop = "ReSpinStop";
            public const string ReSpinStart = "ReSpinStart";
        }

        /// <summary>
        /// Keys for the named worker registrations. Some registrations below repeat the same text
        /// as string literals ("ReSpinStartSpin", "ReSpinStopSpin", "CompositeReSpinStartSpin",
        /// "CompositeReSpinStopSpin"), so changing a value here without changing those literals
        /// breaks resolution. UpdateFooterWorker is resolved in this module but not registered in
        /// it.
        /// </summary>
        private static class Workers
        {
            public const string BeginReSpins = "BeginReSpins";
            public const string CompositeBeginReSpins = "CompositeBeginReSpins";
            public const string ReSpinsRecovery = "ReSpinsRecovery";
            public const string ReSpinStartSpin = "ReSpinStartSpin";
            public const string ReSpinStopSpin = "ReSpinStopSpin";
            public const string ReSpins = "ReSpins";
            public const string EndOfReSpins = "EndOfReSpins";
            public const string CompositeReSpinStartSpin = "CompositeReSpinStartSpin";
            public const string CompositeReSpinStopSpin = "CompositeReSpinStopSpin";
            public const string UpdateFooterWorker = "UpdateFooterWorker";
            public const string RespinAfterStopWorker = "RespinAfterStopWorker";

        }
        protected override void Load(ContainerBuilder builder)
        {

            #region ReSpins Actions

            // Both re-spin action providers take their IReelSoundModel constructor argument from
            // the registration named "FreeSpinsSounds". If no model is registered under that name,
            // resolving either provider throws.
            builder.RegisterType<Slot442ReSpinSlotStartActionProvider>()
                   .Named<ISlotActionProvider>(ActionProviders.ReSpinStart)
                   .WithParameter(ResolvedParameter.ForNamed<IReelSoundModel>("FreeSpinsSounds"))
                   .InstancePerLifetimeScope();

            builder.RegisterType<Slot442ReSpinSlotStopActionProvider>()
                   .Named<ISlotActionProvider>(ActionProviders.ReSpinStop)
                   .WithParameter(ResolvedParameter.ForNamed<IReelSoundModel>("FreeSpinsSounds"))
                   .InstancePerLifetimeScope();
            #endregion

            builder.RegisterType<MultiModeSwitcherInitComponent>()
                .InstancePerLifetimeScope();

            // One DefaultMultiModeSlotSwitcher per scope answers for its own type, its base class
            // and its interface, so all three resolve to the same object.
            builder.RegisterType<DefaultMultiModeSlotSwitcher>()
                .AsSelf()
                .As<MultiModeSlotSwitcherBase>()
                .As<IMultiModeSlotSwitcher>()
                .InstancePerLifetimeScope();

            // The end flow is exposed through the Slot414 interface, so consumers that depend on
            // ISlot414ReSpinEndFlowController receive the Slot442 implementation.
            builder.RegisterType<Slot442ReSpinEndFlowController>()
              .As<ISlot414ReSpinEndFlowController>()
              .InstancePerLifetimeScope();

            builder.RegisterType<SlotSkippableTokenProvider>()
                   .InstancePerLifetimeScope();

            #region RESPINS
            // ITransitionController and IStateMachineStateController are each registered several
            // times in RegisterWorkers. With Autofac, resolving one of them singly returns the
            // last registration, while resolving an IEnumerable returns all of them.
            RegisterReSpinPopups(builder);

            RegisterWorkers(builder);

            RegisterRespinStickyCoins(builder);

            RegisterProviders(builder);

            #endregion
        }

        private void RegisterProviders(ContainerBuilder builder)
        {
            builder.RegisterType<Slot442IconValuesProvider>()
                   .InstancePerLifetimeScope();

            builder.RegisterType<Slot442CreditValueProvider>()
                .InstancePerLifetimeScope();

            builder.RegisterType<Slot442LinkingFeatureProvider>()
                .InstancePerLifetimeScope();

            builder.RegisterType<Slot442CreditUpgradesProvider>()
                .InstancePerLifetimeScope();
        }

        private void RegisterRespinStickyCoins(ContainerBuilder builder)
        {
            // A lambda builds this controller because two of its arguments are values read from
            // Slot442MainConfig rather than services: the sticky holder and the empty icon id. The
            // config is resolved twice, and a null StickyConfig or Icons throws when the
            // controller is resolved.
            builder.Register(c => new MultiEngineReelsAreaIconMovementController(
                    c.Resolve<IFramePulse>(),
                    c.Resolve<IReelEngine>(),
                    c.Resolve<ISlotSceneProvider>(),
                    c.Resolve<Slot442MainConfig>().StickyConfig.Holder,
                    c.Resolve<Slot442MainConfig>().Icons.EmptyIconId,
                    c.Resolve<IMultiReelEngineHelper>()))
                .As<IIconMovementController>()
                .InstancePerLifetimeScope();

            builder.RegisterType<Slot442StickyIconProvider>()
                   .As<ISlot442StickyIconProvider>()
                   .InstancePerLifetimeScope();

            builder.RegisterType<Slot442StickyIconProcessor>()
                   .As<ISlot442StickyIconProcessor>()
                   .InstancePerLifetimeScope();

            builder.RegisterType<Slot442StickyIconAnimationProvider>()
                   .As<ISlot442StickyIconAnimationProvider>()
                   .InstancePerLifetimeScope();

            builder.RegisterType<StickyIconController>()
                   .As<IStickyIconController>()
                   .InstancePerLifetimeScope();

            // This controller is registered only as its own type, so consumers must depend on the
            // concrete class.
            builder.RegisterType<Slot442ReSpinReelStateController>()
                   .InstancePerLifetimeScope();
        }

        private void RegisterReSpinPopups(ContainerBuilder builder)
        {
            // The custom indicator module and the shared re-spin popup module are added before the
            // start and end popup modules. Each one is an Autofac module whose registrations are
            // applied when the container is built.
            builder.RegisterModule(new Slot442CustomRespinsIndicatorModule());
            builder.RegisterModule<ReSpinPopupsCommonModule>();

            builder.RegisterModule(new SingleStructureReSpinsStartPopupModule(PopupClosingStructureType.Designated));
            builder.RegisterModule(new SingleStructureReSpinsEndPopupModule(PopupClosingStructureType.Designated));
            // The end popup's data: the re-spins' accumulated win of 442's own answer.
            builder.RegisterType<Slot442EndReSpinsPopupDataProvider>().As<IEndReSpinsPopupDataProvider>().InstancePerLifetimeScope();

            // Because it is externally owned, the container does not dispose this close
            // controller. It is the type argument of the start popup controller registered next.
            builder.RegisterType<Slot442SingleStructureReSpinsStartPopupButtonCloseController>()
                    .ExternallyOwned();

            builder.RegisterType<SingleStructureReSpinsStartController<Slot442SingleStructureReSpinsStartPopupButtonCloseController>>()
                    .As<IReSpinsStartPopupController>()
                    .InstancePerLifetimeScope();

            // One event stream exists per scope, shared by everything in that scope that takes
            // SharedSlotEventStream.
            builder.RegisterType<SharedSlotEventStream>()
                    .InstancePerLifetimeScope();
        }

        private void RegisterWorkers(ContainerBuilder builder)
        {

            builder.RegisterType<Slot442BeginReSpinsWorker>().Named<IWorker>(Workers.BeginReSpins).InstancePerLifetimeScope();

            builder.RegisterType<Slot442RespinAfterStopWorker>().Named<IWorker>(Workers.RespinAfterStopWorker).InstancePerLifetimeScope();

            // This composite is built from five workers passed in this order: random feature,
            // footer to busy-spin, footer update, win lines, then the Slot442 begin worker. Only
            // the begin worker is registered in this module. The others must be in the container
            // under these exact names, or Autofac throws when this composite is resolved.
            builder.Register(c => new CompositeSequenceWorker(
                c.ResolveNamed<IWorker>("RandomFeatureCompositeWorker"),
                c.ResolveNamed<IWorker>("Footer_UpdateState_ToBusySpin"),
                c.ResolveNamed<IWorker>(Workers.UpdateFooterWorker),
                c.ResolveNamed<IWorker>("WinLinesWorker"),
                c.ResolveNamed<IWorker>(Workers.BeginReSpins)
            )).Named<IWorker>(Workers.CompositeBeginReSpins)
            .InstancePerLifetimeScope();

            // The start-spin composite uses CompositeSeriesWorker, while the other two composites
            // use CompositeSequenceWorker. It combines the busy-spin footer update with the
            // SlotActionWorker named "ReSpinStartSpin", which is given the re-spin start action
            // provider.
            builder.Register(c => new CompositeSeriesWorker(
               c.ResolveNamed<IWorker>("Footer_UpdateState_ToBusySpin"),
               c.ResolveNamed<IWorker>("ReSpinStartSpin")
           )).Named<IWorker>("CompositeReSpinStartSpin")
           .InstancePerLifetimeScope();

            // The stop composite receives the busy-spin footer update, the Slot442 re-spin stop
            // worker and then the after-stop worker, in that order.
            builder.Register(c => new CompositeSequenceWorker(
               c.ResolveNamed<IWorker>("Footer_UpdateState_ToBusySpin"),
               c.ResolveNamed<IWorker>("ReSpinStopSpin"),
               c.ResolveNamed<IWorker>(Workers.RespinAfterStopWorker)
           )).Named<IWorker>("CompositeReSpinStopSpin")
           .InstancePerLifetimeScope();

            builder.RegisterType<Slot442ReSpinsRecoveryWorker>()
                .Named<IWorker>(Workers.ReSpinsRecovery).InstancePerLifetimeScope();

            // Each WorkerTransitionController below adds one more ITransitionController
            // registration. Its worker comes from the named registration, and its TransitionIndex
            // from the transition type plus the source and target state names shown. The Stop to
            // BeginRespins transition gets the begin composite.
            builder.RegisterType<WorkerTransitionController>()
                .As<ITransitionController>()
                .WithParameter(ResolvedParameter.ForNamed<IWorker>(Workers.CompositeBeginReSpins))
                .WithParameter(new TypedParameter(typeof(TransitionIndex), TransitionIndex.FromType<StopToBeginRespins<SpinResponse>>("Stop", "BeginRespins")))
                 .InstancePerLifetimeScope();

            // Stop to ExtraWin gets only the footer update worker. The ExtraWin to BeginRespins
            // registration below gets the full begin composite, so that composite is attached both
            // to the transition out of ExtraWin and to the direct one from Stop.
            builder.RegisterType<WorkerTransitionController>()
                .As<ITransitionController>()
                .WithParameter(ResolvedParameter.ForNamed<IWorker>(Workers.UpdateFooterWorker))
                .WithParameter(new TypedParameter(typeof(TransitionIndex), TransitionIndex.FromType<StopToBeginReSpinsExtraWin<SpinResponse>>("Stop", "ExtraWin")))
                 .InstancePerLifetimeScope();

            builder.RegisterType<WorkerTransitionController>()
                .As<ITransitionController>()
                .WithParameter(ResolvedParameter.ForNamed<IWorker>(Workers.CompositeBeginReSpins))
                .WithParameter(new TypedParameter(typeof(TransitionIndex), TransitionIndex.FromType<StopToBeginRespins<SpinResponse>>("ExtraWin", "BeginRespins")))
                 .InstancePerLifetimeScope();

            // This binds the recovery worker to a state controller. The string "RespinsRecovery"
            // fills the constructor's string parameter and is separate text from the worker key
            // "ReSpinsRecovery".
            builder.RegisterType<WorkerStateMachineController>()
                  .As<IStateMachineStateController>()
                  .WithParameter(ResolvedParameter.ForNamed<IWorker>(Workers.ReSpinsRecovery))
                  .WithParameter(new TypedParameter(typeof(string), "RespinsRecovery"))
                  .InstancePerLifetimeScope();

            // The stop worker and the start action worker each get their action provider through
            // the ActionProviders keys, so these must stay in step with the action registrations
            // at the top of Load.
            builder.RegisterType<Slot442ReSpinStopWorker>()
                   .Named<IWorker>(Workers.ReSpinStopSpin)
                   .WithParameter(ResolvedParameter.ForNamed<ISlotActionProvider>(ActionProviders.ReSpinStop))
                   .InstancePerLifetimeScope();

            builder.RegisterType<SlotActionWorker>()
                   .Named<IWorker>(Workers.ReSpinStartSpin)
                   .WithParameter(ResolvedParameter.ForNamed<ISlotActionProvider>(ActionProviders.ReSpinStart))
                   .InstancePerLifetimeScope();


            builder.RegisterType<WorkerTransitionController>()
                .As<ITransitionController>()
                .WithParameter(ResolvedParameter.ForNamed<IWorker>(Workers.CompositeReSpinStartSpin))
                .WithParameter(new TypedParameter(typeof(TransitionIndex), TransitionIndex.FromType<RespinsToMakeRequest>("Respins", "MakeRequest")))
                .InstancePerLifetimeScope();

            builder.RegisterType<WorkerTransitionController>()
                .As<ITransitionController>()
                .WithParameter(ResolvedParameter.ForNamed<IWorker>(Workers.CompositeReSpinStopSpin))
                .WithParameter(new TypedParameter(typeof(TransitionIndex), TransitionIndex.FromType<MakeRequestToStopRespins<SpinResponse>>("MakeRequest", "Stop")))
                .InstancePerLifetimeScope();

            // This uses the same worker and the same "MakeRequest" and "Stop" names as the
            // previous controller, and only the transition type differs: MakeRequestToEndRespins
            // instead of MakeRequestToStopRespins. Both transition types therefore get the stop
            // composite.
            builder.RegisterType<WorkerTransitionController>()
                .As<ITransitionController>()
                .WithParameter(ResolvedParameter.ForNamed<IWorker>(Workers.CompositeReSpinStopSpin))
                .WithParameter(new TypedParameter(typeof(TransitionIndex), TransitionIndex.FromType<MakeRequestToEndRespins<SpinResponse>>("MakeRequest", "Stop")))
                .InstancePerLifetimeScope();

            builder.RegisterType<Slot442EndOfReSpinsWorker>()
                   .Named<IWorker>(Workers.EndOfReSpins)
                   .InstancePerLifetimeScope();

            // The balance the end worker pays the re-spins' win into.
            builder.RegisterType<SlotBalanceController>()
                   .InstancePerLifetimeScope();

            // The end-of-re-spins worker is bound to a state controller with the string
            // "EndOfRespins", in the same way as the recovery state above.
            builder.RegisterType<WorkerStateMachineController>()
                  .As<IStateMachineStateController>()
                  .WithParameter(ResolvedParameter.ForNamed<IWorker>(Workers.EndOfReSpins))
                  .WithParameter(new TypedParameter(typeof(string), "EndOfRespins"))
                  .InstancePerLifetimeScope();
        }
    }
}

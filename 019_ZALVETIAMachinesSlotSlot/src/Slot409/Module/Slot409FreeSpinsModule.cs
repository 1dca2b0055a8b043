/*
 * Registers the Autofac setup for this slot's free spins feature: indicator and popup modules,
 * slot-specific workers stored under string keys from the nested Workers class, composite workers
 * that chain them, and the transition and state controllers that run them. Each controller pairs a
 * root worker with a TransitionIndex, or with a state name, so the state machine can look it up
 * when that transition or state is reached. The lambda registrations resolve their parts by name
 * only when they are built. Because of that, the order of registration inside Load does not
 * matter, but every name must be registered somewhere by the time a controller is resolved.
 */
using Autofac;
using ZALVETIA.Machines.Core;
using ZALVETIA.Machines.Core.BaseGame.GameStateMachine.Transitions;
using ZALVETIA.Machines.Core.BaseGame.GenericStateMachine;
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Core.Sounds;
using ZALVETIA.Machines.Shared.Popups;
using ZALVETIA.Machines.Shared.Popups.FreeSpins.Modules.Infra;
using ZALVETIA.Machines.Shared.Popups.FreeSpins.Modules.Structure.SeparatePopups;
using ZALVETIA.Machines.Shared.Slot.Components.CustomFreeSpinsIndicator;
using ZALVETIA.Machines.Shared.Slot.WorkersInfra.StateMachine;
using ZALVETIA.Machines.Shared.Slot.WorkersInfra.Workers;
using ZALVETIA.Machines.Slot.Slot.Slot409.Action.Workers;
using ZALVETIA.Machines.Slot.Slot.Slot409.Features.FreeSpins.Workers;
using ZALVETIA.Machines.Slot.RespinsSlot.Transitions;
using Slots.Common.StagesBase;

namespace ZALVETIA.Machines.Slot.Slot.Slot409.Module
{
    /// <summary>
    /// Groups all free spins registrations. Every worker and controller here is
    /// InstancePerLifetimeScope, so a name resolved twice in one scope yields the same object.
    /// </summary>
    public class Slot409FreeSpinsModule : Autofac.Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            // The custom free spins indicator module is registered first. The "Indicator_Show"
            // worker used by the trigger and recovery transitions is resolved by name, and this
            // module is the one pulled in for the indicator.
            builder.RegisterModule(new CustomFreeSpinsIndicatorModule());

            // Free Spins popups
            RegisterFreeSpinPopups(builder);

            // Workers
            builder.RegisterType<Slot409BeginFreeSpinsWorker>().Named<IWorker>(Workers.BeginFreeSpins).InstancePerLifetimeScope();
            // Recovery is used by the InitGame to FreeSpinRecovery transition below, after
            // "Indicator_Show" in a sequence.
            builder.RegisterType<Slot409FreeSpinsRecoveryWorker>().Named<IWorker>(Workers.FreeSpinsRecovery).InstancePerLifetimeScope();
            // Used only through the EndFreeSpinsWithPopup composite, which runs the end popup
            // before it.
            builder.RegisterType<Slot409FreeSpinsEndWorker>().Named<IWorker>(Workers.EndFreeSpins).InstancePerLifetimeScope();
            // Not used on its own here. It is wrapped below in a SingleConditionalWorker gated by
            // the condition key "IsTriggerRsFromFs".
            builder.RegisterType<Slot409RsTriggerFromFsWorker>().Named<IWorker>(Workers.RsTriggerWorker).InstancePerLifetimeScope();
            // Builds the stop logic as nested workers. A sequence of the respins trigger, gated by
            // "IsTriggerRsFromFs", followed by FreeSpinStop is paired with the "MakeRequestToStop"
            // worker, and a ConditionalWorker decides between them using the "IsFreeSpins"
            // condition. Both conditions are looked up by string in the resolved
            // IConditionProvider.
            builder.Register(c => new ConditionalWorker(new CompositeSequenceWorker(new SingleConditionalWorker(c.ResolveNamed<IWorker>(Workers.RsTriggerWorker), c.Resolve<ZALVETIA.Machines.Core.Conditions.IConditionProvider>(), "IsTriggerRsFromFs"), c.ResolveNamed<IWorker>(Workers.FreeSpinStop)), c.ResolveNamed<IWorker>("MakeRequestToStop"), c.Resolve<ZALVETIA.Machines.Core.Conditions.IConditionProvider>(), "IsFreeSpins"))
                .Named<IWorker>(Workers.FreeSpinStopLogic).InstancePerLifetimeScope();


            // The constructor's IReelSoundModel argument comes from the registration keyed
            // "FreeSpinsSounds" rather than a default one. Without that key registered, resolving
            // this worker fails.
            builder.RegisterType<Slot409FreeSpinStopWorker>().Named<IWorker>(Workers.FreeSpinStop)
                .WithParameter(Autofac.Core.ResolvedParameter.ForKeyed<IReelSoundModel>("FreeSpinsSounds"))
                .InstancePerLifetimeScope();

            // WinLines is run directly on the Stop to EndOfFreeSpins transition, and after the
            // footer update on Stop to FreeSpin.
            builder.RegisterType<Slot409WinLinesWorker>().Named<IWorker>(Workers.WinLines).InstancePerLifetimeScope();

            // Стратегии работы Worker-ов

            // EndFreeSpins
            builder.Register(c => new CompositeSequenceWorker(
                    c.ResolveNamed<IWorker>("Popup_EndFreeSpins_ShowPopup"),
                        c.ResolveNamed<IWorker>(Workers.EndFreeSpins))
                   ).Named<IWorker>(Workers.EndFreeSpinsWithPopup)
                    .InstancePerLifetimeScope();

            // UpdateFooterWinLines
            builder.Register(c => new CompositeSequenceWorker(
                        c.ResolveNamed<IWorker>("Footer_UpdateState_ToBusyStop"),
                        c.ResolveNamed<IWorker>(Workers.WinLines))
                   ).Named<IWorker>(Workers.UpdateFooterWinLines)
                       .InstancePerLifetimeScope();

            //Transitions
            builder.Register(c => new WorkerTransitionController(
                                new CompositeParallelWorker(c.ResolveNamed<IWorker>("Popup_TriggerFreeSpins_ShowPopup"),
                                                            c.ResolveNamed<IWorker>("Indicator_Show"),
                                                            c.ResolveNamed<IWorker>(Workers.BeginFreeSpins)
                                                            ),
                                c.Resolve<IStageHolder>(),
                                TransitionIndex.FromType<ScatterToFreeSpin<SpinResponse>>("Scatter", "FreeSpin")))
                        .As<ZALVETIA.Machines.Shared.Slot.SlotCommon.GameStateMachine.Transitions.ITransitionController>().InstancePerLifetimeScope();

            // FreeSpinRecovery
            builder.Register(c => new WorkerTransitionController(
                                new CompositeSequenceWorker(c.ResolveNamed<IWorker>("Indicator_Show"),
                                                            c.ResolveNamed<IWorker>(Workers.FreeSpinsRecovery)
                                                            ),
                                c.Resolve<IStageHolder>(),
                                TransitionIndex.FromType<InitToFreeSpinRecovery<SpinResponse>>("InitGame", "FreeSpinRecovery")))
                        .As<ZALVETIA.Machines.Shared.Slot.SlotCommon.GameStateMachine.Transitions.ITransitionController>().InstancePerLifetimeScope();

            // StopToFreeSpin
            builder.RegisterType<WorkerTransitionController>()
                .As<ZALVETIA.Machines.Shared.Slot.SlotCommon.GameStateMachine.Transitions.ITransitionController>()
                .WithParameter(Autofac.Core.ResolvedParameter.ForNamed<IWorker>(Workers.UpdateFooterWinLines))
                .WithParameter(Autofac.TypedParameter.From<TransitionIndex>(TransitionIndex.FromType<StopToFreeSpin<SpinResponse>>("Stop", "FreeSpin")))
                .InstancePerLifetimeScope();

            // EndFreeSpins
            builder.RegisterType<WorkerTransitionController>().WithParameter(Autofac.Core.ResolvedParameter.ForNamed<IWorker>(Workers.WinLines)).As<ZALVETIA.Machines.Shared.Slot.SlotCommon.GameStateMachine.Transitions.ITransitionController>().WithParameter(Autofac.TypedParameter.From<TransitionIndex>(TransitionIndex.FromType<StopToEndFreeSpin<SpinResponse>>("Stop", "EndOfFreeSpins"))).InstancePerLifetimeScope();

            // A state controller, not a transition: it runs the end popup followed by EndFreeSpins
            // for the state named "EndOfFreeSpins". The stop-to-end transition registered just
            // above leads into that state.
            builder.RegisterType<WorkerStateMachineController>().WithParameter(Autofac.Core.ResolvedParameter.ForNamed<IWorker>(Workers.EndFreeSpinsWithPopup))
                .As<ZALVETIA.Machines.Shared.Slot.SlotCommon.GameStateMachine.State.IStateMachineStateController>()
                .WithParameter(Autofac.TypedParameter.From<string>("EndOfFreeSpins"))
                .InstancePerLifetimeScope();

            // FreeSpinStop
            builder.RegisterType<WorkerTransitionController>()
                .WithParameter(Autofac.Core.ResolvedParameter.ForNamed<ZALVETIA.Machines.Shared.Slot.WorkersInfra.Workers.IWorker>(Workers.FreeSpinStop))
                .WithParameter(Autofac.TypedParameter.From<TransitionIndex>(TransitionIndex.FromType<MakeRequestToStopFreeSpin<SpinResponse>>("MakeRequest", "Stop")))
                .As<ZALVETIA.Machines.Shared.Slot.SlotCommon.GameStateMachine.Transitions.ITransitionController>()
                .InstancePerLifetimeScope();

            // This shares the ("MakeRequest", "Stop") names with the previous controller but is
            // built from the MakeRequestToStopBeginRespins transition type and runs the
            // conditional FreeSpinStopLogic. Every controller here is registered under the same
            // ITransitionController service. A consumer resolving the collection sees all of them,
            // while a single resolve would return only the last.
            builder.RegisterType<WorkerTransitionController>()
                .WithParameter(Autofac.Core.ResolvedParameter.ForNamed<ZALVETIA.Machines.Shared.Slot.WorkersInfra.Workers.IWorker>(Workers.FreeSpinStopLogic))
                .WithParameter(Autofac.TypedParameter.From<TransitionIndex>(TransitionIndex.FromType<MakeRequestToStopBeginRespins<SpinResponse>>("MakeRequest", "Stop")))
                .As<ZALVETIA.Machines.Shared.Slot.SlotCommon.GameStateMachine.Transitions.ITransitionController>()
                .InstancePerLifetimeScope();
        }

        /// <summary>
        /// Start, EndWin and NoWin popups share the OnlySpinPanelClick closing type, while
        /// ReTrigger is registered with Default. The common popup module is added before the
        /// per-popup modules.
        /// </summary>
        private void RegisterFreeSpinPopups(ContainerBuilder builder)
        {
            // Popup infrastructure common modules
            builder.RegisterModule<FreeSpinPopupsCommonModule>();

            // Free Spins popups

            var popupClosingActionType = PopupClosingStructureType.OnlySpinPanelClick;

            // Start
            builder.RegisterModule(new FreeSpinSeparatePopupsStartModule(popupClosingActionType, true));

            // ReTrigger
            builder.RegisterModule(new FreeSpinSeparatePopupsReTriggerModule(PopupClosingStructureType.Default));

            // EndWin
            builder.RegisterModule(new FreeSpinSeparatePopupsEndWinModule(popupClosingActionType));

            // NoWin
            builder.RegisterModule(new FreeSpinSeparatePopupsEndNoWinModule(popupClosingActionType));
        }

        // For simplicity they are separated by group in the Autofac registrations
        public static class Workers
        {
            /// <summary>
            /// Each value is nameof its field, so the key string equals the field name, for example
            /// BeginFreeSpins is "BeginFreeSpins". These keys must match between a Named
            /// registration and its ResolveNamed calls. Keys like "Popup_EndFreeSpins_ShowPopup"
            /// are literals rather than members here.
            /// </summary>
            public const string RsTriggerWorker = nameof(RsTriggerWorker);
            public const string BeginFreeSpins = nameof(BeginFreeSpins);
            public const string FreeSpinsRecovery = nameof(FreeSpinsRecovery);
            public const string EndFreeSpins = nameof(EndFreeSpins);
            public const string FreeSpinStop = nameof(FreeSpinStop);
            public const string FreeSpinStopLogic = nameof(FreeSpinStopLogic);
            public const string EndFreeSpinsWithPopup = nameof(EndFreeSpinsWithPopup);
            public const string WinLines = nameof(WinLines);
            public const string UpdateFooterWinLines = nameof(UpdateFooterWinLines);
        }
    }
}

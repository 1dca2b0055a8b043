/*
 * Registers the Slot417 re-spins feature with Autofac so the game state machine can run it. Load
 * first adds the indicator module and two action providers, then the popups, the workers and the
 * transition controllers. Simple workers are registered under names, and composite workers are
 * built by lambdas that look their parts up by name each time the composite is resolved. Each
 * WorkerTransitionController pairs one worker with a TransitionIndex of a transition type and its
 * source and target state names. Each WorkerStateMachineController pairs a worker with a state
 * name. Every name used with ForNamed or ResolveNamed must match a Named registration exactly, or
 * resolution throws.
 */
using Autofac;
using Autofac.Core;
using ZALVETIA.Machines.Core.BaseGame.GenericStateMachine;
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Core.Sounds;
using ZALVETIA.Machines.Shared.Popups;
using ZALVETIA.Machines.Shared.Popups.ReSpins.Modules.Infra;
using ZALVETIA.Machines.Shared.Popups.ReSpins.Modules.Structure.SeparatePopups;
using ZALVETIA.Machines.Shared.Slot.Components.CustomReSpinsIndicator;
using ZALVETIA.Machines.Shared.Slot.SlotCommon.GameStateMachine.State;
using ZALVETIA.Machines.Shared.Slot.SlotCommon.GameStateMachine.Transitions;
using ZALVETIA.Machines.Shared.Slot.TopTapesReplacer;
using ZALVETIA.Machines.Shared.Slot.WorkersInfra.StateMachine;
using ZALVETIA.Machines.Shared.Slot.WorkersInfra.Workers;
using ZALVETIA.Machines.Slot.Actions;
using ZALVETIA.Machines.Slot.Slot.Slot417.ActionProviders;
using ZALVETIA.Machines.Slot.Slot.Slot417.Configs;
using ZALVETIA.Machines.Slot.Slot.Slot417.Features.Respins.Popups;
using ZALVETIA.Machines.Slot.Slot.Slot417.Features.Respins.Workers;
using ZALVETIA.Machines.Slot.RespinsSlot.Transitions;
using ZALVETIA.Machines.Core.BaseGame.GameStateMachine.Transitions.ExtraWin;

namespace ZALVETIA.Machines.Slot.Slot.Slot417.Module
{
    public class Slot417ReSpinsModule : Autofac.Module
    {
        /// <summary>
        /// Keys that link each action provider registration to the workers that take it as a
        /// constructor argument.
        /// </summary>
        private static class ActionProviders
        {
            public const string ReSpinStop = "ReSpinStop";
            public const string ReSpinStart = "ReSpinStart";
        }
        
        /// <summary>
        /// Worker keys shared by the Named registrations and the ResolveNamed lookups. Keeping them
        /// as constants stops the two sides drifting apart, because a misspelled name only fails
        /// when the worker is resolved.
        /// </summary>
        private static class Workers
        {
            public const string BeginReSpinsWorker = "BeginReSpinsWorker";
            public const string ReSpinsRecoveryWorker = "ReSpinsRecoveryWorker";
            public const string ReSpinStartSpinWorker = "ReSpinStartSpinWorker";
            public const string ReSpinStopSpinWorker = "ReSpinStopSpinWorker";
            public const string EndOfReSpinsWorker = "EndOfReSpinsWorker";
            public const string CompositeStopToBeginReSpinsWorker = "CompositeStopToBeginReSpinsWorker";
            public const string CompositeReSpinToMakeRequestSpinWorker = "CompositeReSpinToMakeRequestSpinWorker";
            public const string CompositeReSpinMakeRequestToStopSpinWorker = "CompositeReSpinMakeRequestToStopSpinWorker";
            public const string CompositeReSpinRecoveryWorker = "CompositeReSpinRecoveryWorker";
            public const string CompositeReSpinStopToRespinWorker = "CompositeReSpinStopToRespinWorker";
            public const string CompositeScatterToBeginReSpinsWorker = "CompositeScatterToBeginReSpinsWorker";
            /// <summary>
            /// This name is only resolved in this module and never registered here. The
            /// Stop-to-BeginRespins composite and the Stop-to-ExtraWin transition therefore need a
            /// registration under this name in the container.
            /// </summary>
            public const string UpdateFooterWorker = "UpdateFooterWorker";
            public const string AwardZoneRespinResizeWorker = "AwardZoneRespinResizeWorker";
            public const string AwardZoneRespinCollectWorker = "AwardZoneRespinCollectWorker";
            public const string MultiEngineRespinTopTapesReplacerWorker = "MultiEngineRespinTopTapesReplacerWorker";
            public const string RespinsTriggerWinLineWorker = "RespinsTriggerWinLineWorker";
        }

        protected override void Load(ContainerBuilder builder)
        {
            // Adds the indicator module's registrations to this same builder.
            builder.RegisterModule(new CustomReSpinsIndicatorModule());

            // Both re-spin providers take the IReelSoundModel registered as "FreeSpinsSounds".
            // ForNamed fills the constructor parameter of that type. InstancePerLifetimeScope
            // gives one shared provider per scope to every worker that takes it.
            builder.RegisterType<Slot417ReSpinSlotStartActionProvider>()
                .Named<ISlotActionProvider>(ActionProviders.ReSpinStart)
                .WithParameter(ResolvedParameter.ForNamed<IReelSoundModel>("FreeSpinsSounds"))
                .InstancePerLifetimeScope();

            builder.RegisterType<Slot417ReSpinSlotStopActionProvider>()
                .Named<ISlotActionProvider>(ActionProviders.ReSpinStop)
                .WithParameter(ResolvedParameter.ForNamed<IReelSoundModel>("FreeSpinsSounds"))
                .InstancePerLifetimeScope();

            RegisterReSpinPopups(builder);

            RegisterWorkers(builder);
            
            RegisterTransitions(builder);
        }

        /// <summary>
        /// Common re-spin popup services come first, then one module for each popup kind.
        /// End-without-win closes by Trigger, while end-with-win and start close by RaiseUp.
        /// </summary>
        private void RegisterReSpinPopups(ContainerBuilder builder)
        {
            builder.RegisterModule<ReSpinPopupsCommonModule>();
            builder.RegisterModule(new ReSpinSeparatePopupsEndNoWinModule(PopupClosingStructureType.Trigger));
            builder.RegisterModule(new ReSpinSeparatePopupsEndWinModule(PopupClosingStructureType.RaiseUp));
            builder.RegisterModule(new ReSpinSeparatePopupsStartModule(PopupClosingStructureType.RaiseUp));

            // Registered after the popup modules, so if any of them also registers
            // IEndReSpinsPopupDataProvider, this Slot417 provider is the one a single resolve
            // returns.
            builder.RegisterType<Slot417EndReSpinsPopupDataProvider>().As<ZALVETIA.Machines.Shared.Popups.ReSpins.Data.End.IEndReSpinsPopupDataProvider>().InstancePerLifetimeScope();
        }

        private void RegisterWorkers(ContainerBuilder builder)
        {
            // Only the stop side has a Slot417-specific worker. The start side uses the generic
            // SlotActionWorker, and the two are told apart only by the provider each is given.
            builder.RegisterType<Slot417ReSpinStopWorker>()
                .Named<IWorker>(Workers.ReSpinStopSpinWorker)
                .WithParameter(ResolvedParameter.ForNamed<ISlotActionProvider>(ActionProviders.ReSpinStop))
                .InstancePerLifetimeScope();

            builder.RegisterType<SlotActionWorker>()
                .Named<IWorker>(Workers.ReSpinStartSpinWorker)
                .WithParameter(ResolvedParameter.ForNamed<ISlotActionProvider>(ActionProviders.ReSpinStart))
                .InstancePerLifetimeScope();

            builder.RegisterType<Slot417BeginReSpinsWorker>().Named<IWorker>(Workers.BeginReSpinsWorker).InstancePerLifetimeScope();
            // Stop-to-BeginRespins work, also reused for ExtraWin-to-BeginRespins. The footer
            // first moves to busy-stop, then the win lines and the footer update run in parallel,
            // and the re-spins begin only after both have finished.
            builder.Register(c => new CompositeSequenceWorker(
                    c.ResolveNamed<IWorker>("Footer_UpdateState_ToBusyStop"),
                    new CompositeParallelWorker(
                        c.ResolveNamed<IWorker>("WinLinesWorker"),
                        c.ResolveNamed<IWorker>(Workers.UpdateFooterWorker)),
                    c.ResolveNamed<IWorker>(Workers.BeginReSpinsWorker)
                ))
                .Named<IWorker>(Workers.CompositeStopToBeginReSpinsWorker)
                .InstancePerLifetimeScope();

            builder.RegisterType<Slot417RespinsTriggerWinLinesWorker>().Named<IWorker>(Workers.RespinsTriggerWinLineWorker).InstancePerLifetimeScope();
            // Scatter path: the same sequence as the stop path, except that the Slot417 trigger
            // win-line worker replaces the generic win lines and footer update pair.
            builder.Register(c => new CompositeSequenceWorker(
                    c.ResolveNamed<IWorker>("Footer_UpdateState_ToBusyStop"),
                    c.ResolveNamed<IWorker>(Workers.RespinsTriggerWinLineWorker),
                    c.ResolveNamed<IWorker>(Workers.BeginReSpinsWorker)
                ))
                .Named<IWorker>(Workers.CompositeScatterToBeginReSpinsWorker)
                .InstancePerLifetimeScope();

            // Respins-to-MakeRequest work: the footer's busy-spin state, the start-spin action and
            // the indicator update run in parallel, so none waits for another.
            builder.Register(c => new CompositeParallelWorker(
                    c.ResolveNamed<IWorker>("Footer_UpdateState_ToBusySpin"),
                    c.ResolveNamed<IWorker>(Workers.ReSpinStartSpinWorker),
                    c.ResolveNamed<IWorker>("Respins_Indicator_Update")
                )).Named<IWorker>(Workers.CompositeReSpinToMakeRequestSpinWorker)
                .InstancePerLifetimeScope();

            // Uses CompositeSeriesWorker rather than the sequence type used elsewhere. Both the
            // MakeRequest-to-Stop and the MakeRequest-to-end-of-re-spins transitions share this
            // one scoped instance.
            builder.Register(c => new CompositeSeriesWorker(
                c.ResolveNamed<IWorker>("Footer_UpdateState_ToBusySpin"),
                c.ResolveNamed<IWorker>(Workers.ReSpinStopSpinWorker)
            )).Named<IWorker>(Workers.CompositeReSpinMakeRequestToStopSpinWorker)
            .InstancePerLifetimeScope();
            
            builder.RegisterType<Slot417AwardZoneRespinResizeWorker>().Named<IWorker>(Workers.AwardZoneRespinResizeWorker).InstancePerLifetimeScope();
            builder.RegisterType<Slot417AwardZoneRespinCollectWorker>().Named<IWorker>(Workers.AwardZoneRespinCollectWorker).InstancePerLifetimeScope();
            // Resize then collect, in that order. The same composite serves both Stop-to-Respins
            // and Stop-to-EndOfRespins, so the award zone is handled the same way whether or not
            // more re-spins follow.
            builder.Register(c => new CompositeSequenceWorker(
                    c.ResolveNamed<IWorker>(Workers.AwardZoneRespinResizeWorker),
                    c.ResolveNamed<IWorker>(Workers.AwardZoneRespinCollectWorker)
                ))
                .Named<IWorker>(Workers.CompositeReSpinStopToRespinWorker)
                .InstancePerLifetimeScope();
            
            builder.RegisterType<Slot417EndOfReSpinsWorker>().Named<IWorker>(Workers.EndOfReSpinsWorker).InstancePerLifetimeScope();
            // Built by hand because the dimmed icon set is read from Slot417MainConfig when this
            // worker is resolved, not passed through a parameter.
            builder.Register(c => new MultiEngineTopTapesReplacerWorker(
                c.Resolve<IMultiEngineTopTapesReplacer>(),
                c.Resolve<Slot417MainConfig>().Icons.DimmedRegularIcons))
                .Named<IWorker>(Workers.MultiEngineRespinTopTapesReplacerWorker)
                .InstancePerLifetimeScope();
            
            builder.RegisterType<Slot417ReSpinsRecoveryWorker>().Named<IWorker>(Workers.ReSpinsRecoveryWorker).InstancePerLifetimeScope();
            // Recovery runs the busy-spin footer update, the "Start" worker, the re-spins recovery
            // worker and the top-tapes replacement all in parallel.
            builder.Register(c => new CompositeParallelWorker(
                    c.ResolveNamed<IWorker>("Footer_UpdateState_ToBusySpin"),
                    c.ResolveNamed<IWorker>("Start"),
                    c.ResolveNamed<IWorker>(Workers.ReSpinsRecoveryWorker),
                    c.ResolveNamed<IWorker>(Workers.MultiEngineRespinTopTapesReplacerWorker)
                ))
                .Named<IWorker>(Workers.CompositeReSpinRecoveryWorker)
                .InstancePerLifetimeScope();

            // Binds the recovery composite to the "RespinsRecovery" state. The TypedParameter
            // fills the controller's string constructor argument. This module registers
            // IStateMachineStateController and ITransitionController several times, so only a
            // resolve of the whole collection sees all of them. A single resolve returns just the
            // last one.
            builder.RegisterType<WorkerStateMachineController>()
                .As<IStateMachineStateController>()
                .WithParameter(ResolvedParameter.ForNamed<IWorker>(Workers.CompositeReSpinRecoveryWorker))
                .WithParameter(new TypedParameter(typeof(string), "RespinsRecovery"))
                .InstancePerLifetimeScope();
        }

        private void RegisterTransitions(ContainerBuilder builder)
        {
            // Scatter to BeginRespins.
            builder.RegisterType<WorkerTransitionController>()
                .As<ITransitionController>()
                .WithParameter(ResolvedParameter.ForNamed<IWorker>(Workers.CompositeScatterToBeginReSpinsWorker))
                .WithParameter(new TypedParameter(typeof(TransitionIndex), TransitionIndex.FromType<ScatterToBeginRespins<SpinResponse>>("Scatter", "BeginRespins")))
                .InstancePerLifetimeScope();

            // Stop to BeginRespins, driven by the transition type StopToBeginRespins.
            builder.RegisterType<WorkerTransitionController>()
                .As<ITransitionController>()
                .WithParameter(ResolvedParameter.ForNamed<IWorker>(Workers.CompositeStopToBeginReSpinsWorker))
                .WithParameter(new TypedParameter(typeof(TransitionIndex), TransitionIndex.FromType<StopToBeginRespins<SpinResponse>>("Stop", "BeginRespins")))
                .InstancePerLifetimeScope();

            // Stop to ExtraWin runs only the footer update worker.
            builder.RegisterType<WorkerTransitionController>()
                .As<ITransitionController>()
                .WithParameter(ResolvedParameter.ForNamed<IWorker>(Workers.UpdateFooterWorker))
                .WithParameter(new TypedParameter(typeof(TransitionIndex), TransitionIndex.FromType<StopToBeginReSpinsExtraWin<SpinResponse>>("Stop", "ExtraWin")))
                .InstancePerLifetimeScope();

            // Reuses the StopToBeginRespins transition type and the stop composite, but with
            // ExtraWin as the source state. Win lines and the footer update therefore also run
            // when re-spins begin after an extra win.
            builder.RegisterType<WorkerTransitionController>()
                .As<ITransitionController>()
                .WithParameter(ResolvedParameter.ForNamed<IWorker>(Workers.CompositeStopToBeginReSpinsWorker))
                .WithParameter(new TypedParameter(typeof(TransitionIndex), TransitionIndex.FromType<StopToBeginRespins<SpinResponse>>("ExtraWin", "BeginRespins")))
                .InstancePerLifetimeScope();

            // InstancePerLifetimeScope comes before the parameters here. The order of these fluent
            // calls does not change the registration.
            builder.RegisterType<WorkerTransitionController>()
                .As<ITransitionController>()
                .InstancePerLifetimeScope()
                .WithParameter(ResolvedParameter.ForNamed<IWorker>(Workers.CompositeReSpinToMakeRequestSpinWorker))
                .WithParameter(new TypedParameter(typeof(TransitionIndex), TransitionIndex.FromType<RespinsToMakeRequest>("Respins", "MakeRequest")));

            // MakeRequest to Stop while re-spins continue.
            builder.RegisterType<WorkerTransitionController>()
                .As<ITransitionController>()
                .InstancePerLifetimeScope()
                .WithParameter(ResolvedParameter.ForNamed<IWorker>(Workers.CompositeReSpinMakeRequestToStopSpinWorker))
                .WithParameter(new TypedParameter(typeof(TransitionIndex), TransitionIndex.FromType<MakeRequestToStopRespins<SpinResponse>>("MakeRequest", "Stop")));

            // Stop back to Respins for the next re-spin.
            builder.RegisterType<WorkerTransitionController>()
                .As<ITransitionController>()
                .InstancePerLifetimeScope()
                .WithParameter(ResolvedParameter.ForNamed<IWorker>(Workers.CompositeReSpinStopToRespinWorker))
                .WithParameter(new TypedParameter(typeof(TransitionIndex), TransitionIndex.FromType<StopToRespins<SpinResponse>>("Stop", "Respins")));

            // Same worker as the Stop-to-Respins registration, but with the end-of-re-spins
            // transition type and the EndOfRespins target.
            builder.RegisterType<WorkerTransitionController>()
                .As<ITransitionController>()
                .InstancePerLifetimeScope()
                .WithParameter(ResolvedParameter.ForNamed<IWorker>(Workers.CompositeReSpinStopToRespinWorker))
                .WithParameter(new TypedParameter(typeof(TransitionIndex), TransitionIndex.FromType<StopToEndRespins<SpinResponse>>("Stop", "EndOfRespins")));

            // Same state names as the MakeRequest-to-Stop registration, but a different transition
            // type (MakeRequestToEndRespins). Both share the same worker, so the last spin stops
            // the reels the same way as a normal one.
            builder.RegisterType<WorkerTransitionController>()
                .As<ITransitionController>()
                .InstancePerLifetimeScope()
                .WithParameter(ResolvedParameter.ForNamed<IWorker>(Workers.CompositeReSpinMakeRequestToStopSpinWorker))
                .WithParameter(new TypedParameter(typeof(TransitionIndex), TransitionIndex.FromType<MakeRequestToEndRespins<SpinResponse>>("MakeRequest", "Stop")));

            // END RESPINS
            builder.RegisterType<WorkerStateMachineController>()
                .As<IStateMachineStateController>()
                .WithParameter(ResolvedParameter.ForNamed<IWorker>(Workers.EndOfReSpinsWorker))
                .WithParameter(new TypedParameter(typeof(string), "EndOfRespins"))
                .InstancePerLifetimeScope();
        }
    }
}

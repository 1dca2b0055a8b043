/*
 * Wires the Slot421 spin flow into Autofac: sound-specific action providers, the workers that run
 * reel start, stop, scatter, free-spin and wheel-bonus steps, and the controllers that tie those
 * workers to state-machine states and transitions. Load registers providers, then workers, then
 * transitions. Composite workers are built inside lambdas, so their named parts are resolved only
 * when the composite itself is resolved, not in registration order. Nearly every worker is
 * lifetime-scoped, so one instance such as UpdateFooterWorker is shared by every composite built
 * in the same scope. Each transition controller gets its worker by name and its place in the
 * machine through a TransitionIndex of from-state and to-state names.
 */
using Autofac;
using Autofac.Core;
using ZALVETIA.Machines.Core.BaseGame.GameStateMachine.Transitions;
using ZALVETIA.Machines.Core.BaseGame.GameStateMachine.Transitions.Infra;
using ZALVETIA.Machines.Core.BaseGame.GenericStateMachine;
using ZALVETIA.Machines.Core.Conditions;
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Core.Sounds;
using ZALVETIA.Machines.Shared.Slot.Config.NRE;
using ZALVETIA.Machines.Shared.Slot.SlotCommon.GameStateMachine.State;
using ZALVETIA.Machines.Shared.Slot.SlotCommon.GameStateMachine.Transitions;
using ZALVETIA.Machines.Shared.Slot.WorkersInfra.StateMachine;
using ZALVETIA.Machines.Shared.Slot.WorkersInfra.Workers;
using ZALVETIA.Machines.Slot.Actions;
using ZALVETIA.Machines.Slot.Actions.Lines;
using ZALVETIA.Machines.Slot.Slot.Slot408.Workers;
using ZALVETIA.Machines.Slot.Slot.Slot421.ActionProviders;
using ZALVETIA.Machines.Slot.Slot.Slot421.Events;
using ZALVETIA.Machines.Slot.Slot.Slot421.WheelBonus.Popup;
using ZALVETIA.Machines.Slot.Slot.Slot421.Workers;
using Evtero;
using Slots.Common;

namespace ZALVETIA.Machines.Slot.Slot.Slot421.Module
{
    public class Slot421SpinModule : global::Autofac.Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            // The three steps run in this order, but the lambdas below resolve lazily, so order
            // matters mainly where a name or service is registered twice; there Autofac's single
            // resolve returns the last registration.
            base.Load(builder);
            RegisterActionProviders(builder);
            RegisterWorkers(builder);
            RegisterTransitions(builder);
        }

        /// <summary>
        /// Providers come in pairs that differ only by the injected IReelSoundModel: the
        /// regular-game copy gets the component named "RegularSounds" and the free-spin copy gets
        /// "FreeSpinsSounds". ResolvedParameter.ForNamed fills the constructor parameter of that
        /// type from the named registration.
        /// </summary>
        private void RegisterActionProviders(ContainerBuilder builder)
        {
            // Registered under the string name "StartRegularSpin"; the SlotStart worker below
            // reaches it with ForKeyed and the same string, which works because an Autofac name is
            // a string key.
            builder.RegisterType<Slot421StartRegularSpinActionProvider>()
                .Named<ISlotActionProvider>("StartRegularSpin")
                .InstancePerLifetimeScope().WithParameter(ResolvedParameter.ForNamed<IReelSoundModel>("RegularSounds"));
            builder.RegisterType<Slot421RegularStopActionProvider>().Named<ISlotActionProvider>("RegularStopActionProvider").Keyed<ISlotActionProvider>(SpinType.KSRegularGame).WithParameter(ResolvedParameter.ForNamed<IReelSoundModel>("RegularSounds"));
            builder.RegisterType<Slot421RegularSpinNoWinLineActionProvider>().As<ISlotActionProvider<WinLineActionType>>().InstancePerLifetimeScope().WithParameter(ResolvedParameter.ForNamed<IReelSoundModel>("RegularSounds"));
            builder.RegisterType<Slot421ScatterNoWinLineActionProvider>().As<ISlotActionProvider<WinLineActionType>>().InstancePerLifetimeScope().WithParameter(ResolvedParameter.ForNamed<IReelSoundModel>("RegularSounds"));

            builder.RegisterType<Slot421RegularSpinNoWinLineActionProvider>().As<ISlotActionProvider<WinLineActionType>>().InstancePerLifetimeScope().WithParameter(ResolvedParameter.ForNamed<IReelSoundModel>("FreeSpinsSounds"));
            // Keyed by KSFreeGame, so a lookup by spin type gets the free-spin sound model for the
            // stop step.
            builder.RegisterType<Slot421RegularStopActionProvider>().Named<ISlotActionProvider>("RegularStopActionProvider").Keyed<ISlotActionProvider>(SpinType.KSFreeGame).WithParameter(ResolvedParameter.ForNamed<IReelSoundModel>("FreeSpinsSounds"));
            // Same provider type as "StartRegularSpin" but with FreeSpinsSounds; the FsSlotStart
            // worker picks it up by its name "StartFreeSpin".
            builder.RegisterType<Slot421StartRegularSpinActionProvider>().Named<ISlotActionProvider>("StartFreeSpin").InstancePerLifetimeScope().WithParameter(ResolvedParameter.ForNamed<IReelSoundModel>("FreeSpinsSounds"));
        }

        /// <summary>
        /// Leaf workers are registered by type and name; composites are lambdas that assemble named
        /// workers in a fixed order. Names such as "Footer_UpdateState_ToBusySpin", "ExtraWin" and
        /// the popup names must resolve in this container, or the composite throws at resolve time.
        /// </summary>
        private void RegisterWorkers(ContainerBuilder builder)
        {
            // SlotActionWorker is registered twice, once per start provider, and only the name
            // distinguishes the regular start from the free-spin start.
            builder.RegisterType<SlotActionWorker>()
                .Named<IWorker>("SlotStart")
                .InstancePerLifetimeScope().WithParameter(ResolvedParameter.ForKeyed<ISlotActionProvider>("StartRegularSpin"));

            // Sends the SlotStarted event through the event aggregator first, then runs the scoped
            // SlotStart worker, which is the same instance any other resolve of "SlotStart" in
            // this scope gets.
            builder.Register(c => new CompositeSeriesWorker(new SendEventWorker<Slot421Events.SlotStarted>(c.Resolve<IEventAggregator>()), c.ResolveNamed<IWorker>("SlotStart")))
                .Named<IWorker>("SlotStartCompositeWorker").InstancePerLifetimeScope();

            builder.RegisterType<SlotActionWorker>()
                .Named<IWorker>("FsSlotStart")
                .InstancePerLifetimeScope().WithParameter(ResolvedParameter.ForKeyed<ISlotActionProvider>("StartFreeSpin"));

            // Mirrors the regular start composite, so SlotStarted is published for free spins too
            // before the free-spin start worker runs.
            builder.Register(c => new CompositeSeriesWorker(new SendEventWorker<Slot421Events.SlotStarted>(c.Resolve<IEventAggregator>()), c.ResolveNamed<IWorker>("FsSlotStart")))
                .Named<IWorker>("FsSlotStartCompositeWorker").InstancePerLifetimeScope();

            // Bound to the KSRegularGame-keyed stop provider. Every MakeRequest to Stop transition
            // below, including the free-spin one, uses this single named worker.
            builder.RegisterType<Slot421SlotStopWorker>()
                .Named<IWorker>("SlotStop").WithParameter(ResolvedParameter.ForKeyed<ISlotActionProvider>(SpinType.KSRegularGame))
                .InstancePerLifetimeScope();

            builder.RegisterType<Slot421WinLinesWorker>().Named<IWorker>("WinLinesAnimationWorker").InstancePerLifetimeScope();
            builder.RegisterType<Slot421ScatterWinLinesWorker>().Named<IWorker>("ScatterWinLinesWorker").InstancePerLifetimeScope();
            builder.RegisterType<Slot421ScatterTriggerAnimationWorker>().Named<IWorker>("ScatterTriggerAnimationWorker").InstancePerLifetimeScope();
            builder.RegisterType<Slot421UpdateFooterWorker>().Named<IWorker>("UpdateFooterWorker").InstancePerLifetimeScope();
            builder.RegisterType<Slot421BeginFreeSpinsWorker>().Named<IWorker>("BeginFreeSpinsWorker").InstancePerLifetimeScope();
            builder.RegisterType<Slot421FreeSpinRecoveryWorker>().Named<IWorker>("FreeSpinRecoveryWorker").InstancePerLifetimeScope();
            builder.RegisterType<Slot421EndFreeSpinsWorker>().Named<IWorker>("FreeSpinsEndWorker").InstancePerLifetimeScope();
            builder.RegisterType<Slot421ExtraFreeSpinCounterWorker>().Named<IWorker>("ExtraFreeSpinsCounterWorker").InstancePerLifetimeScope();
            builder.RegisterType<Slot421ScatterIconsWorker>().Named<IWorker>("ScatterIconsWorker").InstancePerLifetimeScope();
            builder.RegisterType<Slot421NudgingWorker>().Named<IWorker>("NudgingWorker").InstancePerLifetimeScope();
            builder.RegisterType<Slot421UpdateFeaturesWithBetWorker>().Named<IWorker>("UpdateFeaturesWithBetWorker").InstancePerLifetimeScope();
            builder.RegisterType<Slot421SuperFreeSpinsMeterWorker>().Named<IWorker>("SuperFreeSpinsMeterWorker").InstancePerLifetimeScope();
            builder.RegisterType<Slot421SuperFreeSpinsStaticMeterWorker>().Named<IWorker>("SuperFreeSpinsMeterStaticWorker").InstancePerLifetimeScope();

            // Regular spin ending in Idle: nudging, then the scatter branch, then extra-win
            // handling. Both IsExtraWin wrappers are given the same condition key, so the busy
            // footer state and the ExtraWin worker are gated together. The footer then returns to
            // idle and is updated before the win-line animation starts.
            builder.Register(
                    c => new CompositeSeriesWorker(c.ResolveNamed<IWorker>("NudgingWorker"), GetScatterWorkersFlow(c),
                        new SingleConditionalWorker(c.ResolveNamed<IWorker>("Footer_UpdateState_ToBusySpin"),
                            c.Resolve<IConditionProvider>(), "IsExtraWin"),
                        new SingleConditionalWorker(c.ResolveNamed<IWorker>("ExtraWin"),
                            c.Resolve<IConditionProvider>(),"IsExtraWin"),
                        c.ResolveNamed<IWorker>("Footer_UpdateState_ToIdleSpin"),
                        c.ResolveNamed<IWorker>("UpdateFooterWorker"),
                        c.ResolveNamed<IWorker>("WinLinesAnimationWorker")))
                .Named<IWorker>("StopToRegularSpin").InstancePerLifetimeScope();
            // Stop into a free spin: the footer goes to "ToBusyStop" rather than the "ToBusySpin"
            // used elsewhere. The free-spin scatter flow and trigger animation run first, then the
            // retrigger popup and the extra-spins counter, both keyed on IsFreeSpinsReTrigger.
            builder.Register(
                    c => new CompositeSeriesWorker(c.ResolveNamed<IWorker>("Footer_UpdateState_ToBusyStop"),
                        c.ResolveNamed<IWorker>("NudgingWorker"), GetFsScatterWorkersFlow(c),
                        c.ResolveNamed<IWorker>("ScatterTriggerAnimationWorker"), c.ResolveNamed<IWorker>("Footer_UpdateState_ToIdleSpin"),
                        new SingleConditionalWorker(c.ResolveNamed<IWorker>("Popup_TriggerFreeSpins_ShowPopup"),
                            c.Resolve<IConditionProvider>(), "IsFreeSpinsReTrigger"),
                        new SingleConditionalWorker(c.ResolveNamed<IWorker>("ExtraFreeSpinsCounterWorker"),
                            c.Resolve<IConditionProvider>(),
                            "IsFreeSpinsReTrigger")))
                .Named<IWorker>("StopToFreeSpinsCompositeWorker").InstancePerLifetimeScope();

            // Used both for Stop to Scatter and Stop to Bonus. Win lines are wrapped with the
            // SpinWithoutCoinAwards condition key, unlike the other composites that run
            // WinLinesAnimationWorker directly. The footer update comes before the scatter trigger
            // animation.
            builder.Register(c => new CompositeSeriesWorker(c.ResolveNamed<IWorker>("Footer_UpdateState_ToBusySpin"),
                    c.ResolveNamed<IWorker>("NudgingWorker"),
                    GetScatterWorkersFlow(c),
                    new SingleConditionalWorker(c.ResolveNamed<IWorker>("ExtraWin"),
                        c.Resolve<IConditionProvider>(), "IsExtraWin"),
                    new SingleConditionalWorker(c.ResolveNamed<IWorker>("WinLinesAnimationWorker"),
                        c.Resolve<IConditionProvider>(), "SpinWithoutCoinAwards"),
                    c.ResolveNamed<IWorker>("UpdateFooterWorker"),
                    c.ResolveNamed<IWorker>("ScatterTriggerAnimationWorker"),
                    c.ResolveNamed<IWorker>("Footer_UpdateState_ToIdleSpin")))
                .Named<IWorker>("StopToScatterWorker").InstancePerLifetimeScope();

            // Shorter path after the wheel into scatter: extra win, then the trigger animation,
            // with no nudging or footer update. This composite never calls
            // Footer_UpdateState_ToIdleSpin.
            builder.Register(c => new CompositeSeriesWorker(c.ResolveNamed<IWorker>("Footer_UpdateState_ToBusySpin"),
                    new SingleConditionalWorker(c.ResolveNamed<IWorker>("ExtraWin"),
                        c.Resolve<IConditionProvider>(), "IsExtraWin"),
                    c.ResolveNamed<IWorker>("ScatterTriggerAnimationWorker")))
                .Named<IWorker>("BonusToScatterWorker").InstancePerLifetimeScope();

            // Uses CompositeSequenceWorker instead of the series composite used everywhere else.
            // The busy and idle footer states bracket the recovery worker, and the footer is
            // refreshed last.
            builder.Register(c => new CompositeSequenceWorker(
                c.ResolveNamed<IWorker>("Footer_UpdateState_ToBusySpin"),
                c.ResolveNamed<IWorker>("FreeSpinRecoveryWorker"),
                c.ResolveNamed<IWorker>("Footer_UpdateState_ToIdleSpin"),
                c.ResolveNamed<IWorker>("UpdateFooterWorker"))).Named<IWorker>("FreeSpinCompositeRecoveryWorker").InstancePerLifetimeScope();

            // Runs on Scatter to FreeSpin: the super free-spins meter and trigger popup come
            // before the indicator shows. The counter runs only under the retrigger condition key,
            // and BeginFreeSpinsWorker runs after all of them.
            builder.Register(c => new CompositeSeriesWorker(c.ResolveNamed<IWorker>("Footer_UpdateState_ToBusySpin"),
                    c.ResolveNamed<IWorker>("SuperFreeSpinsMeterWorker"),
                    c.ResolveNamed<IWorker>("Popup_TriggerFreeSpins_ShowPopup"),
                    c.ResolveNamed<IWorker>("Indicator_Show"),
                    new SingleConditionalWorker(c.ResolveNamed<IWorker>("ExtraFreeSpinsCounterWorker"),
                        c.Resolve<IConditionProvider>(),
                        "IsFreeSpinsReTrigger"),
                    c.ResolveNamed<IWorker>("BeginFreeSpinsWorker"),
                    c.ResolveNamed<IWorker>("Footer_UpdateState_ToIdleSpin")))
                .Named<IWorker>("BeginFreeSpinsCompositeWorker").InstancePerLifetimeScope();

            // End of free spins after a stop. The busy footer state is set a second time after the
            // scatter and static meter steps, just before the end popup. The extra win is gated by
            // IsExtraWin after FreeSpinsEndWorker.
            builder.Register(c => new CompositeSeriesWorker(c.ResolveNamed<IWorker>("Footer_UpdateState_ToBusySpin"),
                    c.ResolveNamed<IWorker>("NudgingWorker"),
                    GetFsScatterWorkersFlow(c),
                    c.ResolveNamed<IWorker>("ScatterTriggerAnimationWorker"),
                    c.ResolveNamed<IWorker>("SuperFreeSpinsMeterStaticWorker"),
                    c.ResolveNamed<IWorker>("Footer_UpdateState_ToBusySpin"),
                    c.ResolveNamed<IWorker>("Popup_EndFreeSpins_ShowPopup"),
                    c.ResolveNamed<IWorker>("FreeSpinsEndWorker"),
                    new SingleConditionalWorker(
                        c.ResolveNamed<IWorker>("ExtraWin"),
                        c.Resolve<IConditionProvider>(), "IsExtraWin"),
                    c.ResolveNamed<IWorker>("Footer_UpdateState_ToIdleSpin")))
                .Named<IWorker>("EndFreeSpinsCompositeWorker").InstancePerLifetimeScope();

            // End of free spins entered from the wheel: no nudging or scatter flow, but the
            // indicator is shown before the static meter and end popup.
            builder.Register(c => new CompositeSeriesWorker(c.ResolveNamed<IWorker>("Footer_UpdateState_ToBusySpin"),
                    c.ResolveNamed<IWorker>("Indicator_Show"),
                    c.ResolveNamed<IWorker>("SuperFreeSpinsMeterStaticWorker"),
                    c.ResolveNamed<IWorker>("Popup_EndFreeSpins_ShowPopup"),
                    c.ResolveNamed<IWorker>("FreeSpinsEndWorker"),
                    new SingleConditionalWorker(
                        c.ResolveNamed<IWorker>("ExtraWin"),
                        c.Resolve<IConditionProvider>(), "IsExtraWin"),
                    c.ResolveNamed<IWorker>("Footer_UpdateState_ToIdleSpin")))
                .Named<IWorker>("BonusToEndFreeSpinsCompositeWorker").InstancePerLifetimeScope();

            // The wheel bonus and its recovery are plain named workers; the composites below add
            // the footer state and popups around them.
            builder.RegisterType<Slot421WheelWorker>().Named<IWorker>("BonusWorker").InstancePerLifetimeScope();
            builder.RegisterType<Slot421WheelRecoveryWorker>().Named<IWorker>("BonusRecovery").InstancePerLifetimeScope();
            // ShowWheelStartPopup and ShowWheelEndPopup are registered further down, which works
            // because this lambda resolves them only when the composite is built.
            builder.Register(
                    c => new CompositeSeriesWorker(c.ResolveNamed<IWorker>("Footer_UpdateState_ToBusySpin"),
                        c.ResolveNamed<IWorker>("ShowWheelStartPopup"), c.ResolveNamed<IWorker>("BonusWorker"),
                        c.ResolveNamed<IWorker>("ShowWheelEndPopup"),
                        c.ResolveNamed<IWorker>("UpdateFooterWorker"),
                        c.ResolveNamed<IWorker>("Footer_UpdateState_ToIdleSpin")))
                .Named<IWorker>("BonusCompositeWorker").InstancePerLifetimeScope();

            // Recovery runs UpdateFooterWorker twice, once before BonusRecovery and once after the
            // end popup. Since the worker is scoped, both slots hold the same instance.
            builder.Register(c => new CompositeSeriesWorker(
                    c.ResolveNamed<IWorker>("Footer_UpdateState_ToBusySpin"),
                    c.ResolveNamed<IWorker>("UpdateFooterWorker"),
                    c.ResolveNamed<IWorker>("BonusRecovery"),
                    c.ResolveNamed<IWorker>("SuperFreeSpinsMeterWorker"),
                    c.ResolveNamed<IWorker>("ShowWheelEndPopup"),
                    c.ResolveNamed<IWorker>("UpdateFooterWorker"),
                    c.ResolveNamed<IWorker>("Footer_UpdateState_ToIdleSpin")))
                .Named<IWorker>("BonusRecoveryCompositeWorker").InstancePerLifetimeScope();

            // The generic popup worker is closed over each controller type with Unit as its second
            // type argument; one registration per wheel popup.
            builder.RegisterType<Slot421ShowPopupWorker<Slot421WheelStartPopupController, Unit>>()
                .Named<IWorker>("ShowWheelStartPopup").InstancePerLifetimeScope();
            builder.RegisterType<Slot421ShowPopupWorker<Slot421WheelEndPopupController, Unit>>()
                .Named<IWorker>("ShowWheelEndPopup").InstancePerLifetimeScope();

            // Wheel into free spins: only the scatter trigger animation always runs. The popup and
            // counter both depend on IsFreeSpinsReTrigger, between the busy and idle footer
            // states.
            builder.Register(c => new CompositeSeriesWorker(
                    c.ResolveNamed<IWorker>("Footer_UpdateState_ToBusySpin"),c.ResolveNamed<IWorker>("ScatterTriggerAnimationWorker"),
                    new SingleConditionalWorker(c.ResolveNamed<IWorker>("Popup_TriggerFreeSpins_ShowPopup"),
                        c.Resolve<IConditionProvider>(), "IsFreeSpinsReTrigger"),
                    new SingleConditionalWorker(c.ResolveNamed<IWorker>("ExtraFreeSpinsCounterWorker"),
                        c.Resolve<IConditionProvider>(),
                        "IsFreeSpinsReTrigger"), c.ResolveNamed<IWorker>("Footer_UpdateState_ToIdleSpin")))
                .Named<IWorker>("BonusToFreeSpinsWorker").InstancePerLifetimeScope();
            
            // No InstancePerLifetimeScope here, so each resolve of "BonusToIdleCompositeWorker"
            // builds a new composite. The scoped workers inside it are still shared within the
            // scope.
            builder.Register(c => new CompositeSeriesWorker(
                    c.ResolveNamed<IWorker>("Footer_UpdateState_ToBusySpin"),
                    c.ResolveNamed<IWorker>("UpdateFooterWorker"),
                    new SingleConditionalWorker(c.ResolveNamed<IWorker>("ExtraWin"),
                        c.Resolve<IConditionProvider>(), "IsExtraWin"),
                    c.ResolveNamed<IWorker>("Footer_UpdateState_ToIdleSpin"),
                    c.ResolveNamed<IWorker>("WinLinesAnimationWorker")))
                .Named<IWorker>("BonusToIdleCompositeWorker");
        }

        /// <summary>
        /// Builds a new wrapper on each call, so each composite that calls this gets its own
        /// conditional. The scatter icons and scatter win lines inside it are the shared scoped
        /// workers, run in that order under the IsScatterFeature key.
        /// </summary>
        private IWorker GetScatterWorkersFlow(IComponentContext c)
        {
            return new SingleConditionalWorker(
                new CompositeSeriesWorker(
                    c.ResolveNamed<IWorker>("ScatterIconsWorker"),
                    c.ResolveNamed<IWorker>("ScatterWinLinesWorker")),
                c.Resolve<IConditionProvider>(), "IsScatterFeature");
        }

        /// <summary>
        /// Unlike the regular flow, this takes a second branch: the scatter composite and a
        /// parallel footer update plus win-line animation share one IsScatterFeature key. During
        /// free spins this parallel pair is where win lines run in these flows.
        /// </summary>
        private IWorker GetFsScatterWorkersFlow(IComponentContext c)
        {
            return new ConditionalWorker(
                new CompositeSeriesWorker(
                    c.ResolveNamed<IWorker>("ScatterIconsWorker"),
                    c.ResolveNamed<IWorker>("ScatterWinLinesWorker")),
                new CompositeParallelWorker(c.ResolveNamed<IWorker>("UpdateFooterWorker"),c.ResolveNamed<IWorker>("WinLinesAnimationWorker")), c.Resolve<IConditionProvider>(), "IsScatterFeature");
        }

        /// <summary>
        /// State controllers attach a worker to a state by its string name; transition controllers
        /// attach one to a TransitionIndex built from a transition type plus from-state and
        /// to-state names. All controllers of one service type are registered side by side, so
        /// resolving a collection yields every one of them.
        /// </summary>
        private void RegisterTransitions(ContainerBuilder builder)
        {      
            // TypedParameter.From<string> fills the controller's string constructor parameter with
            // the state name "Bonus", so the wheel composite runs for that state.
            builder.RegisterType<WorkerStateMachineController>().As<IStateMachineStateController>().InstancePerLifetimeScope()
                .WithParameter(ResolvedParameter.ForNamed<IWorker>("BonusCompositeWorker"))
                .WithParameter(TypedParameter.From<string>("Bonus"));
            
            builder.RegisterType<WorkerStateMachineController>().As<IStateMachineStateController>().InstancePerLifetimeScope()
                .WithParameter(ResolvedParameter.ForNamed<IWorker>("BonusRecoveryCompositeWorker"))
                .WithParameter(TypedParameter.From<string>("BonusRecovery"));
            
            // One of four transitions from MakeRequest to Stop, each with a different transition
            // type; all four use the same SlotStop worker.
            builder.RegisterType<WorkerTransitionController>().As<ITransitionController>().InstancePerLifetimeScope()
                .WithParameter(
                    ResolvedParameter.ForNamed<IWorker>("SlotStop"))
                .WithParameter(
                    TypedParameter.From(TransitionIndex.FromType<MakeRequestToStopBonus<SpinResponse>>(
                        "MakeRequest", "Stop")));

            // Stop to Bonus reuses the scatter composite, so the scatter steps run before the
            // wheel state starts.
            builder.RegisterType<WorkerTransitionController>().As<ITransitionController>()
                .WithParameter(
                    ResolvedParameter.ForNamed<IWorker>("StopToScatterWorker"))
                .WithParameter(
                    TypedParameter.From(TransitionIndex.FromType<StopToBonus<SpinResponse>>("Stop",
                        "Bonus"))).InstancePerLifetimeScope();

            builder.RegisterType<WorkerTransitionController>().As<ITransitionController>()
                .WithParameter(
                    ResolvedParameter.ForNamed<IWorker>("BonusToScatterWorker"))
                .WithParameter(
                    TypedParameter.From(TransitionIndex.FromType<BonusToScatter<SpinResponse>>("Bonus",
                        "Scatter"))).InstancePerLifetimeScope();

            builder.RegisterType<WorkerTransitionController>().As<ITransitionController>()
                .WithParameter(
                    ResolvedParameter.ForNamed<IWorker>("BonusToFreeSpinsWorker"))
                .WithParameter(
                    TypedParameter.From(TransitionIndex.FromType<BonusToFreeSpin<SpinResponse>>("Bonus",
                        "FreeSpin"))).InstancePerLifetimeScope();
            // Bonus to Idle and Bonus to EndOfFreeSpins both use ConditionalTransition, so only
            // the state names in their TransitionIndex tell them apart.
            builder.RegisterType<WorkerTransitionController>().As<ITransitionController>()
                .WithParameter(
                    ResolvedParameter.ForNamed<IWorker>("BonusToIdleCompositeWorker"))
                .WithParameter(
                    TypedParameter.From(TransitionIndex.FromType<ConditionalTransition>("Bonus",
                        "Idle"))).InstancePerLifetimeScope();
            builder.RegisterType<WorkerTransitionController>().As<ITransitionController>()
                .WithParameter(
                    ResolvedParameter.ForNamed<IWorker>("BonusToEndFreeSpinsCompositeWorker"))
                .WithParameter(
                    TypedParameter.From(TransitionIndex.FromType<ConditionalTransition>("Bonus",
                        "EndOfFreeSpins"))).InstancePerLifetimeScope();
            // Recovery that ends in EndOfFreeSpins runs the full end-of-free-spins composite,
            // including nudging and the scatter flow.
            builder.RegisterType<WorkerTransitionController>().As<ITransitionController>()
                .WithParameter(
                    ResolvedParameter.ForNamed<IWorker>("EndFreeSpinsCompositeWorker"))
                .WithParameter(
                    TypedParameter.From(TransitionIndex.FromType<ConditionalTransition>("BonusRecovery",
                        "EndOfFreeSpins"))).InstancePerLifetimeScope();

            // Stop to EndOfFreeSpins with StopToEndFreeSpin; the same type, state names and worker
            // are registered again below.
            builder.RegisterType<WorkerTransitionController>().As<ITransitionController>()
                .WithParameter(
                    ResolvedParameter.ForNamed<IWorker>("EndFreeSpinsCompositeWorker"))
                .WithParameter(
                    TypedParameter.From(TransitionIndex.FromType<StopToEndFreeSpin<SpinResponse>>("Stop",
                        "EndOfFreeSpins"))).InstancePerLifetimeScope();


            // The first step of a regular spin: Idle to MakeRequest publishes SlotStarted and
            // starts the reels.
            builder.RegisterType<WorkerTransitionController>().As<ITransitionController>().InstancePerLifetimeScope()
                .WithParameter(
                    ResolvedParameter.ForNamed<IWorker>("SlotStartCompositeWorker"))
                .WithParameter(
                    TypedParameter.From(TransitionIndex.FromType<IdleToMakeRequest>("Idle",
                        "MakeRequest")));

            builder.RegisterType<WorkerTransitionController>().As<ITransitionController>().InstancePerLifetimeScope()
                .WithParameter(
                    ResolvedParameter.ForNamed<IWorker>("SlotStop"))
                .WithParameter(
                    TypedParameter.From(TransitionIndex.FromType<MakeRequestToStopRegularSpin<SpinResponse>>(
                        "MakeRequest", "Stop")));
            builder.RegisterType<WorkerTransitionController>().As<ITransitionController>().InstancePerLifetimeScope()
                .WithParameter(
                    ResolvedParameter.ForNamed<IWorker>("SlotStop"))
                .WithParameter(
                    TypedParameter.From(
                        TransitionIndex.FromType<MakeRequestToStopScatter<SpinResponse>>("MakeRequest",
                            "Stop")));
            // The from-state here is "RegularSpin", not "Stop" as in the other stop-side
            // transitions.
            builder.RegisterType<WorkerTransitionController>().As<ITransitionController>()
                .WithParameter(
                    ResolvedParameter.ForNamed<IWorker>("StopToRegularSpin"))
                .WithParameter(
                    TypedParameter.From(TransitionIndex.FromType<RegularSpinToIdle<SpinResponse>>(
                        "RegularSpin",
                        "Idle"))).InstancePerLifetimeScope();
            builder.RegisterType<WorkerTransitionController>().As<ITransitionController>()
                .WithParameter(
                    ResolvedParameter.ForNamed<IWorker>("StopToScatterWorker"))
                .WithParameter(
                    TypedParameter.From(TransitionIndex.FromType<StopToScatter<SpinResponse>>("Stop",
                        "Scatter"))).InstancePerLifetimeScope();

            builder.RegisterType<WorkerTransitionController>().As<ITransitionController>()
                .WithParameter(
                    ResolvedParameter.ForNamed<IWorker>("EndFreeSpinsCompositeWorker"))
                .WithParameter(
                    TypedParameter.From(TransitionIndex.FromType<StopToEndFreeSpin<SpinResponse>>("Stop",
                        "EndOfFreeSpins"))).InstancePerLifetimeScope();

            // Each free spin leaves FreeSpin through the free-spin start composite, with free-spin
            // sounds.
            builder.RegisterType<WorkerTransitionController>().As<ITransitionController>()
                .WithParameter(
                    ResolvedParameter.ForNamed<IWorker>("FsSlotStartCompositeWorker"))
                .WithParameter(
                    TypedParameter.From(TransitionIndex.FromType<FreeSpinToMakeRequest>("FreeSpin",
                        "MakeRequest"))).InstancePerLifetimeScope();
            // Entering free spins from Scatter runs the meter, popup, indicator and begin
            // sequence.
            builder.RegisterType<WorkerTransitionController>().As<ITransitionController>()
                .WithParameter(
                    ResolvedParameter.ForNamed<IWorker>("BeginFreeSpinsCompositeWorker"))
                .WithParameter(
                    TypedParameter.From(TransitionIndex.FromType<ScatterToFreeSpin<SpinResponse>>("Scatter",
                        "FreeSpin"))).InstancePerLifetimeScope();

            builder.RegisterType<WorkerTransitionController>().As<ITransitionController>()
                .WithParameter(
                    ResolvedParameter.ForNamed<IWorker>("SlotStop"))
                .WithParameter(
                    TypedParameter.From(TransitionIndex.FromType<MakeRequestToStopFreeSpin<SpinResponse>>(
                        "MakeRequest", "Stop"))).InstancePerLifetimeScope();       
            // After a free spin stops, the machine returns to FreeSpin through the retrigger-aware
            // composite.
            builder.RegisterType<WorkerTransitionController>().As<ITransitionController>()
                .WithParameter(
                    ResolvedParameter.ForNamed<IWorker>("StopToFreeSpinsCompositeWorker"))
                .WithParameter(
                    TypedParameter.From(TransitionIndex.FromType<StopToFreeSpin<SpinResponse>>("Stop",
                        "FreeSpin"))).InstancePerLifetimeScope();
            
            // From "InitGame" into "FreeSpinRecovery" runs the sequence-based recovery composite.
            builder.RegisterType<WorkerTransitionController>().As<ITransitionController>()
                .WithParameter(
                    ResolvedParameter.ForNamed<IWorker>("FreeSpinCompositeRecoveryWorker"))
                .WithParameter(
                    TypedParameter.From(TransitionIndex.FromType<InitToFreeSpinRecovery<SpinResponse>>("InitGame",
                        "FreeSpinRecovery"))).InstancePerLifetimeScope();

            // The Idle state controller runs UpdateFeaturesWithBetWorker; this worker has no
            // footer state wrapping.
            builder.RegisterType<WorkerStateMachineController>().As<IStateMachineStateController>()
                .WithParameter(ResolvedParameter.ForNamed<IWorker>("UpdateFeaturesWithBetWorker"))
                .WithParameter(TypedParameter.From<string>("Idle")).InstancePerLifetimeScope();
        }
    }
}

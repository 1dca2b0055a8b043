/*
 * Sets up one slot's Autofac container. It loads a base multi-engine module and several feature
 * modules, then registers configuration, server response providers, the reel engine, landing
 * animators, workers, state-machine transitions, footer, sounds, anticipation and fast spin. The
 * main configuration is loaded once per lifetime scope, and many factory lambdas read icon lists
 * and engine indexes from it when they resolve. Workers are registered under string names and
 * combined into composite workers, and the transition and state controllers then find them by
 * those names. No game logic runs here; the code only decides which instance each request for a
 * service receives.
 */
using System.Collections.Generic;
using System.Linq;
using Autofac;
using Autofac.Core;
using ZALVETIA.Machines.Core.BaseGame.GameStateMachine;
using ZALVETIA.Machines.Core.BaseGame.GameStateMachine.Transitions;
using ZALVETIA.Machines.Core.BaseGame.GenericStateMachine;
using ZALVETIA.Machines.Core.Conditions;
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Core.Sounds;
using ZALVETIA.Machines.Shared;
using ZALVETIA.Machines.Shared.BootstrapperModules;
using ZALVETIA.Machines.Shared.Maas.Common;
using ZALVETIA.Machines.Shared.Maas.Modules;
using ZALVETIA.Machines.Shared.Maas.Providers;
using ZALVETIA.Machines.Shared.Maas.Request.DtoConfiguration;
using ZALVETIA.Machines.Shared.Popups.Paytable;
using ZALVETIA.Machines.Shared.SharedServices;
using ZALVETIA.Machines.Shared.Slot;
using ZALVETIA.Machines.Shared.Slot.Anticipation;
using ZALVETIA.Machines.Shared.Slot.Anticipation.Calculator;
using ZALVETIA.Machines.Shared.Slot.Anticipation.Config;
using ZALVETIA.Machines.Shared.Slot.Anticipation.ReelAnticipator;
using ZALVETIA.Machines.Shared.Slot.AsyncCommunication.Components;
using ZALVETIA.Machines.Shared.Slot.AwardZone.Config;
using ZALVETIA.Machines.Shared.Slot.AwardZone.Controller;
using ZALVETIA.Machines.Shared.Slot.AwardZone.Providers;
using ZALVETIA.Machines.Shared.Slot.CheatArea.AreaHolder;
using ZALVETIA.Machines.Shared.Slot.Common.Environment;
using ZALVETIA.Machines.Shared.Slot.Components.AnimMultiReelEngine;
using ZALVETIA.Machines.Shared.Slot.Components.AnimMultiReelEngine.Maas;
using ZALVETIA.Machines.Shared.Slot.Components.CashIcons;
using ZALVETIA.Machines.Shared.Slot.Components.InfoTooltip;
using ZALVETIA.Machines.Shared.Slot.Config.NRE;
using ZALVETIA.Machines.Shared.Slot.EnvironmentComponents;
using ZALVETIA.Machines.Shared.Slot.EnvironmentComponents.Decorators;
using ZALVETIA.Machines.Shared.Slot.ErrorHandling;
using ZALVETIA.Machines.Shared.Slot.FastSpin;
using ZALVETIA.Machines.Shared.Slot.FastSpin.Components;
using ZALVETIA.Machines.Shared.Slot.FastSpin.Module;
using ZALVETIA.Machines.Shared.Slot.Footer;
using ZALVETIA.Machines.Shared.Slot.MultiEngine;
using ZALVETIA.Machines.Shared.Slot.MultiEngine.IconModel;
using ZALVETIA.Machines.Shared.Slot.SlotCommon.GameStateMachine.State;
using ZALVETIA.Machines.Shared.Slot.SlotCommon.GameStateMachine.Transitions;
using ZALVETIA.Machines.Shared.Slot.SlotCommon.IconEnumerator;
using ZALVETIA.Machines.Shared.Slot.TopTapesReplacer;
using ZALVETIA.Machines.Shared.Slot.WorkersInfra.StateMachine;
using ZALVETIA.Machines.Shared.Slot.WorkersInfra.Workers;
using ZALVETIA.Machines.Slot.Actions;
using ZALVETIA.Machines.Slot.Actions.Lines;
using ZALVETIA.Machines.Slot.Actions.Lines.Animations;
using ZALVETIA.Machines.Slot.Components;
using ZALVETIA.Machines.Slot.Components.LandingAnimator;
using ZALVETIA.Machines.Slot.EnvironmentComponents;
using ZALVETIA.Machines.Slot.Footer;
using ZALVETIA.Machines.Slot.MultiEngine;
using ZALVETIA.Machines.Slot.ReelNetAPI;
using ZALVETIA.Machines.Slot.RespinsSlot.Transitions;
using ZALVETIA.Machines.Slot.Scene;
using ZALVETIA.Machines.Slot.Slot.Slot355;
using ZALVETIA.Machines.Slot.Slot.Slot355.Configs;
using ZALVETIA.Machines.Slot.Slot.Slot355.Features.ReelEngine;
using ZALVETIA.Machines.Slot.Slot.Slot424.FastSpin;
using ZALVETIA.Machines.Slot.Slot.Slot401.Footer;
using ZALVETIA.Machines.Slot.Slot.Slot417.ActionProviders;
using ZALVETIA.Machines.Slot.Slot.Slot417.Api.ApiService;
using ZALVETIA.Machines.Slot.Slot.Slot417.CashIcons;
using ZALVETIA.Machines.Slot.Slot.Slot417.Components;
using ZALVETIA.Machines.Slot.Slot.Slot417.Conditions;
using ZALVETIA.Machines.Slot.Slot.Slot417.Configs;
using ZALVETIA.Machines.Slot.Slot.Slot417.Features.Anticipation;
using ZALVETIA.Machines.Slot.Slot.Slot417.Features.AwardZone;
using ZALVETIA.Machines.Slot.Slot.Slot417.Features.FastSpin;
using ZALVETIA.Machines.Slot.Slot.Slot417.Features.IntroAnimation;
using ZALVETIA.Machines.Slot.Slot.Slot417.Features.Respins.Background;
using ZALVETIA.Machines.Slot.Slot.Slot417.Footer;
using ZALVETIA.Machines.Slot.Slot.Slot417.Indicators;
using ZALVETIA.Machines.Slot.Slot.Slot417.Landing;
using ZALVETIA.Machines.Slot.Slot.Slot417.Providers;
using ZALVETIA.Machines.Slot.Slot.Slot417.Providers.FreeSpins;
using ZALVETIA.Machines.Slot.Slot.Slot417.Providers.ReSpins;
using ZALVETIA.Machines.Slot.Slot.Slot417.Providers.Shared;
using ZALVETIA.Machines.Slot.Slot.Slot417.Providers.Spin;
using ZALVETIA.Machines.Slot.Slot.Slot417.Providers.StartGame;
using ZALVETIA.Machines.Slot.Slot.Slot417.Providers.WinLines;
using ZALVETIA.Machines.Slot.Slot.Slot417.ReelEngine;
using ZALVETIA.Machines.Slot.Slot.Slot417.StateMachine.Transitions;
using ZALVETIA.Machines.Slot.Slot.Slot417.Workers;
using ZALVETIA.Machines.Slot.SlotCommon;
using ZALVETIA.Machines.Slot.SlotEventSenders;
using ZALVETIA.Machines.Shared.Slot.SlotCommon;
using Slots.Common;
using Slots.Common.FastSpin.Configuration;

namespace ZALVETIA.Machines.Slot.Slot.Slot417.Module
{
    /// <summary>
    /// Autofac module for the slot. When a container is built with it, Load runs and adds every
    /// registration below on top of those made by the base class.
    /// </summary>
    public class Slot417MaasBuilderModule : MultiEngineComponentsBuilderModule
    {
        /// <summary>
        /// Order inside this method only sets precedence. When a service has several registrations,
        /// a plain Resolve returns the last one, while a request for IEnumerable of that service
        /// returns all of them. No lambda runs here, so one helper may refer to services that a
        /// later helper registers.
        /// </summary>
        protected override void Load(ContainerBuilder builder)
        {
            // Runs first, so any registration below for the same service wins a plain resolve over
            // one made by the base module.
            base.Load(builder);

            builder.RegisterModule<MaasCommonSlotBuilderModule>();
            builder.RegisterModule<Slot417MaasModule>();
            builder.RegisterModule<Shared.Popups.Paytable.PaytableModule>();
            // ExternallyOwned stops Autofac from disposing this controller when its scope ends, so
            // cleanup falls to whoever holds it. Consumers asking for PaytablePopupController
            // receive this generic subclass.
            builder.RegisterType<DynamicPaytablePopupWithCloseSoundController<DynamicPaytablePopupWithArrowSounds>>().As<PaytablePopupController>()
                .ExternallyOwned();
            // A lambda is used so the fixed "tooltip_btn" string can go in beside the two resolved
            // services. Autofac does no parameter matching for lambda registrations, so any change
            // to this constructor must be copied here.
            builder
                .Register(c => new InfoTooltipWithButtonCloseComponent(c.Resolve<ITouchAreaProvider>(), c.Resolve<IEventAggregator>(), "tooltip_btn"))
                .InstancePerLifetimeScope();
            // Consumers of IConditionRegistrar get the slot's own registrar, one per lifetime
            // scope.
            builder.RegisterType<Slot417ConditionRegistrar>().As<IConditionRegistrar>().InstancePerLifetimeScope();
            builder.RegisterModule<Slot417StateMachineModule>();

            // Feature modules for fake reels, free spins, re-spins, award zone, jackpot and fast
            // spin, loaded before the helpers below add their own registrations.
            builder.RegisterModule<Slot417FakeReelsModule>();
            builder.RegisterModule<Slot417FreeSpinsModule>();
            builder.RegisterModule<Slot417ReSpinsModule>();
            builder.RegisterModule<Slot417AwardZoneModule>();
            builder.RegisterModule<Slot417JackpotModule>();
            builder.RegisterModule<FastSpinMaasModule>();
            // Each helper covers one area. Their order matters only where two helpers register the
            // same service.
            RegisterConfiguration(builder);
            RegisterResponseProviders(builder);
            RegisterReelEngine(builder);
            RegisterLandingAnimators(builder);
            RegisterDecorators(builder);
            RegisterActionProviders(builder);
            RegisterTransitions(builder);
            RegisterWorkers(builder);
            RegisterFooter(builder);
            RegisterSounds(builder);
            RegisterCashItem(builder);
            RegisterIntroAnimation(builder);
            RegisterAnticipation(builder);
            RegisterFastSpin(builder);


            builder.RegisterType<RunnerComponentsLauncherComponent>().InstancePerLifetimeScope();
            builder.RegisterType<UpdateComponent>().InstancePerLifetimeScope();
            // Consumers asking for the base SlotCenteringComponent type receive
            // SlotCenteringComponentLayout.
            builder.RegisterType<SlotCenteringComponentLayout>().As<SlotCenteringComponent>().InstancePerLifetimeScope();
            // Replaces the DefaultIconModelComponent service with the multi-engine right icon
            // model variant.
            builder.RegisterType<MultiEngineRightIconModelWithoutRecreationComponent>().As<DefaultIconModelComponent>().InstancePerLifetimeScope();
            builder.RegisterType<LevelExperienceComponent>().InstancePerLifetimeScope();
            // PriorityIconIds is copied into a new array by ToArray when the component is first
            // built in a scope. Later changes to the config's list do not reach that component.
            builder
                .Register(
                    c => new MultiEnginePriorityUpperOrderedLeftToRightDrawOrderComponent(null, c.Resolve<Slot417IconsConfig>().PriorityIconIds.ToArray()))
                .InstancePerLifetimeScope();
            builder.RegisterType<SlotErrorHandler>().InstancePerLifetimeScope();

            builder.RegisterType<Slot417CustomBackgroundComponent>().InstancePerLifetimeScope();
            builder.RegisterType<Slot417BackgroundController>().InstancePerLifetimeScope();
            builder.RegisterType<Slot417CustomReSpinsIndicatorComponent>().InstancePerLifetimeScope();

            // The constructor's IReelSoundModel parameter gets the model registered under the name
            // "FreeSpinsSounds", while the action providers get "RegularSounds". Resolution throws
            // if no registration provides the requested name.
            builder.RegisterType<Slot417MultiEngineScatterAnimationComponent>().As<ScatterAnimationComponent>()
                .WithParameter(ResolvedParameter.ForNamed<IReelSoundModel>("FreeSpinsSounds")).InstancePerLifetimeScope();
            // The enumerator receives the reverse modifier first and the null modifier second.
            // Because this is a lambda registration, a change to the constructor must be edited
            // here.
            builder.Register(c => new MultiEngineModifiableIconEnumeratorComponent(
                new ReverseViewReelsModifier(),
                new NullViewReelsModifier()
            )).As<IconEnumeratorComponent>().InstancePerLifetimeScope();
            builder.RegisterType<FooterSplashController>().InstancePerLifetimeScope();
            builder.RegisterType<Slot417ReelStateController>().InstancePerLifetimeScope();
            builder.RegisterType<Slot417LandingAnimationController>().InstancePerLifetimeScope();
            builder.RegisterType<Slot417AwardZoneCollectController>().InstancePerLifetimeScope();

            // Registered only as its own type, so it is reached by asking for the concrete class.
            builder.RegisterType<Slot417PersonalJackpotWinLinesActionProvider>().InstancePerLifetimeScope();

            // SingleInstance makes one provider shared by every lifetime scope, built in the root
            // scope, unlike the per-scope components above.
            builder.RegisterType<Slot417WinLinesProvider>().As<WinLinesProvider>().SingleInstance();
            // This single replacer is passed into MultiEngineTopTapesReplacerWorker in
            // RegisterWorkers, so the worker in every scope works on the same replacer.
            builder.RegisterType<MultiEngineTopTapesReplacer>().As<IMultiEngineTopTapesReplacer>().SingleInstance();
        }

        /// <summary>
        /// A TypedParameter for string fills every string parameter of the constructor with the
        /// same value. A type with two string parameters would get the same text in both.
        /// </summary>
        private void RegisterFastSpin(ContainerBuilder builder)
        {
            // The fast-spin condition provider is constructed with the text "IsFastSpinEnabled" as
            // its string argument.
            builder.RegisterType<FastSpinConditionProvider>().As<ISlotFastSpinConditionProvider>()
                .WithParameter(new TypedParameter(typeof(string), "IsFastSpinEnabled")).InstancePerLifetimeScope();
            // A type from the Slot424 namespace serves as this slot's fast-spin configuration
            // provider.
            builder.RegisterType<Slot424FastSpinConfigurationProvider>().As<IFastSpinConfigurationProvider>().InstancePerLifetimeScope();
            // Consumers of the base DefaultFastSpinButtonVisibilityComponent get the slot's
            // subclass, constructed with "fastspin_holder" as its string argument.
            builder.RegisterType<Slot417DefaultFastSpinButtonVisibilityComponent>().As<DefaultFastSpinButtonVisibilityComponent>()
                .WithParameter(new TypedParameter(typeof(string), "fastspin_holder"))
                .InstancePerLifetimeScope();
        }

        /// <summary>
        /// Registers the anticipation provider, calculator, holder, controller and factory, all per
        /// scope. Two of them take values from the loaded configs through parameter predicates.
        /// </summary>
        private void RegisterAnticipation(ContainerBuilder builder)
        {
            builder.RegisterType<AnticipationComponent>().InstancePerLifetimeScope();

            builder.RegisterType<AnticipationProvider>().As<IAnticipationProvider>().InstancePerLifetimeScope();
            builder.RegisterType<OneChanceCalculator>().As<IAnticipatorCalculator>().InstancePerLifetimeScope();

            // The predicate matches on exact parameter type, so every int parameter of the
            // holder's constructor receives RegularScatWinAnticipationReel. The value is read from
            // the scope's main config each time a holder is built. For example, a config value of
            // 3 constructs the holder with 3.
            builder.RegisterType<Slot417AnticipatorHolder>().WithParameter((p, c) => p.ParameterType == typeof(int),
                (p, c) => c.Resolve<Slot417MainConfig>().AnticipationConfig.RegularScatWinAnticipationReel).InstancePerLifetimeScope();

            // Only a parameter declared exactly as IList<int> matches. A List<int> or int[]
            // parameter would be left to normal resolution and would not receive the coin icons.
            builder.RegisterType<AnticipationController>()
                .As<IAnticipationController>()
                .WithParameter((p, c) => p.ParameterType == typeof(IList<int>),
                    (p, c) => c.Resolve<Slot417IconsConfig>().CoinIcons)
                .InstancePerLifetimeScope();
            builder.RegisterType<Slot417AnticipatorFactory>().As<IReelAnticipatorFactory>().InstancePerLifetimeScope();
        }

        /// <summary>
        /// Both intro animation controllers are registered as their own types, one per scope.
        /// </summary>
        private void RegisterIntroAnimation(ContainerBuilder builder)
        {
            builder.RegisterType<Slot417IntroAnimationController>().InstancePerLifetimeScope();
            builder.RegisterType<Slot417BeginRespinsIntroAnimationController>().InstancePerLifetimeScope();
        }

        private void RegisterCashItem(ContainerBuilder builder)
        {
            // Union keeps the first occurrence of each id, in order. Cash icons {10, 11} and
            // dimmed cash icons {11, 12} give the component {10, 11, 12}. The config is resolved
            // twice, but both calls return the same instance within a scope.
            builder.Register(c => new CashIconsComponent(c.Resolve<ICashIconsController>(),
                    c.Resolve<Slot417IconsConfig>().CashIcons.Union(c.Resolve<Slot417IconsConfig>().DimmedCashIcons).ToArray()))
                .InstancePerLifetimeScope();
            // One registration is exposed under two interfaces. Within a scope, the plain and the
            // generic ICashIconsController both resolve to the same controller, and that
            // controller is also the one handed to CashIconsComponent.
            builder.RegisterType<Slot417CashIconsController>().As<ICashIconsController>()
                .As<ICashIconsController<CashIconItem>>().InstancePerLifetimeScope();
        }

        /// <summary>
        /// Workers are registered under string names, not types. A misspelled name in ResolveNamed
        /// only shows up as an exception when the composite or transition that uses it is first
        /// resolved. Every worker is per scope, so composites built in one scope share leaf
        /// instances: "Start", "WinLinesWorker", "UpdateFooterWorker" and others are each the same
        /// object in every chain that lists them.
        /// </summary>
        private void RegisterWorkers(ContainerBuilder builder)
        {
            builder.RegisterType<Slot417UpdateFooterWorker>().Named<IWorker>("UpdateFooterWorker").InstancePerLifetimeScope();
            builder.RegisterType<Slot417ImmediatelyStopWorker>().Named<IWorker>("SlotImmediatelyStop").InstancePerLifetimeScope();
            builder.RegisterType<Slot417FirstTimeUserExperienceFeatureWorker>().Named<IWorker>("FirstTimeUserExperienceWorker")
                .InstancePerLifetimeScope();

            // The lambda passes the single shared replacer together with RegularIcons, read
            // through Slot417MainConfig.Icons.
            builder
                .Register(c => new MultiEngineTopTapesReplacerWorker(c.Resolve<IMultiEngineTopTapesReplacer>(),
                    c.Resolve<Slot417MainConfig>().Icons.RegularIcons)).Named<IWorker>("MultiEngineTopTapesReplacerWorker")
                .InstancePerLifetimeScope();

            // In Autofac, Named is a keyed registration with a string key. ResolveKeyed with
            // "RegularSlotStartActionProvider" therefore finds the provider that
            // RegisterActionProviders registers with Named. The same SlotActionWorker type is
            // registered twice here; only the injected provider and the worker name differ.
            builder.RegisterType<SlotActionWorker>().WithParameter(new ResolvedParameter((p, c) => p.ParameterType == typeof(ISlotActionProvider),
                (p, c) => c.ResolveKeyed<ISlotActionProvider>("RegularSlotStartActionProvider"))).Named<IWorker>("SlotStartWorker")
                .InstancePerLifetimeScope();
            // The stop variant of SlotActionWorker. Its ISlotActionProvider parameter resolves
            // "RegularSlotStopActionProvider", and the worker is reachable as "SlotStopWorker".
            builder.RegisterType<SlotActionWorker>().WithParameter(new ResolvedParameter((p, c) => p.ParameterType == typeof(ISlotActionProvider),
                (p, c) => c.ResolveKeyed<ISlotActionProvider>("RegularSlotStopActionProvider"))).Named<IWorker>("SlotStopWorker")
                .InstancePerLifetimeScope();
            builder.RegisterType<Slot417WinLinesWorker>().Named<IWorker>("WinLinesWorker").InstancePerLifetimeScope();

            // The game's start and the stop chain's first step, both on the award zone.
            builder.RegisterType<Slot417StartWorker>().Named<IWorker>("Start").InstancePerLifetimeScope();
            // MoveAndResizeWorker is the first argument of CompositeSlotStopWorker below.
            builder.RegisterType<Slot417MoveAndResizeWorker>().Named<IWorker>("MoveAndResizeWorker").InstancePerLifetimeScope();

            //sequence chains
            builder
                .Register(c => new CompositeSequenceWorker(
                    c.ResolveNamed<IWorker>("FirstTimeUserExperienceWorker"),
                    c.ResolveNamed<IWorker>("Start"),
                    c.ResolveNamed<IWorker>("MultiEngineTopTapesReplacerWorker")
                )).Named<IWorker>("CompositeSlotInitToIdleWorker").InstancePerLifetimeScope();

            //DIMMING INACTIVE ICONS
            builder.RegisterType<Slot417AfterSlotStopDimInactiveLandedIconsWorker>()
                .Named<IWorker>("AfterSlotStopDimInactiveLandedIconsWorker").InstancePerLifetimeScope();

            // Stop chain shared by all four MakeRequest to Stop transitions: regular, scatter,
            // free spin and begin re-spins. Reordering or changing these arguments affects all
            // four.
            builder
                .Register(c => new CompositeSeriesWorker(
                    c.ResolveNamed<IWorker>("MoveAndResizeWorker"),
                    c.ResolveNamed<IWorker>("SlotStopWorker"),
                    c.ResolveNamed<IWorker>("AfterSlotStopDimInactiveLandedIconsWorker")
                )).Named<IWorker>("CompositeSlotStopWorker").InstancePerLifetimeScope();

            // Win lines and footer update combined for the RegularSpin to Idle transition.
            builder
                .Register(c => new CompositeParallelWorker(
                    c.ResolveNamed<IWorker>("WinLinesWorker"),
                    c.ResolveNamed<IWorker>("UpdateFooterWorker")
                )).Named<IWorker>("CompositeRegularSpinToIdleWorker").InstancePerLifetimeScope();

            //free spins
            builder
                .Register(c =>
                    new CompositeSeriesWorker(
                        c.ResolveNamed<IWorker>("Footer_UpdateState_ToBusyStop"),
                        new CompositeParallelWorker(
                            c.ResolveNamed<IWorker>("WinLinesWorker"),
                            c.ResolveNamed<IWorker>("UpdateFooterWorker")
                        ))).Named<IWorker>("CompositeStopToScatterWorker")
                .InstancePerLifetimeScope();

            // "BeginFreeSpinsWorker" is the second argument of BeginFreeSpinsCompositeWorker,
            // after the trigger popup.
            builder.RegisterType<Slot417BeginFreeSpinsWorker>().Named<IWorker>("BeginFreeSpinsWorker").InstancePerLifetimeScope();
            // Free-spin start pairs the regular SlotStartWorker with "Indicator_Update". That name
            // must be provided by some other registration, or resolving this composite throws.
            builder
                .Register(c => new CompositeParallelWorker(
                    c.ResolveNamed<IWorker>("SlotStartWorker"),
                    c.ResolveNamed<IWorker>("Indicator_Update")
                )).Named<IWorker>("CompositeFreeSpinSlotStartWorker").InstancePerLifetimeScope();

            // Popup first, then BeginFreeSpinsWorker. The Scatter state controller in
            // RegisterTransitions uses this composite.
            builder
                .Register(c =>
                    new CompositeSeriesWorker(
                        c.ResolveNamed<IWorker>("Popup_TriggerFreeSpins_ShowPopup"),
                        c.ResolveNamed<IWorker>("BeginFreeSpinsWorker")))
                .Named<IWorker>("BeginFreeSpinsCompositeWorker")
                .InstancePerLifetimeScope();

            // Same parts as CompositeRegularSpinToIdleWorker, but a separate registration and
            // object. The free-spin stop transitions can therefore be given different workers
            // without touching the regular-spin path.
            builder
                .Register(c =>
                    new CompositeParallelWorker(
                        c.ResolveNamed<IWorker>("WinLinesWorker"),
                        c.ResolveNamed<IWorker>("UpdateFooterWorker")
                    ))
                .Named<IWorker>("CompositeStopToFreeSpinWorker")
                .InstancePerLifetimeScope();

            builder.RegisterType<Slot417EndFreeSpinsWorker>().Named<IWorker>("EndFreeSpinsWorker").InstancePerLifetimeScope();
            // The end-of-free-spins popup and EndFreeSpinsWorker are grouped into one parallel
            // composite. That group is the first argument of the series, and
            // "Footer_UpdateState_ToIdleSpin" is the second. The EndOfFreeSpins state controller
            // uses this composite.
            builder
                .Register(c => new CompositeSeriesWorker(
                    new CompositeParallelWorker(
                        c.ResolveNamed<IWorker>("Popup_EndFreeSpins_ShowPopup"),
                        c.ResolveNamed<IWorker>("EndFreeSpinsWorker")),
                    c.ResolveNamed<IWorker>("Footer_UpdateState_ToIdleSpin")))
                .Named<IWorker>("EndOfFreeSpinsCompositeWorker")
                .InstancePerLifetimeScope();

            builder.RegisterType<Slot417FreeSpinRecoveryWorker>().Named<IWorker>("FreeSpinRecoveryWorker").InstancePerLifetimeScope();
            // Recovery from a saved free-spin game combines "Start", FreeSpinRecoveryWorker and
            // the top tapes replacer worker. Start and the replacer worker are the same per-scope
            // objects used by CompositeSlotInitToIdleWorker.
            builder
                .Register(c =>
                    new CompositeParallelWorker(
                        c.ResolveNamed<IWorker>("Start"),
                        c.ResolveNamed<IWorker>("FreeSpinRecoveryWorker"),
                        c.ResolveNamed<IWorker>("MultiEngineTopTapesReplacerWorker")))
                .Named<IWorker>("CompositeFreeSpinRecoveryWorker")
                .InstancePerLifetimeScope();
        }

        /// <summary>
        /// Links worker chains to the game state machine. Each WorkerTransitionController
        /// registration is a separate component for ITransitionController, so a consumer asking for
        /// the collection receives all of them.
        /// </summary>
        private void RegisterTransitions(ContainerBuilder builder)
        {
            // Each transition controller gets two parameters. One is its IWorker, resolved by
            // name. The other is a TransitionIndex built by FromType from a transition type and
            // the from and to state names.
            builder.RegisterType<WorkerTransitionController>()
                .As<ITransitionController>()
                .WithParameter(new ResolvedParameter((p, c) => p.ParameterType == typeof(IWorker),
                    (p, c) => c.ResolveNamed<IWorker>("CompositeSlotInitToIdleWorker")))
                .WithParameter(new TypedParameter(typeof(TransitionIndex), TransitionIndex.FromType<InitToIdle<SpinResponse>>("InitGame",
                    "Idle"))).InstancePerLifetimeScope();

            // Idle to MakeRequest uses the plain SlotStartWorker. FreeSpin to MakeRequest uses the
            // composite with the indicator update instead.
            builder.RegisterType<WorkerTransitionController>()
                .As<ITransitionController>()
                .WithParameter(new ResolvedParameter((p, c) => p.ParameterType == typeof(IWorker),
                    (p, c) => c.ResolveNamed<IWorker>("SlotStartWorker")))
                .WithParameter(new TypedParameter(typeof(TransitionIndex),
                    TransitionIndex.FromType<IdleToMakeRequest>("Idle",
                        "MakeRequest"))).InstancePerLifetimeScope();

            // MakeRequest to Stop is registered four times with the same state names. Only the
            // transition type given to FromType tells these registrations apart, and all four run
            // CompositeSlotStopWorker.
            builder.RegisterType<WorkerTransitionController>()
                .As<ITransitionController>()
                .WithParameter(new ResolvedParameter((p, c) => p.ParameterType == typeof(IWorker),
                    (p, c) => c.ResolveNamed<IWorker>("CompositeSlotStopWorker")))
                .WithParameter(new TypedParameter(typeof(TransitionIndex),
                    TransitionIndex.FromType<MakeRequestToStopRegularSpin<SpinResponse>>("MakeRequest",
                        "Stop"))).InstancePerLifetimeScope();

            builder.RegisterType<WorkerTransitionController>()
                .As<ITransitionController>()
                .WithParameter(new ResolvedParameter((p, c) => p.ParameterType == typeof(IWorker),
                    (p, c) => c.ResolveNamed<IWorker>("CompositeSlotStopWorker")))
                .WithParameter(new TypedParameter(typeof(TransitionIndex),
                    TransitionIndex.FromType<MakeRequestToStopScatter<SpinResponse>>("MakeRequest",
                        "Stop"))).InstancePerLifetimeScope();

            // RegularSpin to Idle runs the win lines and footer update composite.
            builder.RegisterType<WorkerTransitionController>()
                .As<ITransitionController>()
                .WithParameter(new ResolvedParameter((p, c) => p.ParameterType == typeof(IWorker),
                    (p, c) => c.ResolveNamed<IWorker>("CompositeRegularSpinToIdleWorker")))
                .WithParameter(new TypedParameter(typeof(TransitionIndex), TransitionIndex.FromType<RegularSpinToIdle<SpinResponse>>("RegularSpin",
                    "Idle"))).InstancePerLifetimeScope();

            // Stop to ImmediatelyStop runs the slot's immediate-stop worker.
            builder.RegisterType<WorkerTransitionController>()
                .As<ITransitionController>()
                .WithParameter(new ResolvedParameter((p, c) => p.ParameterType == typeof(IWorker),
                    (p, c) => c.ResolveNamed<IWorker>("SlotImmediatelyStop")))
                .WithParameter(new TypedParameter(typeof(TransitionIndex),
                    TransitionIndex.FromType<StopToImmediatelyStop<SpinResponse>>("Stop",
                        "ImmediatelyStop"))).InstancePerLifetimeScope();

            // CompositeStopToScatterWorker runs "Footer_UpdateState_ToBusyStop" first, then a
            // newly built parallel group of the scope's shared win lines and footer update
            // workers.
            builder.RegisterType<WorkerTransitionController>()
                .As<ITransitionController>()
                .WithParameter(new ResolvedParameter((p, c) => p.ParameterType == typeof(IWorker),
                    (p, c) => c.ResolveNamed<IWorker>("CompositeStopToScatterWorker")))
                .WithParameter(new TypedParameter(typeof(TransitionIndex),
                    TransitionIndex.FromType<StopToScatter<SpinResponse>>("Stop",
                        "Scatter"))).InstancePerLifetimeScope();

            // Same state names and worker as the previous registration, but for the
            // StopFreeSpinToScatterAndRespins transition type.
            builder.RegisterType<WorkerTransitionController>()
                .As<ITransitionController>()
                .WithParameter(new ResolvedParameter((p, c) => p.ParameterType == typeof(IWorker),
                    (p, c) => c.ResolveNamed<IWorker>("CompositeStopToScatterWorker")))
                .WithParameter(new TypedParameter(typeof(TransitionIndex),
                    TransitionIndex.FromType<StopFreeSpinToScatterAndRespins<SpinResponse>>("Stop",
                        "Scatter"))).InstancePerLifetimeScope();

            //free spins
            builder.RegisterType<WorkerStateMachineController>().As<IStateMachineStateController>()
                .WithParameter(new ResolvedParameter((p, c) => p.ParameterType == typeof(IWorker),
                    (p, c) => c.ResolveNamed<IWorker>("BeginFreeSpinsCompositeWorker")))
                .WithParameter(new TypedParameter(typeof(string), "Scatter")).InstancePerLifetimeScope();

            // FreeSpin to MakeRequest runs the free-spin start composite.
            builder.RegisterType<WorkerTransitionController>()
                .As<ITransitionController>()
                .WithParameter(new ResolvedParameter((p, c) => p.ParameterType == typeof(IWorker),
                    (p, c) => c.ResolveNamed<IWorker>("CompositeFreeSpinSlotStartWorker")))
                .WithParameter(new TypedParameter(typeof(TransitionIndex),
                    TransitionIndex.FromType<FreeSpinToMakeRequest>("FreeSpin",
                        "MakeRequest"))).InstancePerLifetimeScope();

            // The free-spin request goes through the same stop chain as a regular spin.
            builder.RegisterType<WorkerTransitionController>()
                .As<ITransitionController>()
                .WithParameter(new ResolvedParameter((p, c) => p.ParameterType == typeof(IWorker),
                    (p, c) => c.ResolveNamed<IWorker>("CompositeSlotStopWorker")))
                .WithParameter(new TypedParameter(typeof(TransitionIndex),
                    TransitionIndex.FromType<MakeRequestToStopFreeSpin<SpinResponse>>("MakeRequest",
                        "Stop"))).InstancePerLifetimeScope();

            // Stop to FreeSpin and Stop to EndOfFreeSpins both run CompositeStopToFreeSpinWorker.
            builder.RegisterType<WorkerTransitionController>()
                .As<ITransitionController>()
                .WithParameter(new ResolvedParameter((p, c) => p.ParameterType == typeof(IWorker),
                    (p, c) => c.ResolveNamed<IWorker>("CompositeStopToFreeSpinWorker")))
                .WithParameter(new TypedParameter(typeof(TransitionIndex),
                    TransitionIndex.FromType<StopToFreeSpin<SpinResponse>>("Stop",
                        "FreeSpin"))).InstancePerLifetimeScope();

            builder.RegisterType<WorkerTransitionController>()
                .As<ITransitionController>()
                .WithParameter(new ResolvedParameter((p, c) => p.ParameterType == typeof(IWorker),
                    (p, c) => c.ResolveNamed<IWorker>("CompositeStopToFreeSpinWorker")))
                .WithParameter(new TypedParameter(typeof(TransitionIndex),
                    TransitionIndex.FromType<StopToEndFreeSpin<SpinResponse>>("Stop",
                        "EndOfFreeSpins"))).InstancePerLifetimeScope();

            // A WorkerStateMachineController takes a state name string instead of a
            // TransitionIndex, as does the Scatter controller registered above. Both are exposed
            // as IStateMachineStateController.
            builder.RegisterType<WorkerStateMachineController>().As<IStateMachineStateController>()
                .WithParameter(new ResolvedParameter((p, c) => p.ParameterType == typeof(IWorker),
                    (p, c) => c.ResolveNamed<IWorker>("EndOfFreeSpinsCompositeWorker")))
                .WithParameter(new TypedParameter(typeof(string), "EndOfFreeSpins")).InstancePerLifetimeScope();

            // InitGame to FreeSpinRecovery runs the recovery composite in place of the normal init
            // chain.
            builder.RegisterType<WorkerTransitionController>()
                .As<ITransitionController>()
                .WithParameter(new ResolvedParameter((p, c) => p.ParameterType == typeof(IWorker),
                    (p, c) => c.ResolveNamed<IWorker>("CompositeFreeSpinRecoveryWorker")))
                .WithParameter(new TypedParameter(typeof(TransitionIndex),
                    TransitionIndex.FromType<InitToFreeSpinRecovery<SpinResponse>>("InitGame",
                        "FreeSpinRecovery"))).InstancePerLifetimeScope();


            // The last ITransitionController registration, so a plain single Resolve of that
            // service returns this controller.
            builder.RegisterType<WorkerTransitionController>()
                .As<ITransitionController>()
                .WithParameter(new ResolvedParameter((p, c) => p.ParameterType == typeof(IWorker),
                    (p, c) => c.ResolveNamed<IWorker>("CompositeSlotStopWorker")))
                .WithParameter(new TypedParameter(typeof(TransitionIndex),
                    TransitionIndex.FromType<MakeRequestToStopBeginRespins<SpinResponse>>("MakeRequest",
                        "Stop"))).InstancePerLifetimeScope();
        }

        /// <summary>
        /// Every provider here receives the sound model named "RegularSounds" for its
        /// IReelSoundModel parameter.
        /// </summary>
        private void RegisterActionProviders(ContainerBuilder builder)
        {
            // Registered only by name. The "SlotStartWorker" registration resolves it with that
            // key.
            builder.RegisterType<Slot417StartRegularSpinActionProvider>().Named<ISlotActionProvider>("RegularSlotStartActionProvider")
                .WithParameter((p, c) => p.ParameterType == typeof(IReelSoundModel),
                    (p, c) => c.ResolveNamed<IReelSoundModel>("RegularSounds")).InstancePerLifetimeScope();

            // Registered both by name and by the SpinType.Regular key. Either key reaches this one
            // registration.
            builder.RegisterType<Slot417StopRegularSpinActionProvider>().Named<ISlotActionProvider>("RegularSlotStopActionProvider")
                .Keyed<ISlotActionProvider>(SpinType.Regular)
                .WithParameter((p, c) => p.ParameterType == typeof(IReelSoundModel),
                    (p, c) => c.ResolveNamed<IReelSoundModel>("RegularSounds"));

            // Two implementations of ISlotActionProvider<WinLineActionType> are registered. A
            // collection request returns both, while a plain resolve returns the re-spin provider
            // registered last.
            builder.RegisterType<Slot417RegularWinLineActionProvider>().As<ISlotActionProvider<WinLineActionType>>()
                .WithParameter((p, c) => p.ParameterType == typeof(IReelSoundModel),
                    (p, c) => c.ResolveNamed<IReelSoundModel>("RegularSounds")).InstancePerLifetimeScope();

            builder.RegisterType<Slot417RespinWinLineActionProvider>().As<ISlotActionProvider<WinLineActionType>>()
                .WithParameter((p, c) => p.ParameterType == typeof(IReelSoundModel),
                    (p, c) => c.ResolveNamed<IReelSoundModel>("RegularSounds")).InstancePerLifetimeScope();
        }

        /// <summary>
        /// Three ILandingAnimator registrations feed the same service. They differ only in the
        /// per-position array and the icon set.
        /// </summary>
        private void RegisterLandingAnimators(ContainerBuilder builder)
        {
            // The icon list starts with the joker, then adds coin, scatter and extra re-spin
            // icons, with duplicates removed by Union. The six animation name strings follow it in
            // this order.
            builder.Register(c =>
                    new LandedIconComponent(new List<int>
                        {
                            c.Resolve<Slot417IconsConfig>().Joker
                        }
                        .Union(c.Resolve<Slot417IconsConfig>().CoinIcons).Union(c.Resolve<Slot417IconsConfig>().ScatIcons)
                        .Union(c.Resolve<Slot417IconsConfig>().ExtraRespinIcons)
                        .ToList(), "anim", "anticipation", "anticipation_dim", "dim", "balloon", "default"))
                .InstancePerLifetimeScope();

            // Generic landing animation with the array {1, 0, 0, 0, 0}, applied to the joker only.
            builder.Register(c =>
                    new ParametricLandingAnimationComponent<Slot417ParametricLandingAnimator>(
                        c.Resolve<ISlot355ParamsConfig>().RegularEnginesIndexes, false, 1, new int[] {1, 0, 0, 0, 0},
                        new List<int>
                        {
                            c.Resolve<Slot417IconsConfig>().Joker
                        }.ToArray()
                    )).As<ILandingAnimator>()
                .InstancePerLifetimeScope();

            // Slot-specific landing animation for coin and scatter icons combined by Union. It
            // takes award zone, scene, condition and shared-storage services besides the engine
            // indexes.
            builder.Register(c =>
                    new Slot417ParametricLandingAnimationComponent(
                        c.Resolve<IConditionProvider>(),
                        c.Resolve<ISlotSceneProvider>(),
                        c.Resolve<IAwardZoneController>(),
                        c.Resolve<AwardZoneDataProvider>(),
                        c.Resolve<Slot417MainConfig>(),
                        c.Resolve<ISlotSharedDataStorage>(),
                        c.Resolve<ISlot355ParamsConfig>().RegularEnginesIndexes, false, 1, new int[] {5, 5, 5, 5, 5},
                        c.Resolve<Slot417IconsConfig>().CoinIcons.Union(c.Resolve<Slot417IconsConfig>().ScatIcons).ToArray())).As<ILandingAnimator>()
                .InstancePerLifetimeScope();

            // Same arguments as the previous registration except the icon set, which here is the
            // extra re-spin icons only. A change to the constructor must be made in both.
            builder.Register(c =>
                new Slot417ParametricLandingAnimationComponent(
                    c.Resolve<IConditionProvider>(),
                    c.Resolve<ISlotSceneProvider>(),
                    c.Resolve<IAwardZoneController>(),
                    c.Resolve<AwardZoneDataProvider>(),
                    c.Resolve<Slot417MainConfig>(),
                    c.Resolve<ISlotSharedDataStorage>(),
                    c.Resolve<ISlot355ParamsConfig>().RegularEnginesIndexes, false, 1,
                    new int[] {5, 5, 5, 5, 5}, c.Resolve<Slot417IconsConfig>().ExtraRespinIcons.ToArray()
                )).As<ILandingAnimator>()
                .InstancePerLifetimeScope();

            // Registered as its own type. The ILandingAnimator registrations above are available
            // to it as a collection.
            builder.RegisterType<CompositeLandingAnimatorComponent>().InstancePerLifetimeScope();
        }

        private void RegisterFooter(ContainerBuilder builder)
        {
            // The footer service resolves to the slot's generic footer, closed over the default
            // footer type from the Slot401 namespace.
            builder.RegisterType<Slot417DefaultFooterWithGameStateMachineWithText<Slot401DefaultFooterWithTotalWinWithoutLinesWithText>>()
                .As<FooterComponent>().InstancePerLifetimeScope();

            // Consumers of the base total-win animation and footer event sender types get the
            // slot's subclasses.
            builder.RegisterType<Slot417TotalWinAnimationComponentNew>().As<TotalWinAnimationComponentNew>().InstancePerLifetimeScope();
            builder.RegisterType<Slot417FooterEventSenderComponent>().As<FooterEventSenderComponent>().InstancePerLifetimeScope();
        }

        private void RegisterSounds(ContainerBuilder builder)
        {
            // The three sound names are passed in the order "reels_spin_2", "reels_spin_1",
            // "reels_spin_3", alongside the state listener.
            builder.Register(c => new Slot417AutoSpinsFreeSpinsSoundComponent(c.Resolve<SlotStateListenerComponent>(), "reels_spin_2",
                    "reels_spin_1", "reels_spin_3"))
                .InstancePerLifetimeScope();
        }

        private void RegisterDecorators(ContainerBuilder builder)
        {
            // The inner requestor is registered only as its own type, so the decorator lambda
            // below is the one place it is asked for.
            builder.RegisterType<MaasSpinRequestor>().InstancePerLifetimeScope();
            // Anyone asking for ISpinRequestor<SpinResponse> gets the multi-engine decorator
            // wrapped around MaasSpinRequestor. The decorator is built with AnimEngineIndex from
            // the params config.
            builder.Register(c => new MultiEngineDecoratorSpinRequestor(
                    c.Resolve<MaasSpinRequestor>(), c.Resolve<IMultiEngineResponseHolder>(), c.Resolve<IMultiEngineReelMapping>(),
                    c.Resolve<IMultiReelEngine>(),
                    c.Resolve<IMultiEngineSlotParams>(), c.Resolve<IResponseProvider<SpinResponse>>(), c.Resolve<ISlot355ParamsConfig>().AnimEngineIndex))
                .As<ISpinRequestor<SpinResponse>>().InstancePerLifetimeScope();
        }

        private void RegisterConfiguration(ContainerBuilder builder)
        {
            // The main config is loaded through ISlotConfigManager for the current slot id, once
            // per lifetime scope. The id is read when the scope first needs the config, and every
            // config registration below derives from that instance.
            builder.Register(c =>
                c.Resolve<ISlotConfigManager>().LoadCustomConfig<Slot417MainConfig>(c.Resolve<ICurrentSlotIdStorage>().CurrentSlotId)).InstancePerLifetimeScope();
            // PostConstruction runs through OnActivating, after the constructor and before the
            // instance reaches anyone who resolves it (OnActivated waits for the end of the whole
            // resolve, which the award zone's auto-activated parts make one with the engines').
            builder
                .RegisterType<Slot417SlotParams>()
                .As<IGraphicsSlotParams>()
                .InstancePerLifetimeScope()
                .OnActivating(h => h.Instance.PostConstruction());

            // Exposes the config's Icons object under its declared type, so within a scope it
            // comes from the same loaded config.
            builder
                .Register(c => c.Resolve<Slot417MainConfig>().Icons)
                .InstancePerLifetimeScope();

            // ParamsConfig is exposed under two interfaces. Within a scope, both resolve to the
            // same object.
            builder
                .Register(c => c.Resolve<Slot417MainConfig>().ParamsConfig)
                .As<ISlot355ParamsConfig>()
                .As<IAwardZoneParams>()
                .InstancePerLifetimeScope();

            // The anticipation configuration and the regular scatter win calculator config are
            // both taken from the main config's AnticipationConfig.
            builder.Register(c => c.Resolve<Slot417MainConfig>().AnticipationConfig.AnticipationConfiguration).As<IAnticipationConfig>()
                .InstancePerLifetimeScope();
            builder.Register(c => c.Resolve<Slot417MainConfig>().AnticipationConfig.RegularScatWinAnticipationCalculatorConfig)
                .As<AnticipationCalculatorConfig>().InstancePerLifetimeScope();
        }

        private void RegisterReelEngine(ContainerBuilder builder)
        {
            // As a single instance, this factory runs once against the root scope, and every scope
            // reuses the result as IUpdatable.
            builder.Register(c => c.Resolve<IMultiReelEngine>())
                .As<IUpdatable>()
                .SingleInstance();

            // The reel engine component and its helper come from the Slot355 namespace and are
            // registered per scope.
            builder.RegisterType<Slot355ReelEngineComponent>()
                .As<ReelEngineComponentBase>()
                .InstancePerLifetimeScope();

            builder.RegisterType<Slot355ReelEngineHelper>()
                .AsSelf()
                .InstancePerLifetimeScope();

            // The reels game's spin plays every cell's engine on its part of the view (the slot's engine is one cell).
            builder.RegisterType<MultiEngineActionPlanBuilderComponent>().As<BaseActionPlanBuilderComponent>().InstancePerLifetimeScope();

            // The line renderer is constructed with "lines_holder_0" as its string argument.
            builder.RegisterType<MultiEngineSingleCustomHolderLineRendererComponent>()
                .As<LineRendererComponent>()
                .WithParameter(new TypedParameter(typeof(string), "lines_holder_0"))
                .InstancePerLifetimeScope();

            // Exposed both as IAnimMultiReelEngine and as its own type. Within a scope, both
            // requests return the same instance.
            builder
                .Register(c =>
                    new MaasAnimMultiReelEngineComponent(
                        c.Resolve<IMultiReelEngine>(),
                        c.Resolve<IResponseProvider<SpinResponse>>(),
                        c.Resolve<IMultiEngineResponseHolder>(),
                        c.Resolve<ISlot355ParamsConfig>().AnimEngineIndex))
                .As<IAnimMultiReelEngine>()
                .AsSelf()
                .InstancePerLifetimeScope();
        }

        private void RegisterResponseProviders(ContainerBuilder builder)
        {
            // The provider registrar is the slot's implementation of IProviderRegistrar. The route
            // and response providers below are registered as their own types.
            builder.RegisterType<Slot417MaasProviderRegistrar>().As<IProviderRegistrar>().InstancePerLifetimeScope();
            // SingleInstance, so one DTO configuration is shared by every lifetime scope.
            builder.RegisterType<Slot417MaasRequestDtoConfiguration>().As<IMaasRequestDtoConfiguration>().SingleInstance();
            builder.RegisterType<Slot417StartGameRouteProvider>().InstancePerLifetimeScope();
            builder.RegisterType<Slot417StartGameResponseProvider>().InstancePerLifetimeScope();
            builder.RegisterType<Slot417MaasSpinResponseProvider>().InstancePerLifetimeScope();
            builder.RegisterType<Slot417MaasSpinRouteProvider>().InstancePerLifetimeScope();
            builder.RegisterType<Slot417MaasFreeSpinRouteProvider>().InstancePerLifetimeScope();
            builder.RegisterType<Slot417MaasReSpinRouteProvider>().InstancePerLifetimeScope();
            builder.RegisterType<AwardZoneProvider>().InstancePerLifetimeScope();
            builder.RegisterType<AwardZoneCheckpointsProvider>().InstancePerLifetimeScope();
        }
    }
}

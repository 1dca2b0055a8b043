/*
 * Registers everything the machine needs in the Autofac container, on top of the shared
 * multi-engine registrations that base.Load adds. Load calls one private method per area, and each
 * method adds its own registrations. Action providers are registered under name constants, and the
 * transition controllers later resolve them under the same names. Almost everything is scoped per
 * lifetime scope. Several registrations use WithParameter to give the icon config's scatter list,
 * or a one-item landing animator list, to constructors that the container would otherwise fill on
 * its own.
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
using ZALVETIA.Machines.Shared.BootstrapperModules;
using ZALVETIA.Machines.Shared.Maas.Common;
using ZALVETIA.Machines.Shared.Maas.Modules;
using ZALVETIA.Machines.Shared.Maas.Request.Configuration;
using ZALVETIA.Machines.Shared.Maas.Request.DtoConfiguration;
using ZALVETIA.Machines.Shared.Popups;
using ZALVETIA.Machines.Shared.Popups.Jackpot.Mapping;
using ZALVETIA.Machines.Shared.Popups.Jackpot.Modules;
using ZALVETIA.Machines.Shared.Popups.Paytable;
using ZALVETIA.Machines.Shared.Slot.Anticipation;
using ZALVETIA.Machines.Shared.Slot.Anticipation.Calculator;
using ZALVETIA.Machines.Shared.Slot.Anticipation.Config;
using ZALVETIA.Machines.Shared.Slot.AsyncCommunication.Components;
using ZALVETIA.Machines.Shared.Slot.CheatArea.AreaHolder;
using ZALVETIA.Machines.Shared.Slot.Common.Environment;
using ZALVETIA.Machines.Shared.Slot.Components.InfoTooltip;
using ZALVETIA.Machines.Shared.Slot.Components.Jackpot;
using ZALVETIA.Machines.Shared.Slot.Components.Jackpot.Modular.Common.Item.Factory;
using ZALVETIA.Machines.Shared.Slot.Components.Jackpot.Modular.JackpotModule.Config.Data.Type;
using ZALVETIA.Machines.Shared.Slot.Components.Jackpot.Modular.JackpotModule.Config.IntegrationStructure.Common;
using ZALVETIA.Machines.Shared.Slot.Components.Jackpot.Modular.JackpotModule.Config.IntegrationStructure.JackpotId;
using ZALVETIA.Machines.Shared.Slot.Components.Jackpot.Modular.JackpotModule.Module;
using ZALVETIA.Machines.Shared.Slot.Components.Jackpot.Modular.SocialJackpotModule.Config.Structure;
using ZALVETIA.Machines.Shared.Slot.Components.Jackpot.Modular.SocialJackpotModule.Module;
using ZALVETIA.Machines.Shared.Slot.EnvironmentComponents.Decorators;
using ZALVETIA.Machines.Shared.Slot.ErrorHandling;
using ZALVETIA.Machines.Shared.Slot.FakeReels;
using ZALVETIA.Machines.Shared.Slot.FastSpin.Module;
using ZALVETIA.Machines.Shared.Slot.MultiEngine;
using ZALVETIA.Machines.Shared.Slot.MultiEngine.IconModel;
using ZALVETIA.Machines.Shared.Slot.SlotCommon;
using ZALVETIA.Machines.Shared.Slot.SlotCommon.GameStateMachine.Transitions;
using ZALVETIA.Machines.Shared.Slot.SlotFeatures;
using ZALVETIA.Machines.Shared.Slot.TopTapesReplacer;
using ZALVETIA.Machines.Shared.Slot.Watermarks;
using ZALVETIA.Machines.Shared.Slot.WorkersInfra.StateMachine;
using ZALVETIA.Machines.Shared.Slot.WorkersInfra.Workers;
using ZALVETIA.Machines.Slot.Actions;
using ZALVETIA.Machines.Slot.Actions.Lines;
using ZALVETIA.Machines.Slot.Components;
using ZALVETIA.Machines.Slot.Components.LandingAnimator;
using ZALVETIA.Machines.Slot.EnvironmentComponents;
using ZALVETIA.Machines.Slot.MultiEngine;
using ZALVETIA.Machines.Slot.ReelNetAPI;
using ZALVETIA.Machines.Slot.Scene;
using ZALVETIA.Machines.Slot.SlotCommon;
using ZALVETIA.Machines.Slot.Slot.Slot270;
using ZALVETIA.Machines.Slot.Slot.Slot270.Configs;
using ZALVETIA.Machines.Slot.Slot.Slot275.Watermark;
using ZALVETIA.Machines.Slot.Slot.Slot311.FakeReels;
using ZALVETIA.Machines.Slot.Slot.Slot311.FakeReels.Component;
using ZALVETIA.Machines.Slot.Slot.Slot355.Features.FakeReels;
using ZALVETIA.Machines.Slot.Slot.Slot377.Footer;
using ZALVETIA.Machines.Slot.Slot.Slot408.Action.BaseGame;
using ZALVETIA.Machines.Slot.Slot.Slot408.ActionProviders;
using ZALVETIA.Machines.Slot.Slot.Slot408.Anticipation;
using ZALVETIA.Machines.Slot.Slot.Slot408.Api;
using ZALVETIA.Machines.Slot.Slot.Slot408.Conditions;
using ZALVETIA.Machines.Slot.Slot.Slot408.Configs;
using ZALVETIA.Machines.Slot.Slot.Slot408.Landing;
using ZALVETIA.Machines.Slot.Slot.Slot408.NudgeIcons;
using ZALVETIA.Machines.Slot.Slot.Slot408.Providers;
using ZALVETIA.Machines.Slot.Slot.Slot409.Jackpot;
using ZALVETIA.Machines.Slot.Slot.Slot421.FakeReelsIconAnimation.Watermark;
using Evtero;

namespace ZALVETIA.Machines.Slot.Slot.Slot408.Module
{
    /// <summary>
    /// Slot408's game module (in the style of
    /// the multi-engine MAAS machines' modules): the shared multi-engine and MAAS registrations, then its routes (its own
    /// start, spin and free spin), its configs and conditions, its spin's start, stop and win line action providers on
    /// the state machine's transitions, its anticipation, nudged wilds, jackpot landing, social jackpot panel, fake
    /// reels, two watermarks (as 421's, which stands on 408's parts) and what its builder's other components take.
    /// </summary>
    public class Slot408MaasBuilderModule : MultiEngineComponentsBuilderModule
    {
        /// <summary>
        /// Each name ties one action provider registration to the transition that resolves it with
        /// ResolveNamed. If a name exists on only one side, Autofac throws when the transition
        /// controller is resolved.
        /// </summary>
        private const string StartRegularSpin = "StartRegularSpin";
        private const string RegularStop = "RegularStop";
        private const string RegularSpinNoWinLine = "RegularSpinNoWinLine";

        protected override void Load(ContainerBuilder builder)
        {
            // The shared registrations come first, so that this module's own win where both register a service.
            base.Load(builder);

            builder.RegisterModule<MaasCommonSlotBuilderModule>();
            builder.RegisterModule<PaytableModule>();
            builder.RegisterModule<FastSpinMaasModule>();
            // ExternallyOwned keeps the container from disposing this popup controller when its
            // lifetime scope ends.
            builder.RegisterType<DynamicPaytablePopupWithCloseSoundController<DynamicPaytablePopupWithArrowSounds>>()
                .As<PaytablePopupController>()
                .ExternallyOwned();

            // These calls run in this order. Where two of them register the same service, the
            // later registration becomes the default.
            RegisterConfiguration(builder);
            RegisterRoutes(builder);
            RegisterReelEngine(builder);
            RegisterActionProviders(builder);
            RegisterTransitions(builder);
            RegisterAnticipation(builder);
            RegisterJackpot(builder);
            RegisterFakeReels(builder);
            // The top and bottom watermarks differ only by component id, frame holder and frame
            // id. The shared data provider and icons config inside RegisterWatermark are
            // registered once, by whichever call comes first.
            RegisterWatermark(builder, "TopComponent", "frame_holder_top", "frame_top");
            RegisterWatermark(builder, "BottomComponent", "frame_holder_bottom", "frame_bottom");
            RegisterComponents(builder);

            // The fast spin module's button controller is made through the flow's controller factory, from this scope.
            builder.RegisterType<Slots.Common.Controllers.ControllerFactory>().As<Slots.Common.Controllers.IControllerFactory>().InstancePerLifetimeScope();
            builder.RegisterType<RunnerComponentsLauncherComponent>().InstancePerLifetimeScope();
            builder.RegisterType<UpdateComponent>().InstancePerLifetimeScope();
            // Registered under the base component types, so anything that asks for
            // SlotCenteringComponent or DefaultIconModelComponent receives these subclasses.
            builder.RegisterType<SlotCenteringComponentLayout>().As<SlotCenteringComponent>().InstancePerLifetimeScope();
            builder.RegisterType<MultiEngineRightIconModelWithoutRecreationComponent>().As<DefaultIconModelComponent>().InstancePerLifetimeScope();
            builder.RegisterType<LevelExperienceComponent>().InstancePerLifetimeScope();
            builder.RegisterType<SlotErrorHandler>().InstancePerLifetimeScope();
        }

        /// <summary>The machine's configs (its grid and icons), its slot parameters, its conditions.</summary>
        private void RegisterConfiguration(ContainerBuilder builder)
        {
            // Scoped, so within one scope the icons registration below reads its Icons from this
            // same instance.
            builder.RegisterType<Slot408MainConfig>().InstancePerLifetimeScope();
            // Icons is exposed as Slot408IconsConfig so the condition registrar, nudge provider,
            // landing components and anticipation can take it directly. Within a scope they all
            // share one scatter list and one wild list.
            builder.Register(c => c.Resolve<Slot408MainConfig>().Icons).InstancePerLifetimeScope();
            // OnActivating calls PostConstruction after the constructor and before the instance is
            // handed to anyone, so every consumer of IGraphicsSlotParams sees it already
            // post-constructed.
            builder.RegisterType<Slot408SlotParams>()
                .As<IGraphicsSlotParams>()
                .InstancePerLifetimeScope()
                .OnActivating(h => h.Instance.PostConstruction());
            builder.RegisterType<Slot408ConditionRegistrar>().As<IConditionRegistrar>().InstancePerLifetimeScope();
        }

        /// <summary>The machine's routes and their converters; its spins asked on them, the answer split over its engine.</summary>
        private void RegisterRoutes(ContainerBuilder builder)
        {
            builder.RegisterType<Slot408MaasApi>().InstancePerLifetimeScope();
            // The route configuration and the DTO configuration are registered separately, but
            // they must agree on their route names ("start", "spin", "freeSpin").
            builder.RegisterType<Slot408MaasRequestConfiguration>().As<IMaasRequestRouteConfiguration>().InstancePerLifetimeScope();
            builder.RegisterType<Slot408MaasRequestDtoConfiguration>().As<IMaasRequestDtoConfiguration>().InstancePerLifetimeScope();
            // The provider registrar is exposed only as IProviderRegistrar. The three route and
            // response providers below are registered as their own types, so they are resolved by
            // concrete type.
            builder.RegisterType<Slot408MaasProviderRegistrar>().As<IProviderRegistrar>().InstancePerLifetimeScope();
            builder.RegisterType<Slot408StartGameRouteProvider>().InstancePerLifetimeScope();
            builder.RegisterType<Slot408MaasSpinRouteProvider>().InstancePerLifetimeScope();
            builder.RegisterType<Slot408MaasSpinResponseProvider>().InstancePerLifetimeScope();

            // Registered only as its own type. The decorator below resolves it by that type, and
            // only the decorator is exposed as ISpinRequestor<SpinResponse>.
            builder.RegisterType<MaasSpinRequestor>().InstancePerLifetimeScope();
            // Spin requests go through the MAAS requestor, and the decorator hands the answer to
            // the multi-engine response holder, reel mapping, engine, params and the spin response
            // provider. A lambda is used so every argument is stated explicitly.
            builder.Register(c => new MultiEngineDecoratorSpinRequestor(
                    c.Resolve<MaasSpinRequestor>(),
                    c.Resolve<IMultiEngineResponseHolder>(),
                    c.Resolve<IMultiEngineReelMapping>(),
                    c.Resolve<IMultiReelEngine>(),
                    c.Resolve<IMultiEngineSlotParams>(),
                    c.Resolve<IResponseProvider<SpinResponse>>()))
                .As<ISpinRequestor<SpinResponse>>()
                .InstancePerLifetimeScope();
        }

        /// <summary>Its one engine (the multi-engine reels' first), which its action providers play on.</summary>
        private void RegisterReelEngine(ContainerBuilder builder)
        {
            // With SingleInstance the delegate runs once, and every later resolve of IUpdatable
            // returns that first engine instance, whatever scope asks.
            builder.Register(c => c.Resolve<IMultiReelEngine>())
                .As<IUpdatable>()
                .SingleInstance();
            builder.RegisterType<Slot408EngineProvider>().As<ISlot408EngineProvider>().InstancePerLifetimeScope();
            // The reels game's spin plays the engine on its part of the view (decision for the multi-engine MAAS machines).
            builder.RegisterType<MultiEngineActionPlanBuilderComponent>().As<BaseActionPlanBuilderComponent>().InstancePerLifetimeScope();
        }

        /// <summary>The spin's start, stop and win lines, on the regular spins' sounds; the stop lands the jackpot's scatters.</summary>
        private void RegisterActionProviders(ContainerBuilder builder)
        {
            // Each provider gets the sound model registered under the name "RegularSounds" for its
            // IReelSoundModel parameter, instead of the container's default.
            builder.RegisterType<Slot408StartRegularSpinActionProvider>()
                .Named<ISlotActionProvider>(StartRegularSpin)
                .WithParameter(ResolvedParameter.ForNamed<IReelSoundModel>("RegularSounds"))
                .InstancePerLifetimeScope();
            // The stop provider's IList<ILandingAnimator> parameter receives a list holding only
            // the jackpot landing component. Because that component is scoped, this is the same
            // instance that AfterStopDelayComponent receives in RegisterComponents.
            builder.RegisterType<Slot408RegularStopActionProvider>()
                .Named<ISlotActionProvider>(RegularStop)
                .WithParameter(ResolvedParameter.ForNamed<IReelSoundModel>("RegularSounds"))
                .WithParameter((p, c) => p.ParameterType == typeof(IList<ILandingAnimator>),
                    (p, c) => new List<ILandingAnimator> { c.Resolve<Slot408JackpotLandingComponent>() })
                .InstancePerLifetimeScope();
            // Also exposed as ISlotActionProvider<WinLineActionType>, so it can be resolved by
            // type as well as by the RegularSpinNoWinLine name.
            builder.RegisterType<Slot408RegularSpinNoWinLineActionProvider>()
                .Named<ISlotActionProvider>(RegularSpinNoWinLine)
                .As<ISlotActionProvider<WinLineActionType>>()
                .WithParameter(ResolvedParameter.ForNamed<IReelSoundModel>("RegularSounds"))
                .InstancePerLifetimeScope();
        }

        /// <summary>The spin's start as it leaves Idle, its stop on the answer, its win lines on the way back to Idle.</summary>
        private void RegisterTransitions(ContainerBuilder builder)
        {
            // Each call adds another ITransitionController registration. Resolving
            // IEnumerable<ITransitionController> yields all three, while resolving a single one
            // yields only the last.
            RegisterTransition(builder, StartRegularSpin, TransitionIndex.FromType<IdleToMakeRequest>("Idle", "MakeRequest"));
            RegisterTransition(builder, RegularStop,
                TransitionIndex.FromType<MakeRequestToStopRegularSpin<SpinResponse>>("MakeRequest", "Stop"));
            RegisterTransition(builder, RegularSpinNoWinLine, TransitionIndex.FromType<RegularSpinToIdle<SpinResponse>>("RegularSpin", "Idle"));
        }

        /// <summary>
        /// The named action provider is looked up only when the controller is resolved, not when
        /// Load runs. It is wrapped in a SlotActionWorker driven by the frame pulse, and the
        /// controller binds that worker to the stage holder and the given transition index.
        /// </summary>
        private static void RegisterTransition(ContainerBuilder builder, string actionProvider, TransitionIndex transition)
        {
            builder.Register(c => new WorkerTransitionController(
                    new SlotActionWorker(c.Resolve<IFramePulse>(), c.ResolveNamed<ISlotActionProvider>(actionProvider)),
                    c.Resolve<Slots.Common.StagesBase.IStageHolder>(), transition))
                .As<ITransitionController>()
                .InstancePerLifetimeScope();
        }

        /// <summary>The scatters' anticipation (the machines' common reckoning: two to five scatters, on any reel).</summary>
        private void RegisterAnticipation(ContainerBuilder builder)
        {
            builder.RegisterType<AnticipationComponent>().InstancePerLifetimeScope();
            builder.RegisterType<AnticipationProvider>().As<IAnticipationProvider>().InstancePerLifetimeScope();
            // The reel index range 0 to 4 covers each of the five reels that Slot408ParamsConfig
            // declares.
            builder.Register(c => new AnticipationCalculatorConfig
                {
                    IconCountLimit = new Range { Min = 2, Max = 5 }, ReelIndexLimit = new Range { Min = 0, Max = 4 }
                })
                .InstancePerLifetimeScope();
            builder.RegisterType<OneChanceCalculator>().As<IAnticipatorCalculator>().InstancePerLifetimeScope();
            builder.RegisterType<AnticipationConfig>().As<IAnticipationConfig>().InstancePerLifetimeScope();
            // The predicate tests exact type equality, so only a constructor parameter declared as
            // IList<int> receives the scatter list. A List<int> or IEnumerable<int> parameter
            // would be filled by the container as usual.
            builder.RegisterType<AnticipationController>()
                .As<IAnticipationController>()
                .WithParameter((p, c) => p.ParameterType == typeof(IList<int>), (p, c) => c.Resolve<Slot408IconsConfig>().ScatterIcons)
                .InstancePerLifetimeScope();
            // The anticipator factory gets the same scatter list the same way, so the controller
            // and the factory work from one list within a scope.
            builder.RegisterType<Slot408AnticipatorFactory>()
                .As<IReelAnticipatorFactory>()
                .WithParameter((p, c) => p.ParameterType == typeof(IList<int>), (p, c) => c.Resolve<Slot408IconsConfig>().ScatterIcons)
                .InstancePerLifetimeScope();
        }

        /// <summary>
        /// The social jackpot (the MeowWheel one its builder names, the social jackpot's entry) on the jackpot panel, its
        /// integration and answers' id 3 opening its one popup as 409's, which names the same jackpot; the panel's nodes invented.
        /// </summary>
        private void RegisterJackpot(ContainerBuilder builder)
        {
            // Indexing the shared dictionary with a key it lacks throws KeyNotFoundException while
            // Load runs, before any component is built.
            var socialJackpot = SlotFeaturesDependencyConstantsProvider.JackpotDependencyConstantsProviders[NamedJackpot.MeowWheelJackpot];
            builder.RegisterModule<JackpotPanelCommonModule>();
            builder.RegisterModule<SocialJackpotPanelCommonModule>();
            // The panel item module takes its dependency constant and instance id from the same
            // MeowWheel entry looked up above, with the New item structure type.
            builder.RegisterModule(new SocialJackpotPanelItemMaasModule(NamedJackpot.MeowWheelJackpot, socialJackpot.JackpotDependencyConstant,
                JackpotItemStructureType.New, socialJackpot.JackpotInstanceId));
            builder.RegisterModule<JackpotPopupCommonModule>();
            // One popup module, of type "mega", closed only by a click on the spin panel.
            builder.RegisterModule(new JackpotPopupModule("mega", PopupClosingStructureType.OnlySpinPanelClick));
            builder.RegisterType<Slot409JackpotPopupTypeMapping>().As<IJackpotPopupTypeMapping>().InstancePerLifetimeScope();
            // The integration mapping and the id mapping below both map the MeowWheel jackpot to
            // 3, as separate configs under separate interfaces.
            builder.Register(c => new JackpotTypeToIntegrationMappingConfig
                {
                    TypeToIdMapping = new Dictionary<NamedJackpot, int> { { NamedJackpot.MeowWheelJackpot, 3 } }
                })
                .As<IJackpotTypeToIntegrationMappingConfig>()
                .InstancePerLifetimeScope();
            builder.Register(c => new JackpotTypeToIdMappingConfig { TypeToIdMapping = new Dictionary<NamedJackpot, int> { { NamedJackpot.MeowWheelJackpot, 3 } } })
                .As<IJackpotTypeToIdMappingConfig>()
                .InstancePerLifetimeScope();
            // Only one panel, keyed "BaseGame", is declared. Its root node is jackpot_BG, and its
            // elements are found through the "jackpot_{0}" pattern.
            builder.Register(c => new JackpotPanelNodesCommonStructureConfig
                {
                    Panels = new Dictionary<string, JackpotPanelStructureSubConfig>
                    {
                        { "BaseGame", new JackpotPanelStructureSubConfig { RootJackpotPanel = "jackpot_BG", JackpotElementPattern = "jackpot_{0}" } }
                    }
                })
                .As<IJackpotPanelNodesCommonStructureConfig>()
                .InstancePerLifetimeScope();
            // The node ids for the social jackpot's root and for its player name text.
            builder.Register(c => new SocialJackpotIntegrationStructureConfig { RootNodeId = "social_jp", PlayerNameTextNodeId = "player_name_txt" })
                .As<ISocialJackpotIntegrationStructureConfig>()
                .InstancePerLifetimeScope();
        }

        /// <summary>The reels shown while a spin is asked, on the engine's strips (as the one-engine MAAS machines' fake reels).</summary>
        private void RegisterFakeReels(ContainerBuilder builder)
        {
            builder.RegisterType<Slot311FakeReelsInitGameUpdateComponent>().InstancePerLifetimeScope();
            builder.RegisterType<Slot311FreeSpinsRecoveryFakeReelsUpdateComponent>().InstancePerLifetimeScope();
            // One registration serves both interfaces, so within a scope both resolve to the same
            // provider.
            builder.RegisterType<Slot355MultiEngineFakeReelsProvider>()
                .As<IMultiEngineFakeReelsProvider>()
                .As<IFakeReelsProvider>()
                .InstancePerLifetimeScope();
            // This registration comes later, so it becomes the default IFakeReelsProvider. It
            // resolves IMultiEngineFakeReelsProvider to reach the undecorated provider, which
            // avoids resolving itself.
            builder.Register(c => new Slot311FakeReelsProviderTransposeDecorator(c.Resolve<IMultiEngineFakeReelsProvider>()))
                .As<IFakeReelsProvider>()
                .InstancePerLifetimeScope();
            builder.RegisterType<DefaultConfigReelsPreparer>().As<IConfigReelsPreparer>().InstancePerLifetimeScope();
            builder.RegisterType<MultiEngineFakeReelsController>().As<IFakeReelsController>().InstancePerLifetimeScope();
            builder.RegisterType<MultiEngineTopTapesReplacer>().As<IMultiEngineTopTapesReplacer>().InstancePerLifetimeScope();
        }

        /// <summary>
        /// A watermark of the machine under the name its builder adds it by, on its frame's holder (as 421's watermark,
        /// on 275's data): its state provider, render node factory and engine controller, by the watermark's name; the
        /// holders' and frames' names are invented.
        /// </summary>
        private static void RegisterWatermark(ContainerBuilder builder, string componentId, string frameHolderName, string frameId)
        {
            // IfNotRegistered makes the first RegisterWatermark call register the data provider
            // and the second skip it. Both watermarks therefore share one data provider, and
            // within a scope both interfaces resolve to that one instance.
            builder.RegisterType<Slot275WatermarkDataProvider>()
                .As<IWatermarkDataProvider<Slot270WaterItem>, IWatermarkInitializeStateProvider>()
                .IfNotRegistered(typeof(IWatermarkDataProvider<Slot270WaterItem>))
                .InstancePerLifetimeScope();
            // Same once-only rule for the icons config.
            builder.RegisterType<Slot421WatermarkConfig>().As<IWatermarkIconsConfig>().IfNotRegistered(typeof(IWatermarkIconsConfig))
                .InstancePerLifetimeScope();
            // Keyed by componentId, so the top and bottom watermarks each get their own state
            // provider, built with their own frame id.
            builder.Register(c => new Slot421WatermarkStateProvider<Slot421StickyWatermarkUiControl>(
                    c.Resolve<Slots.Common.Machines.Resources.ISlotUiControlFactory>(), frameId))
                .Named<IWatermarkStateProvider<Slot270WaterItem>>(componentId)
                .InstancePerLifetimeScope();
            // The named state provider is resolved twice within the same scope, so the same
            // instance feeds the render node factory and the initializer argument. The explicit
            // cast requires it to also implement IWatermarkInitializer.
            builder.Register(c => new WatermarkComponent(
                    new Slot421WatermarkEngineController<Slot270WaterItem>(frameHolderName, c.Resolve<ISlotSceneProvider>(),
                        new WatermarkRenderNodeFactory<Slot270WaterItem>(c.ResolveNamed<IWatermarkStateProvider<Slot270WaterItem>>(componentId),
                            c.Resolve<Game>()),
                        c.Resolve<IWatermarkDataProvider<Slot270WaterItem>>(),
                        c.Resolve<ZALVETIA.Machines.Core.IReelEngine>()),
                    (IWatermarkInitializer)c.ResolveNamed<IWatermarkStateProvider<Slot270WaterItem>>(componentId),
                    c.Resolve<IWatermarkInitializeStateProvider>()))
                .Named<WatermarkComponent>(componentId)
                .InstancePerLifetimeScope();
        }

        /// <summary>The builder's components that take what no shared module gives.</summary>
        private void RegisterComponents(ContainerBuilder builder)
        {
            // Union drops duplicate ids, so an id in both the scatter list and the wild list
            // appears once. With the defaults {1} and {2} the list is {1, 2}.
            builder.Register(c => new LandedIconComponent(c.Resolve<Slot408IconsConfig>().ScatterIcons.Union(c.Resolve<Slot408IconsConfig>().WildIcons)
                    .ToList(), "anim", "anim", "default"))
                .InstancePerLifetimeScope();
            builder.RegisterType<CompositeLandingAnimatorComponent>().InstancePerLifetimeScope();
            builder.RegisterType<Slot408JackpotLandingComponent>().InstancePerLifetimeScope();
            // Receives the same scoped jackpot landing component that the stop action provider is
            // given.
            builder.Register(c => new AfterStopDelayComponent(new ILandingAnimator[] { c.Resolve<Slot408JackpotLandingComponent>() }))
                .InstancePerLifetimeScope();
            // The tooltip is bound to the "btn_info" touch area.
            builder.Register(c => new InfoTooltipComponent(c.Resolve<ITouchAreaProvider>(), "btn_info")).InstancePerLifetimeScope();
            // UsingConstructor with no types makes Autofac choose the parameterless constructor,
            // even if other constructors could be satisfied.
            builder.RegisterType<MultiEngineIconsDrawOrderComponent>().UsingConstructor().InstancePerLifetimeScope();
            builder.RegisterType<Slot377TotalWinAnimationComponent>().InstancePerLifetimeScope();
            builder.RegisterType<Slot408NudgeDataProvider>().As<ISlot408NudgeDataProvider>().InstancePerLifetimeScope();
            builder.RegisterType<Slot408NudgeController>().InstancePerLifetimeScope();
            builder.RegisterType<Slot408WildsInitComponent>().InstancePerLifetimeScope();
            // The sound component is built explicitly with the scoped SlotStateListenerComponent.
            builder.Register(c => new Slot408SoundComponent(c.Resolve<SlotStateListenerComponent>())).InstancePerLifetimeScope();
        }
    }
}

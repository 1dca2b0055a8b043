/*
 * Wires Slot409 into Autofac. Load first takes the shared multi-engine registrations, then adds
 * the machine's feature modules and finally its own grouped registrations. Because Autofac
 * resolves a single service to its last registration, anything registered here overrides the same
 * service from an earlier module. Three virtual hooks (state machine, re-spin modules, fast spin
 * data provider) let a derived builder swap those parts, and the last hook is empty here. Most
 * services live once per lifetime scope, so every consumer in a scope shares one config, switcher
 * or provider.
 */
using System.Collections.Generic;
using System.Linq;
using Autofac;
using Autofac.Core;
using ZALVETIA.Machines.Core.Conditions;
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Core.Sounds;
using ZALVETIA.Machines.Shared;
using ZALVETIA.Machines.Shared.BootstrapperModules;
using ZALVETIA.Machines.Shared.Maas.Common;
using ZALVETIA.Machines.Shared.Maas.Modules;
using ZALVETIA.Machines.Shared.Maas.Providers;
using ZALVETIA.Machines.Shared.Popups.Paytable;
using ZALVETIA.Machines.Shared.Slot;
using ZALVETIA.Machines.Core.BaseGame.GameStateMachine;
using ZALVETIA.Machines.Shared.Slot.Anticipation;
using ZALVETIA.Machines.Shared.Slot.AsyncCommunication.Components;
using ZALVETIA.Machines.Shared.Slot.Common.Environment;
using ZALVETIA.Machines.Shared.Slot.MultiEngine.IconModel;
using ZALVETIA.Machines.Shared.Slot.CheatArea.AreaHolder;
using ZALVETIA.Machines.Slot.ReelNetAPI;
using ZALVETIA.Machines.Slot.Slot.Slot409.Model;
using ZALVETIA.Machines.Shared.Slot.Anticipation.Calculator;
using ZALVETIA.Machines.Shared.Slot.Anticipation.ReelAnticipator;
using ZALVETIA.Machines.Shared.Slot.Components.CashIcons;
using ZALVETIA.Machines.Shared.Slot.Components.InfoTooltip;
using ZALVETIA.Machines.Shared.Slot.Components.StickyIcons;
using ZALVETIA.Machines.Shared.Slot.EnvironmentComponents;
using ZALVETIA.Machines.Shared.Slot.EnvironmentComponents.Decorators;
using ZALVETIA.Machines.Shared.Slot.ErrorHandling;
using ZALVETIA.Machines.Shared.Slot.Footer.FastStop;
using ZALVETIA.Machines.Shared.Slot.MinimalSlotGame.Extras;
using ZALVETIA.Machines.Shared.Slot.MultiEngine;
using ZALVETIA.Machines.Shared.Slot.MultiEngine.SlotSwitch;
using ZALVETIA.Machines.Shared.Slot.Precog;
using ZALVETIA.Machines.Shared.Slot.SlotCommon;
using ZALVETIA.Machines.Shared.Slot.WorkersInfra.Workers;
using ZALVETIA.Machines.Slot.Actions;
using ZALVETIA.Machines.Slot.Actions.Lines.Animations;
using ZALVETIA.Machines.Slot.Components;
using ZALVETIA.Machines.Slot.Components.LandingAnimator;
using ZALVETIA.Machines.Slot.EnvironmentComponents;
using ZALVETIA.Machines.Slot.MultiEngine;
using ZALVETIA.Machines.Slot.MultiEngine.SlotSwitch;
using ZALVETIA.Machines.Slot.SlotCommon;
using ZALVETIA.Machines.Slot.Slot.Slot367.Landing;
using ZALVETIA.Machines.Slot.Slot.Slot409.Action.Animation;
using ZALVETIA.Machines.Slot.Slot.Slot409.Action.BaseGame;
using ZALVETIA.Machines.Slot.Slot.Slot409.CashIcon;
using ZALVETIA.Machines.Slot.Slot.Slot409.Conditions;
using ZALVETIA.Machines.Slot.Slot.Slot409.Configs;
using ZALVETIA.Machines.Slot.Slot.Slot409.Features.Anticipation;
using ZALVETIA.Machines.Slot.Slot.Slot409.Features.FreeSpins;
using ZALVETIA.Machines.Slot.Slot.Slot409.Features.Precog;
using ZALVETIA.Machines.Slot.Slot.Slot409.Features.ViewReels;
using ZALVETIA.Machines.Slot.Slot.Slot409.Footer;
using ZALVETIA.Machines.Slot.Slot.Slot409.Progressive;
using ZALVETIA.Machines.Slot.Slot.Slot409.Providers;
using ZALVETIA.Machines.Slot.Slot.Slot409.Providers.Convertors;
using ZALVETIA.Machines.Slot.Slot.Slot409.Providers.FreeSpin;
using ZALVETIA.Machines.Slot.Slot.Slot409.Providers.ReSpins;
using ZALVETIA.Machines.Slot.Slot.Slot409.Providers.Spin;
using ZALVETIA.Machines.Slot.Slot.Slot409.Providers.StartGame;
using ZALVETIA.Machines.Slot.Slot.Slot409.ScatLogic;
using ZALVETIA.Machines.Slot.Slot.Slot409.Sound;
using ZALVETIA.Machines.Slot.Slot.Slot409.Worker;
using ZALVETIA.Machines.Slot.SlotCommon;

namespace ZALVETIA.Machines.Slot.Slot.Slot409.Module
{
    /// <summary>
    /// Slot409's game module, in the style of the multi-engine MAAS
    /// machines' builder modules: the shared multi-engine registrations, then the machine's modules (MAAS, state
    /// machine, fake reels, free spins, re-spins of each kind, jackpot, fast spin) and what its builder's components
    /// and its routes take. Its condition registrar gets the single and double re-spins' sticky grids by their names.
    /// </summary>
    public class Slot409BuilderModule : MultiEngineComponentsBuilderModule
    {
        /// <summary>
        /// The modules run in the order they are registered, and each private group after them can
        /// override any of their registrations.
        /// </summary>
        protected override void Load(ContainerBuilder builder)
        {
            // The shared registrations come first, so that this module's own win where both register a service.
            base.Load(builder);

            builder.RegisterModule<MaasCommonSlotBuilderModule>();
            builder.RegisterModule<Slot409MaasModule>();
            builder.RegisterModule<PaytableModule>();
            // A virtual hook, so a derived builder can register a different state machine module
            // in this slot.
            RegisterStatemachine(builder);
            builder.RegisterModule<Slot409FakeReelsModule>();
            builder.RegisterModule<Slot409FreeSpinsModule>();
            // A virtual hook that adds the common re-spin workers and then the regular re-spins;
            // the double re-spin and multiplier modules follow it regardless of any override.
            RegisterRespinModule(builder);
            builder.RegisterModule<Slot409DoubleReSpinsModule>();
            // The double re-spins' giant sticky icons from free spins (no other module registers them).
            builder.RegisterModule<Slot409StickyIconsDoubleRsFromFsLogicModule>();
            builder.RegisterModule<Slot409RegularRsWithMultiplierModule>();
            builder.RegisterModule<Slot409DoubleRsWithMultiplierModule>();
            builder.RegisterModule<Slot409JackpotModule>();
            builder.RegisterModule<Slot409FastSpinModule>();
            // Empty in this class, so no fast spin data provider is added here beyond what
            // Slot409FastSpinModule registers.
            RegisterFastSpinDataProvider(builder);

            // ExternallyOwned keeps Autofac from disposing this controller when its scope ends, so
            // its owner has to release it. Registered after PaytableModule, it wins any single
            // resolve of PaytablePopupController that the module also registers.
            builder.RegisterType<DynamicPaytablePopupWithCloseSoundController<DynamicPaytablePopupWithArrowSounds>>()
                .As<PaytablePopupController>()
                .ExternallyOwned();

            // The groups' order only matters where two of them register the same service; then the
            // later one is the default.
            RegisterConfiguration(builder);
            RegisterReelEngine(builder);
            RegisterResponseProviders(builder);
            RegisterSpinRequestor(builder);
            RegisterConditions(builder);
            RegisterActionProviders(builder);
            RegisterWorkers(builder);
            RegisterAnimations(builder);
            RegisterScatLogic(builder);
            RegisterCashIcons(builder);
            RegisterAnticipation(builder);
            RegisterComponents(builder);

            // The fast spin module's button controller is made through the flow's controller factory, from this scope.
            builder.RegisterType<Slots.Common.Controllers.ControllerFactory>().As<Slots.Common.Controllers.IControllerFactory>().InstancePerLifetimeScope();
            builder.RegisterType<RunnerComponentsLauncherComponent>().InstancePerLifetimeScope();
            builder.RegisterType<UpdateComponent>().InstancePerLifetimeScope();
            // Asking for SlotCenteringComponent yields the layout variant, one per scope.
            builder.RegisterType<SlotCenteringComponentLayout>().As<SlotCenteringComponent>().InstancePerLifetimeScope();
            // Resolving DefaultIconModelComponent yields the multi-engine variant, so any consumer
            // of the base type gets this one.
            builder.RegisterType<MultiEngineRightIconModelWithoutRecreationComponent>().As<DefaultIconModelComponent>().InstancePerLifetimeScope();
            builder.RegisterType<LevelExperienceComponent>().InstancePerLifetimeScope();
            builder.RegisterType<SlotErrorHandler>().InstancePerLifetimeScope();
        }

        /// <summary>The game's state machine (a machine of 390's family registers its own: 430).</summary>
        protected virtual void RegisterStatemachine(ContainerBuilder builder)
        {
            builder.RegisterModule<Slot409StateMachineModule>();
        }

        /// <summary>The re-spins' common workers and the regular re-spins (a machine of 390's family registers its own: 430).</summary>
        protected virtual void RegisterRespinModule(ContainerBuilder builder)
        {
            builder.RegisterModule<Slot409ReSpinsCommonModule>();
            builder.RegisterModule<Slot409RegularReSpinsModule>();
        }

        /// <summary>The fast spin module's data provider serves, unless a machine of 390's family registers its own (430).</summary>
        protected virtual void RegisterFastSpinDataProvider(ContainerBuilder builder)
        {
        }

        /// <summary>The machine's configs are its own classes, one each a scope.</summary>
        private void RegisterConfiguration(ContainerBuilder builder)
        {
            // Each config is its own concrete type, so consumers must ask for the class itself;
            // within a scope they all get the same instance.
            builder.RegisterType<Slot409ParamsConfig>().InstancePerLifetimeScope();
            builder.RegisterType<Slot409IconsConfig>().InstancePerLifetimeScope();
            builder.RegisterType<Slot409ReelEnginesConfig>().InstancePerLifetimeScope();
            builder.RegisterType<Slot409GiantIconsConfig>().InstancePerLifetimeScope();
            builder.RegisterType<Slot409AnticipatorConfig>().InstancePerLifetimeScope();
            // The social jackpot's id in the answers: its integration's id (3), as the jackpot module maps it (a reading).
            builder.Register(c => new Shared.Slot.Components.Jackpot.Modular.JackpotModule.Config.Data.Type.JackpotTypeToIdMappingConfig
                {
                    TypeToIdMapping = new Dictionary<Shared.Slot.Components.Jackpot.NamedJackpot, int> { { Shared.Slot.Components.Jackpot.NamedJackpot.Social, 3 } }
                })
                .As<Shared.Slot.Components.Jackpot.Modular.JackpotModule.Config.Data.Type.IJackpotTypeToIdMappingConfig>()
                .InstancePerLifetimeScope();
            // The precog config is exposed only through IPrecogConfig, so resolving
            // Slot409PrecogConfig directly is not possible from this registration.
            builder.RegisterType<Slot409PrecogConfig>().As<IPrecogConfig>().InstancePerLifetimeScope();
            // One switcher config instance per scope answers all three services, so the condition
            // registrar and the slot switcher component, which ask for the concrete class, see the
            // same object as the engine-config consumers.
            builder.RegisterType<Slot409SwitcherConfig>()
                .AsSelf()
                .As<IDefaultSwitcherConfig>()
                .As<ISlotSwitcherEngineConfig>()
                .InstancePerLifetimeScope();

            // OnActivating: the params are built before anyone resolving them in the same resolve reads them.
            builder.RegisterType<Slot409SlotParams>()
                .As<IGraphicsSlotParams>()
                .InstancePerLifetimeScope()
                .OnActivating(h => h.Instance.PostConstruction());
        }

        private void RegisterReelEngine(ContainerBuilder builder)
        {
            // The delegate runs once, and the single instance is kept for the container's life, so
            // every IUpdatable consumer gets the same multi-reel engine object.
            builder.Register(c => c.Resolve<IMultiReelEngine>())
                .As<IUpdatable>()
                .SingleInstance();

            // One switcher instance per scope is exposed as itself, its base and its interface;
            // the switcher component below resolves the base and gets this object.
            builder.RegisterType<DefaultMultiModeSlotSwitcher>()
                .AsSelf()
                .As<MultiModeSlotSwitcherBase>()
                .As<IMultiModeSlotSwitcher>()
                .InstancePerLifetimeScope();
        }

        private void RegisterResponseProviders(ContainerBuilder builder)
        {
            // The machine's provider registrar is one IProviderRegistrar entry; it joins any
            // others the shared modules add when all registrars are resolved together.
            builder.RegisterType<Slot409MaasProviderRegistrar>().As<IProviderRegistrar>().InstancePerLifetimeScope();
            // A single instance for the whole container, unlike the scoped providers around it.
            builder.RegisterType<Api.ApiService.Slot409MaasRequestDtoConfiguration>().As<ZALVETIA.Machines.Shared.Maas.Request.DtoConfiguration.IMaasRequestDtoConfiguration>()
                .SingleInstance();
            // Route and response providers are registered as themselves only, so their consumers
            // request the concrete classes.
            builder.RegisterType<Slot409StartGameRouteProvider>().InstancePerLifetimeScope();
            builder.RegisterType<Slot409StartGameResponseProvider>().InstancePerLifetimeScope();
            builder.RegisterType<Slot409MaasSpinRouteProvider>().InstancePerLifetimeScope();
            builder.RegisterType<Slot409MaasSpinResponseProvider>().InstancePerLifetimeScope();
            builder.RegisterType<Slot409MaasFreeSpinRouteProvider>().InstancePerLifetimeScope();
            builder.RegisterType<Slot409MaasReSpinRouteProvider>().InstancePerLifetimeScope();
            // The convertors that turn answer data into the re-spin counter, chest, bowl and
            // multiplier models are registered as their concrete types.
            builder.RegisterType<Slot409ReSpinsCounterConvertor>().InstancePerLifetimeScope();
            builder.RegisterType<Slot409ChestConvertor>().InstancePerLifetimeScope();
            builder.RegisterType<Slot409BowlConvertor>().InstancePerLifetimeScope();
            builder.RegisterType<Slot409MultipliersConvertor>().InstancePerLifetimeScope();
            // The shared social jackpot bonus provider serves as the bonus convertor interface.
            builder.RegisterType<Shared.Slot.Components.Jackpot.Modular.SocialJackpotModule.SocialJackpotBonus.SocialJackpotBonusProvider>()
                .As<Shared.Slot.Components.Jackpot.Modular.SocialJackpotModule.SocialJackpotBonus.ISocialJackpotBonusConvertor>()
                .InstancePerLifetimeScope();
            builder.RegisterType<SlotMysteryIconProvider>().As<ISlotMysteryIconProvider>().InstancePerLifetimeScope();
            // Callers take the view reels modifier through its interface, so another
            // implementation can be registered in its place.
            builder.RegisterType<Slot409ViewReelsModifier>().As<ISlot409ViewReelsModifier>().InstancePerLifetimeScope();
        }

        /// <summary>The MAAS requestor's answer is split over the machine's engines by its reel mappings.</summary>
        private void RegisterSpinRequestor(ContainerBuilder builder)
        {
            // The MAAS requestor is registered only as itself, so the only
            // ISpinRequestor<SpinResponse> here is the decorator below, which wraps it.
            builder.RegisterType<MaasSpinRequestor>().InstancePerLifetimeScope();
            // Every dependency is resolved explicitly from the same scope; the decorator receives
            // the scoped MAAS requestor plus the multi-engine response holder, reel mapping,
            // engine, params and response provider.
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

        /// <summary>The registrar reads the single grid's and the double grid's sticky icons by their names.</summary>
        private void RegisterConditions(ContainerBuilder builder)
        {
            // The two sticky controllers have the same type, so only their position tells them
            // apart: the double re-spins' name comes first and the regular re-spins' second, and
            // swapping them still compiles. Lazy<T> defers building each controller until the
            // registrar reads its Value.
            builder.Register(c => new Slot409ConditionRegistrar(
                    c.Resolve<IResponseProvider<Slot409MaasSpinModel>>(),
                    c.Resolve<ReSpins.Counter.Slot409DoubleRsCounterProvider>(),
                    c.Resolve<Slot409ParamsConfig>(),
                    c.Resolve<Slot409SwitcherConfig>(),
                    c.Resolve<IResponseProvider<SpinResponse>>(),
                    c.Resolve<IStartGameResponseProvider>(),
                    c.ResolveNamed<System.Lazy<DefaultStickyIconsCompositeReelController>>(Slot409StickyDoubleRsLogicModule.StickyDoubleReSpins),
                    c.ResolveNamed<System.Lazy<DefaultStickyIconsCompositeReelController>>(Slot409StickyRegularRsLogicModule.StickyRegularReSpins),
                    c.Resolve<IMultiReelEngine>()))
                .As<IConditionRegistrar>()
                .InstancePerLifetimeScope();
            // A second IConditionRegistrar; both entries are kept, and a consumer of all
            // registrars gets both, while a single resolve gets this later one.
            builder.RegisterType<Slot409PrecogConditionRegistrar>().As<IConditionRegistrar>().InstancePerLifetimeScope();
        }

        private void RegisterActionProviders(ContainerBuilder builder)
        {
            // ResolvedParameter fills the constructor's IReelSoundModel with the registration
            // named "RegularSounds". Being only named, this provider is reachable solely by that
            // constant, and the stop worker below pulls it by the same name.
            builder.RegisterType<Slot409RegularStopActionProvider>()
                .WithParameter(ResolvedParameter.ForNamed<IReelSoundModel>("RegularSounds"))
                .Named<ISlotActionProvider>(Slot409RegularReSpinsModule.RegularStopActionProvider)
                .InstancePerLifetimeScope();
            // Same pattern with the "FreeSpinsSounds" model, registered as itself.
            builder.RegisterType<Slot409StopToScatterActionProvider>()
                .WithParameter(ResolvedParameter.ForNamed<IReelSoundModel>("FreeSpinsSounds"))
                .InstancePerLifetimeScope();
            // By its name for the re-spins' begin worker, as itself for the free spins' win lines worker.
            builder.RegisterType<Slot409WinLineActionProvider>()
                .WithParameter(ResolvedParameter.ForNamed<IReelSoundModel>("RegularSounds"))
                .Named<ISlotActionProvider>("RegularWinLinesActionProvider")
                .AsSelf()
                .InstancePerLifetimeScope();
            builder.RegisterType<Slot409PrecogController>().InstancePerLifetimeScope();
            // The shared precog animation provider backs the precog controller, which only hands
            // its action on.
            builder.RegisterType<PrecogAnimationProvider>().As<IPrecogAnimationProvider>().InstancePerLifetimeScope();
        }

        /// <summary>
        /// Registers only one worker, reachable by the name "MakeRequestToStop".
        /// </summary>
        private void RegisterWorkers(ContainerBuilder builder)
        {
            // The free spins' module's stop worker goes on to it where the spin is no free spin.
            builder.RegisterType<Slot409MakeRequestToStopWorker>()
                .WithParameter(ResolvedParameter.ForNamed<ISlotActionProvider>(Slot409RegularReSpinsModule.RegularStopActionProvider))
                .Named<IWorker>("MakeRequestToStop")
                .InstancePerLifetimeScope();
        }

        private void RegisterAnimations(ContainerBuilder builder)
        {
            // The machine's spin animation replaces RegularSpinAnimationComponent, and its sound
            // model comes from the "RegularSounds" registration.
            builder.RegisterType<Slot409MultiEngineRegularSpinAnimationComponent>()
                .As<RegularSpinAnimationComponent>()
                .WithParameter(ResolvedParameter.ForNamed<IReelSoundModel>("RegularSounds"))
                .InstancePerLifetimeScope();
            // The free spin animation is exposed only as the base FreeSpinAnimationComponent.
            builder.RegisterType<Slot409MultiEngineScaleFreeSpinAnimationComponent>()
                .As<FreeSpinAnimationComponent>()
                .InstancePerLifetimeScope();
            builder.RegisterType<Slot409IconAnimationController>().InstancePerLifetimeScope();
            builder.RegisterType<Slot409SoundController>().InstancePerLifetimeScope();
            builder.RegisterType<Slot409ReelBackgroundController>().InstancePerLifetimeScope();
            // The background icons setter lives in the re-spins' namespace but is registered here
            // with the animation helpers.
            builder.RegisterType<ReSpins.IconsSetter.Slot409BgIconsSetter>().InstancePerLifetimeScope();
        }

        /// <summary>The scatters fly to the bowl, which fills; the bowl's holder name is invented.</summary>
        private void RegisterScatLogic(ContainerBuilder builder)
        {
            builder.RegisterType<Slot409ScatterExecutionComponent>().InstancePerLifetimeScope();
            builder.RegisterType<Slot409ScatterExecutionController>().InstancePerLifetimeScope();
            builder.RegisterType<Slot409ScatController>().InstancePerLifetimeScope();
            builder.RegisterType<Slot409ScatDataProvider>().InstancePerLifetimeScope();
            // TypedParameter matches by type, so "scat_holder" fills the constructor's string
            // parameter; a second string parameter would receive the same value.
            builder.RegisterType<Slot409SingleScatController>()
                .WithParameter(TypedParameter.From("scat_holder"))
                .InstancePerLifetimeScope();
            // The bowl's progressive component and controllers are scoped together, so they share
            // one bowl state holder per scope.
            builder.RegisterType<Slot409BowlProgressiveComponent>().InstancePerLifetimeScope();
            builder.RegisterType<Slot409BowlProgressiveController>().InstancePerLifetimeScope();
            builder.RegisterType<Slot409BowlController>().InstancePerLifetimeScope();
        }

        /// <summary>The cash icons: the machine's cash icons are its chests (the sticky icons' chests' ids).</summary>
        private void RegisterCashIcons(ContainerBuilder builder)
        {
            // The scat icon list is read from the scope's single icons config at the moment this
            // component is built.
            builder.Register(c => new Slot409CashIconsComponent(
                    c.Resolve<IResponseProvider<Slot409MaasStartGameModel>>(),
                    c.Resolve<ICashIconsController>(),
                    c.Resolve<Slot409IconsConfig>().AllScatIcons))
                .InstancePerLifetimeScope();
            // One controller instance answers both the plain and the CashIconItem-typed cash icons
            // interfaces.
            builder.RegisterType<DefaultCashIconsController>()
                .As<ICashIconsController>()
                .As<ICashIconsController<CashIconItem>>()
                .InstancePerLifetimeScope();
            builder.RegisterType<Slot409GiantCashIconController>().InstancePerLifetimeScope();
            builder.RegisterType<Slot409GiantCashIconProvider>().InstancePerLifetimeScope();
            // The sticky icons' coin values (the re-spins' sticky controllers take it).
            builder.RegisterType<ReSpins.Sticky.Slot409StickyPriceProvider>().InstancePerLifetimeScope();
        }

        /// <summary>The scatters' anticipation, by the machine's anticipator config.</summary>
        private void RegisterAnticipation(ContainerBuilder builder)
        {
            builder.RegisterType<AnticipationComponent>().InstancePerLifetimeScope();
            builder.RegisterType<AnticipationProvider>().As<IAnticipationProvider>().InstancePerLifetimeScope();
            // The calculator config is taken from the anticipator config and exposed as the
            // declared type of CalculatorConfig, which the one-chance calculator can then take.
            builder.Register(c => c.Resolve<Slot409AnticipatorConfig>().CalculatorConfig).InstancePerLifetimeScope();
            builder.RegisterType<OneChanceCalculator>().As<IAnticipatorCalculator>().InstancePerLifetimeScope();
            // The predicate matches parameters whose type is exactly IList<int> and hands them the
            // scat icons; a List<int> or IEnumerable<int> parameter would not match.
            builder.RegisterType<AnticipationController>()
                .As<IAnticipationController>()
                .WithParameter((p, c) => p.ParameterType == typeof(IList<int>), (p, c) => c.Resolve<Slot409IconsConfig>().AllScatIcons)
                .InstancePerLifetimeScope();
            // The reel anticipator factory gets the same scat icon list by the same exact-type
            // rule.
            builder.RegisterType<Slot409AnticipatorFactory>()
                .As<IReelAnticipatorFactory>()
                .WithParameter((p, c) => p.ParameterType == typeof(IList<int>), (p, c) => c.Resolve<Slot409IconsConfig>().AllScatIcons)
                .InstancePerLifetimeScope();
        }

        /// <summary>The builder's components that take what no shared module gives.</summary>
        private void RegisterComponents(ContainerBuilder builder)
        {
            // Built with the scat icons and three fixed state names, passed in the order the
            // component's constructor takes them.
            builder.Register(c => new LandedIconComponent(c.Resolve<Slot409IconsConfig>().AllScatIcons, "anim", "anim", "default"))
                .InstancePerLifetimeScope();
            // Reuses the 367 machine's composite landing animator, the variant without delay.
            builder.RegisterType<Slot367CompositeLandingAnimatorComponentWithoutDelay>().InstancePerLifetimeScope();
            builder.RegisterType<DefaultSlotStopPressedProvider>().InstancePerLifetimeScope();
            builder.RegisterType<DefaultSlotFastStopComponent>().InstancePerLifetimeScope();
            // The tooltip is bound to the "btn_info" touch area from the touch area provider.
            builder.Register(c => new InfoTooltipComponent(c.Resolve<ITouchAreaProvider>(), "btn_info")).InstancePerLifetimeScope();
            builder.RegisterType<Slot409TotalWinAnimationComponent>().InstancePerLifetimeScope();
            // The switcher component gets the regular mode's value (0 in Slot409SwitcherConfig),
            // the scoped switcher registered as MultiModeSlotSwitcherBase, and the game state
            // machine.
            builder.Register(c => new Slot409SlotSwitcherComponent(c.Resolve<Slot409SwitcherConfig>().RegularSlotMode,
                    c.Resolve<MultiModeSlotSwitcherBase>(), c.Resolve<ZALVETIA.Machines.Core.BaseGame.GenericStateMachine.IGameStateMachine<SpinResponse>>()))
                .InstancePerLifetimeScope();
            // The background's node and its states are invented (no file names them).
            builder.Register(c => new CustomBackgroundComponent("background", "regular", "free_spins", "respins")).InstancePerLifetimeScope();
            // The three reel spin sound names go to the component in its constructor's order.
            builder.Register(c => new AutoSpinsFreeSpinsSoundComponent(c.Resolve<SlotStateListenerComponent>(), "reels_spin_2", "reels_spin_1", "reels_spin_3"))
                .InstancePerLifetimeScope();
            // UsingConstructor with no types picks the parameterless constructor, so Autofac does
            // not choose a constructor with more parameters that it could fill.
            builder.RegisterType<MultiEngineIconsDrawOrderComponent>().UsingConstructor().InstancePerLifetimeScope();
        }
    }
}

/*
 * Builds the Autofac container for one multi-engine slot game by layering feature modules and this
 * game's own registrations on top of the base multi-engine module. Load calls base.Load first,
 * then registers sub-modules and direct types, then calls the Register helpers that group
 * configuration, reel engine, server providers, spin requestor, action providers, transitions,
 * workers, footer, sounds, conditions, error handling, cash icons and precognition. Most services
 * live once per lifetime scope, and many of them share instances through several service types.
 * Workers are wired by string names from the nested Workers and ActionProviders classes and joined
 * into composites. Transition and state controllers then attach those composites to state-machine
 * transitions and states.
 */
using Autofac;
using Autofac.Core;
using ZALVETIA.Machines.Core;
using ZALVETIA.Machines.Core.Conditions;
using ZALVETIA.Machines.Core.Sounds;
using ZALVETIA.Machines.Shared;
using ZALVETIA.Machines.Shared.BootstrapperModules;
using ZALVETIA.Machines.Shared.Maas.Modules;
using ZALVETIA.Machines.Shared.Slot;
using ZALVETIA.Machines.Shared.Slot.Anticipation.Calculator;
using ZALVETIA.Machines.Shared.Slot.Anticipation.Config;
using ZALVETIA.Machines.Shared.Slot.BuyBonus.Module;
using ZALVETIA.Machines.Shared.Popups.Paytable;
using ZALVETIA.Machines.Shared.Popups.Jackpot.Mapping;
using ZALVETIA.Machines.Shared.Slot.AsyncCommunication.Components;
using ZALVETIA.Machines.Shared.Slot.Common.Environment;
using ZALVETIA.Machines.Shared.Slot.Components.InfoTooltip;
using ZALVETIA.Machines.Shared.Slot.Components.CashIcons;
using ZALVETIA.Machines.Shared.Slot.Config;
using ZALVETIA.Machines.Shared.Slot.ErrorHandling;
using ZALVETIA.Machines.Shared.Slot.Footer.FastStop;
using ZALVETIA.Machines.Shared.Slot.Footer.WinAmount;
using ZALVETIA.Machines.Shared.Slot.MegaWays;
using ZALVETIA.Machines.Shared.Slot.MegaWays.Api;
using ZALVETIA.Machines.Shared.Slot.MultiEngine;
using ZALVETIA.Machines.Shared.Slot.MultiEngine.IconModel;
using ZALVETIA.Machines.Shared.Slot.MultiEngine.SlotSwitch;
using ZALVETIA.Machines.Shared.Slot.Precog;
using ZALVETIA.Machines.Shared.Slot.TopTapesReplacer;
using ZALVETIA.Machines.Shared.Slot.EnvironmentComponents;
using ZALVETIA.Machines.Shared.Slot.EnvironmentComponents.Decorators;
using ZALVETIA.Machines.Shared.Slot.MinimalSlotGame.Extras;
using ZALVETIA.Machines.Slot.SlotEventSenders;
using ZALVETIA.Machines.Core.BaseGame.GameStateMachine;
using ZALVETIA.Machines.Core.BaseGame.GameStateMachine.Transitions;
using ZALVETIA.Machines.Core.BaseGame.GenericStateMachine;
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Shared.Slot.SlotCommon;
using ZALVETIA.Machines.Shared.Slot.SlotCommon.GameStateMachine.State;
using ZALVETIA.Machines.Shared.Slot.SlotCommon.GameStateMachine.Transitions;
using ZALVETIA.Machines.Shared.Slot.WorkersInfra.StateMachine;
using ZALVETIA.Machines.Shared.Slot.WorkersInfra.Workers;
using ZALVETIA.Machines.Shared.Maas.Common;
using ZALVETIA.Machines.Shared.Maas.Providers;
using ZALVETIA.Machines.Shared.Maas.Request.DtoConfiguration;
using ZALVETIA.Machines.Slot.Slot;
using ZALVETIA.Machines.Slot.Slot.Slot424;
using ZALVETIA.Machines.Slot.Slot.Slot424.MultiEngineEnumerator;
using ZALVETIA.Machines.Slot.Slot.Slot424.MultiEngine.Actions;
using ZALVETIA.Machines.Slot.Slot.Slot383.FastStop;
using ZALVETIA.Machines.Slot.Slot.Slot424.ReelEngine;
using ZALVETIA.Machines.Slot.Slot.Slot424.Api.ApiService;
using ZALVETIA.Machines.Slot.Slot.Slot424.Model;
using ZALVETIA.Machines.Slot.Slot.Slot424.Configs;
using ZALVETIA.Machines.Slot.Slot.Slot424.Conditions;
using ZALVETIA.Machines.Slot.Slot.Slot424.MegaWays;
using ZALVETIA.Machines.Slot.Slot.Slot424.Providers;
using ZALVETIA.Machines.Slot.Slot.Slot424.Providers.BoostFeature;
using ZALVETIA.Machines.Slot.Slot.Slot424.Providers.FreeSpins;
using ZALVETIA.Machines.Slot.Slot.Slot424.Providers.Respins;
using ZALVETIA.Machines.Slot.Slot.Slot424.Providers.StartGame;
using ZALVETIA.Machines.Slot.Slot.Slot424.Providers.Spin;
using ZALVETIA.Machines.Slot.Slot.Slot355.Providers.Sticky;
using ZALVETIA.Machines.Slot.Actions;
using ZALVETIA.Machines.Slot.Actions.Lines;
using ZALVETIA.Machines.Slot.Actions.Lines.Animations;
using ZALVETIA.Machines.Slot.Components;
using ZALVETIA.Machines.Slot.EnvironmentComponents;
using ZALVETIA.Machines.Slot.Footer;
using ZALVETIA.Machines.Slot.MultiEngine;
using ZALVETIA.Machines.Slot.ReelNetAPI;
using ZALVETIA.Machines.Slot.SlotCommon;
using ZALVETIA.Machines.Slot.Slot.Slot424.Features.Respins.Background;
using ZALVETIA.Machines.Slot.Slot.Slot424.Components;
using ZALVETIA.Machines.Slot.Slot.Slot424.Footer;
using ZALVETIA.Machines.Slot.Slot.Slot424.SpinRequestor;
using ZALVETIA.Machines.Slot.Slot.Slot424.Workers;
using ZALVETIA.Machines.Slot.Slot.Slot424.DynamicReelEngines;
using ZALVETIA.Machines.Slot.Slot.Slot424.ActionProviders;
using ZALVETIA.Machines.Slot.RespinsSlot.Transitions;
using ZALVETIA.Machines.Slot.Slot.Slot424.Sounds;
using Slots.Common.StagesBase;

namespace ZALVETIA.Machines.Slot.Slot.Slot424.Module
{
	/// <summary>
	/// The slot424 maas builder module.
	/// </summary>
	public class Slot424MaasBuilderModule : MultiEngineComponentsBuilderModule
	{
		#region Protected methods

		/// <summary>
		/// Runs when the module is registered with a ContainerBuilder. In Autofac, the last
		/// registration of a service becomes its default, so the order of calls in this method
		/// decides which implementation wins when a service is registered more than once.
		/// </summary>
		protected override void Load (ContainerBuilder builder)
		{
			// Base registrations go in first, so every registration below for the same service
			// type replaces the base one as the default.
			base.Load (builder);

			builder.RegisterModule<MaasCommonSlotBuilderModule>( );
			builder.RegisterModule<Slot424MaasModule>( );
			builder.RegisterModule<PaytableModule>( );
			builder.RegisterModule<Slot424FakeReelsModule>( );
			builder.RegisterModule<Slot424StateMachineModule>( );
			builder.RegisterModule<Slot424FreeSpinsModule>( );
			builder.RegisterModule<Slot424ReSpinsModule>( );
			// The jackpot module takes its dependency id from SetJackpotDependencyId, which is
			// virtual. A derived builder can register the same jackpot module under another id
			// without rewriting Load.
			builder.RegisterModule (new Slot424JackpotModule(SetJackpotDependencyId( ) ) );
			builder.RegisterModule<Slot424FastSpinMaasModule>( );
			builder.RegisterModule<Slot424LandingModule>( );
			builder.RegisterModule<Slot424AnticipationModule>( );
			builder.RegisterModule<DefaultBuyBonusConfigurationModule>( );
			builder.RegisterModule<Slot424BowlModule>( );
			builder.RegisterModule<Slot424ScatModule>( );
			builder.RegisterModule<Slot424InstantWinModule>( );
			builder.RegisterModule<MegaWaysModule>( );
			// Supplies the game-specific ways data to the shared MegaWays module registered on the
			// line before, with one instance per scope.
			builder.RegisterType<Slot424MegaWaysDataProvider>( ).As<IMegaWaysDataProvider>( ).InstancePerLifetimeScope( );
			builder.RegisterModule<Slot424DynamicReelEngineModule>( );

			// ExternallyOwned means the container never disposes the paytable controller. Its
			// owner must release it.
			builder.RegisterType<DynamicPaytablePopupWithCloseSoundController<DynamicPaytablePopupWithArrowSounds>>().As<PaytablePopupController>().ExternallyOwned();
			builder.RegisterType<Slot424BackgroundController>( ).InstancePerLifetimeScope( );
			// The TypedParameter fills the controller's string constructor parameter with the
			// literal asset name, which no other registration could supply.
			builder.RegisterType<Slot424CustomBackgroundController>( )
				.WithParameter( new TypedParameter (typeof(string), "reel_bg_0") )
				.InstancePerLifetimeScope( );
			builder.RegisterType<RunnerComponentsLauncherComponent>( )
				.InstancePerLifetimeScope( );
			builder.RegisterType<UpdateComponent>( )
				.InstancePerLifetimeScope( );
			builder.RegisterType<SlotCenteringComponentLayout>( ).As<SlotCenteringComponent>( )
				.InstancePerLifetimeScope( );
			builder.RegisterType<MultiEngineRightIconModelWithoutRecreationComponent>( ).As<DefaultIconModelComponent>( )
				.InstancePerLifetimeScope( );
			builder.RegisterType<Slot424CustomBackgroundComponent>( )
				.InstancePerLifetimeScope( );
			builder.RegisterType<LevelExperienceComponent>( )
				.InstancePerLifetimeScope( );
			// The IReelSoundModel parameter is bound to the registration named "FreeSpinsSounds"
			// instead of the default one. The free-spin animation below uses the same binding,
			// while the regular-spin providers and the scatter worker use "RegularSounds".
			builder.RegisterType<Slot424MultiEngineScatterAnimationComponent>( )
				.As<ScatterAnimationComponent>( )
				.WithParameter(ResolvedParameter.ForNamed<IReelSoundModel>("FreeSpinsSounds"))
				.InstancePerLifetimeScope( );

			builder.RegisterType<Slot424MultiEngineFreeSpinAnimationComponent>( )
				.As<FreeSpinAnimationComponent>( )
				.WithParameter(ResolvedParameter.ForNamed<IReelSoundModel>("FreeSpinsSounds"))
				.InstancePerLifetimeScope( );

			// The tooltip's string constructor argument is fixed to the button name "btn_info".
			builder.RegisterType<InfoTooltipComponent>( )
				.WithParameter (new TypedParameter (typeof(string), "btn_info"))
				.InstancePerLifetimeScope( );
			builder.RegisterType<Slot424SpinGameLogicComponentListener>( ).As<SpinGameLogicComponentListener>( )
				.InstancePerLifetimeScope( );
			// A single registration is exposed both as the interface and as its concrete type, so
			// both resolve to the same instance within a scope.
			builder.RegisterType<DefaultSlotStopPressedProvider>( ).As<ISlotStopPressedProvider>( ).AsSelf( )
				.InstancePerLifetimeScope( );
			builder.RegisterType<DefaultSlotFastStopComponent>( )
				.InstancePerLifetimeScope( );

			// These helpers only add registrations, and Autofac resolves nothing until a service
			// is requested. Their order therefore matters only where two of them register the same
			// service.
			RegisterConfiguration (builder);
			RegisterReelEngine (builder);
			RegisterResponseProviders (builder);
			RegisterSpinRequestor (builder);
			RegisterActionProviders (builder);
			RegisterTransitions (builder);
			RegisterWorkers (builder);
			RegisterFooter (builder);
			RegisterSounds (builder);
            RegisterConditions (builder);
			RegisterErrorHandlers(builder);
			RegisterCashIcons (builder);
			RegisterPrecog (builder);
		}

		/// <summary>
		/// Returns the id passed to Slot424JackpotModule. Overrides change which jackpot dependency
		/// that module is registered for.
		/// </summary>
		protected virtual string SetJackpotDependencyId ()
		{
			return "Slot424MegaJackpot";
		}

		/// <summary>
		/// The main game config is loaded once per scope. Each sub-config registration below reads
		/// a property of that cached instance, so all of them come from the same load.
		/// </summary>
		void RegisterConfiguration (ContainerBuilder builder)
		{
			builder.RegisterType<DefaultParamsConfig>( )
				.InstancePerLifetimeScope( );
			// The config is loaded by the id held in ICurrentSlotIdStorage at the moment of first
			// resolution in a scope. It is loaded again only in a new scope.
			builder.Register (c => c.Resolve<ISlotConfigManager> ( ).LoadCustomConfig<Slot424MainConfig> (c.Resolve<ICurrentSlotIdStorage> ( ).CurrentSlotId))
				.InstancePerLifetimeScope( );
			// The slot params are exposed under two service types, which share one instance.
			// OnActivated calls PostConstruction after the constructor finishes, before any
			// consumer receives the instance.
			builder.RegisterType<Slot424SlotParams>( ).As<MultiEngineSlotParams>( ).As<IGraphicsSlotParams>( )
				.InstancePerLifetimeScope( )
				.OnActivated (h => h.Instance.PostConstruction( ));
			// A lambda registration is exposed as the property's own type. Consumers of that type
			// get the sub-config object held by the main config.
			builder.Register (c => c.Resolve<Slot424MainConfig> ( ).IconsConfig)
				.InstancePerLifetimeScope ();
			builder.Register (c => c.Resolve<Slot424MainConfig> ( ).ReSpinsConfig)
				.InstancePerLifetimeScope ();
			builder.Register (c => c.Resolve<Slot424MainConfig> ( ).ParamsConfig)
				.InstancePerLifetimeScope( );
			builder.Register (c => c.Resolve<Slot424MainConfig> ( ).AnticipationConfig)
				.InstancePerLifetimeScope( );
			builder.Register (c => c.Resolve<Slot424MainConfig> ( ).AnticipationConfig.AnticipationCalculatorConfig)
				.InstancePerLifetimeScope( );
			// Calling As without AsSelf exposes this object only as IAnticipationConfig, so
			// resolving its concrete type would fail. The SwitcherConfig and JackpotsConfig
			// registrations below add AsSelf to keep both.
			builder.Register (c => c.Resolve<Slot424MainConfig> ( ).AnticipationConfig.AnticipationConfiguration)
				.As<IAnticipationConfig>( )
				.InstancePerLifetimeScope( );
			builder.Register (c => c.Resolve<Slot424MainConfig> ( ).SwitcherConfig)
				.AsSelf( )
				.As<IDefaultSwitcherConfig>( )
				.InstancePerLifetimeScope( );
			builder.Register (c => c.Resolve<Slot424MainConfig> ( ).JackpotsConfig)
				.AsSelf( )
				.As<IJackpotPopupTypeMapping>( )
				.InstancePerLifetimeScope( );
		}

		/// <summary>
		/// Groups the icon enumerator, reel engine and action-plan builder registrations used by
		/// the multi-engine reels.
		/// </summary>
		void RegisterReelEngine (ContainerBuilder builder)
		{
			builder.RegisterType<Slot424MultiEngineIconEnumeratorComponent>( ).As<IconEnumeratorComponent>( )
				.InstancePerLifetimeScope( );
			// The multi-reel engine is also exposed as IUpdatable. SingleInstance caches the first
			// engine resolved through this registration for the container's whole life, whatever
			// scope later asks for it.
			builder.Register (c => c.Resolve<IMultiReelEngine> ( ))
				.As<IUpdatable>( )
				.SingleInstance( );
			// The TypedParameter fills the component's bool constructor parameter with true.
			builder.RegisterType<Slot424MultiEngineReelEngineComponent>( ).As<ReelEngineComponentBase>( )
				.WithParameter (new TypedParameter (typeof(bool), true))
				.InstancePerLifetimeScope( );
			// The reels game's spin plays every engine on its part of the view (the slot's engine is reel 0 at one height).
			builder.RegisterType<MultiEngineActionPlanBuilderComponent>( ).As<BaseActionPlanBuilderComponent>( )
				.InstancePerLifetimeScope( );
		}

		/// <summary>
		/// Conditions are registered through Slot424ConditionRegistrar, which is exposed only as
		/// IConditionRegistrar.
		/// </summary>
		void RegisterConditions (ContainerBuilder builder)
		{
			builder.RegisterType<Slot424ConditionRegistrar>( ).As<IConditionRegistrar>( )
				.InstancePerLifetimeScope( );
		}

		void RegisterSounds (ContainerBuilder builder)
		{
			// The component is built by hand so that its three sound names can be passed along
			// with the resolved state listener.
			builder.Register(c=> new AutoSpinsFreeSpinsSoundComponent(c.Resolve<SlotStateListenerComponent>(), "reels_spin_2", "reels_spin", "reels_spin_3"))
				.InstancePerLifetimeScope( );
            builder.RegisterType<Slot424SoundController>( )
                .InstancePerLifetimeScope( );
		}

		/// <summary>
		/// Groups the footer win-amount controller, footer component, total-win animation and
		/// footer event sender.
		/// </summary>
		void RegisterFooter (ContainerBuilder builder)
		{
			// The no-zero-value controller is exposed under four footer types, which share one
			// instance per scope. Its string constructor parameter receives the literal text
			// exactly as written, double spaces included.
			builder.RegisterType<FooterWinAmountNoZeroValueController>( )
				.As<FooterWinAmountController>( )
				.As<IFooterWinAmountController>( )
				.As<IFooterWinAmountCalculatorController>( )
				.WithParameter (new TypedParameter (typeof(string), "Good  Luck  !"))
				.InstancePerLifetimeScope( );
			// The footer component is a generic wrapper type closed over another footer type, and
			// only the outer type is exposed as FooterComponent.
			builder.RegisterType<Slot424DefaultFooterWithGameStateMachineWithText<Slot424DefaultFooterWithTotalWinWithoutLinesWithText>>( ).As<FooterComponent>( )
				.InstancePerLifetimeScope( );
			builder.RegisterType<Slot424TotalWinAnimationComponentNew>( ).As<TotalWinAnimationComponentNew>( )
				.InstancePerLifetimeScope( );
			builder.RegisterType<Slot424FooterEventSenderComponent>( ).As<FooterEventSenderComponent>( )
				.InstancePerLifetimeScope( );
		}

		/// <summary>
		/// Action providers are registered under names so that workers can pick the exact provider
		/// through a keyed parameter. The regular-sound model is bound into each of them.
		/// </summary>
		void RegisterActionProviders (ContainerBuilder builder)
		{
			// Named registrations are string-keyed registrations in Autofac, so the SlotStart
			// worker can reach this provider with ResolvedParameter.ForKeyed and the
			// StartRegularSpin string.
			builder.RegisterType<Slot424StartRegularSpinActionProvider>( ).AsSelf( ).Named<ISlotActionProvider>(ActionProviders.StartRegularSpin)
				.WithParameter (ResolvedParameter.ForNamed<IReelSoundModel>("RegularSounds"))
				.InstancePerLifetimeScope( );
			// One registration is reachable by name, by concrete type and by the Regular spin-type
			// key, and all three share one instance per scope. The SlotMakeRequestToStop worker
			// receives it through that spin-type key.
			builder.RegisterType<Slot424StopRegularSpinActionProvider>( ).Named<ISlotActionProvider>(ActionProviders.StopRegularSpin).AsSelf( ).Keyed<ISlotActionProvider>(ZALVETIA.Machines.Shared.Slot.Config.NRE.SpinType.Regular)
				.WithParameter (ResolvedParameter.ForNamed<IReelSoundModel>("RegularSounds"))
				.InstancePerLifetimeScope( );
			builder.RegisterType<Slot424DynamicReelEnginesStopRegularSpinActionProvider>( ).Named<ISlotActionProvider>(ActionProviders.StopRegularSpinMegaWays).AsSelf( )
				.WithParameter (ResolvedParameter.ForNamed<IReelSoundModel>("RegularSounds"))
				.InstancePerLifetimeScope( );
			// Exposed through the generic action-provider interface for WinLineActionType, so it
			// serves consumers that ask for win-line actions.
			builder.RegisterType<Slot424RegularWinLineActionProvider>( ).AsSelf( ).As<ISlotActionProvider<WinLineActionType>>( )
				.WithParameter (ResolvedParameter.ForNamed<IReelSoundModel>("RegularSounds"))
				.InstancePerLifetimeScope( );
		}

		/// <summary>
		/// Groups the server-facing registrations: the provider registrar, request DTO
		/// configuration, route and response providers, convertors, milestone providers and
		/// sticky-icon providers.
		/// </summary>
		void RegisterResponseProviders (ContainerBuilder builder)
		{
			builder.RegisterType<Slot424MaasProviderRegistrar>( ).As<IProviderRegistrar>( )
				.InstancePerLifetimeScope( );
			// The request DTO configuration is the only entry in this group registered with
			// SingleInstance. One instance is shared by every scope of the container.
			builder.RegisterType<Slot424MaasRequestDtoConfiguration>( )
				.As<IMaasRequestDtoConfiguration>( ).SingleInstance( );
			builder.RegisterType<Slot424StartGameRouteProvider>( )
				.InstancePerLifetimeScope( );
			builder.RegisterType<Slot424StartGameResponseProvider>( )
				.InstancePerLifetimeScope( );
			builder.RegisterType<Slot424MaasSpinResponseProvider>( )
				.InstancePerLifetimeScope( );
			builder.RegisterType<Slot424MaasSpinRouteProvider>( )
				.InstancePerLifetimeScope( );
			builder.RegisterType<Slot424MaasFreeSpinRouteProvider>( )
				.InstancePerLifetimeScope( );
			builder.RegisterType<Slot424MaasReSpinRouteProvider>( )
				.InstancePerLifetimeScope( );
			builder.RegisterType<WaysCountConvertor>( )
				.InstancePerLifetimeScope( );
			builder.RegisterType<MilestoneConfigurationProvider>( )
				.InstancePerLifetimeScope( );
			builder.RegisterType<MilestoneStateProvider>( )
				.InstancePerLifetimeScope( );
			builder.RegisterType<MilestoneUpdateProvider>( )
				.InstancePerLifetimeScope( );
			builder.RegisterType<Slot424MultiplierConvertor>( )
				.InstancePerLifetimeScope( );
			// The sticky-icon providers reused here from another game's namespace are registered
			// AsSelf only.
			builder.RegisterType<Slot355NewStickyIconsProvider>().AsSelf()
				.InstancePerLifetimeScope( );
			builder.RegisterType<Slot355PreviousStickyIconsProvider>().AsSelf()
				.InstancePerLifetimeScope( );
		}

	    
		/// <summary>
		/// The plain Maas requestor is registered first because the multi-engine requestor below
		/// resolves it as one of its constructor arguments.
		/// </summary>
		void RegisterSpinRequestor (ContainerBuilder builder)
		{
			builder.RegisterType<MaasSpinRequestor>( )
                .InstancePerLifetimeScope( );
			// The requestor is built with an explicit constructor call. All its arguments are
			// resolved from the container except the final literal -1, which is passed as written.
			// Consumers see it only as ISpinRequestor of SpinResponse.
			builder.Register (c =>
				new Slot424MultiEngineSpinRequestor (
					c.Resolve<IStageHolder>( ),
					c.Resolve<DefaultParamsConfig>( ),
					c.Resolve<Slot424DynamicReelEnginesProcessor>( ),
					c.Resolve<MaasSpinRequestor>( ),
					c.Resolve<IMultiEngineResponseHolder>( ),
					c.Resolve<IMultiEngineReelMapping>( ),
					c.Resolve<IMultiReelEngine>( ),
					c.Resolve<IMultiEngineSlotParams>( ),
					c.Resolve<IResponseProvider<SpinResponse>>( ),
					-1
				)
			).As<ISpinRequestor<SpinResponse>>( )
				.InstancePerLifetimeScope( );
		}

		/// <summary>
		/// Groups the cash-icons controller and the component that uses it.
		/// </summary>
		void RegisterCashIcons (ContainerBuilder builder)
		{
			builder.RegisterType<DefaultCashIconsController>( ).As<ICashIconsController>( )
				.InstancePerLifetimeScope( );
			// The component's arguments are the controller registered just above, the CashIcons
			// section of the main config's IconsConfig, and the start-game model provider. All
			// three are resolved each time a scope first creates the component.
			builder.Register (c => new Slot424CashIconsComponent (
				c.Resolve<ICashIconsController> ( ),
				c.Resolve<Slot424MainConfig> ( ).IconsConfig.CashIcons,
                c.Resolve<IResponseProvider<Slot424MaasStartGameModel>>()
			))
				.InstancePerLifetimeScope( );
		}

		/// <summary>
		/// Registers the precog animation provider, and exposes the PrecogConfig section of the
		/// main config under its own type and under IPrecogConfig.
		/// </summary>
		void RegisterPrecog (Autofac.ContainerBuilder builder)
		{
			builder.RegisterType<PrecogAnimationProvider>( ).As<IPrecogAnimationProvider>( )
				.InstancePerLifetimeScope( );
			builder.Register (c => c.Resolve<Slot424MainConfig> ( ).PrecogConfig)
				.AsSelf( )
				.As<IPrecogConfig>( )
				.InstancePerLifetimeScope( );
		}

		/// <summary>
		/// The slot error handler is registered as its concrete type only, once per scope.
		/// </summary>
		void RegisterErrorHandlers (Autofac.ContainerBuilder builder)
		{
			builder.RegisterType<SlotErrorHandler>( )
				.InstancePerLifetimeScope( );
		}

		/// <summary>
		/// Workers are stored under string names, and the composites below look them up through
		/// ResolveNamed inside lambdas. Each lookup runs only when the composite itself is
		/// resolved, so a composite can reference a worker registered later in this method. A name
		/// registered nowhere fails only at that resolve.
		/// </summary>
		void RegisterWorkers (Autofac.ContainerBuilder builder)
		{
			builder.RegisterType<SlotActionWorker>( ).Named<IWorker>(Workers.SlotStart)
				.WithParameter (ResolvedParameter.ForKeyed<ISlotActionProvider>(ActionProviders.StartRegularSpin))
				.InstancePerLifetimeScope( );
			// The worker's action-provider parameter is bound to the provider keyed by the Regular
			// spin type, which is the StopRegularSpin registration.
			builder.RegisterType<Slot424MakeRequestToStopWorker>( ).Named<IWorker>(Workers.SlotMakeRequestToStop)
				.WithParameter (ResolvedParameter.ForKeyed<ISlotActionProvider>(ZALVETIA.Machines.Shared.Slot.Config.NRE.SpinType.Regular))
				.InstancePerLifetimeScope( );
			// These three workers have no lifetime call, so Autofac's default gives a new instance
			// for every resolve. The InstantWinState worker inside CompositeScatterWorker and the
			// one bound to the InstantWinState state controller are therefore separate objects.
			builder.RegisterType<Slot424InstantWinWorker>( ).Named<IWorker>("InstantWinState");
			builder.RegisterType<Slot424FlyActionWorker>( ).Named<IWorker>(Workers.FlyActionWorker);
			builder.RegisterType<Slot424FlyAndWaitForActionWorker>( ).Named<IWorker>(Workers.FlyAndWaitForActionWorker);
			builder.RegisterType<Slot424WaitReelsStopWorker>( ).Named<IWorker>(Workers.WaitReelsStop)
				.InstancePerLifetimeScope( );
			// The top-tapes replacer worker is built with the regular icons from the main config's
			// IconsConfig.
			builder.Register (c => new MultiEngineTopTapesReplacerWorker (
				c.Resolve<IMultiEngineTopTapesReplacer>( ),
				c.Resolve<Slot424MainConfig>( ).IconsConfig.RegularIcons))
				.Named<IWorker>(Workers.MultiEngineTopTapesReplacerWorker)
				.InstancePerLifetimeScope( );
			// The composite wraps only SlotMakeRequestToStop. The three MakeRequest-to-Stop
			// transitions all use it, so they share one instance per scope.
			builder.Register (c => new CompositeSeriesWorker (new IWorker[]
				{
					c.ResolveNamed<IWorker>(Workers.SlotMakeRequestToStop)
				}))
				.Named<IWorker>(Workers.CompositeSlotStop)
				.InstancePerLifetimeScope( );
			// "ExtraWin" waits for the reels to stop, then updates the footer to idle only while
			// the IsNotFreeSpinsStart condition holds, and then processes the extra-win popup. The
			// array order is the order the composite receives its workers.
			builder.Register (c => new CompositeSequenceWorker (new IWorker[]
				{
					c.ResolveNamed<IWorker>(Workers.WaitReelsStop),
					new SingleConditionalWorker (c.ResolveNamed<IWorker>("Footer_UpdateState_ToIdleSpin"), c.Resolve<IConditionProvider>( ), "IsNotFreeSpinsStart"),
					c.ResolveNamed<IWorker>("Popup_ExtraWin_ProcessWin")
				}))
				.Named<IWorker>("ExtraWin")
				.InstancePerLifetimeScope( );
			// The scatter composite lists the footer busy state, reel-stop wait, fly action, and a
			// conditional instant win. Then come the footer update and win lines, a conditional
			// ExtraWin, a conditional footer idle, extra-spins indicator and free-spins popup, and
			// last a BeginFreeSpin step that runs only when IsFreeSpinsStart holds.
			builder.Register (c => new CompositeSeriesWorker (new IWorker[]
				{
					c.ResolveNamed<IWorker>("Footer_UpdateState_ToBusyStop"),
					c.ResolveNamed<IWorker>(Workers.WaitReelsStop),
					c.ResolveNamed<IWorker>(Workers.FlyActionWorker),
					new SingleConditionalWorker (c.ResolveNamed<IWorker>("InstantWinState"), c.Resolve<IConditionProvider>( ), "IsInstantWinTriggered"),
					c.ResolveNamed<IWorker>(Workers.UpdateFooterWorker),
					c.ResolveNamed<IWorker>(Workers.WinLinesWorker),
					new SingleConditionalWorker (c.ResolveNamed<IWorker>("ExtraWin"), c.Resolve<IConditionProvider>( ), "IsExtraWin"),
					new SingleConditionalWorker (c.ResolveNamed<IWorker>("Footer_UpdateState_ToIdleSpin"), c.Resolve<IConditionProvider>( ), "IsNotFreeSpinsStart"),
					c.ResolveNamed<IWorker>("Indicator_PlayExtraSpins"),
					c.ResolveNamed<IWorker>("Popup_TriggerFreeSpins_ShowPopup"),
					new SingleConditionalWorker (c.ResolveNamed<IWorker>(Workers.BeginFreeSpin), c.Resolve<IConditionProvider>( ), "IsFreeSpinsStart")
				}))
				.Named<IWorker>(Workers.CompositeScatterWorker)
				.InstancePerLifetimeScope( );
			// The regular spin-to-idle composite waits for the reels, runs the fly action, and
			// conditionally sets the footer to idle. It ends by grouping win lines and the footer
			// update in one CompositeParallelWorker, which takes the place of a single step in the
			// series.
			builder.Register (c => new CompositeSeriesWorker (new IWorker[]
				{
					c.ResolveNamed<IWorker>(Workers.WaitReelsStop),
					c.ResolveNamed<IWorker>(Workers.FlyActionWorker),
					new SingleConditionalWorker (c.ResolveNamed<IWorker>("Footer_UpdateState_ToIdleSpin"), c.Resolve<IConditionProvider>( ), "IsNotFreeSpinsStart"),
					new CompositeParallelWorker (new IWorker[]
					{
						c.ResolveNamed<IWorker>(Workers.WinLinesWorker),
						c.ResolveNamed<IWorker>(Workers.UpdateFooterWorker)
					})
				}))
				.Named<IWorker>(Workers.RegularSpinToIdleWorker)
				.InstancePerLifetimeScope( );
			builder.RegisterType<Slot424WinLinesWorker>( ).Named<IWorker>(Workers.WinLinesWorker)
				.InstancePerLifetimeScope( );
			builder.RegisterType<Slot424UpdateFooterWorker>( ).Named<IWorker>(Workers.UpdateFooterWorker)
				.InstancePerLifetimeScope( );
			// The scatter animation worker gets the "RegularSounds" model bound to its
			// IReelSoundModel parameter, unlike the scatter animation component, which gets the
			// free-spins sounds.
			builder.RegisterType<Slot424ScatterAnimationWorker>( ).Named<IWorker>(Workers.ScatterAnimationWorker)
				.WithParameter (ResolvedParameter.ForNamed<IReelSoundModel>("RegularSounds"))
				.InstancePerLifetimeScope( );
		}
		#endregion

		#region Nested types
		/// <summary>
		/// Holds the string names that register and resolve workers. Changing a value changes the
		/// key on both sides wherever the constant is used, but any literal copy of the old string
		/// elsewhere would no longer match.
		/// </summary>
		public class Workers
		{
			public const string CompositeSlotStop = "CompositeSlotStop";			
			public const string SlotStart = "SlotStart";
			public const string FlyActionWorker = "FlyActionWorker";
			public const string SlotMakeRequestToStop = "SlotMakeRequestToStop";
			public const string SlotStop = "SlotStop";						
			public const string WaitReelsStop = "WaitReelsStop";
			public const string CompositeScatterWorker = "CompositeScatterWorker";			
			public const string BeginFreeSpin = "BeginFreeSpin";
			public const string EndFreeSpins = "EndFreeSpins";
			public const string WinLinesWorker = "WinLinesWorker";
			public const string RegularSpinToIdleWorker = "RegularSpinToIdleWorker";
			public const string UpdateFooterWorker = "UpdateFooterWorker";
			public const string ScatterAnimationWorker = "ScatterAnimationWorker";			
			public const string CompositeFreeSpinSlotStop = "CompositeFreeSpinSlotStop";
			public const string CompositeEndFreeSpin = "CompositeEndFreeSpin";
			public const string MultiEngineTopTapesReplacerWorker = "MultiEngineTopTapesReplacerWorker";
			public const string PlayBonusWorker = "PlayBonusWorker";
			public const string CompositePlayBonusWorker = "CompositePlayBonusWorker";
			public const string CompositeRestoreBonusWorker = "CompositeRestoreBonusWorker";
			public const string FlyAndWaitForActionWorker = "FlyAndWaitForActionWorker";
		}

		/// <summary>
		/// Holds the string names used to register action providers and to pick them through keyed
		/// parameters.
		/// </summary>
		public class ActionProviders
		{
			public const string StopRegularSpinMegaWays = "StopRegularSpinMegaWays";
			public const string StopRegularSpin = "StopRegularSpin";
			public const string StartRegularSpin = "StartRegularSpin";
		}
		#endregion

		#region Private methods

		/// <summary>
		/// Each WorkerTransitionController binds one worker to one transition, and the transition
		/// is identified by its type plus its source and target state names. All of them are
		/// registered as ITransitionController, so a consumer that resolves the collection receives
		/// every one. A single resolve returns only the last registered.
		/// </summary>
		private void RegisterTransitions (Autofac.ContainerBuilder builder)
		{
			builder.RegisterType<WorkerTransitionController>( ).As<ITransitionController>( )
				.WithParameter (ResolvedParameter.ForNamed<IWorker>(Workers.SlotStart))
				.WithParameter (TypedParameter.From (TransitionIndex.FromType<IdleToMakeRequest>("Idle", "MakeRequest")))
				.InstancePerLifetimeScope( );
			// The regular, scatter and begin-respins stop transitions all run between the same
			// MakeRequest and Stop states. They differ only by transition type and share the
			// CompositeSlotStop worker.
			builder.RegisterType<WorkerTransitionController>( ).As<ITransitionController>( )
				.WithParameter (ResolvedParameter.ForNamed<IWorker>(Workers.CompositeSlotStop))
				.WithParameter (TypedParameter.From (TransitionIndex.FromType<MakeRequestToStopRegularSpin<SpinResponse>>("MakeRequest", "Stop")))
				.InstancePerLifetimeScope( );
			builder.RegisterType<WorkerTransitionController>( ).As<ITransitionController>( )
				.WithParameter (ResolvedParameter.ForNamed<IWorker>(Workers.CompositeSlotStop))
				.WithParameter (TypedParameter.From (TransitionIndex.FromType<MakeRequestToStopScatter<SpinResponse>>("MakeRequest", "Stop")))
				.InstancePerLifetimeScope( );
			builder.RegisterType<WorkerTransitionController>( ).As<ITransitionController>( )
				.WithParameter (ResolvedParameter.ForNamed<IWorker>(Workers.CompositeSlotStop))
				.WithParameter (TypedParameter.From (TransitionIndex.FromType<MakeRequestToStopBeginRespins<SpinResponse>>("MakeRequest", "Stop")))
				.InstancePerLifetimeScope( );
			builder.RegisterType<WorkerTransitionController>( ).As<ITransitionController>( )
				.WithParameter (ResolvedParameter.ForNamed<IWorker>(Workers.RegularSpinToIdleWorker))
				.WithParameter (TypedParameter.From (TransitionIndex.FromType<RegularSpinToIdle<SpinResponse>>("RegularSpin", "Idle")))
				.InstancePerLifetimeScope( );
			// The state controllers bind a worker to a state by the name passed as their string
			// parameter. The instant-win state runs the InstantWinState worker, and the "Scatter"
			// state runs CompositeScatterWorker.
			builder.RegisterType<WorkerStateMachineController>( ).As<IStateMachineStateController>( )
				.WithParameter (ResolvedParameter.ForNamed<IWorker>("InstantWinState"))
				.WithParameter (new TypedParameter( typeof(string), "InstantWinState"))
				.InstancePerLifetimeScope( );
			builder.RegisterType<WorkerStateMachineController>( ).As<IStateMachineStateController>( )
				.WithParameter (ResolvedParameter.ForNamed<IWorker>(Workers.CompositeScatterWorker))
				.WithParameter (new TypedParameter( typeof(string), "Scatter"))
				.InstancePerLifetimeScope( );
		}
		#endregion
	}
}

using System.Linq;
using Autofac;
using Slots.Common;
using ZALVETIA.Machines.Managers;
using ZALVETIA.Machines.Shared.Slot.EnvironmentComponents;
using ZALVETIA.Machines.Shared.Slot.EnvironmentComponents.Decorators;
using ZALVETIA.Machines.Slot.Actions.Lines.Animations;
using ZALVETIA.Machines.Slot.Components;
using ZALVETIA.Machines.Slot.EnvironmentComponents;
using ZALVETIA.Machines.Slot.ExtraWinsComponents;
using ZALVETIA.Machines.Slot.Factory.Components;
using ZALVETIA.Machines.Slot.Footer;
using ZALVETIA.Machines.Slot.ReelNetAPI;
using ZALVETIA.Machines.Slot.SlotCommon;
using ZALVETIA.Machines.Slot.SlotCommon.GameStateMachine;
using ZALVETIA.Machines.Slot.SlotEventSenders;
using ReelsEngine.BaseGame.ReelNetAPI;

using ZALVETIA.Machines.Shared.Slot.SlotControllerBaseInfra;

namespace ZALVETIA.Machines.Shared.Slot.Factory.Components
{
    /// <summary>
    /// A machine's builder whose components come from the container: the machine's module (TModule) is loaded
    /// into a lifetime scope of its own under the machine's, the builder lists the component types in their
    /// order (the game state machine's set, which a machine changes in AddComponentsInternal), and each is
    /// resolved from that scope, so a module's registration of a type (or of another type as it) decides
    /// what the slot gets.
    /// </summary>
    public class DynamicGameStateMachineIocBuilder<TModule> : CommonComponentsBuilderBase where TModule : Module, new()
    {
        private ISlotComponent[] _components;

        public DynamicGameStateMachineIocBuilder(SlotBootstrapper bootstrapper)
        {
            Bootstrapper = new SlotBootstrapper(bootstrapper.Scope.BeginLifetimeScope(builder =>
            {
                builder.RegisterModule(new TModule());
                // Its bonus starts as its state machine enters it (the reels game's own bonus, which the common modules'
                // start waits on, never comes on a state machine).
                builder.Register(c => new StateMachineStartBonusComponent(true)).As<StartBonusComponent>().InstancePerLifetimeScope();
                // The game's event aggregator, once the game has handed it on; before (the parts a module activates as the
                // scope begins) the one the machine's scope holds, the one that the game takes (the machine's own: the
                // listeners its parts leave on it go with the machine).
                builder.Register(c => EventAggregator ?? bootstrapper.Scope.ResolveOptional<IEventAggregator>()).As<IEventAggregator>().ExternallyOwned();
                // The game's bet manager, which the machine's parts take: its module's (a MAAS machine's bet manager as
                // it), else the plain one for the machine's id; it takes the start's bets when the game has started.
                // (The game's session where the game hands it, else the program's.)
                builder.Register((c, p) => new GameFeatureManager(c.Resolve<ICurrentSlotIdStorage>().CurrentSlotId,
                    p.OfType<TypedParameter>().Select(t => t.Value).OfType<GameSession>().FirstOrDefault() ?? c.Resolve<GameSession>(),
                    c.Resolve<IEventAggregator>())).InstancePerLifetimeScope().PreserveExistingDefaults();
            }));
        }

        /// <summary>The bet manager of the machine's scope (the one its parts took), given the start's bets.</summary>
        public override GameFeatureManager BuildFeatureManager(int gameSubTypeId, ReelsEngine.BaseGame.ReelNetAPI.StartGameResponse startGame,
            GameSession gameSession)
        {
            var manager = Bootstrapper.Scope.Resolve<GameFeatureManager>(TypedParameter.From(gameSession));
            manager.PostConstruction(startGame);
            return manager;
        }

        /// <summary>The machine's components in their order, resolved from the machine module's scope.</summary>
        protected SlotBootstrapper Bootstrapper { get; }

        /// <summary>The parameters the machine's module registers, else a plain slot's.</summary>
        public override IGraphicsSlotParams GetSlotParameters()
        {
            return Bootstrapper.Scope.ResolveOptional<IGraphicsSlotParams>() ?? base.GetSlotParameters();
        }

        /// <summary>
        /// The registrar the machine's module registers, else the plain one; the machine's converters go into the game's
        /// provider factory and into its scope's, which its routes (the MAAS requests) convert their answers with.
        /// </summary>
        public override IProviderRegistrar BuildProviderRegistrar()
        {
            var registrar = Bootstrapper.Scope.ResolveOptional<IProviderRegistrar>();
            return registrar == null ? base.BuildProviderRegistrar() : new ScopeProviderRegistrar(registrar, Bootstrapper.Scope.Resolve<IProviderFactory>());
        }

        private sealed class ScopeProviderRegistrar : IProviderRegistrar
        {
            private readonly IProviderRegistrar _registrar;
            private readonly IProviderFactory _scopeFactory;

            public ScopeProviderRegistrar(IProviderRegistrar registrar, IProviderFactory scopeFactory)
            {
                _registrar = registrar;
                _scopeFactory = scopeFactory;
            }

            public void RegisterProviders(IProviderFactory providerFactory)
            {
                _registrar.RegisterProviders(providerFactory);
                if (_scopeFactory != providerFactory)
                    _registrar.RegisterProviders(new MissingProviders(_scopeFactory));
            }
        }

        /// <summary>A provider factory given only the converters it lacks (the scope's keeps its common ones).</summary>
        private sealed class MissingProviders : IProviderFactory
        {
            private readonly IProviderFactory _factory;

            public MissingProviders(IProviderFactory factory)
            {
                _factory = factory;
            }

            public void Register<TIn, TOut>(IProvider<TIn, TOut> provider)
            {
                try
                {
                    _factory.GetProvider<TIn, TOut>();
                }
                catch (System.Collections.Generic.KeyNotFoundException)
                {
                    _factory.Register(provider);
                }
            }

            public IProvider<TIn, TOut> GetProvider<TIn, TOut>() => _factory.GetProvider<TIn, TOut>();

            public void Clear() => _factory.Clear();
        }

        public override IProviderFactory BuildResponseProviderFactory()
        {
            return Bootstrapper.Scope.ResolveOptional<IProviderFactory>() ?? base.BuildResponseProviderFactory();
        }

        public override void BuildComponents()
        {
            AddComponentsInternal();
            _components = Bootstrapper.BuildComponents();
            FooterComponent = _components.OfType<FooterComponent>().FirstOrDefault();
        }

        /// <summary>
        /// The game state machine's set, the footer first; the spin animations last, so that they get what the
        /// machine adds before them.
        /// </summary>
        protected virtual void AddComponentsInternal()
        {
            Bootstrapper
                .AddComponent<FooterComponent>()
                .AddComponent<SpinStopFooterDecoratorComponent>()
                .AddComponent<ControllerBaseLauncherComponent>()
                .AddComponent<SlotSceneProviderDecoratorComponent>()
                .AddComponent<SlotStateProviderDecoratorComponent>()
                .AddComponent<ReelEngineDecoratorComponent>()
                .AddComponent<IconRenderObjectComponent>()
                .AddComponent<AnimRenderObjectComponent>()
                .AddComponent<LineRendererComponent>()
                .AddComponent<LinesDecoratorComponent>()
                .AddComponent<NewGameStateMachineComponent>()
                .AddComponent<IconEnumeratorComponent>()
                .AddComponent<SpinSoundModelsComponent>()
                .AddComponent<SpinGameLogicComponentListener>()
                .AddComponent<AnticipatorsActivatorComponent>()
                .AddComponent<DefaultIconModelComponent>()
                .AddComponent<ReelEngineComponentBase>()
                .AddComponent<SlotCenteringComponent>()
                .AddComponent<ScaleComponent>()
                .AddComponent<CommonWildActivatorComponent>()
                .AddComponent<MegaWinComponent>()
                .AddComponent<BigWinComponent>()
                .AddComponent<RateUsComponent>()
                .AddComponent<LevelUpComponent>()
                .AddComponent<FreeDoubleXpComponent>()
                .AddComponent<FooterEventSenderComponent>()
                .AddComponent<PopupEventSenderComponent>()
                .AddComponent<BaseActionPlanBuilderComponent>()
                .AddComponent<StartSlotStateMachineAnimationComponent>()
                .AddComponent<LineCountComponent>()
                .AddComponent<StartBonusComponent>()
                .AddComponent<ReelsTouchAreaComponent>()
                .AddComponent<FooterSoundComponent>()
                .AddComponent<RegularSpinAnimationComponent>()
                .AddComponent<ScatterAnimationComponent>()
                .AddComponent<FreeSpinAnimationComponent>()
                .AddComponent<BonusAnimationComponent>();
        }

        public override ISlotComponent[] GetComponents()
        {
            return _components ?? new ISlotComponent[0];
        }

        /// <summary>The scope owns the components it made: disposing it disposes them.</summary>
        public override void Dispose()
        {
            _components = null;
            Bootstrapper.Scope.Dispose();
        }
    }
}

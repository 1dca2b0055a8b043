/*
 * Hosts one slot machine on top of its reels game. The constructor builds resource factories over
 * four content packages and gathers the slot components: defaults first, then the builder's, then
 * any extra ones. LoadScene then loads the sound and slot scenes, loads and sets up every
 * component, and reports preloader percents, while the start-game request runs in parallel. Once
 * the game has started, reels-game events are passed on to the event aggregator as messages, and
 * after each spin or game-state-machine stop the runner components run one by one, waiting while
 * the slot is inactive. SetParameters and GetPreloader must come before LoadScene. Flags record
 * how far loading got, so Deinitialize and Dispose tear down only what was set up.
 */
using ContentSystem;
using ContentSystem.Resources;
using ContentSystem.Scenes;
using ZALVETIA.Machines.Managers;
using ZALVETIA.Machines.Shared;
using ZALVETIA.Machines.Shared.ServiceFacade;
using ZALVETIA.Machines.Shared.Slot.SlotCommon;
using ZALVETIA.Machines.Slot.Common.Infra;
using ZALVETIA.Machines.Slot.Components;
using ZALVETIA.Machines.Slot.EnvironmentComponents;
using ZALVETIA.Machines.Slot.Events.BetEvents;
using ZALVETIA.Machines.Slot.Events.ReelsEvents;
using ZALVETIA.Machines.Slot.ExtraWinsComponents;
using static ZALVETIA.Machines.Slot.Events.SlotEvents;
using ZALVETIA.Machines.Slot.Factory.Components;
using ZALVETIA.Machines.Slot.Footer;
using ZALVETIA.Machines.Slot.MoveToEvteroOrHelpers;
using ZALVETIA.Machines.Slot.Preloader;
using ReelsEngine;
using ReelsEngine.BaseGame;
using ReelsEngine.BaseGame.GameStateMachine;
using ReelsEngine.BaseGame.ReelNetAPI;
using ReelsEngine.Lines;
using ReelsEngine.ReelsSceneObjects;
using static ReelsEngine.V2ToV3Migration.GameComponentExtensions;
using Slots.Common;
using Slots.Common.Authentication.SocialNetwork;
using Slots.Common.DeviceInfo;
using Slots.Common.Machines;
using Slots.Common.Network.ApiRequests;
using Slots.Common.Plugin;
using Slots.Common.Plugin.Model;
using Slots.Common.Screen;
using Slots.Common.UpgradeButton;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using XLog;
using Evtero;
using Evtero.Components;
using Evtero.Fsm;
using Evtero.Models;
using Evtero.Scene.V2;
using Evtero.Scene.V3;
using Evtero.Scene.V2ToV3Migration;
using Evtero.Threading;
using Evtero.Utils;
using ResourceFactory = ContentSystem.Resources.ResourceFactory;
using SceneSize = Evtero.Size;

namespace ZALVETIA.Machines.Slot.SlotCommon
{
    /// <summary>
    /// Generic over the reels game it drives. It receives the eight message types through the event
    /// aggregator between Subscribe and Unsubscribe.
    /// </summary>
    public class GraphicsSlotGame<TReelsGame> : AbstractSlotGame<TReelsGame>, IListener<LinesChanged>, IListener<Win>,
        IListener<UpdateUserBalance>, IListener<SlotClosed>, IListener<ExtraWinEvents.ExtraWinGained>,
        IListener<ExtraWinEvents.LevelChanged>, IListener<ExtraWinEvents.FreeXpBigWinReceived>, IListener<ShowNormalEvent>
        where TReelsGame : BaseReelsGame
    {
        /// <summary>
        /// The Name of a generic type carries only its arity suffix, so every closed type has its
        /// own static field but all of them log under the same name.
        /// </summary>
        protected static readonly Logger Log = LogManager.Default.GetLogger(typeof(GraphicsSlotGame<TReelsGame>).Name);

        /// <summary>
        /// Taken from the builder right after BuildComponents. Its footer supplies the holders for
        /// the upgrade button and receives the free-spin mode.
        /// </summary>
        private readonly BaseFooterComponent _footerComponent;
        private readonly SlotsGame _slotsGame;
        /// <summary>
        /// Configured with the event aggregator and the game's sub-type in the constructor. It is
        /// disposed in Dispose only once InitializeComponents has run.
        /// </summary>
        protected readonly ICommonComponentsBuilder _componentBuilder;
        protected readonly IEventAggregator _eventAggregator;
        protected readonly IDispatcher _dispatcher;
        protected readonly IGameService _gameService;
        protected readonly GameSession _gameSession;
        /// <summary>
        /// Not readonly, because Dispose sets it to null.
        /// </summary>
        protected IRequestFacade _requestFacade;
        protected readonly IGraphicsSlotParams _graphicsSlotParams;
        protected readonly GameInfo _gameInfo;
        protected readonly ResponseConverter _respConverter;
        /// <summary>
        /// Its Active is kept as the opposite of the slot's own Active in OnActiveChanged.
        /// </summary>
        private readonly TickableObject _tickable;
        private IUpgradeButtonUiControllerCreator _upgradeButtonUIController;
        /// <summary>
        /// Root "SlotRootObject" object. Every resource wrapper uses it, the sound and slot scenes
        /// go under it, and it is added to the slot itself only late in LoadScene.
        /// </summary>
        private SceneObject _scene;
        /// <summary>
        /// Built in LoadScene and passed to every component's Load and, on teardown, Unload.
        /// </summary>
        protected LoadContext _loadContext;
        private AbstractPreloaderControl _preloader;

        /// <summary>
        /// Null until LoadScene reaches CreateMachineEnviroment, which is why Unsubscribe and
        /// Dispose check it.
        /// </summary>
        protected MachineEnvironment _gameEnviroment;
        protected ResponseWrapper _responseWrapper;

        public BaseFooterComponent FooterComponent => _footerComponent;

        private LinesSceneObject _linesSceneObject;
        private ILineModel _linesModel;
        protected PluginFeatures _pluginFeatures;

        /// <summary>
        /// Makes sure NotifyEnvironmentComponents runs once, on the first Update while active.
        /// </summary>
        private bool _sceneAppeared;
        /// <summary>
        /// Invoked at the end of Subscribe, after this object is registered as a listener; cleared
        /// in Dispose.
        /// </summary>
        public Action RegisterListeners;
        private GameComponent _slotSceneObject;

        public event Action<long> PointsChanged;
        public GameFeatureManager GameFeatureManager { get; protected set; }
        public IResourceNameConvention ResourceConvention => _graphicsSlotParams.ResourceConvention;
        public IGraphicsSlotParams SlotParams => _graphicsSlotParams;
        public int ContestPanelWidth;
        /// <summary>
        /// Order of entries: default components (constructor), the builder's components, the
        /// additional ones, then SlotStateListener (LoadScene). Every loop below walks them in this
        /// order.
        /// </summary>
        protected readonly SlotComponentContainer _slotComponents = new SlotComponentContainer();
        /// <summary>
        /// Total bet captured when a request starts; OnExperienceMultiplierChanged adds experience
        /// against it.
        /// </summary>
        private double _currentBet;
        protected StartGameResponse _gameResp;
        protected SlotStateProvider _slotState;
        private readonly SlotStateListener _slotStateListener = new SlotStateListener();

        public event Action<Awaiter, ExtraWinType, LevelChangedEventArgs> ExtraWinGained;
        public event Action<Awaiter<bool>, LevelChangedEventArgs> LevelChanged;
        public event Action<Awaiter> FreeXpBigWinReceived;

        private ISocialService _socialService;
        private IKeyValueStorage _storage;
        /// <summary>
        /// Set by Subscribe and cleared by Unsubscribe, so components are unsubscribed at most once
        /// per subscribe.
        /// </summary>
        private bool _isComponentsSubscribed;
        /// <summary>
        /// Set by InitializeComponents and cleared by DeinitializeComponents; guards component
        /// Deinitialize.
        /// </summary>
        private bool _isComponentsInitialized;
        /// <summary>
        /// Set with the flag above but never cleared, so Dispose still disposes the builder after
        /// components were deinitialized.
        /// </summary>
        private bool _isComponentsSetUp;
        /// <summary>
        /// Set only after every component's Load returned; if one throws, OnDeinitialize skips
        /// Unload for all of them.
        /// </summary>
        private bool _isComponentsLoaded;
        protected IUiControlFactory _uiFactory;
        protected Size _topPanelSize;
        /// <summary>
        /// Completed with true by OnActiveChanged when the slot becomes active while in the slot,
        /// and with false once it has left. RunComponentsOnSlotStopped replaces it before each
        /// runner, and IsActiveState waits on it while the slot is inactive.
        /// </summary>
        private TaskCompletionSource<bool> _isReadyToRun = new TaskCompletionSource<bool>();
        protected SpinFacade _spinFacade;
        protected IMachineRequestProviderFactory RequestProviderFactory;
        protected IMachineServiceFacade ServiceFacade;
        protected IProviderFactory GlobalProviderFactory;
        /// <summary>
        /// Passed on to the machine environment; the other four are opened in the constructor and
        /// disposed in Dispose.
        /// </summary>
        protected readonly IContentProvider _featureContentProvider;
        private readonly IContentProvider _contentProvider;
        private readonly IContentProvider _commonContentProvider;
        private readonly IContentProvider _gameContentProvider;
        private readonly IContentProvider _gameCommonContentProvider;

        /// <summary>
        /// True from construction until SlotClosed, DeinitializeComponents or Dispose sets it
        /// false; nothing sets it back.
        /// </summary>
        private bool _isInSlot = true;

        public IResourceFactory ResourceFactory;
        public SlotUiControlFactory SlotUiControlFactory;

        /// <summary>
        /// Created on first use and cached. It reads ResponseWrapper at that moment, so its first
        /// use has to follow SetParameters.
        /// </summary>
        protected virtual SpinFacade SpinFacade =>
            _spinFacade ?? (_spinFacade = new SpinFacade(_requestFacade, _gameService, _respConverter, ResponseWrapper));

        public GraphicsSlotGame(GraphicsSlotGameParams slotGameParams) : base(slotGameParams.SlotsGame, slotGameParams.GetReelsGame<TReelsGame>())
        {
            // Defaults are added before anything else, so they come first in every component loop.
            AddDefaultComponents(slotGameParams.DefaultComponents);
            _slotsGame = slotGameParams.SlotsGame;
            _dispatcher = slotGameParams.Dispatcher;
            _eventAggregator = slotGameParams.EventAggregator;
            _gameInfo = slotGameParams.GameInfo;
            _componentBuilder = slotGameParams.ComponentsBuilder;
            // The aggregator is handed over before the custom config is built and the slot
            // parameters are read from it.
            _componentBuilder.SetEventAggregator(_eventAggregator);
            _componentBuilder.BuildCustomGameConfig(_gameInfo.gameSubTypeId);
            _graphicsSlotParams = _componentBuilder.GetSlotParameters();
            _featureContentProvider = slotGameParams.FeatureContentProvider;
            _tickable = new TickableObject(_slotsGame);
            // Four packages: the machine's own, the machine's "_common" variant, and the shared
            // "game_common" and "game" ones.
            var packageName = _graphicsSlotParams.ResourceConvention.GetMachinePackageName(_gameInfo.gameSubTypeId);
            _contentProvider = ZALVETIA.Machines.Shared.Utils.GetContentProvider(_slotsGame, packageName);
            _gameCommonContentProvider = ZALVETIA.Machines.Shared.Utils.GetContentProvider(_slotsGame, packageName + "_common");
            _commonContentProvider = ZALVETIA.Machines.Shared.Utils.GetContentProvider(_slotsGame, "game_common");
            _gameContentProvider = ZALVETIA.Machines.Shared.Utils.GetContentProvider(_slotsGame, "game");
            _scene = new SlotsScene(Game);
            _scene.Id = "SlotRootObject";

            // The raw factories go to the UI control factory; the wrappers, bound to the root
            // scene, make up the composite used for loading scenes.
            var resourceFactories = new List<ResourceFactory>();
            var resourceFactory = new ResourceFactory(_contentProvider);
            IResourceFactory resFactory = new ResourceFactoryWrapper(resourceFactory, _contentProvider, _scene);
            resourceFactories.Add(resourceFactory);

            var commonResourceFactory = new ResourceFactory(_commonContentProvider);
            IResourceFactory commonResFactory = new ResourceFactoryWrapper(commonResourceFactory, _commonContentProvider, _scene);
            resourceFactories.Add(commonResourceFactory);

            var gameResourceFactory = new ResourceFactory(_gameContentProvider);
            IResourceFactory gameResFactory = new ResourceFactoryWrapper(gameResourceFactory, _gameContentProvider, _scene);
            resourceFactories.Add(gameResourceFactory);

            var gameCommonResourceFactory = new ResourceFactory(_gameCommonContentProvider);
            IResourceFactory gameCommonResFactory = new ResourceFactoryWrapper(gameCommonResourceFactory, _gameCommonContentProvider, _scene);
            resourceFactories.Add(gameCommonResourceFactory);

            // Wrappers in the same order as the raw list: machine, common, game, game common.
            ResourceFactory = new CompositeResourceFactory(new IResourceFactory[] { resFactory, commonResFactory, gameResFactory, gameCommonResFactory });

            slotGameParams.UiControlFactory.Initialize(resourceFactories, slotGameParams.GameSession, _eventAggregator);
            SlotUiControlFactory = slotGameParams.UiControlFactory;
            ServiceFacade = slotGameParams.ServiceFacade;

            GlobalProviderFactory = slotGameParams.ProviderFactory;

            RequestProviderFactory = slotGameParams.RequestProviderFactory;
            RequestProviderFactory.SetRequestFacade(slotGameParams.RequestFacade);

            // Needs ResourceFactory and the slot parameters, so it runs after both exist. It may
            // correct SceneVersion, which every later load reads.
            PreparePreloader();

            _gameService = slotGameParams.GameService;
            _gameSession = slotGameParams.GameSession;
            _requestFacade = slotGameParams.RequestFacade;
            // Providers are registered into the global factory before the response factory is
            // chosen, so either choice works on registered providers.
            _componentBuilder.BuildProviderRegistrar().RegisterProviders(GlobalProviderFactory);
            var responseFactory = SlotParams.UseGlobalProviderFactory ? GlobalProviderFactory : _componentBuilder.BuildResponseProviderFactory();
            _respConverter = new ResponseConverter(responseFactory);
            // Spins the reels game asks for go through this class; Dispose detaches the handler.
            ReelsGame.DoSpinRequestAsync += DoSpinRequestAsync;

            _componentBuilder.BuildComponents();
            _footerComponent = _componentBuilder.FooterComponent;
            foreach (var component in _componentBuilder.GetComponents())
            {
                _slotComponents.Add(component);
            }
            // Extra components are optional; a null list adds nothing.
            if (slotGameParams.AdditionComponents != null)
            {
                foreach (var component in slotGameParams.AdditionComponents)
                {
                    _slotComponents.Add(component);
                }
            }
            // Reset to GameOrientation.Default in Dispose.
            _slotsGame.ScreenManager.Orientation = SlotParams.InitialSlotOrientation;
        }

        /// <summary>
        /// The loading scene is built only to check its version; the returned object is not kept.
        /// </summary>
        private void PreparePreloader()
        {
            var preloaderScene = _componentBuilder.PrepareLoadingScene(ResourceFactory, _graphicsSlotParams.SceneVersion);
            ValidateSceneVersion(preloaderScene);
        }

        /// <summary>
        /// A scene that is an AbstractNode counts as V3, anything else as V2. On a mismatch a
        /// message is sent and the parameter is overwritten with what the resources use. For
        /// example, if the code says V2 but the loading scene is an AbstractNode, SceneVersion
        /// becomes V3, and the sound scene, slot scene and preloader are then loaded as V3.
        /// </summary>
        private void ValidateSceneVersion(GameComponent scene)
        {
            var checkApiVersion = scene is AbstractNode
                ? SceneVersion.V3
                : SceneVersion.V2;

            if (checkApiVersion != _graphicsSlotParams.SceneVersion)
            {
                _eventAggregator.SendMessage(new InvalidResourcesSceneVersion(_gameInfo.gameSubTypeId, $"Invalid version of resources. In the code it is exposed {_graphicsSlotParams.SceneVersion} but in resources used {checkApiVersion}"));
                _graphicsSlotParams.SceneVersion = checkApiVersion;
            }
        }

        /// <summary>
        /// Only a null list falls back to GetDefaultComponents; an empty list adds no components at
        /// all.
        /// </summary>
        private void AddDefaultComponents(IList<ISlotComponent> defaultComponents)
        {
            var components = defaultComponents ?? GetDefaultComponents();
            foreach (var component in components)
            {
                _slotComponents.Add(component);
            }
        }

        protected virtual IList<ISlotComponent> GetDefaultComponents()
        {
            return new List<ISlotComponent>
            {
                new FooterSoundComponent(),
                new BetManagerComponent()
            };
        }

        public ILineModel LineModel => _linesModel;

        public TickableObject Tickable => _tickable;
        public SlotStateListener SlotStateListener => _slotStateListener;

        /// <summary>
        /// Write-only; it passes the value straight to the footer.
        /// </summary>
        public bool SetFreeSpinMode
        {
            set => _footerComponent.SetFreeSpinsMode(value);
        }

        public ResponseWrapper ResponseWrapper => _responseWrapper;

        /// <summary>
        /// Must run before LoadScene, which reads the response wrapper, UI factory, top panel size,
        /// storage and social service it stores.
        /// </summary>
        public void SetParameters(PluginFeatures pluginFeatures, ISocialService socialService, IKeyValueStorage storage, IUiControlFactory slotUiFactory,
             Size topPanelSize, IUpgradeButtonUiControllerCreator upgradeButtonUIController)
        {
            _storage = storage;
            _socialService = socialService;
            _pluginFeatures = pluginFeatures;
            _uiFactory = slotUiFactory;
            _topPanelSize = topPanelSize;
            _responseWrapper = GetResponseWrapper(pluginFeatures);
            _upgradeButtonUIController = upgradeButtonUIController;
        }

        protected virtual ResponseWrapper GetResponseWrapper(PluginFeatures pluginFeatures)
        {
            return new ResponseWrapper(pluginFeatures);
        }

        /// <summary>
        /// GameFeatureManager is built by DoStartGameRequestAsync, so this is only usable once the
        /// start request has finished.
        /// </summary>
        public int AvailableLineCount => GameFeatureManager.MaxLinesCount;

        /// <summary>
        /// Builds a new preloader on each call and keeps the last one. LoadingStep reports to it,
        /// so this must be called before LoadScene.
        /// </summary>
        public override AbstractPreloaderControl GetPreloader()
        {
            _preloader = _componentBuilder.BuildPreloader(Game, ResourceFactory, _graphicsSlotParams.SceneVersion);
            _preloader.Initialize();
            return _preloader;
        }

        /// <summary>
        /// Asks the server for the bonus state and repeats while the call fails. A completed bonus
        /// gives null; otherwise play resumes at the next round, for example bonusLevel 2 gives
        /// StartRound 3. Any exception, cancellation included, is logged and gives null. It reads
        /// GameFeatureManager, so it needs a finished start request.
        /// </summary>
        public async Task<MinigameStartParams> TryRestoreBonusGame()
        {
            try
            {
                var state = await _requestFacade.CallAndRepeatWhileFails(async () => await SpinFacade.StateAsync(_gameInfo.gameSubTypeId));

                return state.bonusGameCompleted
                    ? null
                    : new MinigameStartParams { IsRestored = true, StartRound = state.bonusLevel + 1, LinesCount = GameFeatureManager.LinesCount, Bet = GameFeatureManager.Feature, SceneVersion = SlotParams.SceneVersion, ShowFooter = SlotParams.ShowFooterInMiniGame };
            }
            catch (Exception e)
            {
                Log.Error("Can't restore bonus game after MGAP", e);
                return null;
            }
        }

        /// <summary>
        /// Cancellation is checked before reporting, so a cancelled load stops at its next step
        /// without moving the bar.
        /// </summary>
        protected void LoadingStep(CancellationToken cancellationToken, int percent)
        {
            cancellationToken.ThrowIfCancellationRequested();
            _preloader.Report(percent);
        }

        /// <summary>
        /// Builds the slot in stages reported as 5 to 95 percent; the start-game request overlaps
        /// the scene building.
        /// </summary>
        protected override async Task LoadScene(CancellationToken cancellationToken)
        {
            LoadingStep(cancellationToken, 5);

            // The request starts now, but its lambda waits on this source, which is completed only
            // once the scene objects, reel config and line model are built.
            var endLoadSource = new TaskCompletionSource<object>();
            var startGameResponse = DoStartGameRequestAsync(endLoadSource.Task, cancellationToken);

            // The sound scene is loaded before the slot scene, so it is the first child under the
            // root.
            var soundSceneGameComponent = BuildSoundScene();

            _slotState = new SlotStateProvider();

            LoadingStep(cancellationToken, 30);
            _slotSceneObject = BuildSlotScene();
            // The slot's size is taken from its scene before any component loads.
            Size = _slotSceneObject.GetSize();

            _loadContext = new LoadContext(this, _gameSession, ReelsGame, _graphicsSlotParams, _responseWrapper, Game, ResourceFactory, _scene, Tickable,
                DoScatterGameRequestAsync, _requestFacade, _gameService, _gameInfo, _pluginFeatures, soundSceneGameComponent, _topPanelSize, _slotState, _socialService, _storage, CancellationTokenSource, _eventAggregator, _contentProvider);

            // Needs _loadContext, so it comes after the context is built.
            CreateMachineEnviroment();

            // Added on every LoadScene, after the constructor's components, so it loads last.
            _slotComponents.Add(SlotStateListener);

            // Each component gets the environment before its Load.
            foreach (var component in _slotComponents)
            {
                component.SetGameEnvironment(_gameEnviroment);
                component.Load(_loadContext);
            }
            _isComponentsLoaded = true;

            await InitializeUpgradeButtonAsync();

            // A separate pass, run only after every Load and the upgrade button are done.
            foreach (var component in _slotComponents)
            {
                component.InitializeStateMachine();
            }
            _gameEnviroment.BehaviorDescriptionProvider = _graphicsSlotParams.BehaviorDescriptionProvider;

            LoadingStep(cancellationToken, 40);
            foreach (var component in _slotComponents)
            {
                component.OnGameSceneLoaded(_slotSceneObject);
            }

            // Reel config, icon enumerator and line model all come from the loaded slot scene; the
            // line model is also kept for drawing paylines.
            _gameEnviroment.ReelConfig = _graphicsSlotParams.CreateReelConfig(_slotSceneObject);
            _gameEnviroment.IconEnumerator = _graphicsSlotParams.CreateIconEnumerator();
            LoadingStep(cancellationToken, 50);
            _gameEnviroment.LineModel = _linesModel = _graphicsSlotParams.CreateLineModel(_slotSceneObject, ResourceFactory);

            // Lets the request lambda go on to await its task; the response is then awaited here.
            endLoadSource.SetResult(null);
            _gameResp = await startGameResponse;
            LoadingStep(cancellationToken, 60);

            _scene.Initialize();

            LoadingStep(cancellationToken, 70);

            // The response is checked against the reels game config before environment components
            // process it.
            _graphicsSlotParams.ValidateStartGameResponse(_gameResp, ReelsGame.GameConfig);

            _responseWrapper.SetREStartGameResponse(_gameResp);
            foreach (var component in _slotComponents.EnvironmentComponents)
            {
                component.ProcessEnvironment();
            }
            // LineRenderObject is expected to be set by environment processing, so the cast comes
            // after that loop.
            _linesSceneObject = (LinesSceneObject)_gameEnviroment.LineRenderObject;

            LoadingStep(cancellationToken, 80);

            // The root scene becomes part of the slot only here, after the response is in.
            AddChild(_scene);
            // Adds zero coins so PointsChanged fires once with 0 and listeners pick up the current
            // balance.
            OnUpdateBalance(0);

            LoadingStep(cancellationToken, 90);
            // Handlers are attached on the game thread before StartGame, so the start's events are
            // already relayed.
            await _dispatcher.ToGameThreadAsync(Subscribe);

            LoadingStep(cancellationToken, 95);
            StartGame(_gameResp);
            // A machine on the game state machine recovers its features through it (below): the logic the reels game was
            // given for it goes back to idle, not to play them (a free spin asked again, on the first engine only) too.
            if (_gameEnviroment.GetGameStateMachine<GameStateMachine<SpinResponse>>() != null
                && !_slotComponents.OfType<ZALVETIA.Machines.Core.BaseGame.GameStateMachine.ISpinRequestor<ZALVETIA.Machines.Core.ReelNetAPI.SpinResponse>>().Any())
            {
                ReelsGame.GameLogic.StateMachine.Restart();
            }

            // The feature manager is given to the environment only after the game has started.
            _gameEnviroment.BetManager = GameFeatureManager;

            // Sets _isComponentsSetUp; the load then waits until every SlotComponent reports it is
            // initialized.
            await _dispatcher.ToGameThreadAsync(InitializeComponents);
            await Task.WhenAll(_slotComponents.OfType<SlotComponent>().Select(component => component.Initialized));
            // A machine on the game state machine plays its spins through it, from the start's spin (its components
            // have put their animations on its transitions as they initialized); one whose generic state machine asks
            // for its spins (a MAAS machine's) plays them on its reels game.
            if (!_slotComponents.OfType<ZALVETIA.Machines.Core.BaseGame.GameStateMachine.ISpinRequestor<ZALVETIA.Machines.Core.ReelNetAPI.SpinResponse>>().Any())
            {
                _gameEnviroment.GetGameStateMachine<GameStateMachine<SpinResponse>>()?.DoStart(_gameResp.SpinResponse);
            }
            // Generic state machines are started after everything else is initialized.
            foreach (var machine in _slotComponents.OfType<ZALVETIA.Machines.Shared.Slot.SlotCommon.GameStateMachine.GenericGameStateMachineComponent>())
            {
                machine.Start();
            }
        }

        /// <summary>
        /// Uses the footer's collectibles and tooltip holders, so the footer component must have
        /// loaded.
        /// </summary>
        private Task InitializeUpgradeButtonAsync()
        {
            return _upgradeButtonUIController.InitializeAsync(_gameInfo.gameSubTypeId, _footerComponent.Footer.SlotFooter.CollectiblesHolder, _footerComponent.Footer.SlotFooter.UpgradeBtnInfoTooltipHolder);
        }

        /// <summary>
        /// Any nonzero free-spin count in the start response counts; it needs LoadScene to have
        /// stored the response.
        /// </summary>
        public bool IsFreeSpinMode()
        {
            return _gameResp.CurrentFreeSpins != 0;
        }

        /// <summary>
        /// Overridable. Both kinds of environment get the same services; the multi-engine one also
        /// gets its slot parameters.
        /// </summary>
        protected virtual void CreateMachineEnviroment()
        {
            // A slot of several reel engines gets the environment that holds them.
            _gameEnviroment = _graphicsSlotParams is MultiEngine.MultiEngineSlotParams multiSlotParams
                ? new MultiEngine.MultiEngineMachineEnvironment(_loadContext, _respConverter, _dispatcher, _uiFactory,
                    SpinFacade, ServiceFacade, SlotUiControlFactory, _featureContentProvider, multiSlotParams)
                : new MachineEnvironment(_loadContext, _respConverter, _dispatcher, _uiFactory,
                    SpinFacade, ServiceFacade, SlotUiControlFactory, _featureContentProvider);
        }

        private void StartGame(StartGameResponse gameResp)
        {
            ReelsGame.StartGame(_gameEnviroment, gameResp);
        }

        public override int SubGameId => _gameInfo.gameSubTypeId;

        /// <summary>
        /// Cases: active and in the slot completes the waiting source with true; out of the slot
        /// completes it with false whether active or not; inactive while in the slot leaves it
        /// pending. TrySetResult ignores calls on an already completed source.
        /// </summary>
        protected override void OnActiveChanged()
        {
            base.OnActiveChanged();
            Tickable.Active = !Active;
            if (Active && _isInSlot)
            {
                _isReadyToRun.TrySetResult(Active);
                return;
            }

            if (!_isInSlot)
            {
                _isReadyToRun.TrySetResult(false);
            }
        }

        /// <summary>
        /// A V2 scene is added as it is; a V3 node is wrapped in SceneObject2Node first. It is
        /// initialized before it is added.
        /// </summary>
        private GameComponent BuildSoundScene()
        {
            var soundSceneGameComponent = ZALVETIA.Machines.Shared.Utils.Load(ResourceFactory, _graphicsSlotParams.ResourceConvention.SoundSceneName,
                _scene, _graphicsSlotParams.SceneVersion);
            soundSceneGameComponent.Initialize();
            if (SlotParams.SceneVersion == SceneVersion.V2)
            {
                _scene.AddChild(soundSceneGameComponent);
            }
            else
            {
                _scene.AddChild(new SceneObject2Node(soundSceneGameComponent.Game, (AbstractNode)soundSceneGameComponent));
            }
            return soundSceneGameComponent;
        }

        /// <summary>
        /// Same wrapping rule as the sound scene, for "slot/scene.object". It also sets
        /// _slotSceneObject itself, besides returning it.
        /// </summary>
        private GameComponent BuildSlotScene()
        {
            if (SlotParams.SceneVersion == SceneVersion.V3)
            {
                _slotSceneObject = ResourceFactory.Load<AbstractNode>("slot/scene.object", _scene);
                _scene.AddChild(new SceneObject2Node(_slotSceneObject.Game, (AbstractNode)_slotSceneObject));
            }
            else
            {
                _slotSceneObject = ResourceFactory.Load<SceneObject>("slot/scene.object", _scene);
                _scene.AddChild(_slotSceneObject);
            }
            _slotSceneObject.Initialize();
            return _slotSceneObject;
        }

        /// <summary>
        /// Runs on the game thread via the platform marshaller. Order: components are
        /// deinitialized, then unloaded, then the preloader is removed and released, then the base
        /// teardown runs, then handlers are detached.
        /// </summary>
        protected override void OnDeinitialize()
        {
            ((IMarshaller)Game.Platform.GameThreadEnvironment).Marshal(() =>
            {
                DeinitializeComponents();
                // As they are deinitialized, unloaded only where the load has loaded them: a slot whose load failed before
                // (the lobby's back on it takes it off the plugin screen) has components with no environment to unload from.
                if (_isComponentsLoaded)
                {
                    foreach (ISlotComponent component in _slotComponents)
                    {
                        component.Unload(_loadContext);
                    }
                }
                // The preloader is detached from its parent before release; either step is skipped
                // when there is no preloader or no parent.
                _preloader?.Parent?.RemoveChild(_preloader);
                _preloader?.Release();
                base.OnDeinitialize();
                // Must tolerate being called again by Dispose.
                Unsubscribe();
                if (_preloader != null)
                {
                    _preloader.Active = false;
                }
            });
        }

        protected override void Dispose(bool disposing)
        {
            // The machine's components (and the scope that made them) go while the scene they look their nodes up
            // in still stands: the base disposes the slot's children, the scene among them. As with their
            // Deinitialize, only where its load has set them up: a machine closed before, whose load failed or
            // still runs, has parts with no environment, scene or start to tear down (they are let go below).
            if (disposing && _isComponentsSetUp)
            {
                _componentBuilder?.Dispose();
            }
            base.Dispose(disposing);

            if (disposing)
            {
                // Cleared first, so IsActiveState reports false from here on.
                _isInSlot = false;
                // Clearing the events drops the subscribers they hold.
                PointsChanged = null;
                RegisterListeners = null;
                ExtraWinGained = null;
                LevelChanged = null;
                FreeXpBigWinReceived = null;
                ReelsGame.DoSpinRequestAsync -= DoSpinRequestAsync;
                // Cancels the token passed to spin and scatter requests; a cancelled scatter
                // request returns null.
                CancellationTokenSource.Cancel();
                if (_gameEnviroment != null)
                {
                    // The reel engine is disposed only when the environment was ever created.
                    _gameEnviroment.WildActivator = null;
                    _gameEnviroment.ReelEngine?.Dispose();
                }
                _requestFacade = null;
                _tickable?.Dispose();
                _scene?.Dispose();
                _preloader?.Dispose();
                _linesSceneObject?.Dispose();
                // The four providers opened in the constructor are disposed in the constructor's
                // order.
                _contentProvider.Dispose();
                _commonContentProvider.Dispose();
                _gameContentProvider.Dispose();
                _gameCommonContentProvider.Dispose();
                // A second call after OnDeinitialize: components are unsubscribed only while the
                // flag is set, and the named handlers are removed again.
                Unsubscribe();
                // The listeners that the machine's parts left on the game's events (its own event aggregator, the slot
                // factory's MachineEventAggregator) go with it: those of parts never torn down, or made as it loaded.
                (_eventAggregator as IDisposable)?.Dispose();
                // Clears the global provider factory that the builder registered into and drops
                // all components.
                GlobalProviderFactory.Clear();
                _slotComponents.Clear();
                _slotsGame.ScreenManager.Orientation = GameOrientation.Default;
            }
        }

        /// <summary>
        /// Components subscribe first, then this object and RegisterListeners join the aggregator,
        /// then reels-game events are relayed. Unsubscribe detaches only the named handlers
        /// attached at the end.
        /// </summary>
        private void Subscribe()
        {
            foreach (var component in _slotComponents)
            {
                component.Subscribe();
            }
            _isComponentsSubscribed = true;
            _eventAggregator.AddListener(this);
            RegisterListeners?.Invoke();
            // (The reels game holds the free spins' start and end for their popups: a listener that shows one holds a
            // reference of its own; the program shows none, so the host's is let go once they are told, as a big win's. Not
            // where a generic state machine asks for the spins (a MAAS machine's): its flow shows their popups and plays them,
            // its reels game held at their start, which let go would ask for free spins of its own.)
            var heldByFlow = _slotComponents.OfType<ZALVETIA.Machines.Core.BaseGame.GameStateMachine.ISpinRequestor<ZALVETIA.Machines.Core.ReelNetAPI.SpinResponse>>().Any();
            ReelsGame.StartFreeSpins += start =>
            {
                _eventAggregator.SendMessage(start);
                if (!heldByFlow)
                    start.Awaiter.Release();
            };
            ReelsGame.FreeSpinRecovery += recovery =>
            {
                _eventAggregator.SendMessage(recovery);
            };
            ReelsGame.EndFreeSpins += end =>
            {
                _eventAggregator.SendMessage(end);
                if (!heldByFlow)
                    end.Awaiter.Release();
            };
            ReelsGame.OnUpdateFreeSpinCount += updateCount =>
            {
                _eventAggregator.SendMessage(updateCount);
            };
            ReelsGame.ReSpinStart += startReSpin =>
            {
                _eventAggregator.SendMessage(startReSpin);
            };
            ReelsGame.ReSpinRecovery += reSpinRecovery =>
            {
                _eventAggregator.SendMessage(reSpinRecovery);
            };
            ReelsGame.LastReSpin += lastReSpin =>
            {
                _eventAggregator.SendMessage(lastReSpin);
            };
            ReelsGame.EndReSpin += endReSpin =>
            {
                _eventAggregator.SendMessage(endReSpin);
            };
            // Accelerate and Decelerate bracket each server request the reels game makes.
            ReelsGame.StartMakeRequest += () =>
            {
                _eventAggregator.SendMessage<Accelerate>();
            };
            ReelsGame.EndMakeRequest += () =>
            {
                _eventAggregator.SendMessage<Decelerate>();
            };
            ReelsGame.AutoSpinsFinished += count =>
            {
                _eventAggregator.SendMessage(new ZALVETIA.Machines.Slot.Events.AutoSpinEvents.End(count));
            };
            ReelsGame.AutoSpin += count =>
            {
                _eventAggregator.SendMessage(new ZALVETIA.Machines.Slot.Events.AutoSpinEvents.CountUpdate(count));
            };
            // The win goes out as a Win message that Handle(Win) receives and adds to the balance.
            // For example, 500 adds 500 coins and raises PointsChanged(500). Overriding
            // SendWinMessage changes this route.
            ReelsGame.OnUpdateBalance += (count, freeSpinsAmount) =>
            {
                SendWinMessage(count, freeSpinsAmount);
            };
            ReelsGame.OnScatterInResponse += () =>
            {
                _eventAggregator.SendMessage<ScatterInResult>();
            };
            ReelsGame.OnFreeSpinInResponse += () =>
            {
                _eventAggregator.SendMessage<FreeSpinInResult>();
            };
            ReelsGame.OnBonusInResponse += () =>
            {
                _eventAggregator.SendMessage<BonusInResult>();
            };
            ReelsGame.OnReSpinInResponse += () =>
            {
                _eventAggregator.SendMessage<ReSpinInResult>();
            };
            ReelsGame.OnSlotStop += () =>
            {
                _eventAggregator.SendMessage<Stop>();
            };
            ReelsGame.ExperienceMultiplierChanged += OnExperienceMultiplierChanged;
            // Only a machine with a game state machine gets the stop and make-request hooks;
            // Unsubscribe removes them the same way.
            var stateMachine = _gameEnviroment.GetGameStateMachine<GameStateMachine<SpinResponse>>();
            if (stateMachine != null)
            {
                stateMachine.Stop.Entered += OnGameStateMachineStop;
                stateMachine.MakeRequest.Entering += OnMakeRequestStart;
            }
            ReelsGame.EndSpin += OnFinishSpin;
            // StartMakeRequest ends up with two handlers: the Accelerate lambda above and this bet
            // capture.
            ReelsGame.StartMakeRequest += OnMakeRequestStart;
        }

        /// <summary>
        /// Can run more than once; each step checks what is there before detaching.
        /// </summary>
        protected void Unsubscribe()
        {
            if (_isComponentsSubscribed)
            {
                foreach (var it in _slotComponents)
                {
                    it.Unsubscribe();
                }
                _isComponentsSubscribed = false;
            }

            _eventAggregator.RemoveListener(this);
            if (_gameEnviroment != null)
            {
                var stateMachine = _gameEnviroment.GetGameStateMachine<GameStateMachine<SpinResponse>>();
                if (stateMachine != null)
                {
                    stateMachine.Stop.Entered -= OnGameStateMachineStop;
                    stateMachine.MakeRequest.Entering -= OnMakeRequestStart;
                }
            }
            if (ReelsGame != null)
            {
                ReelsGame.EndSpin -= OnFinishSpin;
                ReelsGame.StartMakeRequest -= OnMakeRequestStart;
            }
        }

        /// <summary>
        /// When the wrapper already holds a response, that response is only converted: no request
        /// is made, and no feature manager is built or parse done here.
        /// </summary>
        protected virtual async Task<StartGameResponse> DoStartGameRequestAsync(
            Task endLoad, CancellationToken cancellationToken, Action<Slots.Common.API.Model.Machine.StartGameResponse> responsePostProcess = null)
        {
            if (_responseWrapper.GameResponse != null)
            {
                return _respConverter.Convert<Slots.Common.API.Model.Machine.StartGameResponse, ReelsEngine.BaseGame.ReelNetAPI.StartGameResponse>(_responseWrapper.GameResponse);
            }

            Slots.Common.API.Model.Machine.StartGameResponse startGame = await _requestFacade.CallAndRepeatWhileFails(async () =>
            {
                // The server call starts before endLoad is awaited, so the network round trip
                // overlaps loading. Each retry of CallAndRepeatWhileFails runs the whole lambda
                // again, but by then endLoad has already completed.
                // A machine that asks for its start itself (a MAAS machine's start route) is answered by it. Either request
                // ends cancelled where the slot is closed while it is out (the close cancels the load): nothing of it handled.
                var miniGameTask = _slotComponents.OfType<IStartGameRequestor>().FirstOrDefault()?.DoRequest(cancellationToken)
                    ?? SpinFacade.StartGameAsync(_gameInfo.gameSubTypeId, cancellationToken);
                await endLoad;
                return await miniGameTask;
            }, cancellationToken);
            // The raw response is post-processed before conversion, so any change shows in the
            // converted response.
            responsePostProcess?.Invoke(startGame);
            var startGameResponse = _respConverter.Convert<Slots.Common.API.Model.Machine.StartGameResponse, ReelsEngine.BaseGame.ReelNetAPI.StartGameResponse>(startGame);
            // The feature manager is built on the game thread; the wrapper parses the response
            // against it, and the session takes the user's level and status.
            GameFeatureManager = await _dispatcher.ToGameThreadAsync(() =>
                _componentBuilder.BuildFeatureManager(_gameInfo.gameSubTypeId, startGameResponse, _gameSession));
            _responseWrapper.ParseResponse(startGame, GameFeatureManager);
            _gameSession.UpdateData(startGame.userLevel, startGame.userStatus);
            return startGameResponse;
        }

        /// <summary>
        /// With no requestor, the spin goes through the facade with the current bet and cheat area.
        /// </summary>
        protected virtual async Task<SpinResponse> DoSpinRequestAsync()
        {
            // A machine whose game state machine asks for its spins itself (a MAAS machine's routes) is answered by it.
            var requestor = _slotComponents.OfType<ZALVETIA.Machines.Core.BaseGame.GameStateMachine.ISpinRequestor<ZALVETIA.Machines.Core.ReelNetAPI.SpinResponse>>().FirstOrDefault();
            if (requestor != null)
                return await requestor.DoRequest();
            SpinResponse spinResponse =
                await SpinFacade.SpinAsync(GameFeatureManager, _gameInfo.gameSubTypeId, _gameEnviroment.CheatArea, null, CancellationTokenSource.Token);
            // The cheat is reset after each spin, so a chosen cheat applies to a single spin.
            _gameEnviroment.CheatArea.LastCheat = ApiRequest.Cheat.None;
            return spinResponse;
        }

        /// <summary>
        /// Sends the player's selection (0 when not given), repeating while the call fails.
        /// Cancellation gives null; other exceptions reach the caller.
        /// </summary>
        protected async Task<ReelsEngine.BaseGame.ReelNetAPI.ScatterResponse> DoScatterGameRequestAsync(int selection = 0)
        {
            try
            {
                var miniGame = await _requestFacade.CallAndRepeatWhileFails(() => _gameService.BonusAsync<Slots.Common.API.Model.Machine.ScatterMiniGameMessage>(
                    selection,
                    _gameInfo.gameSubTypeId,
                    BonusAction.Select), CancellationTokenSource.Token);
                return _respConverter.Convert<Slots.Common.API.Model.Machine.ScatterMiniGameMessage, ReelsEngine.BaseGame.ReelNetAPI.ScatterResponse>(miniGame);
            }
            catch (OperationCanceledException)
            {
                return null;
            }
        }

        /// <summary>
        /// The stop hook is detached while runners run, so entering Stop again meanwhile does not
        /// start a second pass, and reattached afterward. The state machine resumes only when every
        /// runner ran.
        /// </summary>
        private async void OnGameStateMachineStop()
        {
            var stateMachine = _gameEnviroment.GetGameStateMachine<GameStateMachine<SpinResponse>>();
            if (stateMachine != null)
            {
                stateMachine.Stop.Entered -= OnGameStateMachineStop;
            }

            var componentsNotRun = await RunComponentsOnSlotStopped();

            if (stateMachine != null)
            {
                stateMachine.Stop.Entered += OnGameStateMachineStop;
            }

            if (!componentsNotRun)
            {
                var gameStateMachine = _gameEnviroment.GetGameStateMachine<GameStateMachine<SpinResponse>>();
                if (gameStateMachine != null)
                {
                    gameStateMachine.Resume();
                }
            }
        }

        /// <summary>
        /// Returns true when it stops early: the slot is not active, or
        /// CommunicationComponentsManager forbids the next runner. Returns false after every runner
        /// has run, or when there are none.
        /// </summary>
        private async Task<bool> RunComponentsOnSlotStopped()
        {
            if (!await IsActiveState())
            {
                return true;
            }

            CommunicationComponentsManager.ClearMessages();
            foreach (var runner in _slotComponents.RunnerComponents)
            {
                if (!CommunicationComponentsManager.CanRunNextComponent)
                    return true;

                // A fresh source per runner, so the check after it waits for a new activation
                // instead of reusing an earlier result.
                _isReadyToRun = new TaskCompletionSource<bool>();

                var awaiter = new Awaiter<bool>();
                // The host holds a reference across Run and lets it go afterward; the loop then
                // waits until the runner has let go of any reference it took.
                awaiter.AddRef();
                runner.Run(awaiter);
                awaiter.Release();
                await awaiter;
                if (!await IsActiveState())
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Out of the slot gives false at once; active and in the slot gives true. Otherwise it
        /// waits for OnActiveChanged to complete _isReadyToRun, and still gives false if the slot
        /// was left meanwhile.
        /// </summary>
        private async Task<bool> IsActiveState()
        {
            if (!_isInSlot)
            {
                return false;
            }

            if (Active && _isInSlot)
            {
                return Active;
            }

            var isActive = await _isReadyToRun.Task;

            if (!_isInSlot)
            {
                return false;
            }

            return isActive;
        }

        /// <summary>
        /// The reference taken on entry keeps the reels game's spin-end awaiter pending until the
        /// runners are done and any bet update is sent.
        /// </summary>
        protected async void OnFinishSpin(Awaiter<bool> awaiter)
        {
            awaiter.AddRef();

            var componentsNotRun = await RunComponentsOnSlotStopped();
            if (!componentsNotRun)
            {
                if (_responseWrapper.IsNeedUpdateBets)
                {
                    // Sent only when every runner ran and the wrapper flags that bets need
                    // refreshing.
                    _eventAggregator.SendMessage(new BetChanged(GameFeatureManager.FeatureValue, GameFeatureManager.TotalFeatureValue, false));
                }
            }

            awaiter.Release();
        }

        /// <summary>
        /// With a game state machine, the win is written into the Stop state's current response
        /// before the balance is updated.
        /// </summary>
        public void OnUpdateBalanceFromStage(long win)
        {
            var stateMachine = ReelsGame.GameEnvironment.GetGameStateMachine<GameStateMachine<SpinResponse>>();
            if (stateMachine != null)
            {
                stateMachine.Stop.CurrentResponse.WinAmount = win;
            }
            OnUpdateBalance(win);
        }

        protected virtual void SendWinMessage(long count, double freeSpinsAmount)
        {
            _eventAggregator.SendMessage(new Win(count, freeSpinsAmount));
        }

        /// <summary>
        /// Adds the win to the session's coins, then tells PointsChanged subscribers the same
        /// amount.
        /// </summary>
        private void OnUpdateBalance(long win)
        {
            _gameSession.AddToCoinsFromSlot(win);
            PointsChanged?.Invoke(win);
        }

        public void SetFreeSpinsFromBonus(int countFreeSpins)
        {
            ReelsGame.SetCountFreeSpins(countFreeSpins);
        }

        /// <summary>
        /// Respins capture the bet but do not animate the experience indicator.
        /// </summary>
        protected void OnMakeRequestStart()
        {
            _currentBet = GameFeatureManager.TotalFeatureValue;
            if (_responseWrapper.CurrentSpinsState != SpinsState.ReSpins)
            {
                _gameSession.ExperienceController.AnimateIndicator();
            }
        }

        /// <summary>
        /// Respins add no experience. For example, a captured bet of 1000 with multiplier 2 calls
        /// Add(1000, 2).
        /// </summary>
        private void OnExperienceMultiplierChanged(double value)
        {
            if (_responseWrapper.CurrentSpinsState != SpinsState.ReSpins)
            {
                _gameSession.ExperienceController.Add(_currentBet, value);
            }
        }

        /// <summary>
        /// Nothing runs while inactive. Order: game logic, then the base update, then the reels
        /// game; the first active frame also notifies environment components once.
        /// </summary>
        public override void Update(GameTime time, TransformModel transformModel, ColorCorrectionModel colorModel, params AbstractModel[] customModels)
        {
            if (Active)
            {
                if (_gameEnviroment.GameLogic != null)
                {
                    _gameEnviroment.GameLogic.Update(time);
                }

                base.Update(time, transformModel, colorModel, customModels);

                ReelsGame.Update(time);

                if (!_sceneAppeared)
                {
                    _sceneAppeared = true;
                    NotifyEnvironmentComponents();
                }
            }
        }

        /// <summary>
        /// Draws as many lines as are both active and in the model; for example, 25 active lines
        /// over a 20-line model draws 20. Each line keeps its colour but takes the given alpha,
        /// fully opaque by default.
        /// </summary>
        protected virtual void UpdateDrawableLines(byte alpha = 255)
        {
            for (int i = 0; i < GameFeatureManager.LinesCount && i < _linesModel.LineCount; i++)
            {
                ColoringLine coloringLine = _linesModel.GetLine(i);
                coloringLine.Color = new Color(coloringLine.Color.R, coloringLine.Color.G, coloringLine.Color.B, alpha);
                _linesSceneObject.DrawableLines.Add(coloringLine);
            }
        }

        /// <summary>
        /// The drawn lines are always cleared; they are rebuilt only when the message asks for
        /// drawing.
        /// </summary>
        public virtual void Handle(LinesChanged message)
        {
            _linesSceneObject.DrawableLines.Clear();
            if (message.Draw)
            {
                UpdateDrawableLines();
            }
        }

        public void Handle(Win message)
        {
            OnUpdateBalance(message.Count);
        }

        /// <summary>
        /// A win after a spin (big, mega win...): its listeners are told (54's and 68's progressives wait on the
        /// awaiter to go on once the slot's runners are done; a listener that shows it holds a reference of its own),
        /// then the host's reference is let go: the program shows no popup of its own.
        /// </summary>
        public void Handle(ExtraWinEvents.ExtraWinGained message)
        {
            ExtraWinGained?.Invoke(message.Awaiter, message.WinType, message.Args);
            message.Awaiter?.Release();
        }

        /// <summary>
        /// With subscribers, the awaiter goes to them to release. With none, it is released here so
        /// whoever waits on the level change goes on.
        /// </summary>
        public void Handle(ExtraWinEvents.LevelChanged message)
        {
            if (LevelChanged != null)
                LevelChanged(message.Awaiter, message.Args);
            else
                message.Awaiter?.Release();
        }

        /// <summary>
        /// Same rule as LevelChanged: released here only when nobody subscribes.
        /// </summary>
        public void Handle(ExtraWinEvents.FreeXpBigWinReceived message)
        {
            if (FreeXpBigWinReceived != null)
                FreeXpBigWinReceived(message.Awaiter);
            else
                message.Awaiter?.Release();
        }

        /// <summary>
        /// A slot popup's scene shown over the game (one of the newer form through its bridge), on the host's game beside
        /// the slot (a sender may switch the slot's scene off while its popup plays: 200's board), until its sender
        /// completes the event's source (the popup finished), then taken away; the sender disposes it.
        /// </summary>
        public async void Handle(ShowNormalEvent message)
        {
            // Non-node objects are cast to SceneObject. Cancelling the show's source is swallowed,
            // and the finally removes the popup however the wait ends.
            var popup = message.SceneObject is AbstractNode node ? new SceneObject2Node(Game, node) : (SceneObject)message.SceneObject;
            Game.AddChild(popup);
            try
            {
                await message.ShowCompletionSource.Task;
            }
            catch (OperationCanceledException)
            {
            }
            finally
            {
                Game.RemoveChild(popup);
            }
        }

        /// <summary>
        /// Marks the slot as left before making it inactive.
        /// </summary>
        public void Handle(SlotClosed message)
        {
            _isInSlot = false;
            Active = false;
        }

        public void Handle(UpdateUserBalance message)
        {
            OnUpdateBalance(message.Count);
        }

        /// <summary>
        /// Looks the object up by id under the root scene; the result depends on the loaded scenes.
        /// </summary>
        public GameComponent GetFreeSpinsBackground()
        {
            return _scene.FindById("fs_bg");
        }

        public GameComponent GetRespinSoundHolder()
        {
            return _scene.FindById("respin_sound");
        }

        /// <summary>
        /// Runs on the first active Update, after the scene is shown.
        /// </summary>
        private void NotifyEnvironmentComponents()
        {
            foreach (var component in _slotComponents.EnvironmentComponents)
            {
                component.OnSlotStarted();
            }
        }

        /// <summary>
        /// Run on the game thread during LoadScene; it sets both flags that gate Deinitialize and
        /// the builder's disposal.
        /// </summary>
        public void InitializeComponents()
        {
            foreach (var it in _slotComponents)
            {
                it.Initialize();
            }
            _isComponentsInitialized = true;
            _isComponentsSetUp = true;
        }

        public void DeinitializeComponents()
        {
            // _isInSlot is cleared before Active, so OnActiveChanged, when it runs for this
            // change, completes a waiting _isReadyToRun with false.
            _isInSlot = false;
            Active = false;
            Tickable.Active = false;
            if (_isComponentsInitialized)
            {
                foreach (var it in _slotComponents)
                {
                    it.Deinitialize();
                }
                _isComponentsInitialized = false;
            }
        }

        /// <summary>
        /// Touches only the resource components; the component flags stay as they are.
        /// </summary>
        public void DeinitializeResourceComponents()
        {
            foreach (var it in _slotComponents.ResourceComponents)
            {
                it.DeinitializeResources();
            }
        }

        public void InitializeResourceComponents()
        {
            foreach (var it in _slotComponents.ResourceComponents)
            {
                it.InitializeResources();
            }
        }
    }
}

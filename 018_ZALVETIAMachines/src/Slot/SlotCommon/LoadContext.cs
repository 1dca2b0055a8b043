/*
 * Bundles everything a slot component needs while it loads into one object. The constructor takes
 * every value and stores each in a get-only property. Only GameEnvironment is filled in later,
 * through its internal setter, by the machine environment made over the context. Until then it
 * holds null, so a component must not read it before that point. The scatter request delegate lets
 * components ask for the scatter game with a selection.
 */
using System.Threading;
using System.Threading.Tasks;
using ContentSystem;
using Evtero;
using Evtero.Components;
using ReelsEngine.BaseGame;
using ReelsEngine.BaseGame.ReelNetAPI;
using Slots.Common;
using Slots.Common.Authentication.SocialNetwork;
using Slots.Common.DeviceInfo;
using Slots.Common.Machines;
using Slots.Common.Plugin;
using Slots.Common.Plugin.Model;
using ZALVETIA.Machines.Slot.Common.Infra;
using ZALVETIA.Machines.Slot.EnvironmentComponents;
using ZALVETIA.Machines.Slot.MoveToEvteroOrHelpers;

namespace ZALVETIA.Machines.Slot.SlotCommon
{
    /// <summary>Asks the server for the scatter game with the player's choice.</summary>
    public delegate Task<ScatterResponse> ScatterGameRequestAsync(int selection = 0);

    /// <summary>
    /// What a slot game hands to each of its components when they load: the game, its scenes, the
    /// slot's parameters and the services. The machine environment joins it once it is made.
    /// </summary>
    public class LoadContext
    {
        /// <summary>
        /// The constructor checks nothing: a null argument is stored as is and fails only when a
        /// component uses that property.
        /// </summary>
        public LoadContext(GameComponent gameScene, GameSession gameSession, BaseReelsGame reelsGame,
            IGraphicsSlotParams slotParams, ResponseWrapper responseWrapper, Game game, IResourceFactory resourceFactory,
            GameComponent scene, TickableObject tickable, ScatterGameRequestAsync doScatterRequestAsync,
            IRequestFacade requestFacade, IGameService gameService, GameInfo gameInfo, PluginFeatures pluginFeatures,
            GameComponent soundsScene, Size topPanelSize, SlotStateProvider slotState, ISocialService socialService,
            IKeyValueStorage storage, CancellationTokenSource cancellationTokenSource, IEventAggregator eventAggregator,
            IContentProvider contentProvider)
        {
            // Each argument maps one to one onto its property, so a new dependency needs a
            // parameter, an assignment and a property.
            GameScene = gameScene;
            GameSession = gameSession;
            ReelsGame = reelsGame;
            SlotParams = slotParams;
            ResponseWrapper = responseWrapper;
            Game = game;
            ResourceFactory = resourceFactory;
            Scene = scene;
            Tickable = tickable;
            DoScatterRequestAsync = doScatterRequestAsync;
            RequestFacade = requestFacade;
            GameService = gameService;
            GameInfo = gameInfo;
            PluginFeatures = pluginFeatures;
            SoundsScene = soundsScene;
            TopPanelSize = topPanelSize;
            SlotState = slotState;
            SocialService = socialService;
            Storage = storage;
            CancellationTokenSource = cancellationTokenSource;
            EventAggregator = eventAggregator;
            ContentProvider = contentProvider;
        }

        /// <summary>The slot game itself.</summary>
        public GameComponent GameScene { get; }

        /// <summary>The scene the slot is drawn in.</summary>
        public GameComponent Scene { get; }

        public GameComponent SoundsScene { get; }

        public GameSession GameSession { get; }

        public BaseReelsGame ReelsGame { get; }

        public IGraphicsSlotParams SlotParams { get; }

        public ResponseWrapper ResponseWrapper { get; }

        /// <summary>
        /// Components reach the frame pulse through Game, as NewGameStateMachineComponent does when
        /// it builds its state machine.
        /// </summary>
        public Game Game { get; }

        public IResourceFactory ResourceFactory { get; }

        public TickableObject Tickable { get; }

        /// <summary>
        /// Calling it with no argument sends selection 0, the delegate's default.
        /// </summary>
        public ScatterGameRequestAsync DoScatterRequestAsync { get; }

        public IRequestFacade RequestFacade { get; }

        public IGameService GameService { get; }

        /// <summary>
        /// This supplies the game subtype id that NewGameStateMachineComponent sends with each spin
        /// request.
        /// </summary>
        public GameInfo GameInfo { get; }

        public PluginFeatures PluginFeatures { get; }

        public Size TopPanelSize { get; }

        public SlotStateProvider SlotState { get; }

        public ISocialService SocialService { get; }

        public IKeyValueStorage Storage { get; }

        /// <summary>
        /// This source is shared: cancelling it cancels every request whose token came from it,
        /// such as the spin request of NewGameStateMachineComponent.
        /// </summary>
        public CancellationTokenSource CancellationTokenSource { get; }

        /// <summary>
        /// Listener components receive their messages, such as bet and line changes, through this
        /// aggregator.
        /// </summary>
        public IEventAggregator EventAggregator { get; }

        public IContentProvider ContentProvider { get; }

        /// <summary>Set by the machine environment made over this context.</summary>
        public MachineEnvironment GameEnvironment { get; internal set; }
    }
}

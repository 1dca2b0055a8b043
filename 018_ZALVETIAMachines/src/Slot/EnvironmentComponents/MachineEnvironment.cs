using System.Threading;
using ContentSystem;
using Evtero;
using Evtero.Components;
using ReelsEngine.BaseGame;
using ReelsEngine.BaseGame.Config;
using ReelsEngine.BaseGame.ReelNetAPI;
using Slots.Common;
using Slots.Common.Machines;
using Slots.Common.Plugin;
using Slots.Common.Plugin.Model;
using Slots.Common.Screen;
using ZALVETIA.Machines.Managers;
using ZALVETIA.Machines.Shared;
using ZALVETIA.Machines.Shared.ServiceFacade;
using ZALVETIA.Machines.Shared.Slot.Common;
using ZALVETIA.Machines.Slot.CheatArea;
using ZALVETIA.Machines.Slot.Common.Infra;
using ZALVETIA.Machines.Slot.Footer;
using ZALVETIA.Machines.Slot.MoveToEvteroOrHelpers;
using ZALVETIA.Machines.Slot.SlotCommon;

namespace ZALVETIA.Machines.Slot.EnvironmentComponents
{
    /// <summary>
    /// The reels game's environment with what a slot game adds: its scenes, parameters, services and the
    /// parts its components put in. Made over the load context, whose GameEnvironment it becomes.
    /// </summary>
    public class MachineEnvironment : GameEnvironment
    {
        private readonly LoadContext _context;

        public MachineEnvironment(LoadContext context, ResponseConverter respConverter, IDispatcher dispatcher,
            IUiControlFactory uiFactory, SpinFacade spinFacade, IMachineServiceFacade serviceFacade,
            SlotUiControlFactory slotUiControlFactory, IContentProvider contentProvider)
            : base(context.Game, respConverter)
        {
            _context = context;
            Dispatcher = dispatcher;
            UiFactory = uiFactory;
            SpinFacade = spinFacade;
            ServiceFacade = serviceFacade;
            SlotUiControlFactory = slotUiControlFactory;
            ContentProvider = contentProvider;
            context.GameEnvironment = this;
        }

        /// <summary>The slot game.</summary>
        public GameComponent GameScene => _context.GameScene;

        /// <summary>The scene the slot is drawn in.</summary>
        public GameComponent SlotScene => _context.Scene;

        public GameComponent SoundsScene => _context.SoundsScene;

        public TickableObject Tickable => _context.Tickable;

        public SlotsGame SlotsGame => Game as SlotsGame;

        public IGraphicsSlotParams SlotParams => _context.SlotParams;

        public IGameConfig GameConfig => _context.ReelsGame.GameConfig;

        public ResponseWrapper ResponseWrapper => _context.ResponseWrapper;

        public IResourceFactory ResourceFactory => _context.ResourceFactory;

        public IEventAggregator EventAggregator => _context.EventAggregator;

        public CancellationTokenSource CancellationTokenSource => _context.CancellationTokenSource;

        public SlotStateProvider SlotState => _context.SlotState;

        public GameSession GameSession => _context.GameSession;

        public GameInfo GameInfo => _context.GameInfo;

        public IGameService GameService => _context.GameService;

        public IRequestFacade RequestFacade => _context.RequestFacade;

        public PluginFeatures PluginFeatures => _context.PluginFeatures;

        public Size TopPanelSize => _context.TopPanelSize;

        /// <summary>Sends a scatter (mini game) pick to the game server.</summary>
        public ScatterGameRequestAsync DoScatterRequestAsync => _context.DoScatterRequestAsync;

        public IDispatcher Dispatcher { get; }

        public IUiControlFactory UiFactory { get; }

        public SpinFacade SpinFacade { get; }

        public IMachineServiceFacade ServiceFacade { get; }

        public SlotUiControlFactory SlotUiControlFactory { get; }

        public IContentProvider ContentProvider { get; }

        /// <summary>The bet manager, set once the game has started.</summary>
        public GameFeatureManager BetManager { get; set; }

        /// <summary>Put in by the footer component.</summary>
        public SpinStopFooter Footer { get; set; }

        /// <summary>Put in by the condition provider component.</summary>
        public IConditionProvider ConditionProvider { get; set; }

        /// <summary>Put in by the cheat component, where the build has one.</summary>
        public AbstractCheatArea CheatArea { get; set; }
    }
}

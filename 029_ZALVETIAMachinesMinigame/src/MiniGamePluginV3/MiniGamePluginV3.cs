using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using ContentSystem;
using ContentSystem.Scenes;
using Evtero.Ext.Scene;
using ZALVETIA.Machines.Content;
using Evtero.Components;
using Evtero.Content;
using Evtero.Scene.V2;
using Evtero.Scene.V3;
using MinigameEngine.Core;
using MinigameEngine.Core.Configuration;
using MinigameEngine.Core.Helpers;
using MinigameEngine.Core.Messaging;
using MinigameEngine.Infrastructure.Configuration;
using MinigameEngine.Infrastructure.Interface;
using MinigameEngine.Infrastructure.Messaging;
using Slots.Common;
using Slots.Common.API.Model.Machine;
using Slots.Common.Machines;
using Slots.Common.Plugin;
using ZALVETIA.Machines.Slot.Config;

namespace ZALVETIA.Machines.Minigame.MiniGamePluginV3
{
    /// <summary>
    /// A mini game driven by the mini-game engine (040): its rounds come from the XML
    /// configuration in the game's bonus package, the server's answers are turned into round
    /// messages by the game (ConvertResponseToMessage) and the players' picks go back to the
    /// server as bonus selections.
    /// </summary>
    public class MiniGamePluginV3 : MiniGamePluginV3<BonusLevelResponse>
    {
        public MiniGamePluginV3(int gameId, int subGameId, IGameService gameService, MinigameStartParams startParams, SlotsGame game)
            : base(gameId, subGameId, gameService, startParams, game)
        {
        }

        /// <summary>The game id is the first (1), as most games give it.</summary>
        public MiniGamePluginV3(int subGameId, IGameService gameService, MinigameStartParams startParams, SlotsGame game)
            : this(1, subGameId, gameService, startParams, game)
        {
        }
    }

    public class MiniGamePluginV3<TResponse> : IBonusGamePlugin, IDisposable where TResponse : BonusLevelResponse
    {
        private const string DefaultConfigFileName = "bonus/config.xml";

        /// <summary>A selection's value to the server where the rounds take no pick (as the rounds' own default).</summary>
        protected const int NO_SELECTION = -1;

        /// <summary>A restored bonus's additional values: the picks made before and the icons they showed.</summary>
        protected const string ADDITIONAL_PARAM_USER_CHOISE_IN_NEW_LEWEL = "USER_CHOISE_IN_NEW_LEWEL";
        protected const string ADDITIONAL_PARAM_RESTORE_ICONS = "RESTORE_ICONS";

        protected static readonly XLog.Logger Log = XLog.LogManager.Default.GetLogger("MiniGamePluginV3", null);

        private readonly int _gameId;
        private readonly int _subGameId;
        private readonly IGameService _gameService;
        private readonly MinigameStartParams _startParams;
        private readonly IContentManager _contentManager;
        private CancellationTokenSource _cancellationTokenSource = new CancellationTokenSource();
        private IRequestFacade _requestFacade;
        private INextRoundMessage _startMessage;
        private bool _isMessagesQueueStopped;
        private double _totalWin;
        private IMiniGame _miniGameEngine;
        private readonly ContainerNode _rounds;

        public MiniGamePluginV3(int gameId, int subGameId, IGameService gameService, MinigameStartParams startParams, SlotsGame game)
        {
            _gameId = gameId;
            _subGameId = subGameId;
            _gameService = gameService;
            _startParams = startParams;
            SlotsGame = game;
            RestoreMessages = new List<IMessageCore>();
            // The engine's rounds are V3 nodes; a version 2 game's scene is an older scene object that holds them (162's
            // goes into its slot's scene).
            _rounds = new ContainerNode(game);
            Scene = startParams != null && startParams.SceneVersion == SceneVersion.V2 ? new Evtero.Scene.V2ToV3Migration.SceneObject2Node(game, _rounds) : _rounds;
            _contentManager = CompositeContentManager.Build(game, null, string.Format("game{0}", subGameId), true);
            ResourceManager = new MinigameResourceManager(game, _contentManager);
        }

        public event EventHandler<CloseRequestEventArgs> CloseRequest;

        public event EventHandler<CountChangedEventArgs> PointsChanged;

        public int Id => _gameId;

        public int SubGameId => _subGameId;

        public GameComponent Scene { get; private set; }

        public bool IsDisposed { get; private set; }

        public double ResultingWin { get; protected set; }

        protected long ShareTotalWin { get; set; }

        protected SlotsGame SlotsGame { get; private set; }

        /// <summary>The lines the slot played when the bonus opened (the finish formula's bet is the line bet times these).</summary>
        protected int InitialLines => _startParams.LinesCount;

        /// <summary>The id of the bonus the game was started on (the start request's bonus id).</summary>
        protected int ProgressBonusId => _startParams.StartRound;

        /// <summary>The free spins the bonus won (none until a game sets them), told to the slot as the game stops (FreeSpinWin).</summary>
        protected int FreeSpinsCount { get; set; }

        /// <summary>The game's engine: the one a game makes hands its rounds' events to the game.</summary>
        protected IMiniGame MiniGameEngine
        {
            get => _miniGameEngine;
            set
            {
                _miniGameEngine = value;
                if (value != null)
                {
                    value.OnRoundReady += OnRoundReady;
                    value.OnRoundLoaded += OnRoundLoaded;
                    value.OnUserSelection += OnUserSelection;
                    value.OnGameEnded += OnMiniGameEnded;
                }
            }
        }

        /// <summary>Picks held back for a game that sends them one at a time, each once its round is ready (MiniGame25).</summary>
        protected QueueManager<SelectionEventArgs> Queue { get; } = new QueueManager<SelectionEventArgs>();

        protected MinigameResourceManager ResourceManager { get; private set; }

        protected FadeElement FadeElement { get; private set; }

        protected IEventAggregator EventAggregator { get; private set; }

        protected BonusState BonusGameState { get; set; }

        protected TResponse StartBonusGameMessage { get; private set; }

        /// <summary>Messages played after the start (or restore) message, before the player's first pick.</summary>
        protected List<IMessageCore> RestoreMessages { get; private set; }

        protected CancellationToken CancellationToken => _cancellationTokenSource.Token;

        /// <summary>Cancelled when the game is disposed.</summary>
        protected CancellationTokenSource CancellationTokenSource => _cancellationTokenSource;

        /// <summary>
        /// Asks the server for the bonus (restored from its saved state or started), reads the
        /// rounds' configuration and loads the first round.
        /// </summary>
        public async Task CreateAsync(CancellationToken token, IRequestFacade requestFacade, IEventAggregator eventAggregator)
        {
            _requestFacade = requestFacade;
            EventAggregator = eventAggregator;
            var response = await _requestFacade.SafeCall(() => StartRequestAsync(_startParams.StartRound), CancellationToken);
            token.ThrowIfCancellationRequested();
            StartBonusGameMessage = response;
            BonusGameState = _startParams.IsRestored ? BonusState.Restore : response.GetBonusState();
            // The popups' dimming layer, for the engine a game makes (the older engine's as 040's).
            FadeElement = new FadeElement(SlotsGame, _startParams.SceneVersion);
            await Task.Run(() => ReadConfiguration(config => CreateCore(response, config)));
        }

        /// <summary>The content of a folder of the game's package, its names taken under the folder (107's burger's prizes);
        /// the caller owns it.</summary>
        protected IContentManager GetContentManager(string folder)
        {
            return CompositeContentManager.Build(SlotsGame, null, string.Format("game{0}", _subGameId), true, folder);
        }

        /// <summary>The machine's game as the server holds it (its last spin and progressives).</summary>
        protected Task<StartGameResponse> GetStateAsync()
        {
            return _gameService.StateAsync(_subGameId);
        }

        protected virtual Task<TResponse> StartRequestAsync(int bonusId)
        {
            var action = _startParams.IsRestored || _startParams.IsReplayBonusGame ? Slots.Common.Plugin.Model.BonusAction.Play : Slots.Common.Plugin.Model.BonusAction.Start;
            return _gameService.BonusAsync<TResponse>(bonusId, _subGameId, action);
        }

        /// <summary>
        /// Reads the rounds' configuration and makes the game with it while the XML stays open: the
        /// configuration's sections are nodes of that document, read when the rounds are made.
        /// </summary>
        private void ReadConfiguration(Action<MiniGameConfiguration> create)
        {
            using (Stream stream = _contentManager.OpenStream(GetConfigFileName()))
            using (var reader = new XmlMiniGameConfigurationReader(stream))
            {
                var config = reader.Read();
                FixConfig(config);
                create(config);
            }
        }

        protected virtual string GetConfigFileName()
        {
            return DefaultConfigFileName;
        }

        /// <summary>Lets a game change its rounds' configuration before the engine is made.</summary>
        protected virtual void FixConfig(MiniGameConfiguration config)
        {
        }

        /// <summary>
        /// Makes the engine over the game's scene and loads the first round: the one the restore
        /// messages name for a restored game, else (or where they name none) the initial round with the start message.
        /// </summary>
        protected virtual void CreateCore(TResponse startGameMessage, MiniGameConfiguration gameConfig, int initialRoundId = 0)
        {
            var engine = new MiniGameEngine(_rounds, gameConfig, FadeElement.SceneElement as FadeWidgetNode, new UtilsService(), ResourceManager);
            MiniGameEngine = engine;

            if (BonusGameState == BonusState.Restore)
            {
                _startMessage = CreateRestoreMessages(startGameMessage);
            }
            // (A game that restores nothing, 179's chest, names no restore message: it starts over.)
            if (_startMessage == null)
            {
                var initMessage = new RoundMessage(MessageResult.InitRound);
                InitializeStartMessage(initMessage, startGameMessage);
                _startMessage = new NextRoundMessage(initialRoundId, initMessage) { PlayStartAnimation = true };
            }
            engine.LoadRound(_startMessage, true).GetAwaiter().GetResult();
        }

        /// <summary>The start message of a new game: the win so far.</summary>
        protected virtual void InitializeStartMessage(IRoundMessage initMessage, TResponse response)
        {
            initMessage.TotalWin = response.amount;
        }

        /// <summary>
        /// The round a restored game goes on in and its message; the picks made before go to
        /// RestoreMessages. By default the game goes on in its first round.
        /// </summary>
        protected virtual INextRoundMessage CreateRestoreMessages(TResponse response)
        {
            var message = new RoundMessage(MessageResult.Restore) { IsRestore = true, TotalWin = response.amount };
            return new NextRoundMessage(0, message);
        }

        /// <summary>The messages that show the server's answer to a pick.</summary>
        protected virtual IEnumerable<IMessageCore> ConvertResponseToMessage(TResponse response, int localSelection)
        {
            yield return GetRoundMessage(response.amount, 0, (int)response.levelAmount, localSelection);
        }

        protected virtual IRoundMessage GetRoundMessage(long totalWin, int picks, int selectedValue, int selectionIndex)
        {
            return new RoundMessage(selectedValue > 0 ? MessageResult.Win : MessageResult.Lose)
            {
                TotalWin = totalWin,
                Picks = picks,
                SelectedValue = selectedValue,
                SelectionArgs = GetSelectionArgs(selectionIndex)
            };
        }

        /// <summary>The last round's message: the total win and the formula that makes it.</summary>
        protected virtual IRoundMessage GetFinishMessage(TResponse response, string formula = null)
        {
            var message = new RoundMessage(MessageResult.Finish) { TotalWin = (long)response.totalWin };
            message.SetValue("totalWin", response.totalWin);
            if (formula != null)
            {
                message.SetValue("formula", formula);
            }
            return message;
        }

        protected SelectionEventArgs GetSelectionArgs(int selection)
        {
            return new SelectionEventArgs(selection);
        }

        /// <summary>While stopped, the player's picks are not sent to the server (the game is decided).</summary>
        protected void StopMessagesQueue(bool force = true)
        {
            _isMessagesQueueStopped = force;
        }

        /// <summary>Drops the picks held back in the Queue, not sent yet (a game over, or 25's round switched: a carrot tapped while its
        /// key still played is no egg pick).</summary>
        protected void ClearMessagesQuery()
        {
            Queue.Clear();
        }

        protected virtual void OnRoundReady(object sender, RoundReadyEventArgs e)
        {
        }

        protected virtual void OnRoundLoaded(object sender, EventArgs e)
        {
        }

        /// <summary>A pick that carries a value for the server is sent to it; the older engine's game (MiniGame25) holds one made
        /// while its pick before is under way in its Queue, which its round sends on once ready.</summary>
        protected virtual void OnUserSelection(object sender, SelectionEventArgs e)
        {
            if (IsDisposed || _isMessagesQueueStopped || e.ValueToServer == -1
                || (MiniGameEngine is MiniGame25.MiniGameOld && Queue.Proceed(e) == null))
            {
                return;
            }
            SendSelectionRequestAsync(e.ValueToServer);
        }

        protected async void SendSelectionRequestAsync(int selection)
        {
            try
            {
                var response = await _requestFacade.CallAndRepeatWhileFails(
                    () => _gameService.BonusAsync<TResponse>(selection, _subGameId, Slots.Common.Plugin.Model.BonusAction.Select), CancellationToken);
                if (!IsDisposed)
                {
                    OnResponse(response, selection);
                }
            }
            catch (OperationCanceledException)
            {
            }
        }

        protected virtual void OnResponse(TResponse response, int selection)
        {
            if (MiniGameEngine == null)
            {
                return;
            }
            // The state is read before the conversion, which checks it.
            BonusGameState = response.GetBonusState();
            UpdateWinInfo(response);
            foreach (var message in ConvertResponseToMessage(response, selection))
            {
                MiniGameEngine.ProceedMessage(message);
            }
        }

        protected virtual void UpdateWinInfo(TResponse response)
        {
            ShareTotalWin = response.amount;
        }

        /// <summary>
        /// The game is over: its win (the last round's: a finish tells the end answer's total, none where the game is lost;
        /// where the last round tells none, as the older engine's MiniGame25 and 190's picks' popup, the one the game shares:
        /// the server's last told, or 190's picks' sum) is kept for Stop and the host is asked to close it.
        /// </summary>
        protected virtual void OnMiniGameEnded(object sender, IGameMessage message)
        {
            if (message?.RoundMessage != null || MiniGameEngine is MiniGame25.MiniGameOld)
            {
                // (A finish tells the end answer's total as its totalWin, 0 where the game is lost; the last round's message is its
                // copy where the round plays its start.)
                var end = message?.RoundMessage;
                // (222's finish tells its total as its popup's text, under the same name: the game's shared total then.)
                _totalWin = end?.GetPropertyValue(nameof(end.TotalWin)) is long total && (total > 0 || end.GetPropertyValue("totalWin") != null) ? total : ShareTotalWin;
                ResultingWin = _totalWin;
            }
            CloseRequest?.Invoke(this, new CloseRequestEventArgs(null));
        }

        /// <summary>Tells the slot that the progressive bonus is won (its counter starts over).</summary>
        protected void SendProgressiveCompletedEvent()
        {
            EventAggregator?.SendMessageAsync(new ZALVETIA.Machines.Slot.Events.SlotEvents.ProgressiveBonusCompleted(null));
        }

        public virtual void CreateLoadingScreen()
        {
        }

        protected virtual KeyValuePair<string, ContentNode>? CreateIPadFooterBorder(IContentProvider contentProvider)
        {
            return null;
        }

        public virtual void Initialize()
        {
        }

        public virtual void Deinitialize()
        {
            IsDisposed = true;
        }

        public virtual void Start()
        {
            MiniGameEngine?.Start(_startMessage, RestoreMessages);
        }

        /// <summary>The win is reported to the host once, and the free spins won to the slot.</summary>
        public virtual void Stop()
        {
            MiniGameEngine?.Stop();
            if (_totalWin > 0)
            {
                PointsChanged?.Invoke(this, new CountChangedEventArgs(_totalWin, false));
                _totalWin = 0;
            }
            if (FreeSpinsCount > 0)
            {
                EventAggregator?.SendMessage(new FreeSpinWin(FreeSpinsCount));
            }
        }

        public void Pause(bool pause)
        {
            MiniGameEngine?.Pause(pause);
            Scene.Active = !pause;
        }

        public bool OnNavigateBack()
        {
            CloseRequest?.Invoke(this, new CloseRequestEventArgs(null) { IsForceClose = true });
            return true;
        }

        public virtual void Dispose()
        {
            if (_cancellationTokenSource == null)
            {
                return;
            }
            IsDisposed = true;
            _cancellationTokenSource.Cancel();
            _cancellationTokenSource.Dispose();
            _cancellationTokenSource = null;
            MiniGameEngine?.Dispose();
            MiniGameEngine = null;
            FadeElement?.Dispose();
            ResourceManager.Dispose();
            _contentManager.Dispose();
            Scene.Dispose();
        }
    }
}

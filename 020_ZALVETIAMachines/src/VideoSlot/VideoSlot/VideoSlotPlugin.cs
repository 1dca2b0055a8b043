/*
 * Runs one video-slot machine inside a host game. It builds a scene from a contest panel, the
 * reels (Slot) and a footer, loads content and sounds, and then drives each spin through a small
 * state machine of VideoSlotPluginState values. CreateAsync sends the server state request while
 * Create builds the scene on a worker thread; Init then applies the response, restores the saved
 * bet and queues Idle. Footer and reel events feed Spin, StopSpin and SwitchToState, and OnPulsate
 * calls OnUpdate on each unpaused frame to stop the reels once a response is ready and to apply
 * any pending state. Free spins, auto spins and popups share fields such as m_spinResult,
 * _autoSpinsCount and m_popup, and Destroy saves the last bet per sub-game in a static dictionary
 * before releasing everything.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

using System.Threading;
using System.Threading.Tasks;
using ZALVETIA.Machines;
using ZALVETIA.Machines.Shared;
using ZALVETIA.Machines.Content;
using ZALVETIA.Machines.Loading;
using ZALVETIA.Machines.Managers;
using ZALVETIA.Machines.Managers.VideoSlot;
using ZALVETIA.Machines.Slot;
using ZALVETIA.Machines.Slot.Events;
using ZALVETIA.Machines.Slot.Events.BetEvents;
using ZALVETIA.Machines.Slot.Events.FooterEvents;
using ZALVETIA.Machines.Slot.Events.ReelsEvents;
using static ZALVETIA.Machines.Slot.Events.SlotEvents;
using ZALVETIA.Machines.Slot.ExtraWinsComponents;
using ZALVETIA.Machines.Slot.Factory;
using ZALVETIA.Machines.Slot.Footer.AutoSpin;
using ZALVETIA.Machines.Slot.MoveToEvteroOrHelpers;
using ZALVETIA.Machines.Slot.ReelNetAPI.Providers;
using ZALVETIA.Machines.Slot.SlotCommon;
using ZALVETIA.Machines.Shared.Slot.Events;
using ZALVETIA.Machines.VideoSlot.NRE;
using ContentSystem;

using Evtero;
using Evtero.AudioPlayers;
using Evtero.Actions;
using Evtero.Components;
using Evtero.Content;
using Evtero.Events;
using Evtero.Events.Filters;
using Evtero.Ext;
using Evtero.Ext.Utils;
using Evtero.Ext.Scene;
using Evtero.Fsm;
using Evtero.Input;
using Evtero.Models;
using Evtero.Resource.Scene.V2;
using Evtero.Scene.V2;
using Evtero.Scene.V2.Builders.V2;
using Evtero.Scene.V2.Widgets;
using Evtero.Scene.V3;
using Evtero.V1;
using ReelsEngine;

using Slots.Common;
using Slots.Common.API.Model.Machine;
using Slots.Common.Authentication.SocialNetwork;
using Slots.Common.DeviceInfo;
using Slots.Common.Helpers;
using Slots.Common.Machines;
using Slots.Common.Navigation;
using Slots.Common.Network.ApiRequests;
using Slots.Common.Plugin;
using Slots.Common.Screen;
using Slots.Common.SlotUi.Footer.Landscape;
using Slots.Common.UpgradeButton;
using Slots.Common.Utils;
using ReelsEngine.BaseGame.ReelNetAPI;
using ReelsEngine.V2ToV3Migration;

using AutoSpinEvents = ZALVETIA.Machines.Slot.Events.AutoSpinEvents;
using IDispatcher = Slots.Common.Screen.IDispatcher;
using Rectangle = Evtero.Rectangle;
using ReelTouch = ZALVETIA.Machines.Slot.Events.ReelsEvents.Touch;
using SceneBuilder = Evtero.Scene.V2.Builders.V2.SceneBuilder;
using SceneObject = Evtero.Scene.V2.SceneObject;
using Size = Evtero.Size;
using SpinButtons = ZALVETIA.Machines.Slot.Footer.SpinButtons;
using SpinType = global::ZALVETIA.Machines.VideoSlot.NRE.SpinType;
using StartGameResponse = Slots.Common.API.Model.Machine.StartGameResponse;
using Touch = Evtero.Input.Touch;
using Utils = ZALVETIA.Machines.Shared.Utils;
using static ZALVETIA.Machines.Shared.Utils;

namespace ZALVETIA.Machines.VideoSlot.VideoSlot
{
	/// <summary>
	/// Handles aggregator messages for auto-spin start, bet changes, the upgrade button, the chest
	/// tooltip, cheats, forced spins and balance updates. It is added as a listener only in
	/// CreateAutoSpinLogic, and only when auto spin is enabled, so without that feature the
	/// aggregator does not reach these Handle methods.
	/// </summary>
	public class VideoSlotPlugin : ISlotPlugin, IListener<AutoSpinEvents.Start>, IListener<BetAndLinesChanged>,
		IListener<UpgradeButtonHideEvent>, IListener<ShowChestTooltip>, IListener<CheatEvent>,
		IListener<DoForceSpin>, IListener<UpdateUserBalance>, IDisposable
	{
		#region Fields

		/// <summary>
		/// One logger for the class, named after it; used when a bonus restore fails and when
		/// OnSlotStopped throws.
		/// </summary>
		protected static readonly XLog.Logger Log =
			XLog.LogManager.Default.GetLogger(typeof(VideoSlotPlugin).Name, null);

		/// <summary>
		/// Set only by Pause. While it is true, OnPulsate skips slot and plugin updates and
		/// ShowPopup keeps the popup in m_delayedPopup instead of showing it.
		/// </summary>
		private bool m_isPaused;
		/// <summary>
		/// True from StartSpin until OnSlotStopped. FinishAutoSpins reads it to choose between only
		/// updating the stop button and returning to Idle.
		/// </summary>
		private bool _isSpinning;

		/// <summary>
		/// Counts nested pauses. Each Pause(true) made while already paused enqueues one entry, and
		/// each Pause(false) first removes an entry. Example: pause, pause, unpause, unpause gives
		/// queue 1, then 0, then a real resume.
		/// </summary>
		private Queue<bool> m_pausedQueue = new Queue<bool>();

		/// <summary>
		/// What the footer's spin button does when pressed. OnUpdate sets it to Stop once the reels
		/// can stop, entering Idle sets it back to Spin, and a forced stop sets it to Undefined.
		/// </summary>
		private SpinButtonState m_spinButtonState = SpinButtonState.Spin;

		/// <summary>
		/// Static, so it is shared by every plugin instance. It maps a sub-game id to the lines and
		/// bet saved in Destroy, and Init restores them when the same user opens that sub-game
		/// again.
		/// </summary>
		private static readonly Dictionary<int, LastBet> sm_lastBet = new Dictionary<int, LastBet>();

		/// <summary>
		/// User the saved bets belong to. Init clears sm_lastBet when the session's user id
		/// differs, so one user's bets are not applied to another.
		/// </summary>
		private static long sm_lastBetUserDbId;

		private bool m_isDisposed;

		protected readonly int m_subGameId;
		protected readonly IGameService _gameService;
		private readonly UserSettings _userSettings;
		protected readonly GameSession _gameSession;
		protected readonly IDispatcher _dispatcher;
		protected readonly IUiControlFactory _uiFactory;

		/// <summary>
		/// Current state. It changes only through SwitchToState, except in FinishAutoSpins, which
		/// assigns it directly before switching.
		/// </summary>
		private VideoSlotPluginState m_VideoSlotPluginState;
		/// <summary>
		/// State queued by SwitchToStatePending. OnUpdate applies it when _canSwitchToState is true
		/// and then resets it to None, so None means nothing is pending.
		/// </summary>
		private VideoSlotPluginState m_PendingVideoSlotPluginState;
		/// <summary>
		/// When false, entering Idle with a free-spins result stays in Idle instead of moving on to
		/// FreeSpin; subclasses can clear it.
		/// </summary>
		protected bool _canChangeStateToFreeSpin = true;

		/// <summary>
		/// Built over the "game" package. m_contentManager is layered over it for the machine's own
		/// package, and both are disposed at the end of Destroy.
		/// </summary>
		private IContentManager m_commonContentManager;
		protected IContentManager m_contentManager;
		protected ILoadingScreen m_loadingScreen;
		protected SceneObject m_scene;
		private SceneObject _contestBridge;
		protected Slot m_slot;
		protected Footer m_footer;
		protected SoundManager m_soundManager;
		private bool m_controlsEnabled = false;
		/// <summary>
		/// Sent with the next spin request and reset to NoCheat once a non-null response arrives.
		/// Reel touches and CheatEvent messages set it.
		/// </summary>
		protected ApiRequest.Cheat m_cheatOnNextSpin;
		/// <summary>
		/// Latest spin result, taken from the start response in Init and replaced in StopSpin.
		/// Free-spin checks, gift bets, win display and popups all read it.
		/// </summary>
		protected SpinResult m_spinResult;
		protected RateStatus m_currentRateStatus;
		/// <summary>
		/// Chosen in StopSpin from the response's win type and the enabled plugin features;
		/// OnSlotStopped raises ExtraWinGained only for BigWin or MegaWin.
		/// </summary>
		private ExtraWinType _extraWinType = ExtraWinType.None;
		private bool _isFreeXpBigWin;
		/// <summary>
		/// When set, the next OnWinLineAnimationStarted plays no icon sound and clears the flag.
		/// </summary>
		protected bool vj = false;
		/// <summary>
		/// Spin response waiting for the reels to become stoppable. OnUpdate (when the slot needs
		/// to stop) or StopSpinPressed (forced) passes it to StopSpin and then clears it.
		/// </summary>
		private SpinGameResponse m_pendingResponse;
		protected global::Slots.Common.SlotsGame m_game;
		/// <summary>The game the plug-in runs in, as machines 3 and 30 name it.</summary>
		protected global::Slots.Common.SlotsGame Game => m_game;
		private Popup m_popup;
		/// <summary>
		/// Round to restore an unfinished bonus game from, computed as the server's bonusLevel + 1.
		/// While it is set, entering Idle opens the restore popup; RestoreBonusGame clears it.
		/// </summary>
		protected int? m_restoreMiniGameFromRound;
		/// <summary>
		/// Lets Spin(true) raise lines and bet to their maximum. DecreaseTotalBet clears it after a
		/// rejected bet, so the next max-lines spin keeps the lowered bet, and every Spin call sets
		/// it back to true.
		/// </summary>
		private bool m_setMaxLines = true;
		/// <summary>
		/// Bonus win recorded by OnBonusWin when free spins have just ended. GetFreeSpinsWinAmount
		/// adds it once to the free-spins total and then zeroes it.
		/// </summary>
		private double m_lastBonusWinDuringFreeSpins;
		/// <summary>
		/// Set on the first entry into FreeSpin and cleared when FreeSpin is left with no spins
		/// remaining out of a non-zero total. PauseAutoSpins and FinishAutoSpins read it to pick
		/// footer button modes.
		/// </summary>
		private bool m_freeSpinsRunning = false;
		private bool m_firstStart = true;
		/// <summary>
		/// Ticked while the plugin is paused: Pause moves the footer scene under it so the footer
		/// keeps running. It is disposed in Destroy.
		/// </summary>
		private TickableObject _tickable;
		protected SceneObject m_container;
		private SceneObject m_dimSprite;
		/// <summary>
		/// A single reused instance. GetFreeSpinsDescr overwrites its count on every call, so a
		/// returned descriptor stays valid only until the next call.
		/// </summary>
		protected FreeSpinsDescr m_freeSpinsDescrReusable;
		/// <summary>
		/// Players started by OnReelStartAnticipating during a spin; the list is cleared when the
		/// slot stops.
		/// </summary>
		private List<StreamingPlayer> m_anticipationSounds = new List<StreamingPlayer>();
		/// <summary>
		/// Limits the "spin_stop" sound to once per frame. OnUpdate sets it each frame, and
		/// OnReelStartBounce clears it after playing.
		/// </summary>
		private bool m_playBounceSound = true;
		/// <summary>
		/// Format pattern for the bonus game picture, passed to the bonus game as
		/// GamePicUrlPattern.
		/// </summary>
		private readonly string m_miniGamePicUrlPattern;
		private readonly string m_freeSpinsGamePicUrlPattern;
		/// <summary>
		/// Format pattern taking the sub-game id as {0} and a 1-based icon number as {1}.
		/// </summary>
		protected readonly string m_iconUrlPattern;
		private IBonusAction m_bonusAction;
		/// <summary>
		/// Position in Slot.AnticipationSounds of the next sound to play. StopSpin resets it to 0
		/// for each spin.
		/// </summary>
		private int m_anticipationSoundIndex;
		protected StreamingPlayer m_freeSpinsSound;
		protected StreamingPlayer _freeSpinsLoopingSong;
		/// <summary>
		/// Number of free spins awarded, shown by the intro popup. StopSpin updates it only when
		/// the free-spin count jumps by more than one.
		/// </summary>
		private double m_freeSpinsQuantity;
		/// <summary>
		/// None, Ordinary or Gifts. Gifts makes bets and the footer use the bet of the last spin
		/// result, and None makes StopAllExceptOneSong stop every sound.
		/// </summary>
		private FreeSpinsState _freeSpinsState;
		private readonly bool _isLoadingScreenV2;
		/// <summary>
		/// Server flag from the start or restore response, passed to the bonus restore popup.
		/// </summary>
		private bool _isNeedToRestoreReplayBonus;
		/// <summary>
		/// Read from the "saveBgColorOnGiftSpins" config entry. When it is true, UpdateFreeSpins
		/// hides the free-spins background as soon as the remaining count reaches 0.
		/// </summary>
		private bool m_saveBgColorOnGiftSpins;
		/// <summary>
		/// Sounds whose disposal is put off until ClearDeletionQueue runs: when the free-spins
		/// sound is next played, when auto spins end in the AutoSpin state, or in Destroy.
		/// </summary>
		private Queue<IDisposable> _deletionQueue = new Queue<IDisposable>();
		protected PluginFeatures _pluginFeatures;
		/// <summary>
		/// Created on first use by the SpinFacade property, from the request facade and game
		/// service.
		/// </summary>
		private SpinFacade _spinFacade;

		private MiniGameRestorePopup miniGameRestorePopup;
		/// <summary>
		/// Filter that routes scene events to the popup in m_popup. PopupOnClose removes it.
		/// </summary>
		private PopupEventFilter m_eventFilter;
		protected bool m_isPopupVisible = false;

		/// <summary>
		/// Created in CreateAsync and canceled in Destroy. Its token goes to the state and spin
		/// requests through the CancellationToken property, so that property needs CreateAsync to
		/// have run.
		/// </summary>
		private CancellationTokenSource _cancellationTokenSource;

		protected IRequestFacade _requestFacade;
		protected ISocialService _socialService;
		protected IEventAggregator _eventAggregator;

		protected SceneObject ContestSceneObject;
		protected SceneObject SlotContainer;
		/// <summary>
		/// Full response of the last spin, stored by ProcessSpinResponse. OnSlotStopped reads its
		/// rewards, level-up info and scatter and bonus flags.
		/// </summary>
		private SpinGameResponse _spinResponse;
		protected SceneObject m_freeSpinsIntroPopupScene;
		/// <summary>
		/// Popup asked for while paused. Only the latest one is kept, and Pause(false) shows it.
		/// </summary>
		private Popup m_delayedPopup;
		/// <summary>
		/// Horizontal offset added to the free-spins intro popup position; subclasses set it.
		/// </summary>
		protected float _offsetStartFreeSpinsPopup;
		/// <summary>
		/// Set for a big or mega win so the win lines are shown by Pause(false) after the extra-win
		/// popup, not straight away in OnSlotStopped.
		/// </summary>
		private bool _isWinLinesAfterPopup;
		private AutoSpinPanelController _autoSpinController;
		/// <summary>
		/// Auto spins still to run. Each exit from the AutoSpin state subtracts one, and reaching 0
		/// ends auto spins.
		/// </summary>
		private long _autoSpinsCount;
		/// <summary>
		/// Remaining auto spins held back while free spins run. PauseAutoSpins moves the count here
		/// and ResumeAutoSpins moves it back.
		/// </summary>
		private long _autoSpinsLeftCount;
		/// <summary>
		/// False while OnSlotStopped runs, including while it waits for the level-change handlers,
		/// so OnUpdate holds any pending state until it finishes.
		/// </summary>
		private bool _canSwitchToState = true;

		#endregion

		protected bool IsPaused => m_isPaused;

		#region Events

		public event EventHandler<MiniGameEventArgs> StartBonusGameRequest;
		public event EventHandler<CloseRequestEventArgs> CloseRequest;
		public event EventHandler<CountChangedEventArgs> PointsChanged;
		public event EventHandler<CountChangedEventArgs> ExperienceChanged;
		public event EventHandler<CountChangedEventArgs> ExperienceMultiplierChanged;
		public event EventHandler<BuyCoinsEventArgs> BuyCoinsHandler;
		public event EventHandler<FreeSpinsEventArgs> FreeSpinsPopupClosed;
		public event EventHandler<EventArgs> IntroFreeSpinsPopupClosed;
		public event EventHandler<ScatterEventArgs> ScatterPopupClosed;
		public event global::System.Action<ExtraWinType, LevelChangedEventArgs> ExtraWinGained;
		/// <summary>
		/// Starts with an empty handler, so OnSlotStopped can call it without a null check;
		/// FreeXpBigWinReceived, SpinPressed and OnStartResponse do the same.
		/// </summary>
		public event Action<Awaiter<bool>, LevelChangedEventArgs> LevelChanged = (a, b) => { };
		public event Action FreeXpBigWinReceived = () => { };
		public event EventHandler PaytableOpened;
		public event EventHandler PaytableClosed;
		public event Action Disposing;
		public event Action SpinPressed = () => { };
		public event global::System.Action<StartGameResponse> OnStartResponse = (a) => { };

		#endregion

		#region Properties

		public GameComponent Scene => m_scene;

		public GameComponent LoadingScene => m_loadingScreen?.Scene;

		/// <summary>
		/// Fixed at 1 for every video-slot instance; the machine is told apart by SubGameId.
		/// </summary>
		public int GameId => 1;

		public int SubGameId => m_subGameId;

		public GameFeatureManager GameFeatureManager { get; private set; }

		public Footer Footer => m_footer;

		/// <summary>
		/// Built on first access, so it needs _requestFacade, which CreateAsync assigns.
		/// </summary>
		protected SpinFacade SpinFacade => _spinFacade ?? (_spinFacade = new SpinFacade(_requestFacade, _gameService));

		#endregion

		public VideoSlotPlugin(SlotsGame game, int subGameId, IGameService gameService, UserSettings userSettings,
			GameSession gameSession, IDispatcher dispatcher, IUiControlFactory uiFactory, bool isLoadingScreenV2 = true)
		{
			m_game = game;
			m_subGameId = subGameId;
			_gameService = gameService;
			_userSettings = userSettings;
			_gameSession = gameSession;
			_dispatcher = dispatcher;
			_isLoadingScreenV2 = isLoadingScreenV2;
			_uiFactory = uiFactory;

			// Created once here and reused by GetFreeSpinsDescr for every result.
			m_freeSpinsDescrReusable = new FreeSpinsDescr();
			// The slot reads its V1 scenes and its JSON configs through these.
			SceneV1Support.AddSupport(game);
			ContentTypeReaderManager.DefaultManager.AddReader(new JObjectReader());
		}

		/// <summary>
		/// Does nothing before Start or after Destroy. Otherwise a repeated pause, or an unpause
		/// that balances an earlier repeated pause, only changes m_pausedQueue and returns.
		/// </summary>
		public virtual void Pause(bool pause)
		{
			if (IsDisposed || !IsStarted)
				return;

			if (pause)
			{
				if (m_isPaused)
				{
					m_pausedQueue.Enqueue(pause);
					return;
				}
			}
			else if (m_pausedQueue.Count > 0)
			{
				m_pausedQueue.Dequeue();
				return;
			}

			m_isPaused = pause;
			this._tickable.Active = pause;

			// Before the scene, footer and sound manager exist, only the flag and the tickable
			// change.
			if (m_scene == null || m_footer == null || m_soundManager == null)
				return;

			m_soundManager.Pause(pause);
			// Scene activation runs on the game thread; the call is not awaited.
			_dispatcher.ToGameThreadAsync(() => m_scene.Active = !pause);

			if (pause)
			{
				// While paused, the footer scene is placed under the tickable, and a cancel-touch
				// event is sent to the scene so a touch begun before the pause ends there.
				this._tickable.AddChild(m_footer.SlotFooter.SceneObject);
				m_scene.SendEvent(new CancelTouchEvent(new Touch(default(TouchDeviceType), true, 0, Point.Zero, 0)));
			}
			else
			{
				// On resume the footer leaves the tickable and max lines are applied again. Then
				// any win lines held back for an extra-win popup and any popup deferred during the
				// pause are shown.
				this._tickable.RemoveChild(m_footer.SlotFooter.RootComponent);
				UpdateMaxLines();

				if (_isWinLinesAfterPopup)
				{
					_isWinLinesAfterPopup = false;
					if (m_spinResult != null)
						m_slot?.ShowWinResults(m_spinResult);
				}

				if (m_delayedPopup != null)
					ShowPopup(m_delayedPopup);
			}
		}

		#region Legacy API

		public void ActivateCheat()
		{
		}

		#endregion 

		/// <summary>
		/// Static: drops the saved bets of every sub-game, so each machine next opens with the bet
		/// manager's own values.
		/// </summary>
		public static void ResetLineBet()
		{
			sm_lastBet.Clear();
		}

		/// <summary>
		/// Sets the shared values read through Utils. It must run before Create, because the slot
		/// container's position and size are computed from CoordinateSystem.
		/// </summary>
		public static void SetCoordinateSystem(Rectangle coordinateSystem, bool isIpad, bool needFixPosition)
		{
			CoordinateSystem = coordinateSystem;
			IsIPad = isIpad;
			NeedFixPosition = needFixPosition;
		}

		private void AddToDeletionQueue(IDisposable disposable)
		{
			// Null is ignored, so callers can pass a sound that was never created.
			if (disposable == null)
				return;

			_deletionQueue.Enqueue(disposable);
		}

		private void ClearDeletionQueue()
		{
			// Disposes in the order the items were queued and leaves the queue empty.
			while (_deletionQueue.Count > 0)
			{
				var disposable = _deletionQueue.Dequeue();
				disposable.Dispose();
			}
		}

		/// <summary>
		/// Ends a bonus game: notifies listeners, resumes the reels, and finishes the slot's bonus
		/// action once, because the reference is cleared afterwards.
		/// </summary>
		public virtual void MinigameFinished()
		{
			_eventAggregator.SendMessage(new BonusFinished());
			m_slot.ResumeFromMiniGame();
			if (m_bonusAction != null)
			{
				m_bonusAction.Finish();
				m_bonusAction = null;
			}
		}

		protected string GetCommonPacakgeName()
		{
			// Package of the shared content manager built in Create.
			return "game";
		}

		public virtual void CreateLoadingScreen()
		{
			var sw = new Stopwatch();
			sw.Start();
			// V2 reads the loading screen from the machine package's content provider; V1 goes
			// through m_commonContentManager.
			if (_isLoadingScreenV2)
			{
				var contentProvider = Utils.GetContentProvider(m_game, this.GetPackageName());
				m_loadingScreen = new LoadingScreenV2(m_game, contentProvider);
			}
			else
				m_loadingScreen = new LoadingScreenV1(m_game, m_commonContentManager, this.GetPackageName());

			sw.Stop();
		}

		public virtual void DestroyLoadingScreen()
		{
			// Needs a prior CreateLoadingScreen, because m_loadingScreen is used without a null
			// check.
			m_loadingScreen.Dispose();
			m_loadingScreen = null;
		}

		protected virtual void UpdateMaxLines(bool showLines = true)
		{
			// Has no effect until both the slot and GameFeatureManager exist, so it can be called
			// early in Pause or OnSlotStopped.
			if (m_slot != null && GameFeatureManager != null)
			{
				m_slot.SetMaxLinesCount(GameFeatureManager.MaxLinesCount, showLines);
			}
		}

		/// <summary>
		/// Applies the server start state. GameFeatureManager is built from the response first,
		/// then the bet is set, the footer updated, Idle queued for OnUpdate and the slot
		/// initialised last.
		/// </summary>
		protected virtual void Init(StartGameResponse response)
		{
			if (Utils.NeedToCutBorders(m_game))
			{
				// Hides the line markers belonging to the response's lines count on layouts whose
				// borders are cut.
				HideLinesObjects(response.linesCount);
			}

			m_spinResult = response.lastSpinResult;

			var config = new StartGameResponseProvider().ConvertObject(response);
			GameFeatureManager = GetBetManager(config);

			// When the last spin still has free spins left, its lines and bet are reused, so the
			// free spins continue on the bet they were won with.
			if (IsFreeSpins(response.lastSpinResult))
			{
				var bet = response.lastSpinResult.bet;
				GameFeatureManager.SetLinesCount(response.lastSpinResult.linesCount);
				GameFeatureManager.SetFeatureValue((int)bet.value);
			}
			else
			{
				// Otherwise a bet saved by Destroy is restored, but only for the same user and
				// sub-game.
				if (sm_lastBetUserDbId != _gameSession.SessionInfo.userDbId)
				{
					sm_lastBet.Clear();
				}

				LastBet bet;
				if (sm_lastBet.TryGetValue(m_subGameId, out bet))
				{
					GameFeatureManager.SetLinesCount(bet.linesCount);
					GameFeatureManager.SetFeatureValue(bet.betValue);
					GameFeatureManager.FixFeature();
				}
			}

			UpdateBetsAndLines();
			_gameSession.UpdateData(response.userLevel, response.userStatus);

			// Clamps lines that exceed the current maximum. Example: 25 saved lines with a maximum
			// of 20 gives 20 in the manager, the footer and the slot.
			if (GameFeatureManager.MaxLinesCount < GameFeatureManager.LinesCount)
			{
				GameFeatureManager.SetLinesCount(GameFeatureManager.MaxLinesCount);
				GameFeatureManager.UpdateFeature();
				m_footer.SetLinesCount(GameFeatureManager.MaxLinesCount);
				m_footer.SetTotalBet(GameFeatureManager.TotalFeatureValue);
				m_footer.SetBet(GameFeatureManager.FeatureValue);
				m_slot.SetLinesCount(GameFeatureManager.MaxLinesCount);
			}

			// Queued rather than switched, so OnUpdate enters Idle on the first update frame.
			SwitchToStatePending(VideoSlotPluginState.Idle);

			// An unfinished bonus marks a restore from the next round. Example: bonusLevel 2 gives
			// round 3, and entering Idle opens the restore popup.
			if (!response.bonusGameCompleted)
			{
				m_restoreMiniGameFromRound = response.bonusLevel + 1;
				HandleRestore(response);
			}

			_isNeedToRestoreReplayBonus = response.needToRestoreReplayBonus;
			m_slot.Init(response, m_subGameId);
		}

		protected virtual BetManager GetBetManager(ReelsEngine.BaseGame.ReelNetAPI.StartGameResponse config)
		{
			// Builds the manager through PostConstructionFactory so it is set up from the start
			// configuration; subclasses can supply another BetManager.
			return PostConstructionFactory.Create(() => new BetManager(m_subGameId, _gameSession, _eventAggregator, 1), config);
		}

		/// <summary>
		/// Hides the objects with ids "lines{n}.right" and "lines{n}.left"; for 20 lines these are
		/// "lines20.right" and "lines20.left". An id that is not found is skipped.
		/// </summary>
		private void HideLinesObjects(int linesCount)
		{
			var leftLines = this.m_scene.FindById<SceneObject>($"lines{linesCount}.right");
			if (leftLines != null)
				leftLines.Visible = false;
			var rightLines = this.m_scene.FindById<SceneObject>($"lines{linesCount}.left");
			if (rightLines != null)
				rightLines.Visible = false;
		}

		/// <summary>
		/// The state request starts first so it runs while Create builds the scene on the thread
		/// pool. The response is then awaited, applied by Init and raised through OnStartResponse,
		/// and the loading screen is marked done.
		/// </summary>
		public async Task CreateAsync(ContainerNode contestContainerNode, Size leftSideInteractivePanelsSize,
			PluginFeatures pluginFeatures, CancellationToken cancellationToken, IRequestFacade requestFacade,
			ISocialService socialService, IEventAggregator eventAggregator)
		{
			_pluginFeatures = pluginFeatures;

			_requestFacade = requestFacade;
			_socialService = socialService;
			_eventAggregator = eventAggregator;

			// Has to exist before the next line, whose request reads its token through the
			// CancellationToken property.
			_cancellationTokenSource = new CancellationTokenSource();
			var startGameRequest =
				_requestFacade.SafeCall(() => _gameService.StateAsync(SubGameId), CancellationToken);

			await Task.Run(async () =>
			{
				await Create(contestContainerNode, leftSideInteractivePanelsSize, cancellationToken);
			});

			// The "container" object hosts the free-spins results popup and the paytable.
			m_container = m_scene.FindById<SceneObject>("container");

			var startGameResponse = await startGameRequest;
			Init(startGameResponse);
			OnStartResponse(startGameResponse);
			m_loadingScreen.Done();
		}

		/// <summary>
		/// Runs on a worker thread from CreateAsync. Only the slot's Init is sent to the game
		/// thread and awaited, and the token is checked between steps so a cancel stops the build
		/// early.
		/// </summary>
		private async Task Create(ContainerNode contestContainerNode, Size leftSideInteractivePanelsSize,
			CancellationToken cancellationToken)
		{
			_tickable = new TickableObject(m_game);

			_contestBridge = new SceneObject(m_game);

			// The host's contest node sits under a placeholder bridge whose size is the left
			// interactive panel size.
			V3MigrationUtils.CreatePlaceholderBridge(_contestBridge).AddChild(contestContainerNode);
			_contestBridge.Size = leftSideInteractivePanelsSize;
			ContestSceneObject = _contestBridge;

			m_commonContentManager = CompositeContentManager.Build(m_game, null, GetCommonPacakgeName(), true);
			m_contentManager = CompositeContentManager.Build(m_game, m_commonContentManager, this.GetPackageName(), true);

			m_scene = new SceneObject(m_game);
			ChangeProgress(5);
			m_slot = CreateSlot(m_game, m_contentManager);
			cancellationToken.ThrowIfCancellationRequested();

			await _dispatcher.ToGameThreadAsync(() => m_slot.Init(this.GetGameCommonPacakgeName() + ".zip", SubGameId));
			cancellationToken.ThrowIfCancellationRequested();

			var slotScene = m_slot.Scene;

			m_footer = CreateFooter(m_game);
			CreateAutoSpinLogic();
			cancellationToken.ThrowIfCancellationRequested();

			SlotContainer = new SceneObject(m_game);

			// The slot area starts at the right edge of the contest panel.
			SlotContainer.TransformModel.Position = ContestSceneObject.TransformModel.Position +
			                                        new Vector2D(ContestSceneObject.Size.Width, 0);
			Utils.FixSlotCoordinateSystemPosition(SlotContainer);

			// Width is the coordinate width minus the panel width plus twice the X offset.
			// Example: width 1136, panel 200, X 0 gives 936; with X 44 it gives 1024.
			SlotContainer.Size = new Size(CoordinateSystem.Width - ContestSceneObject.Size.Width + CoordinateSystem.X * 2,
				CoordinateSystem.Height);

			SlotContainer.AddChild(slotScene);
			// Centres the reels horizontally in that area. Example: a 936 area and a 900 reel
			// scene put the reels at x 18.
			slotScene.TransformModel.Position =
				new Vector2D((SlotContainer.Size.Width - slotScene.Size.Width) / 2f,
					slotScene.TransformModel.Position.Y);

			m_scene.AddChild(SlotContainer);
			m_scene.AddChild(ContestSceneObject);

			if (m_footer.SlotFooter.SceneObject != null)
			{
				m_scene.AddChild(m_footer.SlotFooter.SceneObject);
			}

			ChangeProgress(30);

			// The virtual Create subscribes slot and footer events and builds the sound manager;
			// Load then loads slot, footer and sounds.
			Create(m_game, null);
			cancellationToken.ThrowIfCancellationRequested();

			Load(cancellationToken);
			ChangeProgress(90);
		}

		public Task CreateUpgradeButtonAsync(IUpgradeButtonUiControllerCreator upgradeButtonUiController)
		{
			// Without a footer root there is nothing to attach the upgrade button to, so a
			// completed task is returned.
			if (m_footer.SlotFooter.RootComponent != null)
			{
				return upgradeButtonUiController.InitializeAsync(SubGameId, m_footer.SlotFooter.CollectiblesHolder,
					m_footer.SlotFooter.UpgradeBtnInfoTooltipHolder);
			}

			return Task.CompletedTask;
		}

		private void ChangeProgress(float value)
		{
			// Safe to call without a loading screen; the value only moves the loading screen's
			// progress.
			m_loadingScreen?.Advance(value);
		}

		/// <summary>
		/// Creates instance.
		/// </summary>
		public virtual void Create(SlotsGame game, IContentManager commonContentManager)
		{
			#region Slot events subscription

			// Needs m_slot and m_footer from CreateSlot and CreateFooter. Destroy removes these
			// handlers in matching pairs, so a handler added here should also be removed there.
			m_slot.SlotStopped += OnSlotStopped;
			m_slot.ReelStopped += OnReelStopped;
			m_slot.ReelTouched += OnReelTouched;
			// Besides OnReelTouched, each reel touch also sends a Touch message through the
			// aggregator.
			m_slot.ReelTouched += (e) =>
			{
				_eventAggregator.SendMessageAsync<ReelTouch>();
			};
			m_slot.ReelStartBounce += OnReelStartBounce;
			m_slot.ReelStartAnticipating += OnReelStartAnticipating;
			m_slot.SwipeSpin += OnSwipeSpin;

			m_slot.LinesAnimationStarted += OnLinesAnimationsStarted;
			m_slot.BeforeLinesAnimation += OnBeforeLinesAnimation;
			m_slot.Idle += OnIdle;

			m_slot.WinLineAnimationStarted += OnWinLineAnimationStarted;
			m_slot.WinLineAnimationStoped += OnWinLineAnimationStoped;

			m_slot.StartBonusGame += OnStartBonusGame;
			m_slot.StartScatter += OnStartScatter;

			// An iPad slot scene without a "spin.button" object is moved 12 units down by
			// FixSlotPositionForIpad.
			if (m_slot.Scene.FindById("spin.button") == null && IsIPad)
				FixSlotPositionForIpad(m_slot);

			#endregion

			#region Footer events subscription

			m_footer.SpinPressed += OnSpinPressed;
			m_footer.SpinMaxLinesPressed += OnSpinMaxLinesPressed;

			m_footer.LinesDecreasePressed += OnLinesDecreasePressed;
			m_footer.LinesIncreasePressed += OnLinesIncreasePressed;

			m_footer.LinesIncreaseMaxPressed += OnLinesIncreaseMaxPressed;
			m_footer.LinesDecreaseMaxPressed += OnLinesDecreaseMaxPressed;

			m_footer.BetDecreasePressed += OnBetDecreasePressed;
			m_footer.BetIncreasePressed += OnBetIncreasePressed;
			m_footer.BetIncreaseMaxPressed += OnBetIncreaseMaxPressed;
			m_footer.BetDecreaseMaxPressed += OnBetDecreaseMaxPressed;
			m_footer.UpgradeButtonPressed += OnChestButtonPressed;

			m_footer.PaytablePressed += OnPaytablePressed;

			m_slot.LineButtonPressed += OnLineButtonPressed;

			#endregion

			m_footer.SetWin(0);

			ChangeProgress(40);

			IContentManager gameCommonCm =
				CompositeContentManager.Build(game, null, this.GetGameCommonPacakgeName(), true);

			// The sound manager reads from its own content manager for the game's common package,
			// built just above.
			m_soundManager = new VideoSlotSoundManager(game, gameCommonCm, _userSettings);

			#region Sound loading

			m_soundManager.PreloadSound("spin_click");
			m_soundManager.PreloadSound("spin_stop");
			m_soundManager.PreloadSound("general_win");

			// One anticipation sound per anticipation icon and reel index. Example: 3 icons and 5
			// reels preload 15 sounds.
			foreach (var reel in m_slot.GetAnicipationIcons())
				for (var i = 0; i < Slot.ReelsCount; i++)
					m_soundManager.PreloadSound(Slot.GetAnicipationSound(reel, i));

			#endregion

			ChangeProgress(60);

			//add first videoSlotPluginState - None
			m_VideoSlotPluginState = VideoSlotPluginState.None;

			// Lets Start play "start_slot" once, on the first Start after Create.
			m_firstStart = true;

			// When the entry is missing the flag stays false, and an unparsable value also gives
			// false through TryParse.
			var configValue = m_slot.Configuration.GetValue(ConfigurationSectionType.BaseConfiguration, "saveBgColorOnGiftSpins");
			if (!string.IsNullOrEmpty(configValue))
				bool.TryParse(configValue, out m_saveBgColorOnGiftSpins);
		}

		protected virtual void FixSlotPositionForIpad(Slot slot)
		{
			if (slot.Scene != null)
			{
				// Only the vertical position changes, 12 units down.
				slot.Scene.TransformModel.Position = new Vector2D(slot.Scene.TransformModel.Position.X,
					slot.Scene.TransformModel.Position.Y + 12);
			}
		}

		/// <summary>
		/// Called from Init and TryRestoreBonusGame after m_restoreMiniGameFromRound is set;
		/// subclasses can read the response here.
		/// </summary>
		protected virtual void HandleRestore(StartGameResponse startGameResponse)
		{
		}

		#region Slot Actions

		/// <summary>
		/// Starts plugin.
		/// </summary>
		public virtual void Start()
		{
			// Sets IsStarted, which Pause checks, and subscribes OnPulsate; Stop and Destroy
			// remove that subscription.
			if (m_firstStart)
				m_soundManager.PlayStreamedSound("start_slot", false);
			m_firstStart = false;

			m_game.Platform.GameView.Fullscreen = true;

			m_slot.Start();

			UpdateMaxLines();

			IsStarted = true;

			m_game.FramePulse.FramePulsate += OnPulsate;
		}

		private void OnPulsate(float dt)
		{
			// The frame delta is in milliseconds; a paused frame still builds the time but runs no
			// update.
			var gameTime = new GameTime(m_game.GameTime.FrameId, m_game.TotalTime, TimeSpan.FromMilliseconds(dt));
			if (!m_isPaused)
			{
				m_slot.Update(gameTime);
				OnUpdate(gameTime);
			}
		}

		public bool IsStarted { get; private set; }

		/// <summary>
		/// Stops plugin.
		/// </summary>
		public virtual void Stop()
		{
			// Only unsubscribes and stops the reels; scene and content stay until Destroy.
			m_game.FramePulse.FramePulsate -= OnPulsate;
			m_slot.Stop();
		}

		#endregion

		#region Slot Controls

		/// <summary>
		/// Creates footer.
		/// </summary>
		protected virtual Footer CreateFooter(SlotsGame game)
		{
			// On iPad the contest panel is drawn one step above the footer root, so
			// ContestSceneObject must already exist, as Create ensures.
			var footer = new Footer(_uiFactory.CreateAndInitialize<FooterUiControl>());
			footer.Initialize(game);

			if (IsIPad)
			{
				ContestSceneObject.DrawOrder = footer.SlotFooter.RootComponent.DrawOrder + 1;
			}

			return footer;
		}

		/// <summary>
		/// Creates slot.
		/// </summary>
		protected virtual Slot CreateSlot(SlotsGame game, IContentManager commonContentManager)
		{
			return new Slot(game, commonContentManager, _dispatcher);
		}

		#endregion

		/// <summary>The host's close (the lobby's back): stopped where it has started, then destroyed.</summary>
		public void Dispose()
		{
			if (IsStarted)
				Stop();
			Destroy();
		}

		public bool IsDisposed
		{
			get { return m_isDisposed; }
		}

		/// <summary>
		/// Destroys plugin.
		/// </summary>
		public virtual void Destroy()
		{
			// Set first, so async continuations that resume later (OnSlotStopped,
			// RestoreBonusGamePopupClosed, the intro popup's state callback, EnableControls) see
			// the plugin as disposed.
			m_isDisposed = true;

			m_game.FramePulse.FramePulsate -= OnPulsate;

			try
			{
				DestroyAutoSpinLogic();

				_tickable?.Dispose();
				// Cancels pending requests; StartSpin catches the resulting
				// OperationCanceledException.
				_cancellationTokenSource?.Cancel();

				Disposing?.Invoke();

				//save last bet settings
				Unload();

				// Saves lines and bet under this sub-game id and the current user, for Init to
				// restore on the next open.
				if (GameFeatureManager != null)
				{
					var bet = new LastBet
					{
						linesCount = GameFeatureManager.LinesCount,
						betValue = GameFeatureManager.FeatureValue
					};

					sm_lastBet[m_subGameId] = bet;
					sm_lastBetUserDbId = _gameSession.SessionInfo.userDbId;
				}


				// Handlers are removed before the slot is disposed, and the scene is detached from
				// SlotContainer first.
				if (m_slot != null)
				{
					m_slot.SlotStopped -= OnSlotStopped;
					m_slot.ReelStopped -= OnReelStopped;
					m_slot.ReelTouched -= OnReelTouched;
					m_slot.ReelStartBounce -= OnReelStartBounce;
					m_slot.ReelStartAnticipating -= OnReelStartAnticipating;
					m_slot.SwipeSpin -= OnSwipeSpin;

					m_slot.Idle -= OnIdle;

					m_slot.LinesAnimationStarted -= OnLinesAnimationsStarted;
					m_slot.BeforeLinesAnimation -= OnBeforeLinesAnimation;

					m_slot.WinLineAnimationStarted -= OnWinLineAnimationStarted;
					m_slot.WinLineAnimationStoped -= OnWinLineAnimationStoped;
					m_slot.StartBonusGame -= OnStartBonusGame;
					m_slot.StartScatter -= OnStartScatter;

					m_slot.LineButtonPressed -= OnLineButtonPressed;

					SlotContainer.RemoveChild(m_slot.Scene);
					m_slot.Dispose();

					_contestBridge?.Dispose();
					_contestBridge = null;
					m_slot = null;
				}

				if (m_footer != null)
				{
					m_footer.SpinPressed -= OnSpinPressed;
					m_footer.SpinMaxLinesPressed -= OnSpinMaxLinesPressed;

					m_footer.LinesDecreasePressed -= OnLinesDecreasePressed;
					m_footer.LinesIncreasePressed -= OnLinesIncreasePressed;

					m_footer.LinesIncreaseMaxPressed -= OnLinesIncreaseMaxPressed;
					m_footer.LinesDecreaseMaxPressed -= OnLinesDecreaseMaxPressed;

					m_footer.BetDecreasePressed -= OnBetDecreasePressed;
					m_footer.BetIncreasePressed -= OnBetIncreasePressed;
					m_footer.BetIncreaseMaxPressed -= OnBetIncreaseMaxPressed;
					m_footer.BetDecreaseMaxPressed -= OnBetDecreaseMaxPressed;
					m_footer.PaytablePressed -= OnPaytablePressed;

					m_scene.RemoveChild(m_footer.SlotFooter.SceneObject);
					m_footer.Dispose();
					m_footer = null;
				}

				if (m_freeSpinsIntroPopupScene != null)
				{
					m_freeSpinsIntroPopupScene.Dispose();
					m_freeSpinsIntroPopupScene = null;
				}

				if (m_popup != null)
				{
					m_popup.Dispose();
					m_popup = null;
				}

				RemoveDimSprite();
				m_dimSprite?.Dispose();

				if (m_freeSpinsSound != null)
				{
					m_freeSpinsSound.Dispose();
					m_freeSpinsSound = null;
				}

				if (m_scene != null)
				{
					m_scene.RemoveChild(ContestSceneObject);
					m_scene.Dispose();
				}
			}
			finally
			{
				// Runs even when the teardown above throws, so deferred sounds, the sound manager
				// and both content managers are still released.
				ClearDeletionQueue();

				if (m_soundManager != null)
				{
					m_soundManager.Stop();
					m_soundManager.Dispose();
					m_soundManager = null;
				}

				if (m_contentManager != null)
				{
					m_contentManager.Dispose();
					m_contentManager = null;
				}

				if (m_commonContentManager != null)
				{
					m_commonContentManager.Dispose();
					m_commonContentManager = null;
				}
			}
		}

		/// <summary>
		/// Loads plugin.
		/// </summary>
		public virtual void Load(CancellationToken cancellationToken)
		{
			// Slot, then footer, then sounds, with a cancellation check after each step.
			m_slot.Load();
			cancellationToken.ThrowIfCancellationRequested();

			m_footer.Load();
			cancellationToken.ThrowIfCancellationRequested();

			m_soundManager.Load();
			cancellationToken.ThrowIfCancellationRequested();
		}

		/// <summary>
		/// Unloads plugin.
		/// </summary>
		public virtual void Unload()
		{
			// Each part is null-checked, because Destroy calls this after a partial Create as
			// well.
			m_slot?.Unload();
			m_footer?.Unload();
			m_soundManager?.Stop();
			m_contentManager?.UnLoad();
		}

		#region events

		public void OnBonusWin(double amount)
		{
			// A bonus that ends the free spins keeps its win, so the results popup can add it to
			// the free-spins total.
			if (IsFreeSpinsFinished(m_spinResult))
				m_lastBonusWinDuringFreeSpins = amount;
			m_footer?.SetWin((long)amount);
			SwitchToState(VideoSlotPluginState.Idle);
			// A full collection, a wait for finalizers, then a second collection, so objects freed
			// by finalizers are reclaimed in the same pass.
			GC.Collect();
			GC.WaitForPendingFinalizers();
			GC.Collect();
		}

		#endregion

		protected bool AreFreeSpinsRunning()
		{
			return m_freeSpinsRunning;
		}

		#region Free Spins

		protected internal bool IsFreeSpins(SpinResult spinResult)
		{
			// The reused descriptor's count is the result's remaining free spins.
			return GetFreeSpinsDescr(spinResult).HasFreeSpins();
		}

		protected bool IsFreeSpinsOnly()
		{
			var spinResult = m_spinResult;
			// A null result counts as not free-spins-only, as does one that also has a scatter or
			// bonus.
			return spinResult != null && !spinResult.scatter && !spinResult.bonus && IsFreeSpins(spinResult);
		}

		private bool IsFreeSpinsFinished(SpinResult spinResult)
		{
			// True only when spins were awarded and none remain. Example: 0 of 10 gives true, 0 of
			// 0 gives false.
			return spinResult.freeSpins == 0 && spinResult.totalFreeSpins > 0;
		}

		protected virtual FreeSpinsDescr GetFreeSpinsDescr(SpinResult spinResult)
		{
			m_freeSpinsDescrReusable.count = spinResult.freeSpins;
			return m_freeSpinsDescrReusable;
		}

		protected virtual FreeSpinsResultsPopup CreateFreeSpinsResultsPopup()
		{
			return new FreeSpinsResultsPopup(m_game, m_contentManager, this.GetPackageName(),
				GetFreeSpinsWinAmount(), m_spinResult.totalFreeSpins, m_container,
				m_slot.Configuration);
		}

		protected long GetFreeSpinsWinAmount()
		{
			// Truncates the sum to whole coins and clears the bonus part. Example: 1500.0 plus 250
			// gives 1750, and a second call gives 1500.
			var result = (long)(m_spinResult.freeSpinsAmount + m_lastBonusWinDuringFreeSpins);
			m_lastBonusWinDuringFreeSpins = 0;
			return result;
		}

		#endregion

		protected virtual string GetFooterPath()
		{
			// A non-zero X offset selects the narrow footer scene; otherwise the wide one is used.
			if (CoordinateSystem.X != 0)
			{
				return "slot/footer/scene.object";
			}

			return "slot/footer_wide/scene.object";
		}

		public Uri GetFreeSpinsGamePicUri()
		{
			return new Uri(string.Format(m_freeSpinsGamePicUrlPattern, m_subGameId));
		}

		public virtual Uri GetIconUri(int iconId)
		{
			// The icon number in the URL is 1-based: iconId 0 becomes 1.
			return new Uri(string.Format(m_iconUrlPattern, m_subGameId, iconId + 1));
		}

		public async Task TryRestoreBonusGame()
		{
			try
			{
				// Asks for the state again. It returns when the bonus is complete, restores it
				// otherwise, and only logs exceptions, so callers see no failure.
				var request = await _requestFacade.SafeCall(() => _gameService.StateAsync(SubGameId), CancellationToken);
				if(request.bonusGameCompleted)
					return;
				
				m_restoreMiniGameFromRound = request.bonusLevel + 1;
				HandleRestore(request);
				_isNeedToRestoreReplayBonus = request.needToRestoreReplayBonus;

				// A subclass's HandleRestore can clear the round, in which case no popup opens.
				if (m_restoreMiniGameFromRound != null)
					RestoreBonusGame();
			}
			catch (Exception ex)
			{
				Log.Error($"Can't restore bonus game after MGAP", ex);
			}
		}

		protected void RestoreBonusGame()
		{
			// Needs m_restoreMiniGameFromRound to be set. The state goes to None first, which runs
			// OnLeaveState on the current state, and the round is cleared so the next Idle entry
			// does not reopen the popup.
			var startRound = m_restoreMiniGameFromRound.Value;
			SwitchToState(VideoSlotPluginState.None);

			m_restoreMiniGameFromRound = null;

			miniGameRestorePopup = new MiniGameRestorePopup(m_game, m_contentManager, "package.zip", _isNeedToRestoreReplayBonus);

			MiniGameRestorePopup.MiniGameRestoreHandler miniGameRestoreHandler = null;
			// Unsubscribes itself before starting the bonus, so a repeated event cannot start it
			// twice.
			miniGameRestoreHandler = () =>
			{
				miniGameRestorePopup.MiniGameRestoreEvent -= miniGameRestoreHandler;
				m_isPopupVisible = false;
				StartBonusGame(startRound);
			};

			miniGameRestorePopup.MiniGameRestoreEvent += miniGameRestoreHandler;
			// The close request asks the server to cancel the restore; the Close event only closes
			// the popup and goes to None.
			miniGameRestorePopup.SendCloseRequest += RestoreBonusGamePopupClosed;
			miniGameRestorePopup.Close += param =>
			{
				m_isPopupVisible = false;

				miniGameRestorePopup.CloseRequest();
				SwitchToState(VideoSlotPluginState.None);
			};

			m_isPopupVisible = true;

			m_footer.SetFreeSpinMode(false);
			ShowPopup(miniGameRestorePopup);
		}


		protected virtual bool HasWinLines(SpinResult spinResult)
		{
			return spinResult.winLines.Count > 0;
		}

		protected void DimScene(SceneObject scene, bool isSceneV2 = false)
		{
			// Half-transparent fade. The popup goes to the top draw order and the fade one below
			// it, and as a button it catches touches outside the popup.
			var sprite = new FadeSceneObject(m_game, 0.5f);
			scene.DrawOrder = Int32.MaxValue;
			sprite.DrawOrder = (scene.DrawOrder - 1);

			Utils.BuildButton(sprite, null, false);
			m_dimSprite = sprite;

			// Blocks until the game thread has added the fade.
			_dispatcher.ToGameThreadAsync(() => Scene.AddChild(sprite)).Wait();
		}

		protected void RemoveDimSprite()
		{
			// Removes and disposes the fade; m_dimSprite still holds the reference.
			if (m_scene != null && m_dimSprite != null)
			{
				m_scene.RemoveChild(m_dimSprite, ComponentRemoveMode.Dispose);
			}
		}

		private void OnContestsMoreToggled(bool opened)
		{
			// Reel controls stay off while the contest panel is open and come back only when
			// controls were enabled.
			m_slot.EnableControls(m_controlsEnabled && !opened);
		}

		#region slot logic

		/// <summary>
		/// Runs only when SwitchToState moves to a different state.
		/// </summary>
		protected virtual void OnLeaveState(VideoSlotPluginState videoSlotPluginState)
		{
			switch (videoSlotPluginState)
			{
				case VideoSlotPluginState.Idle:
					// Leaving Idle starts a spin: controls go off, lines and win are cleared, and
					// in auto spins the stop button is shown.
					if (m_slot != null)
					{
						if (IsInAutoSpins)
						{
							m_footer.ShowStop(true);
						}

						EnableControls(false);
						m_slot.ClearLines();
						m_footer.SetWin(0);
					}

					break;
				case VideoSlotPluginState.FreeSpin:
					// Free spins end only on the exit where none remain out of a non-zero total;
					// earlier exits change nothing.
					if (IsFreeSpinsFinished(m_spinResult))
					{
						m_freeSpinsRunning = false;
						_freeSpinsState = FreeSpinsState.None;
						OnFreeSpinsFinished();
					}

					break;
				case VideoSlotPluginState.AutoSpin:
				{
					// Each finished auto spin takes one off. Example: 3 becomes 0 after three
					// exits, and then FinishAutoSpins runs.
					--_autoSpinsCount;

					if (_autoSpinsCount == 0)
					{
						FinishAutoSpins();
					}

					break;
				}
			}
		}

		/// <summary>
		/// Runs on every SwitchToState, including a switch to the current state, and it can switch
		/// again, for example from Idle to FreeSpin.
		/// </summary>
		protected virtual void OnEnterState(VideoSlotPluginState videoSlotPluginState)
		{
			switch (videoSlotPluginState)
			{
				case VideoSlotPluginState.Idle:
					// The priority in Idle is a pending bonus restore, then continued free spins,
					// then the next auto spin, then re-enabled controls. A null result leaves the
					// controls unchanged.
					if (m_restoreMiniGameFromRound != null)
					{
						RestoreBonusGame();
						return;
					}

					if (m_spinResult != null)
					{
						if (IsFreeSpins(m_spinResult))
						{
							if (_canChangeStateToFreeSpin)
							{
								_freeSpinsState = FreeSpinsState.Ordinary;
								SwitchToState(VideoSlotPluginState.FreeSpin);
							}

							break;
						}

						if (_autoSpinsCount > 0)
						{
							m_footer.SetAutoSpinCount(_autoSpinsCount);
							m_footer.SetAutoSpinMode(true);
							m_slot.SetAutoSpinMode(true);
							_freeSpinsState = FreeSpinsState.Ordinary;
							Spin(false, VideoSlotPluginState.AutoSpin);
							break;
						}

						EnableControls(true);
						m_spinButtonState = SpinButtonState.Spin;
						_freeSpinsState = FreeSpinsState.None;
						m_footer.SetFreeSpinMode(false);
						m_footer.SetAutoSpinMode(false);
					}

					break;
				case VideoSlotPluginState.Spin:
					//Slot levels
					FirePointsChanged(-GameFeatureManager.TotalFeatureValue);
					FireExpierenceChanged(GameFeatureManager.TotalFeatureValue);

					PlaySpinSpund();

					StartSpin(SpinType.Regular);
					break;
				case VideoSlotPluginState.AutoSpin:
					FirePointsChanged(-GameFeatureManager.TotalFeatureValue);
					FireExpierenceChanged(GameFeatureManager.TotalFeatureValue);

					// Auto spins run in the reels' FreeSpin mode and play the free-spins sound.
					StartSpin(SpinType.FreeSpin);
					PlayFreeSpinsSound();
					break;
				case VideoSlotPluginState.FreeSpin:
					// Only the first entry into FreeSpin runs OnFreeSpinsStarted, which parks auto
					// spins; each entry then plays one free spin.
					if (!m_freeSpinsRunning)
					{
						m_freeSpinsRunning = true;
						OnFreeSpinsStarted();
					}

					OnFreeSpin();
					break;
			}
		}

		protected virtual void PlaySpinSpund()
		{
			// Looping reel-spin sound; it ends with later Stop calls on the sound manager.
			m_soundManager.PlayStreamedSound("reels_spin", true);
		}

		protected virtual void OnFreeSpinsStarted()
		{
			PauseAutoSpins();
		}

		protected virtual void OnFreeSpin()
		{
			// Refreshes the counter and background, then sets free-spin mode, plays the sound and
			// credits experience before the spin starts.
			UpdateFreeSpins();
			m_footer.SetFreeSpinMode(true);
			PlayFreeSpinsSound();
			FireExpierenceChanged(GameFeatureManager.TotalFeatureValue);
			StartFreeSpin();
		}

		protected virtual void StartFreeSpin()
		{
			StartSpin(SpinType.FreeSpin);
			_eventAggregator.SendMessage(new OldMachineFreeSpin(true));
		}

		protected virtual void PlayFreeSpinsSound()
		{
			CreateAndPlayFreeSpinsSound();
		}

		protected void CreateAndPlayFreeSpinsSound()
		{
			// First disposes sounds deferred from an earlier run. "reels_free_spin" is created
			// once and replayed, and the looping song starts only while no reference to it is
			// held.
			ClearDeletionQueue();

			if (m_freeSpinsSound == null)
			{
				m_freeSpinsSound = m_soundManager.CreateStreamedSound("reels_free_spin");
			}

			m_freeSpinsSound?.Play();

			if (_freeSpinsLoopingSong == null)
			{
				_freeSpinsLoopingSong = m_soundManager.PlayStreamedSound("reels_free_spin_looping", true);
			}
		}

		protected virtual void OnFreeSpinsFinished()
		{
			// The free-spins sound is queued rather than disposed; the nulled fields let the next
			// run create new sounds.
			AddToDeletionQueue(m_freeSpinsSound);
			m_freeSpinsSound = null;
			_freeSpinsLoopingSong = null;

			var popup = CreateFreeSpinsResultsPopup();
			popup.Close += (reason) =>
			{
				// Closing by Back skips the closed event, but OnFreeSpinsPopupClosed still runs.
				if (reason != CloseReason.ByBack)
				{
					FireFreeSpinsPopupClosed(new FreeSpinsEventArgs(m_subGameId, GetFreeSpinsWinAmount(),
						m_currentRateStatus));
				}
				OnFreeSpinsPopupClosed();
			};

			ShowPopup(popup);
			_eventAggregator.SendMessage(new OldMachineFreeSpin(false));
		}

		/// <summary>
		/// async void, so nothing awaits it. It unsubscribes first, ignores server errors when
		/// cancelling the restore, and resumes auto spins or Idle only if not disposed.
		/// </summary>
		private async void RestoreBonusGamePopupClosed(object sender, EventArgs args)
		{
			miniGameRestorePopup.SendCloseRequest -= RestoreBonusGamePopupClosed;
			try
			{
				await _gameService.CancelBonusRestore(m_subGameId);
			}
			catch (Exception)
			{
			}

			if (!m_isDisposed)
				SwitchToState(IsInAutoSpins ? VideoSlotPluginState.AutoSpin : VideoSlotPluginState.Idle);
		}

		#endregion

		#region VideoSlotPlugin states

		protected void SwitchToStatePending(VideoSlotPluginState videoSlotPluginState)
		{
			// A request for the current state is ignored, and a newer request replaces an older
			// one.
			if (m_VideoSlotPluginState != videoSlotPluginState)
			{
				m_PendingVideoSlotPluginState = videoSlotPluginState;
			}
		}

		protected void SwitchToState(VideoSlotPluginState videoSlotPluginState)
		{
			// Leave runs only on a real change, while enter runs every time, so switching to Idle
			// while in Idle re-runs the Idle logic.
			if (m_VideoSlotPluginState != videoSlotPluginState)
			{
				OnLeaveState(m_VideoSlotPluginState);
			}

			m_VideoSlotPluginState = videoSlotPluginState;
			OnEnterState(videoSlotPluginState);
		}

		protected void FireExpierenceChanged(double exp)
		{
			ExperienceChanged?.Invoke(this, new CountChangedEventArgs(exp, false));
		}

		#endregion

		protected void UpdateBetsAndLines()
		{
			// Gift spins force max lines and the minimum bet, and the footer shows the last
			// result's bet instead of the manager's.
			if (_freeSpinsState == FreeSpinsState.Gifts)
			{
				GameFeatureManager.SetLinesCount(GameFeatureManager.MaxLinesCount);
				GameFeatureManager.SetFeatureValue((int)GameFeatureManager.MinFeature);
				m_footer.SetLinesCount(GameFeatureManager.MaxLinesCount);
				UpdateBetsInFooter();
			}
			else
			{
				m_footer.SetBet(GameFeatureManager.FeatureValue);
				m_footer.SetTotalBet(GameFeatureManager.TotalFeatureValue);
			}

			m_footer.SetLinesCount(GameFeatureManager.LinesCount);
			m_slot.SetLinesCount(GameFeatureManager.LinesCount);

			// Listeners get the new values; Handle(BetAndLinesChanged) writes them to the footer
			// again.
			_eventAggregator.SendMessage(new BetAndLinesChanged(GameFeatureManager.LinesCount,
				GameFeatureManager.FeatureValue,
				GameFeatureManager.TotalFeatureValue));
		}

		public bool IsFreeSpinMode()
		{
			return IsFreeSpins(m_spinResult);
		}

		private void UpdateBetsInFooter()
		{
			m_footer.SetBet((long)m_spinResult.bet.value);
			// Total is lines times the result's bet, truncated. Example: 20 lines at 50.0 gives
			// 1000. It needs m_spinResult.
			m_footer.SetTotalBet((long)(GameFeatureManager.LinesCount * m_spinResult.bet.value));
		}

		protected virtual void OnFreeSpinsPopupClosed()
		{
			if (IsDisposed)
			{
				return;
			}

			// Stops sounds, leaves free-spin mode, refreshes the counter and then resumes any
			// parked auto spins.
			StopSoundManager();
			UpdateFreeSpins();
			ResumeAutoSpins();
		}

		protected virtual void UpdateFreeSpins()
		{
			var descr = GetFreeSpinsDescr(m_spinResult);
			UpdateFreeSpinText(descr);
			m_slot.FreeSpinsBgVisibility(descr.HasFreeSpins());

			// With saveBgColorOnGiftSpins on, the background is hidden as soon as the count
			// reaches 0.
			if (m_saveBgColorOnGiftSpins && m_spinResult.freeSpins == 0)
				m_slot.FreeSpinsBgVisibility(false);
		}

		protected virtual void UpdateFreeSpinText(FreeSpinsDescr descr)
		{
			m_footer?.SetFreeSpinsCounter($"{descr.count}");
		}

		protected virtual void StopSpin(SpinGameResponse spinResult, bool force)
		{
			// The free-spin count before this result; 0 when there is no earlier result.
			var prevFreeSpinSpun = m_spinResult?.freeSpins ?? 0;

			if (spinResult != null)
			{
				m_spinResult = spinResult.spinResult;
				m_currentRateStatus = spinResult.RateStatusEnum;

				// Mega win is checked before big win, each only when its feature is enabled.
				if (_pluginFeatures.IsMegaWinEnabled && ExtraWinHelper.IsMegaWin(spinResult.winType))
					_extraWinType = ExtraWinType.MegaWin;
				else if (_pluginFeatures.IsBigWinEnabled && ExtraWinHelper.IsBigWin(spinResult.winType))
					_extraWinType = ExtraWinType.BigWin;
				else
					_extraWinType = ExtraWinType.None;

				_isFreeXpBigWin = spinResult.winType == "FREE_XP_BIG_WIN";

				// A jump of more than one means new spins were awarded. Example: 0 to 10 with
				// total 10 gives 10, and 3 to 13 with total 20 gives 11, because total exceeds
				// remaining.
				var freeSpinDelta = m_spinResult.freeSpins - prevFreeSpinSpun;

				if (freeSpinDelta > 1)
				{
					m_freeSpinsQuantity = m_spinResult.totalFreeSpins > m_spinResult.freeSpins
						? freeSpinDelta + 1
						: freeSpinDelta;
				}

				UpdateBetsInFooter();
			}

			m_anticipationSoundIndex = 0;
			// A null response still stops the reels, passing a null result.
			m_slot.Stop(spinResult?.spinResult, force);
		}

		private bool HasIcon(int[] icons, int icon)
		{
			return icons.Any(i => i == icon);
		}

		/// <summary>
		/// Plays at most one icon sound per win line; subclasses suppress it through vj.
		/// </summary>
		protected virtual void OnWinLineAnimationStarted(int[] icons, List<int> resultWinLineIcons,
			List<List<int>> viewReels, bool isExpandingWild)
		{
			if (IsFreeSpinsOnly() || vj)
			{
				vj = false;
			}
			else
			{
				if (!isExpandingWild)
				{
					// Icon id 2 is tried first. Otherwise icons are tried in order and consecutive
					// duplicates are skipped until one sound plays; names are "_i_" plus two
					// digits, for example 7 becomes "_i_07".
					if (HasIcon(icons, 2) &&
					    m_soundManager.PlayStreamedSound(string.Format("_i_{0:00}", 2), false) != null)
					{
						//Play wild winning
					}
					else
					{
						var prevIcon = -1;
						//Stop the loop after first successful sound playback
						foreach (var icon in icons)
						{
							if (icon == prevIcon)
							{
								continue;
							}

							if (m_soundManager.PlayStreamedSound(string.Format("_i_{0:00}", icon), false) != null)
							{
								break;
							}

							prevIcon = icon;
						}
					}
				}
				else
				{
					for (int i = 0; i < resultWinLineIcons.Count; i++)
					{
						var hasWC = false;
						var index = resultWinLineIcons[i];
						// Position maps to reel and row as index mod and div ReelsCount. Example:
						// with 5 reels, index 12 is reel 2, row 2.
						var r = index % Slot.ReelsCount;
						var v = index / Slot.ReelsCount;
						var viewReel = viewReels[v][r];

						// Reels with icon id 2 in any row are skipped; the first other position
						// whose sound plays ends the loop.
						for (int j = 0; j < viewReels.Count; j++)
						{
							if (viewReels[j][r] == 2)
							{
								hasWC = true;
								break;
							}
						}

						if (!hasWC)
						{
							if (m_soundManager.PlayStreamedSound(string.Format("_i_{0:00}", viewReel), false) != null)
							{
								break;
							}
						}
					}
				}
			}
		}

		protected virtual void OnWinLineAnimationStoped(int[] icons, List<int> resultWinLineIcons,
			List<List<int>> viewReels)
		{
		}

		protected virtual void OnIdle()
		{
			// Queued, so OnUpdate applies it only after OnSlotStopped lets state switches through.
			SwitchToStatePending(VideoSlotPluginState.Idle);
		}

		protected virtual void OnBeforeLinesAnimation(IBeforeLinesAnimationAction action)
		{
			// The default has no pre-animation step and finishes at once.
			action.Finish();
		}

		protected virtual void OnLinesAnimationsStarted()
		{
			m_soundManager.PlaySound("general_win");
		}

		protected virtual void OnStartBonusGame(IBonusAction action)
		{
			// Kept until MinigameFinished finishes it.
			m_bonusAction = action;
			StartBonusGame();
		}

		private void StartBonusGame(int startRound = 0)
		{
			_freeSpinsLoopingSong = null;

			var startParams = GetMiniGameStartParams();
			// The message carries the same parameter object that is filled in below.
			_eventAggregator.SendMessage(new OnBonus(new Awaiter<bool>(true), startParams));

			// A round above 0 marks a restored bonus; a fresh bonus starts at round 0.
			startParams.IsRestored = startRound > 0;
			startParams.StartRound = startRound;
			startParams.LinesCount = GameFeatureManager.LinesCount;
			startParams.Bet = GameFeatureManager.Feature;
			startParams.GamePicUrlPattern = m_miniGamePicUrlPattern;

			// Sounds stop and the bonus is requested only when the host subscribes to
			// StartBonusGameRequest.
			if (StartBonusGameRequest != null)
			{
				StopAllExceptOneSong();
				if (m_freeSpinsSound != null)
				{
					m_freeSpinsSound.Dispose();
					m_freeSpinsSound = null;
				}

				StartBonusGameRequest(this, new MiniGameEventArgs(startParams));
			}
		}

		protected virtual MinigameStartParams GetMiniGameStartParams()
		{
			return new MinigameStartParams();
		}

		protected virtual void OnStartScatter(IScattterAction action)
		{
			// The intro popup shows only for free spins without a scatter; otherwise the scatter
			// action finishes straight away.
			if (SpinResultHelper.IsFreeSpinsWithoutScatter(this, m_spinResult))
			{
				ShowFreeSpinIntroPopup(action);
			}
			else
			{
				action.Finish();
			}
		}

		protected virtual void ShowFreeSpinIntroPopup(IScattterAction action, bool isDimmed = false, string nameState = null)
		{
			var builder = new SceneBuilder(m_game, m_contentManager);
			var res = m_contentManager.Load<SceneResource>("slot/popups/start_freespins/scene.object");

			// Without the popup resource the action finishes at once, so the slot does not wait on
			// a popup that never shows.
			if (res == null)
			{
				action?.Finish();
				return;
			}

			var popupScene = builder.BuildSceneObject<SceneObject>("root", res);

			var eventFilter = new PopupEventFilter(popupScene);
			// Routes scene events to the popup while it is open; both close paths below remove the
			// filter.
			m_scene.EventFilters.Add(eventFilter);

			if (isDimmed)
				DimScene(popupScene);

			m_freeSpinsIntroPopupScene = popupScene;

			Utils.AddIpadScale(popupScene.TransformModel);
			Utils.CenterScene(popupScene, m_game);
			Utils.FixSlotCoordinateSystemPosition(popupScene);

			popupScene.TransformModel.Position = new Vector2D(popupScene.TransformModel.Position.X + _offsetStartFreeSpinsPopup,
															popupScene.TransformModel.Position.Y);

			popupScene.DrawOrder = Int32.MaxValue;

			var scatterConfigSection = m_slot.Configuration.GetValue(ConfigurationSectionType.Scatter, "startFreeSpinsText");

			// The counter's id comes from the "startFreeSpinsText" scatter config entry, or
			// "freespins" by default.
			var freeSpinsText = popupScene.FindById<BitmapTextSceneObject>(!string.IsNullOrEmpty(scatterConfigSection)
				? scatterConfigSection
				: "freespins");

			freeSpinsText.TextRenderer.Text = GetFreeSpinsCounter();

			var startBtn = GetStartButton(popupScene);

			Evtero.Fsm.AbstractState state = null;

			// The animation state is the given one or "anim", looked up only when the popup has a
			// state machine.
			if (!string.IsNullOrEmpty(nameState))
				state = popupScene.StateMachine.FindStateById<Evtero.Fsm.AbstractState>(nameState);
			else
			{
				if (popupScene.StateMachine != null)
					state = popupScene.StateMachine.FindStateById<Evtero.Fsm.AbstractState>("anim");
			}

			var song = m_soundManager.PlayStreamedSound("free_spins_intro_bg", true);
			Scene.AddChild(popupScene);

			if (startBtn != null)
			{
				// Pressing start closes the popup, finishes the action and raises
				// IntroFreeSpinsPopupClosed.
				startBtn.Clicked += () =>
				{
					song?.Stop();
					m_soundManager.PlayStreamedSound("free_spins_start", false);
					m_scene.EventFilters.Remove(eventFilter);
					RemoveDimSprite();
					Scene.RemoveChild(popupScene, ComponentRemoveMode.Dispose);
					popupScene.Dispose();

					action?.Finish();
					m_freeSpinsIntroPopupScene = null;
					FireIntroFreeSpinsPopupClosed(EventArgs.Empty);
				};
			}

			if (state != null)
			{
				// When the state's enter action completes, the popup closes the same way, at most
				// once, and not after disposal.
				EventUtils.SubscribeFireOnceEvent((a) => state.EnterAction.Done += a,
					(a) => state.EnterAction.Done -= a,
					() =>
					{
						if (IsDisposed)
							return;
						song?.Stop();
						m_scene.EventFilters.Remove(eventFilter);
						RemoveDimSprite();
						Scene.RemoveChild(popupScene, ComponentRemoveMode.Dispose);
						popupScene.Dispose();

						action?.Finish();
						m_freeSpinsIntroPopupScene = null;
						FireIntroFreeSpinsPopupClosed(EventArgs.Empty);
					});
				popupScene.StateMachine.SendEvent(new ParamEvent<string>(state.Id));
			}
		}

		private AbstractButton GetStartButton(SceneObject scene)
		{
			var configSection =
				m_slot.Configuration.GetValue(ConfigurationSectionType.Scatter, "startButton");

			// Button id from the "startButton" scatter config entry, or "start_button" by default.
			return scene.FindById<AbstractButton>(!string.IsNullOrEmpty(configSection) ? configSection : "start_button");
		}

		protected virtual string GetFreeSpinsCounter()
		{
			// Formats m_freeSpinsQuantity with comma separators.
			return StringFormater.StringSeparatedByCommaFromNumber(m_freeSpinsQuantity);
		}

		protected CancellationToken CancellationToken => _cancellationTokenSource.Token;

		#region reel listening

		protected virtual void OnReelStartBounce(int reelIndex)
		{
			// A reel's anticipation sound takes priority; otherwise "spin_stop" plays at most once
			// per frame.
			if (!PlayAnticipationSound(reelIndex))
				if (m_playBounceSound)
				{
					m_soundManager.PlaySound("spin_stop");
					m_playBounceSound = false;
				}
		}

		protected bool PlayAnticipationSound(int reelIndex)
		{
			var track = m_slot.GetAnticipationSound(reelIndex);
			// False when the reel has no anticipation track or it does not play.
			return !string.IsNullOrEmpty(track) && m_soundManager.PlaySound(track) != null;
		}

		protected virtual void OnReelStartAnticipating(int reelIndex)
		{
			// Each anticipating reel plays the next configured sound; reels past the end of the
			// list play nothing.
			if (m_slot.AnticipationSounds != null && m_anticipationSoundIndex < m_slot.AnticipationSounds.Count)
			{
				var player = m_soundManager.PlayStreamedSound(
					m_slot.AnticipationSounds[m_anticipationSoundIndex], false);
				if (player != null)
				{
					m_anticipationSounds.Add(player);
				}

				m_anticipationSoundIndex++;
			}
		}

		protected virtual void OnReelStopped(int reelIndex)
		{
		}

		/// <summary>
		/// async void that runs when the reels stop. It blocks pending states, shows the results,
		/// waits for level-change handlers and allows switches again at the end; exceptions are
		/// logged with the fields that were null.
		/// </summary>
		protected virtual async void OnSlotStopped()
		{
			if (IsDisposed)
			{
				return;
			}

			Awaiter<bool> awaiter = null;

			try
			{
				_canSwitchToState = false;
				_isSpinning = false;

				if (!IsInAutoSpins)
				{
					// Outside auto spins the stop button is hidden, with the label flagged for a
					// scatter or bonus.
					m_footer.ShowStop(false, _spinResponse.spinResult.scatter || _spinResponse.spinResult.bonus);
				}

				_eventAggregator.SendMessageAsync<SlotStoppedEvent>();

				LevelChangedEventArgs levelChangedEventArgs =
					new LevelChangedEventArgs(_spinResponse.rewards, _spinResponse.boostLevelUpInfo,
						m_currentRateStatus);
				switch (_extraWinType)
				{
					case ExtraWinType.BigWin:
					case ExtraWinType.MegaWin:
						ExtraWinGained?.Invoke(_extraWinType, levelChangedEventArgs);
						_isWinLinesAfterPopup = true;
						break;
				}

				StopAllExceptOneSong();

				m_anticipationSounds.Clear();

				// Win lines show here unless an extra-win popup defers them to Pause(false).
				if (!_isWinLinesAfterPopup)
					m_slot.ShowWinResults(m_spinResult);

				var win = m_spinResult.winAmount;

				m_footer.SetWin(win);
				UpdateMaxLines();

				// FirePointsChanged also refreshes the footer balance.
				if (win >= 0)
				{
					FirePointsChanged(win);
				}

				// With rewards, the plugin pauses until the handlers complete the awaiter. A true
				// result ends here, with the plugin still paused and pending states held.
				if (_spinResponse.rewards != null)
				{
					Pause(true);
					awaiter = new Awaiter<bool>();
					awaiter.AddRef();
					LevelChanged(awaiter, levelChangedEventArgs);
					await awaiter;

					if (awaiter.Result)
						return;

					Pause(false);
				}

				if (_isFreeXpBigWin)
				{
					_isFreeXpBigWin = false;
					FreeXpBigWinReceived();
				}

				// With the spin-stop feature, each free spin waits for a press: the spin button
				// shows and the next press moves on through Idle.
				if (!m_spinResult.scatter && !m_spinResult.bonus && IsFreeSpins(m_spinResult) &&
				    m_slot.IsSpinStopFeatureEnabled())
				{
					m_footer.ShowSpin();
					m_spinButtonState = SpinButtonState.SpinFreeSpin;
				}

				m_freeSpinsSound?.Stop();
				_canSwitchToState = true;
			}
			catch (Exception ex)
			{
				//NpeCrashFreeLooky
				string lookyInfo = "VideoSlotPlugin OnSlotStopped() ";
				if (m_footer == null) lookyInfo += "m_footer == null";
				if (GameFeatureManager == null) lookyInfo += "GameFeatureManager == null";
				if (_spinResponse == null) lookyInfo += "_spinResponse == null";
				if (m_freeSpinsDescrReusable == null) lookyInfo += "m_freeSpinsDescrReusable == null";
				if (m_anticipationSounds == null) lookyInfo += "m_anticipationSounds == null";
				if (m_spinResult == null) lookyInfo += "m_spinResult == null";
				if (awaiter == null) lookyInfo += "awaiter == null";
				if (m_freeSpinsSound == null) lookyInfo += "m_freeSpinsSound == null";
				if (m_slot == null) lookyInfo += "m_slot == null";

				Log.Fatal("VideoSlotPlugin.OnSlotStopped, message: " + lookyInfo + ", crash: " + ex.ToString());
			}
		}

		private void StopAllExceptOneSong()
		{
			// Once auto spins have just run out in the AutoSpin state, deferred sounds are
			// disposed first.
			if (m_VideoSlotPluginState == VideoSlotPluginState.AutoSpin && _autoSpinsCount == 0)
			{
				ClearDeletionQueue();
			}

			// The looping free-spins song keeps playing only in free-spins states without a bonus
			// and without a scatter that lacks free spins.
			if (_freeSpinsState == FreeSpinsState.None || m_spinResult.bonus ||
			    (m_spinResult.scatter && !IsFreeSpins(m_spinResult)))
			{
				m_soundManager.Stop();
			}
			else
			{
				m_soundManager.StopAllExceptOneSong("reels_free_spin_looping");
			}
		}

		/// <summary>
		/// Returns an icon id, not an index. For each line position it takes the view icon, or 2
		/// when the reel displays 2, and stops at the first result other than 2; the argument's
		/// value is returned only for an empty line.
		/// </summary>
		protected virtual int FindIndexOfIcon(WinLineResult line, int winIconInTheRow)
		{
			var viewIcons = m_spinResult.viewReels;

			foreach (var index in line.icons)
			{
				var r = index % Slot.ReelsCount;
				var v = index / Slot.ReelsCount;

				winIconInTheRow = viewIcons[v][r];

				foreach (var displIcon in m_slot.ReelsSceneObjects[r].DisplayedIcons)
				{
					if (displIcon == 2)
					{
						winIconInTheRow = displIcon;
					}
				}

				if (winIconInTheRow != 2)
				{
					break;
				}
			}

			return winIconInTheRow;
		}

		protected async void StartSpin(SpinType mode)
		{
			// The reels start before the request, so they spin while it is pending; OnUpdate stops
			// them once m_pendingResponse is set.
			_isSpinning = true;
			m_slot.Spin(mode);

			try
			{
				var response = await SpinFacade.SpinOldAsync(
					GameFeatureManager,
					GameFeatureManager.LinesCount,
					GameFeatureManager.BetId,
					_freeSpinsState == FreeSpinsState.Gifts
						? (int)m_spinResult.bet.value
						: GameFeatureManager.FeatureValue,
					m_subGameId,
					null,
					CancellationToken,
					m_cheatOnNextSpin);

				// A null response leaves the reels spinning, with nothing pending.
				if (response == null)
				{
					return;
				}

				m_cheatOnNextSpin = ApiRequest.Cheat.NoCheat;

				ProcessSpinResponse(response);

				m_pendingResponse = response;

				ExperienceMultiplierChanged?.Invoke(this,
					new CountChangedEventArgs(response.experienceMultiplier, false));
			}
			catch (OperationCanceledException)
			{
				//that's OK, cancellation was requested
			}
		}

		protected virtual void OnReelTouched(int index)
		{
			// Touching reels 0 to 3 selects a cheat for the next spin request; other reels change
			// nothing.
			switch (index)
			{
				case 0:
					m_cheatOnNextSpin = ApiRequest.Cheat.SubBigWin;
					break;
				case 1:
					m_cheatOnNextSpin = ApiRequest.Cheat.SubWin;
					break;
				case 2:
					m_cheatOnNextSpin = ApiRequest.Cheat.SubBonus;
					break;
				case 3:
					m_cheatOnNextSpin = ApiRequest.Cheat.SubFreeSpins;
					break;
			}
		}

		#endregion

		protected virtual void PlayStopPressedSound()
		{
			m_soundManager.PlaySound("spin_click");
		}

		private void DecreaseTotalBet()
		{
			// Runs when ValidateBet rejects the bet. It fixes the feature, refreshes the footer,
			// sends OutOfCoins and skips max lines on the next spin.
			GameFeatureManager.FixFeature();
			UpdateBetsAndLines();

			_eventAggregator.SendMessage<OutOfCoins>();
			m_setMaxLines = false;
		}

		private void StopSpinPressed()
		{
			// Forces the stop; the pending response may be null if the server has not answered
			// yet.
			StopSpin(m_pendingResponse, true);
			m_pendingResponse = null;

			if (!IsInAutoSpins || m_freeSpinsRunning)
			{
				m_footer.ShowStop(false);
			}
		}

		#region Ui Callbacks

		private void OnSwipeSpin()
		{
			m_soundManager.Stop();
			Spin(false);
		}

		private void OnSpinPressed()
		{
			// The auto-spin panel gets the press first, then running auto spins end, and only then
			// does the button state decide.
			if (HandledByAutoSpinPanel())
			{
				return;
			}

			if (IsInAutoSpins)
			{
				FinishAutoSpins();
				return;
			}

			switch (m_spinButtonState)
			{
				case SpinButtonState.Spin:
					m_soundManager.Stop();
					Spin(false);
					break;
				case SpinButtonState.SpinFreeSpin:
					StopAllExceptOneSong();
					SwitchToState(VideoSlotPluginState.Idle);
					break;
				case SpinButtonState.Stop:
					// A forced stop returns before the click sound and SpinPressed; later presses
					// are ignored until the state is set again.
					StopSpinPressed();
					PlayStopPressedSound();
					m_spinButtonState = SpinButtonState.Undefined;
					return;
				case SpinButtonState.Undefined:
					return;
			}

			m_soundManager.PlaySound("spin_click");
			m_footer.HideChestButtonTooltip();
			SpinPressed();
		}

		private bool HandledByAutoSpinPanel()
		{
			var message = new SpinPressed();
			_eventAggregator.SendMessageAsync(message);
			// Returns the message's Handled flag as it stands when SendMessageAsync returns.
			return message.Handled;
		}

		private void OnSpinMaxLinesPressed()
		{
			// Unlike OnSpinPressed, this path does not check the auto-spin panel or running auto
			// spins.
			_eventAggregator.SendMessage<MaxBetPressed>();
			switch (m_spinButtonState)
			{
				case SpinButtonState.Spin:
					m_soundManager.Stop();
					Spin(true);
					break;
				case SpinButtonState.SpinFreeSpin:
					StopAllExceptOneSong();
					SwitchToState(VideoSlotPluginState.Idle);
					break;
				case SpinButtonState.Stop:
					StopSpinPressed();
					break;
			}

			m_soundManager.PlaySound("spin_click");
			SpinPressed();
		}

		protected void StopSoundManager()
		{
			if (IsDisposed)
			{
				return;
			}

			m_soundManager.Stop();
			m_footer.SetFreeSpinMode(false);
			m_slot.FreeSpinsBgVisibility(false);
		}

		#endregion

		private void Spin(bool maxLines, VideoSlotPluginState mode = VideoSlotPluginState.Spin)
		{
			_eventAggregator.SendMessageAsync(new SpinStartedEvent());

			// Too few coins for the minimum bet opens the buy-coins flow and ends auto spins.
			// Example: 40 coins against a minimum of 50.
			if (_gameSession.CurrentCoins < GameFeatureManager.MinFeatureValue)
			{
				BuyCoinsHandler(this, new BuyCoinsEventArgs());
				if (IsInAutoSpins)
				{
					FinishAutoSpins();
				}

				return;
			}

			// Max lines and bet apply only when the previous spin was not rejected for its bet.
			if (maxLines && m_setMaxLines)
			{
				GameFeatureManager.SetMaxLines();
				GameFeatureManager.SetMaxFeature();
				UpdateBetsAndLines();
			}

			m_setMaxLines = true;

			// An accepted bet enters the spin state; a rejected one lowers the bet and ends auto
			// spins.
			if (GameFeatureManager.ValidateBet())
			{
				SwitchToState(mode);
				_eventAggregator.SendMessageAsync<Accelerate>();
			}
			else
			{
				m_slot.ClearLines();

				DecreaseTotalBet();
				if (IsInAutoSpins)
				{
					FinishAutoSpins();
				}
			}

			StopWinningSounds();
		}

		private void StopWinningSounds()
		{
			if (m_soundManager == null)
			{
				return;
			}

			if (m_slot?.ReelsSceneObjects != null)
			{
				// Stops the icon sounds of every icon shown on each reel, skipping missing reels.
				foreach (var reelSceneObject in m_slot.ReelsSceneObjects)
				{
					if (reelSceneObject?.DisplayedIcons != null)
					{
						foreach (var icon in reelSceneObject.DisplayedIcons)
						{
							m_soundManager.StopStreamedSound(string.Format("_i_{0:00}", icon));
						}
					}
				}
			}
		}

		protected virtual void OnLinesDecreasePressed()
		{
			m_footer.SetWin(0);
			var prevLinesCount = GameFeatureManager.LinesCount;
			GameFeatureManager.DecreaseLines();
			// The sound follows the real change: if the count does not go down, "increase" plays.
			m_soundManager.PlaySound(GameFeatureManager.LinesCount < prevLinesCount ? "decrease" : "increase");
			UpdateBetsAndLines();
			m_slot.ShowLines(GameFeatureManager.LinesCount);
		}

		protected virtual void OnLinesIncreasePressed()
		{
			m_footer.SetWin(0);
			var prevLinesCount = GameFeatureManager.LinesCount;
			GameFeatureManager.IncreaseLines();
			m_soundManager.Stop();
			// If the count does not go up, "decrease" plays.
			m_soundManager.PlaySound(GameFeatureManager.LinesCount > prevLinesCount ? "increase" : "decrease");
			UpdateBetsAndLines();
			m_slot.ShowLines(GameFeatureManager.LinesCount);
		}

		protected virtual void OnLinesIncreaseMaxPressed()
		{
			m_footer.SetWin(0);
			GameFeatureManager.SetMaxLines();
			m_soundManager.Stop();
			m_soundManager.PlaySound("increase");
			UpdateBetsAndLines();
			m_slot.ShowLines(GameFeatureManager.LinesCount);
		}

		protected virtual void OnLinesDecreaseMaxPressed()
		{
			m_footer.SetWin(0);
			GameFeatureManager.SetLinesCount(GameFeatureManager.MinLinesCount);
			m_soundManager.Stop();
			m_soundManager.PlaySound("decrease");
			UpdateBetsAndLines();
			m_slot.ShowLines(GameFeatureManager.LinesCount);
		}

		private void OnBetIncreasePressed()
		{
			m_footer.SetWin(0);
			var prevIncrease = GameFeatureManager.FeatureValue;
			GameFeatureManager.IncreaseFeature();
			// If the bet does not rise, "decrease" plays.
			m_soundManager.PlaySound(GameFeatureManager.FeatureValue > prevIncrease ? "increase" : "decrease");
			UpdateBetsAndLines();
		}

		private void OnBetIncreaseMaxPressed()
		{
			m_footer.SetWin(0);
			GameFeatureManager.SetMaxFeature();
			m_soundManager.PlaySound("increase");
			UpdateBetsAndLines();
		}

		private void OnBetDecreasePressed()
		{
			m_footer.SetWin(0);
			var prevDescrease = GameFeatureManager.FeatureValue;
			GameFeatureManager.DecreaseFeature();
			m_soundManager.PlaySound(GameFeatureManager.FeatureValue < prevDescrease ? "decrease" : "increase");
			UpdateBetsAndLines();
		}

		private void OnBetDecreaseMaxPressed()
		{
			m_footer.SetWin(0);
			GameFeatureManager.SetFeatureValue(1);
			m_soundManager.PlaySound("decrease");
			UpdateBetsAndLines();
		}

		private void OnPaytablePressed()
		{
			// An empty paytable config gets default ids for the close, previous and next buttons
			// and the lock placeholders.
			if (m_slot.Configuration.PaytableConfiguration.Count <= 0)
			{
				m_slot.Configuration.PaytableConfiguration.Add("closeButton", "backtogame.button");
				m_slot.Configuration.PaytableConfiguration.Add("prevButton", "back.button");
				m_slot.Configuration.PaytableConfiguration.Add("nextButton", "next.button");
				m_slot.Configuration.PaytableConfiguration.Add("lockPlaceholder", "lock{0}.placeholder");
			}

			var popup = new Paytable(m_game, m_contentManager, this.GetPackageName(), m_slot.Configuration,
				GameFeatureManager.MaxLinesCount, m_container);
			PaytableOpened?.Invoke(this, EventArgs.Empty);
			ShowPopup(popup);
			// Controls stay off while the paytable is open; PopupOnClose turns them back on.
			EnableControls(false);

			popup.Close += _ =>
			{
				m_soundManager.Stop();
				PaytableClosed?.Invoke(this, EventArgs.Empty);
			};

			m_slot.ClearLines();
			m_soundManager.Stop();
			m_soundManager.PlaySound("paytable_click");
			m_soundManager.PlayStreamedSound("paytable_bg_music", true);
		}

		private void OnLineButtonPressed(int lineIndex)
		{
			m_footer.SetWin(0);
			// Line buttons are 0-based. Example: with a maximum of 15, index 19 means 20 lines,
			// which shows the unlock-level tooltip instead.
			var lineCount = lineIndex + 1;
			if (lineCount <= GameFeatureManager.MaxLinesCount)
			{
				GameFeatureManager.SetLinesCount(lineCount);
				UpdateBetsAndLines();
				m_slot.ShowLines(GameFeatureManager.LinesCount);
			}
			else
			{
				var level = GameFeatureManager.GetLevelNeededToUnlock(lineCount);
				m_slot.ShowLineTooltip(lineIndex, level);
			}

			m_soundManager.PlaySound(
				GameFeatureManager.LinesCount > GameFeatureManager.PrevLinesCount ? "increase" : "decrease");
		}

		#region ui changes

		/// <summary>
		/// A negative amount is a bet and a positive one a win; AddMoney sends the same event with
		/// the flag set.
		/// </summary>
		protected virtual void FirePointsChanged(long totalWin)
		{
			PointsChanged?.Invoke(this, new CountChangedEventArgs(totalWin, false));
			m_footer.SetBalance(_gameSession.CurrentCoins);
		}

		protected void AddMoney(long totalWin)
		{
			PointsChanged?.Invoke(this, new CountChangedEventArgs(totalWin, true));
			m_footer.SetBalance(_gameSession.CurrentCoins);
		}

		protected virtual void EnableControls(bool enable)
		{
			if (IsDisposed)
			{
				return;
			}

			// Remembered so OnContestsMoreToggled can restore the reel controls.
			m_controlsEnabled = enable;
			m_footer.EnableControls(enable);
			m_slot.EnableControls(enable);
		}

		protected virtual void ProcessSpinResponse(SpinGameResponse response)
		{
			// Stores the response for OnSlotStopped; subclasses can read more from it.
			_spinResponse = response;
		}

		#endregion

		#region gameloop

		/// <summary>
		/// Runs each unpaused frame. It offers the stop button once the reels can stop, stops them
		/// when they must, and applies a pending state when allowed.
		/// </summary>
		protected virtual void OnUpdate(GameTime time)
		{
			m_playBounceSound = true;
			if (m_pendingResponse != null && m_slot != null)
			{
				var spinResult = m_pendingResponse.spinResult;

				// Random-wild spins do not offer the stop button. Its label is flagged for
				// scatters other than "FREE_SPINS".
				if (m_slot.CanStop() && !spinResult.randomWilds)
				{
					var showScatterBonusLabel = spinResult.scatter && spinResult.scatterType != "FREE_SPINS";
					m_footer.ShowStop(true, showScatterBonusLabel);
					m_spinButtonState = SpinButtonState.Stop;
				}

				if (m_slot.NeedStop())
				{
					StopSpin(m_pendingResponse, false);
					m_pendingResponse = null;
				}
			}

			if (m_PendingVideoSlotPluginState != VideoSlotPluginState.None && _canSwitchToState)
			{
				SwitchToState(m_PendingVideoSlotPluginState);
				m_PendingVideoSlotPluginState = VideoSlotPluginState.None;
			}
		}

		#endregion

		public void ShowPopup(Popup popup)
		{
			// While paused only the latest popup is kept; after disposal popups are dropped.
			if (IsPaused)
			{
				m_delayedPopup = popup;
				return;
			}

			if (IsDisposed)
			{
				return;
			}

			var popupScene = popup.Scene;
			popupScene.DrawOrder = Int32.MaxValue;
			
			if (IsIPad)
			{
				// On iPad the restore popup is scaled and centred, older scenes are scaled and
				// shifted by hand, and V2 scenes are only scaled.
				if (popup is MiniGameRestorePopup)
				{
					Utils.AddIpadScale(popupScene.GetTransformModel());
					Utils.CenterScene(popupScene, m_game);
					Utils.FixSlotCoordinateSystemPosition(popupScene);
				}
				else if (!popup.IsV2Scene)
				{
					if (popupScene != null)
					{
						Utils.AddIpadScale(popupScene.GetTransformModel());
						Utils.FixSlotCoordinateSystemPosition(popupScene);

						popupScene.TransformModel.Position = new Vector2D(
							popupScene.TransformModel.Position.X * popupScene.TransformModel.ScaleX,
							popupScene.TransformModel.Position.Y);

						var h = popupScene.GetSize();
						// Uses the first child's width when the scene has none. Example: X 44,
						// width 1136, w 900 gives origin x −162.
						var w = h.Width > 0 ? h.Width : ((SceneObject)popupScene.GetChildren()[0]).Size.Width;

						var transform = popupScene.GetTransformModel();
						transform.Origin = new Vector2D(
							-(CoordinateSystem.X + (CoordinateSystem.Width - w) * 0.5f),
							transform.Origin.Y);
					}
				}
				else
				{
					Utils.AddIpadScale(popupScene.TransformModel);
					Utils.FixSlotCoordinateSystemPosition(popupScene);
				}
			}
			else
			{
				Utils.CenterScene(popupScene, m_game);
				Utils.FixSlotCoordinateSystemPosition(popupScene);
			}

			// Initialised before the fade and the scene add, then told it was added; V2 popups
			// also update their state.
			popup.Initialize();
			DimScene(popupScene);

			m_scene.AddChild(popupScene);

			popup.SceneAdded();

			if (popup.IsV2Scene)
				popup.UpdateState();

			m_eventFilter = new PopupEventFilter(popupScene);
			m_scene.EventFilters.Add(m_eventFilter);

			// Replaces the current popup; PopupOnClose removes the one stored here.
			m_popup = popup;

			// Win-line actions stay off while a popup is open and come back on close.
			m_slot.ActivateLinesAction(false);

			m_popup.Close += (reason) => { PopupOnClose(); };

			if (popup.GetNameSound() != string.Empty)
			{
				m_soundManager.Stop();
				m_soundManager.PlaySound(popup.GetNameSound(), true);
			}

			m_delayedPopup = null;
		}

		public void PopupOnClose()
		{
			// Removes the filter and the fade, then disposes the popup when it still has a scene.
			if (m_eventFilter != null)
			{
				m_scene.EventFilters.Remove(m_eventFilter);
				m_eventFilter = null;
			}

			if (m_popup != null)
			{
				if (m_popup.Scene != null)
				{
					RemoveDimSprite();
					m_scene.RemoveChild(m_popup.Scene, ComponentRemoveMode.Dispose);
					m_popup.Dispose();
				}

				m_popup = null;
			}

			m_slot?.ActivateLinesAction(true);

			EnableContrlsAfterClosePopup();
		}

		protected virtual void EnableContrlsAfterClosePopup()
		{
			// Controls stay off during auto spins and free spins after a popup closes.
			EnableControls(!IsInAutoSpins && !IsFreeSpins(m_spinResult));
		}

		/// <summary>
		/// An open popup gets Back, and an intro popup is closed by clicking its start button; true
		/// means the back press was used here.
		/// </summary>
		public virtual bool OnNavigateBack()
		{
			if (m_popup != null)
			{
				m_popup.Back();
				return true;
			}

			if (m_freeSpinsIntroPopupScene != null)
			{
				var startBtn = GetStartButton(m_freeSpinsIntroPopupScene);
				if (startBtn != null)
					startBtn.DoClick();
				return true;
			}

			return false;
		}

		protected void FireFreeSpinsPopupClosed(FreeSpinsEventArgs args)
		{
			FreeSpinsPopupClosed?.Invoke(this, args);
		}

		protected void FireScatterPopupClosed(ScatterEventArgs args)
		{
			ScatterPopupClosed?.Invoke(this, args);
		}

		protected void FireIntroFreeSpinsPopupClosed(EventArgs args)
		{
			IntroFreeSpinsPopupClosed?.Invoke(this, EventArgs.Empty);
		}

		/// <summary>
		/// Forwards all events to the popup scene.
		/// </summary>
		protected class PopupEventFilter : AbstractEventFilter
		{
			private readonly SceneObject m_popupScene;

			public PopupEventFilter(SceneObject popupScene)
			{
				m_popupScene = popupScene;
			}

			public override bool FilterEvent(IEventListener listener, Event e)
			{
				m_popupScene.SendEvent(e);
				return true;
			}
		}

		/// <summary>
		/// Contains the last bet setting for slot, linesCount and bet value.
		/// </summary>
		private struct LastBet
		{
			public int linesCount;
			public int betValue;
		}

		/// <summary>
		/// Spin starts a spin, SpinFreeSpin goes to Idle for the next free spin, Stop forces the
		/// reels to stop, and Undefined ignores the press.
		/// </summary>
		private enum SpinButtonState
		{
			Spin,
			SpinFreeSpin,
			Stop,
			Undefined,
		}

		protected void OnChestButtonPressed(int state)
		{
			m_footer.HideChestButtonTooltip();
			// Hides the tooltip and sends UpgradeButtonPressed.
			_eventAggregator.SendMessage<UpgradeButtonPressed>();
		}

		#region AutoSpins

		public virtual void Handle(AutoSpinEvents.Start message)
		{
			// With the count set, entering Idle starts the first auto spin unless free spins are
			// due.
			_autoSpinsCount = message.Count;
			m_footer.SpinButtonStates = SpinButtons.SpinButtonStateIds.ActiveAutoSpin;
			SwitchToState(VideoSlotPluginState.Idle);
		}

		public void Handle(BetAndLinesChanged message)
		{
			m_footer.SetLinesCount(message.LinesCount);
			m_footer.SetTotalBet(message.TotalBet);
			m_footer.SetBet((int)message.Bet);
		}

		public void Handle(UpgradeButtonHideEvent message)
		{
			m_footer.SetUpgradeButtonVisibility(false);
		}

		public void Handle(CheatEvent message)
		{
			m_cheatOnNextSpin = message.Cheat;
		}

		public void Handle(ShowChestTooltip message)
		{
			m_footer.ShowChestButtonTooltip();
		}

		public void Handle(DoForceSpin message)
		{
			// Takes the same path as a spin press.
			OnSpinPressed();
		}

		/// <summary>Its bonus's win, as its host pays it, into the host's coins.</summary>
		public void Handle(UpdateUserBalance message)
		{
			AddMoney(message.Count);
		}

		/// <summary>
		/// Parked auto spins count too, so free spins inside auto spins still read as auto spins.
		/// </summary>
		private bool IsInAutoSpins => _autoSpinsCount > 0 || _autoSpinsLeftCount > 0;

		private void CreateAutoSpinLogic()
		{
			// Only with auto spin enabled: registers both listeners, sends LongSpinPressed for a
			// long press in the idle spin state, and forwards swipes and spin presses.
			if (_pluginFeatures.IsAutoSpinEnabled)
			{
				var autoSpinPanelView = new AutoSpinPanelView(m_footer.SlotFooter, _eventAggregator);
				_autoSpinController = new AutoSpinPanelController(autoSpinPanelView);

				_eventAggregator.AddListener(this);
				_eventAggregator.AddListener(_autoSpinController);

				m_footer.SpinButtonStates = SpinButtons.SpinButtonStateIds.AutoSpin;
				m_footer.LongSpinPressed += () =>
				{
					if (!IsInAutoSpins && (m_spinButtonState == SpinButtonState.Spin))
					{
						_eventAggregator.SendMessageAsync<LongSpinPressed>();
					}
				};

				m_slot.SwipeSpin += () => { _eventAggregator.SendMessageAsync<SpinPressed>(); };

				SpinPressed += () => _eventAggregator.SendMessageAsync<SpinPressed>();
			}
		}

		private void DestroyAutoSpinLogic()
		{
			// Removes the listeners that CreateAutoSpinLogic added.
			if (_autoSpinController != null)
			{
				_eventAggregator.RemoveListener(this);
				_eventAggregator.RemoveListener(_autoSpinController);
			}
		}

		private void FinishAutoSpins()
		{
			AddToDeletionQueue(m_freeSpinsSound);
			m_freeSpinsSound = null;
			_freeSpinsLoopingSong = null;

			m_soundManager.Stop();
			PlayStopPressedSound();
			// The End message carries the remaining count before it is reset to 0.
			_eventAggregator.SendMessageAsync(new AutoSpinEvents.End(_autoSpinsCount));

			_autoSpinsCount = _autoSpinsLeftCount = 0;
			m_footer.SpinButtonStates = _pluginFeatures.IsAutoSpinEnabled
				? m_freeSpinsRunning
					? SpinButtons.SpinButtonStateIds.AutoSpinOnFreeSpins
					: SpinButtons.SpinButtonStateIds.AutoSpin
				: SpinButtons.SpinButtonStateIds.Default;
			m_footer.SetAutoSpinCount(0);
			m_footer.SetAutoSpinMode(false);
			m_slot.SetAutoSpinMode(false);

			// During a spin only the stop button updates. Otherwise the state is set directly,
			// without OnLeaveState, before switching to Idle, so a FreeSpin state is left through
			// Idle's exit logic.
			if (_isSpinning)
			{
				m_footer.ShowStop(m_spinButtonState == SpinButtonState.Stop, false);
			}
			else
			{
				if (!m_spinResult.scatter && !m_spinResult.bonus && IsFreeSpins(m_spinResult) &&
				    m_slot.IsSpinStopFeatureEnabled())
				{
					m_spinButtonState = m_freeSpinsRunning ? SpinButtonState.SpinFreeSpin : SpinButtonState.Spin;
					m_VideoSlotPluginState = m_freeSpinsRunning
						? VideoSlotPluginState.FreeSpin
						: VideoSlotPluginState.Idle;
					m_footer.EnableControls(true);
					m_footer.ShowSpin();
				}
				else
				{
					m_footer.EnableControls(false);
					m_footer.ShowStop(false, false);
				}

				SwitchToState(VideoSlotPluginState.Idle);
			}
		}

		private void PauseAutoSpins()
		{
			m_footer.SpinButtonStates = _pluginFeatures.IsAutoSpinEnabled
				? IsInAutoSpins
					? SpinButtons.SpinButtonStateIds.ActiveAutoSpin
					: SpinButtons.SpinButtonStateIds.AutoSpinOnFreeSpins
				: SpinButtons.SpinButtonStateIds.Default;

			// Moves the remaining count aside for the free spins; ResumeAutoSpins puts it back.
			if (IsInAutoSpins)
			{
				_autoSpinsLeftCount = _autoSpinsCount;
				_autoSpinsCount = 0;
				
				m_slot.SetAutoSpinMode(false);
			}
		}

		private void ResumeAutoSpins()
		{
			if (_autoSpinsLeftCount > 0)
			{
				m_slot.SetAutoSpinMode(true);
				_autoSpinsCount = _autoSpinsLeftCount;
				_autoSpinsLeftCount = 0;
			}

			m_footer.SpinButtonStates = _pluginFeatures.IsAutoSpinEnabled
				? IsInAutoSpins
					? SpinButtons.SpinButtonStateIds.ActiveAutoSpin
					: SpinButtons.SpinButtonStateIds.AutoSpin
				: SpinButtons.SpinButtonStateIds.Default;

			// Restored auto spins start again through entering Idle.
			if (IsInAutoSpins)
			{
				SwitchToState(VideoSlotPluginState.Idle);
			}
		}

		#endregion
	}
}

/*
 * Shows a chase-challenge popup in which a character moves one step per progress point across five
 * background screens of ten steps each, alongside a reward line, a countdown timer, a progress
 * counter, a fold-out map and an info tooltip. The host calls InitContent and then InitializeData,
 * which fills the reward, counter, map bar and timer. Opening the popup starts the first-visit
 * tooltip flow and, alongside it, AnimateAztecProgress, which replays every step from the progress
 * manager's stored value up to the current one. It awaits MilestoneComplete at every tenth step
 * and ChallengeComplete at the goal. Closing cancels only the first-visit delay, and disposing
 * cancels the animation.
 */
#pragma warning disable ws54
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using ZALVETIA.Common.Model.Challenges;
using ZALVETIA.Common.Model.Challenges.Chase;
using ZALVETIA.Common.UI.UserInterface.Challenges.Chase;
using ZALVETIA.Common.UI.UserInterface.Popups;
using ZALVETIA.Common.UserInterface.Challenges;
using ZALVETIA.Common.UserInterface.Popups;
using Core.Utils;
using Nito.AsyncEx;
using Evtero.Ext;
using Evtero.Fsm;
using Evtero.Scene.V3;
using Evtero.Scene.V3.Widgets;
using Slots.Common;
using Slots.Common.API.Model.Collectibles;
using Slots.Common.API.Model.LotteryTickets;
using Slots.Common.CoinsFormating;
using Slots.Common.DeviceInfo;
using Slots.Common.Scene.Resources;
using Slots.Common.Timer;
using Slots.Common.Utils;

namespace ZALVETIA.Common.UI.UserInterface.Challenges.AztecDigChase {
	[SceneResource("AztecDig/AztecDigPopup/sceneMain.object")]
	public class AztecDigChasePopup : PopupV3Layout<bool>, IAztecDigChasePopup {
		/// <summary>
		/// Event names sent to the scene's state machines; _map is checked against Show by name, so
		/// each string has to match a state or event defined in the scene resource.
		/// </summary>
		public static class States {
			public const string Screen1 = "screen_1";
			public const string Screen2 = "screen_2";
			public const string Screen3 = "screen_3";
			public const string Screen4 = "screen_4";
			public const string Screen5 = "screen_5";
			public const string Default = "default";
			public const string Transition1 = "transition_1";
			public const string Stand1 = "stand_1";
			public const string Transition2 = "transition_2";
			public const string Stand2 = "stand_2";
			public const string Transition3 = "transition_3";
			public const string Stand3 = "stand_3";
			public const string Transition4 = "transition_4";
			public const string Stand4 = "stand_4";
			public const string Transition5 = "transition_5";
			public const string Stand5 = "stand_5";
			public const string Transition6 = "transition_6";
			public const string Stand6 = "stand_6";
			public const string Transition7 = "transition_7";
			public const string Stand7 = "stand_7";
			public const string Transition8 = "transition_8";
			public const string Stand8 = "stand_8";
			public const string Transition9 = "transition_9";
			public const string Stand9 = "stand_9";
			public const string Transition10 = "transition_10";
			public const string Stand10 = "stand_10";
			public const string Show = "show";
			public const string Hide = "hide";
			public const string Up = "up";
			public const string Init = "init";
			public const string Collectibles = "collectibles";
			public const string Day = "day";
			public const string Hours = "hours";
		}
				
		#region Events
		/// <summary>
		/// Declared for the interface; the popup itself never raises it.
		/// </summary>
		public event Action UpdateProgress;
		/// <summary>
		/// Awaited once per completed milestone during the step replay; when several handlers are
		/// attached, Invoke returns only the last handler's task, so only that one is awaited.
		/// </summary>
		public event Func<ChallengeMission, Task> MilestoneComplete;
		/// <summary>
		/// Awaited once when the replay reaches the chase goal, in place of switching to the next
		/// scene.
		/// </summary>
		public event Func<ChallengeInfo, Task> ChallengeComplete;
		#endregion
		#region Members
		private readonly IAztecDigChaseProgressManager _progressManager;
		/// <summary>
		/// Steps per screen: a progress value p sits on screen p / 10 and at step p % 10 within it,
		/// which is why the transition and idle tables hold ten entries each.
		/// </summary>
		private const int ProgressPerScene = 10;
		private const int FirstRunPresentationTimeMs = 1000;
		/// <summary>
		/// Guards only the first-visit delay; it is cancelled on close and replaced on the next
		/// open.
		/// </summary>
		private CancellationTokenSource _cts = new CancellationTokenSource();
		private CountdownWrapper _countdownWrapper;
		/// <summary>
		/// Chest type id to the action that shows that chest; SetCollectiblesValue skips the call
		/// when this is null, empty or has no entry for the type.
		/// </summary>
		private Dictionary<int, Action> _chestStates;
		private ChestInfo _chestInfo;
		private ChallengeChaseTooltipController<AztecDigChaseTooltipUiControl> _tooltipController;
		private ChallengeInfo _challengeInfo;
		/// <summary>
		/// Step within a screen (1 to 10) to the transition event that animates the character onto
		/// that step.
		/// </summary>
		private IDictionary<int, string> _animationStates;
		/// <summary>
		/// Step within a screen (1 to 10) to the idle event shown once the character stops there;
		/// there is no key 0.
		/// </summary>
		private IDictionary<int, string> _idleStates;
		/// <summary>
		/// Screen index (0 to 4) to an action that switches the background and picks that screen's
		/// character node.
		/// </summary>
		private IDictionary<int, Action> _sceneStates;
		/// <summary>
		/// Starts at -1 so the first PickScene call always applies a screen, even for screen 0.
		/// </summary>
		private int _currentScene = -1;
		/// <summary>
		/// Created anew on each open and cancelled and disposed in Dispose; closing the popup does
		/// not cancel it.
		/// </summary>
		private CancellationTokenSource _aztecAnimationToken;
		private readonly IKeyValueStorage _keyValueStorage;
		/// <summary>
		/// The character node currently animated; every screen action reassigns it, so transitions
		/// always go to the node on the visible screen.
		/// </summary>
		private ControlNode _aztecCharacter;
		
		protected ControlNode _rootStm;
		protected ContainerNode _bg;
		protected ControlNode _map;
		protected SpriteNode _info_panel_bg;
		protected ButtonNode _map_btn;
		protected ControlNode _rope;
		protected ControlNode _counter;
		protected ButtonNode _closeBtn;
		protected ControlNode _topStringContainer;
		protected ButtonNode _info;
		protected ContainerNode _tooltipsPlaceholder;
		protected ControlNode _timer;
		protected ControlNode _screens;
		protected RenderStatesNode _papper;
		protected ContainerNode _roll_top;
		protected ContainerNode _progressIndicator;
		protected ContainerNode _coinsBalans;
		protected ButtonNode _chestBtn;
		protected BitmapTextNode _timerTxtHours;
		protected BitmapTextNode _timerTxtMinute;
		protected BitmapTextNode _timerTxtSeconds;
		protected ContainerNode _way;
		protected ContainerNode _progress;
		protected ContainerNode _roll_toprope;
		protected BitmapTextNode _progressIndicatortxt;
		protected BitmapTextNode _progressIndicatorTotaltxt;
		protected ContainerNode _coinsNumber;
		protected ControlNode _chest;
		protected ControlNode _aztec;
		protected ControlNode _aztec_2;
		protected ControlNode _aztec_3;
		protected ControlNode _aztec_4;
		protected ControlNode _aztec_5;
		protected ProgressBarNode _missionProgress;
		protected BitmapTextNode _coinsNumberCoinsNumber;
		
		/// <summary>
		/// Reward coins are formatted with a strategy that applies no shortening.
		/// </summary>
		private static readonly IChallengesCoinsFormatStrategyFactory CoinsFormatStrategyFactory = new NoShorteningCoinsFormatStrategyFactory();
		/// <summary>
		/// Static, so it is shared by every instance of this popup in the process: the map opens by
		/// itself only when the final screen differs from the one last recorded by any instance.
		/// </summary>
		private static int CurrentScreenIndex = -1;
		#endregion
		#region Life cycle
		public AztecDigChasePopup(ContainerNode root, IAztecDigChaseProgressManager progressManager, IKeyValueStorage keyValueStorage)
			: base(root) {
			_progressManager = progressManager;
			_keyValueStorage = keyValueStorage;
			// Both handlers stay attached for the popup's lifetime; nothing here unsubscribes
			// them.
			OnOpened += PopupOpened;
			OnClosed += OnPopupClosed;
		}
		#endregion
		#region Interface

		public ContainerNode TopPanelHolder => null;

		/// <summary>
		/// One first-visit flag per challenge id in key-value storage; callers read it only after
		/// checking that _challengeInfo is not null.
		/// </summary>
		private string ChaseInfoKey => $"AztecDigChase_{_challengeInfo?.ChallengeId}";

		public void InitContent(ChallengeChaseTooltipController<AztecDigChaseTooltipUiControl> tooltipController) {
			_tooltipController = tooltipController;
		}

		/// <summary>
		/// InitContent must run first, because this method calls Initialize on the tooltip
		/// controller. _challengeInfo has to be assigned before RenderReward, which reads its
		/// Reward. progressGain, ticketsInfo and showCompleteAnimation are not read here.
		/// </summary>
		public void InitializeData(ChallengeInfo challengeInfo, CountdownWrapper countdown, ChestInfo chestInfo, Package ticketsInfo, int progressGain, bool showCompleteAnimation) {
			_countdownWrapper = countdown;
			_chestInfo = chestInfo;
			_challengeInfo = challengeInfo;

			RenderReward();

			RenderProgressLine(_challengeInfo.GetChaseProgress(), _challengeInfo.GetChaseGoal());
			InitMap();

			// Without a remaining date the countdown is never initialized, so the timer texts keep
			// whatever the scene shows.
			if (challengeInfo.DateRemaining.HasValue) {
				_countdownWrapper.Initialize(UpdateTimer, challengeInfo.DateRemaining, null);
			}

			// A click opens the same scores tooltip that the first-visit flow shows automatically.
			_info.Clicked += () => {
				_tooltipController.Show(challengeInfo.ScoresData);
			};

			_tooltipController.Initialize(_rootStm, _tooltipsPlaceholder, false);
		}
		#endregion
		#region Private

		private void InitMap() {
			_map_btn.Clicked += ToggleMap;

			var progressMarks = new List<BitmapTextNode>();
			// Coin amounts of the missions that pay coins, ordered by each mission's progress
			// value; this is null when the challenge has no mission list.
			List<double> coinRewards = _challengeInfo.Mission?.FindAll(m => m.Coins > 0)?.OrderBy(m => m.Value)?.Select(m => m.Coins)?.ToList();
			
			// The casts to int truncate fractional goal and progress values, for example a goal of
			// 50.9 gives a bar maximum of 50.
			_missionProgress.Numeric.Max = (int)_challengeInfo.GetChaseGoal();
			_missionProgress.Numeric.Value = (int)_challengeInfo.GetChaseProgress();

			// Labels are written only when the reward count equals the mark count, so the i-th
			// label shows the i-th lowest mission's coins in short notation.
			if (coinRewards?.Count == progressMarks.Count) {
				var index = 0;
				progressMarks.ForEach(n => n.TextRenderer.Text = coinRewards[index++].ToShortNotation("0.#"));
			}
		}
		
		/// <summary>
		/// Called by the countdown with the remaining time. The three text slots show either days,
		/// hours and minutes or hours, minutes and seconds. For example, 1 day 3:05:09 gives "1d",
		/// "03", "05", while 0 days 3:05:09 gives "03", "05", "09". The timer state machine always
		/// receives the hours event first, whatever the branch.
		/// </summary>
		private void UpdateTimer(TimeSpan remainingTime) {
			var days = remainingTime.Days;
			Timer_Hours();
			if (days >= 1) {
				_timerTxtHours.TextRenderer.Text = $"{days}d";
				_timerTxtMinute.TextRenderer.Text = $"{remainingTime:hh}";
				_timerTxtSeconds.TextRenderer.Text = $"{remainingTime:mm}";
			} else {
				_timerTxtHours.TextRenderer.Text = $"{remainingTime:hh}";
				_timerTxtMinute.TextRenderer.Text = $"{remainingTime:mm}";
				_timerTxtSeconds.TextRenderer.Text = $"{remainingTime:ss}";
			}
		}
		
		/// <summary>
		/// async void, so this runs from the open event without being awaited. The first-visit flow
		/// is started without waiting, so its delay and the step animation run at the same time.
		/// Cancellation is swallowed, but any other exception from the animation reaches the
		/// caller's context.
		/// </summary>
		private async void PopupOpened() {
			// A source cancelled by an earlier close is replaced, so the first-run delay waits again.
			if (_cts.IsCancellationRequested) {
				_cts = new CancellationTokenSource();
			}
			HandleFirstTimeUserFlow();
			try {
				_aztecAnimationToken = new CancellationTokenSource();
				await AnimateAztecProgress(_aztecAnimationToken.Token);
			} catch (OperationCanceledException) {
			}
		}

		/// <summary>
		/// Runs only for a challenge whose flag is not yet stored. It hides the close button, waits
		/// one second, shows the tooltip and stores the flag. If the popup closes during the wait,
		/// the method returns before storing the flag, so the next open runs the flow again.
		/// </summary>
		private async void HandleFirstTimeUserFlow() {
			if (_challengeInfo != null && !_keyValueStorage.Contains(ChaseInfoKey)) {
				_closeBtn.Hidden = true;
				// Kept, so the check below reads this open's token even once a reopen has replaced
				// the source.
				var token = _cts.Token;
				try {
					await Task.Delay(FirstRunPresentationTimeMs, token);
				} catch (OperationCanceledException) {}

				if (token.IsCancellationRequested) {
					return;
				}

				// The close button comes back only when this tooltip hides, and OnTooltipHide
				// unsubscribes itself so it runs once.
				_tooltipController.OnTooltipHide += OnTooltipHide;
				_tooltipController.Show(_challengeInfo.ScoresData);

				_keyValueStorage.Put(ChaseInfoKey, true);
			}
		}
		
		private void OnTooltipHide() {
			_tooltipController.OnTooltipHide -= OnTooltipHide;
			_closeBtn.Hidden = false;
		}

		/// <summary>
		/// A negative stored value means nothing has been recorded yet; the stored value is then
		/// taken as equal to the current one, so no steps are replayed. For example, with a stored
		/// value of 18, current progress 22 and goal 50: the popup starts on screen 1, steps 19 and
		/// 20 play transitions 9 and 10, and at 20 the milestone with value 20 is awaited and
		/// screen 2 is picked. Steps 21 and 22 then play transitions 1 and 2 on the third
		/// character, and the character ends on stand 2.
		/// </summary>
		private async Task AnimateAztecProgress(CancellationToken token) {
			var progress = (int)_challengeInfo.GetChaseProgress();
			var lastKnownProgress = _progressManager.LastKnownProgress;

			if (lastKnownProgress < 0) {
				lastKnownProgress = progress;
			}

			// Shows the screen of the stored position before any movement, so the replay begins
			// where the user last saw the character.
			PickScene(lastKnownProgress);

			if (progress > lastKnownProgress) {
				for (int i = lastKnownProgress + 1; i <= progress; i++) {
					// Checked before each step, so a cancel stops the replay between steps while
					// the steps already finished stay saved.
					if (token.IsCancellationRequested) {
						break;
					}

					await MoveAztecToPosition(i, token);

					// Every multiple of ten ends a screen; the matching mission is found by its
					// integer-truncated value, and a null result skips the reward.
					if (i % ProgressPerScene == 0) {
						var completedMision = _challengeInfo.Mission?.FirstOrDefault(m => (int)m.Value == i);
					
						await RewardCompletedMissionAsync(completedMision, token);
						
						// At the goal the screen stays as it is, because PickScene would clamp to
						// the last screen anyway; otherwise the next screen is shown with its own
						// character.
						if (i == (int)_challengeInfo.GetChaseGoal()) {
							await RewardCompletedChallengeAsync(token);
						} else {
							PickScene(i);	
						}
					}
					
					// Saved after every step, including reward steps, so an interrupted replay
					// resumes at the next step.
					_progressManager.UpdateProgress(i);
				}
			}

			// This runs only when not cancelled. It sets the stored progress to the full current
			// value. After a cancel the stored value stays at the last finished step.
			if (!token.IsCancellationRequested) {
				_progressManager.UpdateProgress(progress);
			}
			
			if (token.IsCancellationRequested) {
				return;
			}
			
			SetFinalAztecState(progress);
		}

		/// <summary>
		/// The step within the screen is taken from position % 10, with 0 mapped to 10, so the
		/// tenth step uses Transition10. For example, position 23 plays Transition3 and position 20
		/// plays Transition10. The returned task lets the caller wait for the animation before the
		/// next step.
		/// </summary>
		private Task MoveAztecToPosition(int position, CancellationToken token) {
			var animationIndex = position % ProgressPerScene;
			if (animationIndex == 0) {
				animationIndex = ProgressPerScene;
			}
			
			return _aztecCharacter.PostStateMachineEventAsync(_animationStates[animationIndex], token);
		}

		/// <summary>
		/// The idle step is progress % 10, but at the goal it is 10. For example, 23 gives Stand3
		/// and the goal gives Stand10. A non-goal multiple of ten gives 0, which has no idle entry,
		/// so the character gets "default" on its new screen.
		/// </summary>
		private void SetFinalAztecState(int progress) {
			var goal = (int) _challengeInfo.GetChaseGoal();
			var animationIndex = progress != goal ? progress % ProgressPerScene : ProgressPerScene;

			if (_idleStates.TryGetValue(animationIndex, out var state)) {
				_aztecCharacter.PostStateMachineEvent(state);
			} else {
				_aztecCharacter.PostStateMachineEvent("default");
			}

			// The map opens only when the final screen differs from the one recorded in the shared
			// static index, so reopening on the same screen keeps the map closed.
			if (CurrentScreenIndex != _currentScene) {
				CurrentScreenIndex = _currentScene;
				ShowMap();
			}
		}

		/// <summary>
		/// The screen index is clamped to the last defined screen. For example, 23 gives screen 2,
		/// and 57 gives min(5, 4), which is 4. On a change, the screen action swaps _aztecCharacter
		/// before "default" is posted, so the reset reaches the new character.
		/// </summary>
		private void PickScene(int progress) {
			var sceneIndex = Math.Min(progress / ProgressPerScene, _sceneStates.Count - 1);
			
			if (sceneIndex != _currentScene) {
				_currentScene = sceneIndex;
				if (_sceneStates.TryGetValue(_currentScene, out var action))
					action();
				_aztecCharacter.PostStateMachineEvent("default");
			}
		}

		/// <summary>
		/// A null mission or no subscriber skips the await. Cancellation is swallowed here, and the
		/// replay loop's own token check then ends the loop.
		/// </summary>
		private async Task RewardCompletedMissionAsync(ChallengeMission mission, CancellationToken token) {
			if (mission != null) {
				var completeMissionTask = MilestoneComplete?.Invoke(mission);
				if (completeMissionTask != null) {
					try {
						await completeMissionTask.WithFastCancellation(token);
					} catch (OperationCanceledException) {}
				}
			}
		}
		
		/// <summary>
		/// Same pattern as the milestone reward, passing the whole challenge to the handler.
		/// </summary>
		private async Task RewardCompletedChallengeAsync(CancellationToken token) {
			var completeChallengeTask = ChallengeComplete?.Invoke(_challengeInfo);
			if (completeChallengeTask != null) {
				try {
					await completeChallengeTask.WithFastCancellation(token);
				} catch (OperationCanceledException) {}
			}
		}
		
		private void RenderProgressLine(double currentProgress, double totalProgress) {
			_progressIndicatortxt.TextRenderer.Text = GetTextValue(currentProgress);
			_progressIndicatorTotaltxt.TextRenderer.Text = GetTextValue(totalProgress);
		}

		/// <summary>
		/// Zero is printed with plain ToString; any other value goes through ToShortenedString with
		/// the fixed arguments shown.
		/// </summary>
		private static string GetTextValue(double value) {
			return !value.IsDoubleEquals(0d) ? value.ToShortenedString(4, 1, "#,0") : value.ToString();
		}
		
		/// <summary>
		/// Decides by the map's current state machine state, so the map and rope are always
		/// switched together as a pair.
		/// </summary>
		private void ToggleMap() {
			if (_map.IsInState(States.Show)) {
				HideMap();
			} else {
				ShowMap();
			}
		}
		
		private void ShowMap() {
			Map_Show();
			Rope_Show();
		}
		
		private void HideMap() {
			Map_Hide();
			Rope_Hide();
		}
		#endregion
		#region Base
		/// <summary>
		/// Builds the lookup tables after the base initialization. The screen actions use character
		/// node fields, so these tables must not be used before InitializeComponents has filled
		/// those fields.
		/// </summary>
		protected override void OnInitialize() {
			base.OnInitialize();

			_animationStates = new Dictionary<int, string> {
				{1, States.Transition1},
				{2, States.Transition2},
				{3, States.Transition3},
				{4, States.Transition4},
				{5, States.Transition5},
				{6, States.Transition6},
				{7, States.Transition7},
				{8, States.Transition8},
				{9, States.Transition9},
				{10, States.Transition10}
			};

			_idleStates = new Dictionary<int, string> {
				{1, States.Stand1},
				{2, States.Stand2},
				{3, States.Stand3},
				{4, States.Stand4},
				{5, States.Stand5},
				{6, States.Stand6},
				{7, States.Stand7},
				{8, States.Stand8},
				{9, States.Stand9},
				{10, States.Stand10}
			};
			
			_sceneStates = new Dictionary<int, Action> {
				{0, () => {
						Screens_Screen1();
						_aztecCharacter = _aztec;
					}
				},
				{1, () => {
						Screens_Screen2();
						_aztecCharacter = _aztec_2;
					}
				},
				{2, () => {
						Screens_Screen3();
						_aztecCharacter = _aztec_3;
					}
				},
				{3, () => {
						Screens_Screen4();
						_aztecCharacter = _aztec_4;
					}
				},
				{4, () => {
						Screens_Screen5();
						_aztecCharacter = _aztec_5;
					}
				}
			};
			
			// Default character for the case where no screen action has run yet.
			_aztecCharacter = _aztec;
		}
		/// <summary>
		/// The top container switches to its collectibles state only when a chest is present. The
		/// coin text always comes from the challenge reward coins and legacy points.
		/// </summary>
		private void RenderReward() {
			var chestIsActive = _chestInfo != null;
			
			SetContainerState(chestIsActive);
			SetCollectiblesValue(_chestInfo);
			
			_coinsNumberCoinsNumber.TextRenderer.Text = ChallengesHelper.GetRewardText(CoinsFormatStrategyFactory, _challengeInfo.Reward.Coins, _challengeInfo.Reward.LegacyPoint, true);
			
		}
		
		/// <summary>
		/// With no chest, no event is sent, so the container keeps whatever state the scene starts
		/// in.
		/// </summary>
		private void SetContainerState(bool chestIsActive) {
			if (chestIsActive) {
				TopStringContainer_Collectibles();
			}
		}

		private void SetCollectiblesValue(ChestInfo chestInfo) {
			if (chestInfo == null || _chestStates.IsNullOrEmpty() || !_chestStates.ContainsKey(chestInfo.TypeId)) {
				return;
			}

			_chestStates[chestInfo.TypeId].Invoke();
		}
		
		/// <summary>
		/// Cancels only the first-visit source; the step animation is stopped in Dispose.
		/// </summary>
		private void OnPopupClosed(bool result) {
			_cts.Cancel();
		}
		
		/// <summary>
		/// The animation token is cancelled before it is disposed, so a replay still running sees
		/// the cancel at its next check instead of using a disposed source.
		/// </summary>
		protected override void Dispose(bool disposing) {
			if (disposing) {
				_tooltipController.Dispose();
				_aztecAnimationToken?.Cancel();
				_aztecAnimationToken?.Dispose();
			}
			base.Dispose(disposing);
		}
		#endregion
		#region States
		/// <summary>
		/// These five methods each switch the background to one screen; they are called through
		/// _sceneStates by screen index.
		/// </summary>
		public void Screens_Screen1() {
			_screens.StateMachine.SendEvent(States.Screen1);
		}

		public void Screens_Screen2() {
			_screens.StateMachine.SendEvent(States.Screen2);
		}

		public void Screens_Screen3() {
			_screens.StateMachine.SendEvent(States.Screen3);
		}

		public void Screens_Screen4() {
			_screens.StateMachine.SendEvent(States.Screen4);
		}

		public void Screens_Screen5() {
			_screens.StateMachine.SendEvent(States.Screen5);
		}

		/// <summary>
		/// The methods from here on each post one fixed event to one specific character node. The
		/// replay itself posts through _aztecCharacter and the transition and idle tables instead.
		/// </summary>
		public void Aztec_Default() {
			_aztec.StateMachine.SendEvent(States.Default);
		}

		public void Aztec_Transition1() {
			_aztec.StateMachine.SendEvent(States.Transition1);
		}

		public void Aztec_Stand1() {
			_aztec.StateMachine.SendEvent(States.Stand1);
		}

		public void Aztec_Transition2() {
			_aztec.StateMachine.SendEvent(States.Transition2);
		}

		public void Aztec_Stand2() {
			_aztec.StateMachine.SendEvent(States.Stand2);
		}

		public void Aztec_Transition3() {
			_aztec.StateMachine.SendEvent(States.Transition3);
		}

		public void Aztec_Stand3() {
			_aztec.StateMachine.SendEvent(States.Stand3);
		}

		public void Aztec_Transition4() {
			_aztec.StateMachine.SendEvent(States.Transition4);
		}

		public void Aztec_Stand4() {
			_aztec.StateMachine.SendEvent(States.Stand4);
		}

		public void Aztec_Transition5() {
			_aztec.StateMachine.SendEvent(States.Transition5);
		}

		public void Aztec_Stand5() {
			_aztec.StateMachine.SendEvent(States.Stand5);
		}

		public void Aztec_Transition6() {
			_aztec.StateMachine.SendEvent(States.Transition6);
		}

		public void Aztec_Stand6() {
			_aztec.StateMachine.SendEvent(States.Stand6);
		}

		public void Aztec_Transition7() {
			_aztec.StateMachine.SendEvent(States.Transition7);
		}

		public void Aztec_Stand7() {
			_aztec.StateMachine.SendEvent(States.Stand7);
		}

		public void Aztec_Transition8() {
			_aztec.StateMachine.SendEvent(States.Transition8);
		}

		public void Aztec_Stand8() {
			_aztec.StateMachine.SendEvent(States.Stand8);
		}

		public void Aztec_Transition9() {
			_aztec.StateMachine.SendEvent(States.Transition9);
		}

		public void Aztec_Stand9() {
			_aztec.StateMachine.SendEvent(States.Stand9);
		}

		public void Aztec_Transition10() {
			_aztec.StateMachine.SendEvent(States.Transition10);
		}

		public void Aztec_Stand10() {
			_aztec.StateMachine.SendEvent(States.Stand10);
		}

		public void Aztec2_Default() {
			_aztec_2.StateMachine.SendEvent(States.Default);
		}

		public void Aztec2_Transition1() {
			_aztec_2.StateMachine.SendEvent(States.Transition1);
		}

		public void Aztec2_Stand1() {
			_aztec_2.StateMachine.SendEvent(States.Stand1);
		}

		public void Aztec2_Transition2() {
			_aztec_2.StateMachine.SendEvent(States.Transition2);
		}

		public void Aztec2_Stand2() {
			_aztec_2.StateMachine.SendEvent(States.Stand2);
		}

		public void Aztec2_Transition3() {
			_aztec_2.StateMachine.SendEvent(States.Transition3);
		}

		public void Aztec2_Stand3() {
			_aztec_2.StateMachine.SendEvent(States.Stand3);
		}

		public void Aztec2_Transition4() {
			_aztec_2.StateMachine.SendEvent(States.Transition4);
		}

		public void Aztec2_Stand4() {
			_aztec_2.StateMachine.SendEvent(States.Stand4);
		}

		public void Aztec2_Transition5() {
			_aztec_2.StateMachine.SendEvent(States.Transition5);
		}

		public void Aztec2_Stand5() {
			_aztec_2.StateMachine.SendEvent(States.Stand5);
		}

		public void Aztec2_Transition6() {
			_aztec_2.StateMachine.SendEvent(States.Transition6);
		}

		public void Aztec2_Stand6() {
			_aztec_2.StateMachine.SendEvent(States.Stand6);
		}

		public void Aztec2_Transition7() {
			_aztec_2.StateMachine.SendEvent(States.Transition7);
		}

		public void Aztec2_Stand7() {
			_aztec_2.StateMachine.SendEvent(States.Stand7);
		}

		public void Aztec2_Transition8() {
			_aztec_2.StateMachine.SendEvent(States.Transition8);
		}

		public void Aztec2_Stand8() {
			_aztec_2.StateMachine.SendEvent(States.Stand8);
		}

		public void Aztec2_Transition9() {
			_aztec_2.StateMachine.SendEvent(States.Transition9);
		}

		public void Aztec2_Stand9() {
			_aztec_2.StateMachine.SendEvent(States.Stand9);
		}

		public void Aztec2_Transition10() {
			_aztec_2.StateMachine.SendEvent(States.Transition10);
		}

		public void Aztec2_Stand10() {
			_aztec_2.StateMachine.SendEvent(States.Stand10);
		}

		public void Aztec3_Default() {
			_aztec_3.StateMachine.SendEvent(States.Default);
		}

		public void Aztec3_Transition1() {
			_aztec_3.StateMachine.SendEvent(States.Transition1);
		}

		public void Aztec3_Stand1() {
			_aztec_3.StateMachine.SendEvent(States.Stand1);
		}

		public void Aztec3_Transition2() {
			_aztec_3.StateMachine.SendEvent(States.Transition2);
		}

		public void Aztec3_Stand2() {
			_aztec_3.StateMachine.SendEvent(States.Stand2);
		}

		public void Aztec3_Transition3() {
			_aztec_3.StateMachine.SendEvent(States.Transition3);
		}

		public void Aztec3_Stand3() {
			_aztec_3.StateMachine.SendEvent(States.Stand3);
		}

		public void Aztec3_Transition4() {
			_aztec_3.StateMachine.SendEvent(States.Transition4);
		}

		public void Aztec3_Stand4() {
			_aztec_3.StateMachine.SendEvent(States.Stand4);
		}

		public void Aztec3_Transition5() {
			_aztec_3.StateMachine.SendEvent(States.Transition5);
		}

		public void Aztec3_Stand5() {
			_aztec_3.StateMachine.SendEvent(States.Stand5);
		}

		public void Aztec3_Transition6() {
			_aztec_3.StateMachine.SendEvent(States.Transition6);
		}

		public void Aztec3_Stand6() {
			_aztec_3.StateMachine.SendEvent(States.Stand6);
		}

		public void Aztec3_Transition7() {
			_aztec_3.StateMachine.SendEvent(States.Transition7);
		}

		public void Aztec3_Stand7() {
			_aztec_3.StateMachine.SendEvent(States.Stand7);
		}

		public void Aztec3_Transition8() {
			_aztec_3.StateMachine.SendEvent(States.Transition8);
		}

		public void Aztec3_Stand8() {
			_aztec_3.StateMachine.SendEvent(States.Stand8);
		}

		public void Aztec3_Transition9() {
			_aztec_3.StateMachine.SendEvent(States.Transition9);
		}

		public void Aztec3_Stand9() {
			_aztec_3.StateMachine.SendEvent(States.Stand9);
		}

		public void Aztec3_Transition10() {
			_aztec_3.StateMachine.SendEvent(States.Transition10);
		}

		public void Aztec3_Stand10() {
			_aztec_3.StateMachine.SendEvent(States.Stand10);
		}

		public void Aztec4_Default() {
			_aztec_4.StateMachine.SendEvent(States.Default);
		}

		public void Aztec4_Transition1() {
			_aztec_4.StateMachine.SendEvent(States.Transition1);
		}

		public void Aztec4_Stand1() {
			_aztec_4.StateMachine.SendEvent(States.Stand1);
		}

		public void Aztec4_Transition2() {
			_aztec_4.StateMachine.SendEvent(States.Transition2);
		}

		public void Aztec4_Stand2() {
			_aztec_4.StateMachine.SendEvent(States.Stand2);
		}

		public void Aztec4_Transition3() {
			_aztec_4.StateMachine.SendEvent(States.Transition3);
		}

		public void Aztec4_Stand3() {
			_aztec_4.StateMachine.SendEvent(States.Stand3);
		}

		public void Aztec4_Transition4() {
			_aztec_4.StateMachine.SendEvent(States.Transition4);
		}

		public void Aztec4_Stand4() {
			_aztec_4.StateMachine.SendEvent(States.Stand4);
		}

		public void Aztec4_Transition5() {
			_aztec_4.StateMachine.SendEvent(States.Transition5);
		}

		public void Aztec4_Stand5() {
			_aztec_4.StateMachine.SendEvent(States.Stand5);
		}

		public void Aztec4_Transition6() {
			_aztec_4.StateMachine.SendEvent(States.Transition6);
		}

		public void Aztec4_Stand6() {
			_aztec_4.StateMachine.SendEvent(States.Stand6);
		}

		public void Aztec4_Transition7() {
			_aztec_4.StateMachine.SendEvent(States.Transition7);
		}

		public void Aztec4_Stand7() {
			_aztec_4.StateMachine.SendEvent(States.Stand7);
		}

		public void Aztec4_Transition8() {
			_aztec_4.StateMachine.SendEvent(States.Transition8);
		}

		public void Aztec4_Stand8() {
			_aztec_4.StateMachine.SendEvent(States.Stand8);
		}

		public void Aztec4_Transition9() {
			_aztec_4.StateMachine.SendEvent(States.Transition9);
		}

		public void Aztec4_Stand9() {
			_aztec_4.StateMachine.SendEvent(States.Stand9);
		}

		public void Aztec4_Transition10() {
			_aztec_4.StateMachine.SendEvent(States.Transition10);
		}

		public void Aztec4_Stand10() {
			_aztec_4.StateMachine.SendEvent(States.Stand10);
		}

		public void Aztec5_Default() {
			_aztec_5.StateMachine.SendEvent(States.Default);
		}

		public void Aztec5_Transition1() {
			_aztec_5.StateMachine.SendEvent(States.Transition1);
		}

		public void Aztec5_Stand1() {
			_aztec_5.StateMachine.SendEvent(States.Stand1);
		}

		public void Aztec5_Transition2() {
			_aztec_5.StateMachine.SendEvent(States.Transition2);
		}

		public void Aztec5_Stand2() {
			_aztec_5.StateMachine.SendEvent(States.Stand2);
		}

		public void Aztec5_Transition3() {
			_aztec_5.StateMachine.SendEvent(States.Transition3);
		}

		public void Aztec5_Stand3() {
			_aztec_5.StateMachine.SendEvent(States.Stand3);
		}

		public void Aztec5_Transition4() {
			_aztec_5.StateMachine.SendEvent(States.Transition4);
		}

		public void Aztec5_Stand4() {
			_aztec_5.StateMachine.SendEvent(States.Stand4);
		}

		public void Aztec5_Transition5() {
			_aztec_5.StateMachine.SendEvent(States.Transition5);
		}

		public void Aztec5_Stand5() {
			_aztec_5.StateMachine.SendEvent(States.Stand5);
		}

		public void Aztec5_Transition6() {
			_aztec_5.StateMachine.SendEvent(States.Transition6);
		}

		public void Aztec5_Stand6() {
			_aztec_5.StateMachine.SendEvent(States.Stand6);
		}

		public void Aztec5_Transition7() {
			_aztec_5.StateMachine.SendEvent(States.Transition7);
		}

		public void Aztec5_Stand7() {
			_aztec_5.StateMachine.SendEvent(States.Stand7);
		}

		public void Aztec5_Transition8() {
			_aztec_5.StateMachine.SendEvent(States.Transition8);
		}

		public void Aztec5_Stand8() {
			_aztec_5.StateMachine.SendEvent(States.Stand8);
		}

		public void Aztec5_Transition9() {
			_aztec_5.StateMachine.SendEvent(States.Transition9);
		}

		public void Aztec5_Stand9() {
			_aztec_5.StateMachine.SendEvent(States.Stand9);
		}

		public void Aztec5_Transition10() {
			_aztec_5.StateMachine.SendEvent(States.Transition10);
		}

		public void Aztec5_Stand10() {
			_aztec_5.StateMachine.SendEvent(States.Stand10);
		}

		/// <summary>
		/// Direct event senders for the map, rope, buttons, top container and timer nodes; ShowMap
		/// and HideMap each call a map sender and a rope sender together.
		/// </summary>
		public void Map_Default() {
			_map.StateMachine.SendEvent(States.Default);
		}

		public void Map_Show() {
			_map.StateMachine.SendEvent(States.Show);
		}

		public void Map_Hide() {
			_map.StateMachine.SendEvent(States.Hide);
		}

		public void MapBtn_Up() {
			_map_btn.StateMachine.SendEvent(States.Up);
		}

		public void Rope_Default() {
			_rope.StateMachine.SendEvent(States.Default);
		}

		public void Rope_Show() {
			_rope.StateMachine.SendEvent(States.Show);
		}

		public void Rope_Hide() {
			_rope.StateMachine.SendEvent(States.Hide);
		}

		public void CloseBtn_Up() {
			_closeBtn.StateMachine.SendEvent(States.Up);
		}

		public void TopStringContainer_Init() {
			_topStringContainer.StateMachine.SendEvent(States.Init);
		}

		public void TopStringContainer_Collectibles() {
			_topStringContainer.StateMachine.SendEvent(States.Collectibles);
		}

		public void ChestBtn_Up() {
			_chestBtn.StateMachine.SendEvent(States.Up);
		}

		public void Info_Up() {
			_info.StateMachine.SendEvent(States.Up);
		}

		public void Timer_Day() {
			_timer.StateMachine.SendEvent(States.Day);
		}

		public void Timer_Hours() {
			_timer.StateMachine.SendEvent(States.Hours);
		}
		#endregion
		#region Components
		/// <summary>
		/// Nodes are resolved by id, each child from a parent field that was already assigned; for
		/// example, _screens is found in _bg before _way, and the five character nodes are found in
		/// _way. Reordering these lines would look up children in parents that are not yet set.
		/// base.InitializeComponents runs only after every field is filled.
		/// </summary>
		protected override void InitializeComponents() {
			_rootStm = _sceneObject.FindById<ControlNode>("RootStm");
			_bg = _rootStm.FindById<ContainerNode>("bg");
			_map = _rootStm.FindById<ControlNode>("map");
			_info_panel_bg = _rootStm.FindById<SpriteNode>("info_panel_bg");
			_map_btn = _rootStm.FindById<ButtonNode>("map_btn");
			_rope = _rootStm.FindById<ControlNode>("rope");
			_counter = _rootStm.FindById<ControlNode>("counter");
			_closeBtn = _rootStm.FindById<ButtonNode>("CloseBtn");
			_topStringContainer = _rootStm.FindById<ControlNode>("topStringContainer");
			_info = _rootStm.FindById<ButtonNode>("info");
			_tooltipsPlaceholder = _rootStm.FindById<ContainerNode>("tooltipsPlaceholder");
			_timer = _rootStm.FindById<ControlNode>("Timer");
			_screens = _bg.FindById<ControlNode>("screens");
			_papper = _map.FindById<RenderStatesNode>("Papper");
			_roll_top = _rope.FindById<ContainerNode>("roll_top");
			_progressIndicator = _counter.FindById<ContainerNode>("ProgressIndicator");
			_coinsBalans = _topStringContainer.FindById<ContainerNode>("CoinsBalans");
			_chestBtn = _topStringContainer.FindById<ButtonNode>("chestBtn");
			_timerTxtHours = _timer.FindById<BitmapTextNode>("timerTxtHours");
			_timerTxtMinute = _timer.FindById<BitmapTextNode>("timerTxtMinute");
			_timerTxtSeconds = _timer.FindById<BitmapTextNode>("timerTxtSeconds");
			_way = _screens.FindById<ContainerNode>("way");
			_progress = _papper.FindById<ContainerNode>("progress");
			_roll_toprope = _roll_top.FindById<ContainerNode>("rope");
			_progressIndicatortxt = _progressIndicator.FindById<BitmapTextNode>("ProgressIndicatortxt");
			_progressIndicatorTotaltxt = _progressIndicator.FindById<BitmapTextNode>("ProgressIndicatorTotaltxt");
			_coinsNumber = _coinsBalans.FindById<ContainerNode>("CoinsNumber");
			_chest = _chestBtn.FindById<ControlNode>("chest");
			_aztec = _way.FindById<ControlNode>("aztec");
			_aztec_2 = _way.FindById<ControlNode>("aztec_2");
			_aztec_3 = _way.FindById<ControlNode>("aztec_3");
			_aztec_4 = _way.FindById<ControlNode>("aztec_4");
			_aztec_5 = _way.FindById<ControlNode>("aztec_5");
			_missionProgress = _progress.FindById<ProgressBarNode>("missionProgress");
			_coinsNumberCoinsNumber = _coinsNumber.FindById<BitmapTextNode>("CoinsNumber");
			base.InitializeComponents();
		}
		#endregion
	}
}

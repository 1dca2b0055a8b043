/*
 * Runs a quest indicator widget loaded from a scene object by sending named events to a tree of
 * nested state-machine nodes, and turns button input into C# events for its owner.
 * InitializeComponents resolves every node by id, each from a parent looked up earlier in the same
 * method. OnInitialize then subscribes to the buttons, so the lookups must have filled the fields
 * before it runs. Two pieces of state steer the higher-level methods: the _isIndicatorSwipeHidden
 * flag and the current state of the toaster and toaster-button machines. Those methods combine
 * awaited PostStateMachineEventAsync calls with short waits, while a long list of one-line
 * wrappers fire single events synchronously.
 */
using ZALVETIA.Common.UI.Model.Challenges2;
using ZALVETIA.Common.UI.UserInterface.Challenges2;
using Evtero;
using Evtero.Components;
using Evtero.Ext;
using Evtero.Ext.Utils;
using Evtero.Fsm;
using Evtero.Scene.V3;
using Evtero.Scene.V3.Layout;
using Evtero.Scene.V3.Widgets;
using Slots.Common.Models;
using Slots.Common.Scene.Resources;
using Slots.Common.Screen;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace ZALVETIA.Common.UI.UserInterface.Challenges2
{
	[NotUniquePerMoment(2)]
	[SceneResource("DailyQuests/Indicators/DailyQuest.object", AsyncStates.None)]
	public partial class Challenges2IndicatorUiControl : LayoutElementUiControl
	{
		/// <summary>
		/// Raised whenever the daily-quests button inside the toaster is clicked; the control
		/// changes no state of its own for it.
		/// </summary>
		public event Action DailyQuestsButtonClickedEvent;

		/// <summary>
		/// Raised before the claim button is hidden, so handlers still see the toaster buttons in
		/// the ShowClaimBtn state.
		/// </summary>
		public event Action ClaimRewardEvent;

		/// <summary>
		/// Raised only for clicks on the icon while the indicator is shown; a click while it is
		/// swiped away restores it instead.
		/// </summary>
		public event Action IndicatorClicked;

		/// <summary>
		/// Raised on every swipe that gets past the guard, both hiding and showing, before the flag
		/// changes or the animation starts.
		/// </summary>
		public event Action IndicatorSwiped;

		/// <summary>
		/// Both navigation events are raised directly from the arrow buttons, and the control
		/// changes no navigation state itself.
		/// </summary>
		public event Action ShowPreviousQuest;

		public event Action ShowNextQuest;

		/// <summary>
		/// Exposes the bar containers so that callers can attach their own progress bars; Primary
		/// maps to the chase holder and Secondary to the daily one. Both sit under the bar machine
		/// that ChangeProgressBarsAsync switches.
		/// </summary>
		public ContainerNode PrimaryProgressHolder => _chaseProgrssBarHolder;

		public ContainerNode SecondaryProgressHolder => _dalyProgrssBarHolder;

		/// <summary>
		/// True in any toaster state other than ToasterOutro and HideToaster, so ToasterIntro,
		/// ToasterStatic, ToasterIntroAuto, ToasterIntroClaim and ToasterIntroProb all count as
		/// open; a toaster that is still playing its outro already counts as closed.
		/// </summary>
		private bool ToasterIsInOpenState =>
			!_toasterStates.IsInState(States.ToasterOutro)
			&& !_toasterStates.IsInState(States.HideToaster);

		/// <summary>
		/// Gates only hiding: the toaster must be fully hidden and no claim button may be pending.
		/// Showing through SwipeIndicatorAsync is never blocked by this.
		/// </summary>
		private bool IndicatorCanBeSwiped =>
			_toasterStates.IsInState(States.HideToaster)
			&& !_toasterBtnStates.IsInState(States.ShowClaimBtn);

		/// <summary>
		/// Together with the next constant, splits the remaining time into bands for
		/// ShowExpirationTimer: above 20 s the timer is shown normally, from 20 s down to just over
		/// 1 s it is recolored and the expire message is shown, and at 1 s or less it is hidden.
		/// </summary>
		private static readonly TimeSpan ChangeExpirationColorTime = TimeSpan.FromSeconds(20.0);

		private static readonly TimeSpan HideExpirationNotificationTime = TimeSpan.FromSeconds(1.0);

		/// <summary>
		/// True after a hide swipe. It is set before the outro animation finishes and is read by
		/// swipes, icon clicks and the open-toaster methods to decide whether the indicator must be
		/// brought back first.
		/// </summary>
		private bool _isIndicatorSwipeHidden;

		/// <summary>
		/// Pause in milliseconds after a toaster transition, counted on the control's frame pulse
		/// via GameTimer.Wait.
		/// </summary>
		private const int CrossStateTimeoutMs = 100;

		/// <summary>
		/// Node references filled by InitializeComponents; their nesting follows the lookup chain,
		/// which starts at indicatorStates, then questIconStates, then toasterStates, and goes
		/// deeper from there.
		/// </summary>
		protected ControlNode _indicatorStates;

		protected ControlNode _swipeToolTip;

		protected ControlNode _questIconStates;

		protected ButtonNode _swipeButton;

		protected ContainerNode _new_arrow;

		protected ControlNode _toasterStates;

		protected ControlNode _ribbonAnimStates;

		protected ControlNode _iconStates;

		protected ControlNode _barStates;

		protected ControlNode _timerStates;

		protected ControlNode _dqBubbleAnimStates;

		protected ControlNode _iconBtnStates;

		protected ControlNode _toasterBgAnimStates;

		protected ControlNode _navigationStates;

		protected ControlNode _questTypeAnimStates;

		protected ControlNode _textAnimStates;

		protected ControlNode _btnAnimStates;

		protected ControlNode _spinsLeft;

		protected ControlNode _ribbonDisableStates;

		protected ControlNode _iconType;

		/// <summary>
		/// Exposed publicly through PrimaryProgressHolder; the field names keep the scene ids as
		/// they are spelled.
		/// </summary>
		protected ContainerNode _chaseProgrssBarHolder;

		protected ContainerNode _dalyProgrssBarHolder;

		protected ContainerNode _timer;

		protected ControlNode _dqBubbleAmount;

		protected ButtonNode _iconBtn;

		protected ControlNode _toasterBgStates;

		protected ControlNode _toasterBgStatesChange;

		protected ControlNode _navBgStates;

		protected ButtonNode _navLeftBtn;

		protected ButtonNode _navRightBtn;

		protected ControlNode _questTypeIconStates;

		protected ControlNode _textStates;

		protected ControlNode _toasterBtnStates;

		protected BitmapTextNode _textSpinsLeft;

		protected ControlNode _ribbonStates;

		protected ControlNode _dqIconStates;

		protected ControlNode _passStates;

		/// <summary>
		/// The "timer" node found inside the _timer container, which itself has the id "timer"; the
		/// digit text nodes are searched under this inner node.
		/// </summary>
		protected RenderStatesNode _timertimer;

		protected BitmapTextNode _dqAmount;

		/// <summary>
		/// Switched between Icon and IconMachine by SetTypeIcon and SetMachineIcon, and parent of
		/// both icon placeholders.
		/// </summary>
		protected ControlNode _iaconStates;

		protected MultilineBitmapTextNode _missionTxt;

		protected ButtonNode _seePrizesBtn;

		protected ButtonNode _claimBtn;

		protected ButtonNode _dqBtn;

		protected ButtonNode _wtBtn;

		protected ControlNode _fxWalkthroughStates;

		protected ControlNode _fxPassWalkthroughStates;

		/// <summary>
		/// Both shine fields come from the same id looked up under different parents, so the field
		/// names carry the parent's name to tell them apart.
		/// </summary>
		protected ControlNode _dqIconStatesiconShineVisibilityStates;

		protected ControlNode _passStatesiconShineVisibilityStates;

		/// <summary>
		/// Collections because FindAllById returns every matching node; ShowExpirationTimer writes
		/// the same digits into all of them.
		/// </summary>
		protected IReadOnlyCollection<BitmapTextNode> _timertimerTxtHours;

		protected IReadOnlyCollection<BitmapTextNode> _timertimerTxtMinute;

		protected IReadOnlyCollection<BitmapTextNode> _timertimerTxtSeconds;

		protected ContainerNode _questTypeIconPlaceholder;

		protected ContainerNode _machineIcon;

		protected ControlNode _dqIconStatesiconShineVisibilityStatesiconShineFxStates;

		protected ControlNode _passStatesiconShineVisibilityStatesiconShineFxStates;

		/// <summary>
		/// Only hands the layout node to the base class; child nodes are resolved later by
		/// InitializeComponents.
		/// </summary>
		public Challenges2IndicatorUiControl(BoundsLayoutElementNode node)
			: base(node)
		{
		}

		protected override void OnInitialize()
		{
			// Base initialization runs first, before the handlers below dereference the button
			// fields.
			base.OnInitialize();
			// The swipe button only ever brings the indicator back; hiding happens only through a
			// downward swipe on the icon.
			_swipeButton.Clicked += async delegate
			{
				await SwipeIndicatorAsync(hide: false);
			};
			// Raw touch events on the icon button are filtered so that only swipe events reach
			// OnIndicatorSwipe; other touch kinds are ignored here.
			_iconBtn.TouchEvent += delegate(WidgetNode o, Evtero.Events.AbstractTouchEvent e)
			{
				DelegateHelper.FilterEvent<Evtero.Events.SwipeEvent>(e, delegate
				{
					OnIndicatorSwipe(e as Evtero.Events.SwipeEvent);
				}, true);
			};
			// The same icon button also reports plain clicks, which OnIndicatorClicked handles
			// separately from swipes.
			_iconBtn.Clicked += OnIndicatorClicked;
			_dqBtn.Clicked += OnDailyQuestButtonClicked;
			// Subscribed as a method group so that UnsubscribeClaimBtnClick can remove exactly
			// this handler.
			_claimBtn.Clicked += OnClaimButtonClicked;
			_navLeftBtn.Clicked += delegate
			{
				this.ShowPreviousQuest?.Invoke();
			};
			_navRightBtn.Clicked += delegate
			{
				this.ShowNextQuest?.Invoke();
			};
		}

		/// <summary>
		/// A down swipe hides only a shown indicator, and an up swipe shows only a hidden one;
		/// other directions and redundant swipes do nothing. The two checks cannot both fire,
		/// because the first needs Down and the second needs Up.
		/// </summary>
		private async void OnIndicatorSwipe(Evtero.Events.SwipeEvent swipe)
		{
			if (swipe.Direction == Evtero.Input.SwipeDirection.Down && !_isIndicatorSwipeHidden)
			{
				await SwipeIndicatorAsync(hide: true);
			}
			if (swipe.Direction == Evtero.Input.SwipeDirection.Up && _isIndicatorSwipeHidden)
			{
				await SwipeIndicatorAsync(hide: false);
			}
		}

		/// <summary>
		/// Hiding is refused while IndicatorCanBeSwiped is false, and in that case no event is
		/// raised. Showing always goes ahead, even when the indicator is already shown. The flag is
		/// set before the await, so callers that check it during the animation already see the
		/// target state.
		/// </summary>
		public async Task SwipeIndicatorAsync(bool hide)
		{
			if (!IndicatorCanBeSwiped && hide)
			{
				return;
			}
			this.IndicatorSwiped?.Invoke();
			_isIndicatorSwipeHidden = hide;
			await _indicatorStates.PostStateMachineEventAsync(hide ? States.Outro : States.Intro);
		}

		/// <summary>
		/// Sending HideToasterBtn also clears the ShowClaimBtn state that blocks swiping in
		/// IndicatorCanBeSwiped.
		/// </summary>
		public void HideToasterButton()
		{
			ToasterBtnStates_HideToasterBtn();
		}

		/// <summary>
		/// Clicking while swiped away only brings the indicator back and does not raise
		/// IndicatorClicked. When it is shown, the event is raised and a visible swipe tooltip (any
		/// state but Default) is sent its outro.
		/// </summary>
		public async void OnIndicatorClicked()
		{
			if (_isIndicatorSwipeHidden)
			{
				await SwipeIndicatorAsync(hide: false);
			}
			else
			{
				this.IndicatorClicked?.Invoke();
				if (!_swipeToolTip.IsInState(States.Default))
				{
					SwipeToolTip_Outro();
				}
			}
		}

		/// <summary>
		/// Toggles the bars. If the bar machine is already in Change, it is reset to Default
		/// synchronously and an already completed task is returned; otherwise Change is posted and
		/// the returned task follows that transition.
		/// </summary>
		public Task ChangeProgressBarsAsync(CancellationToken token)
		{
			if (_barStates.IsInState(States.Change))
			{
				BarStates_Default();
				return Task.CompletedTask;
			}
			return _barStates.PostStateMachineEventAsync(States.Change, token);
		}

		private void OnDailyQuestButtonClicked()
		{
			this.DailyQuestsButtonClickedEvent?.Invoke();
		}

		/// <summary>
		/// Raises the claim event first and then hides the toaster buttons.
		/// </summary>
		private void OnClaimButtonClicked()
		{
			this.ClaimRewardEvent?.Invoke();
			HideToasterButton();
		}

		/// <summary>
		/// isSpecial takes priority over isProbability, so (true, true) gives the chase toaster and
		/// (false, false) gives the daily one; only the background machine is changed here.
		/// </summary>
		public void SetIndicatorState(bool isSpecial = false, bool isProbability = false)
		{
			if (isSpecial)
			{
				ToasterBgStates_ShowChaseToaster();
			}
			else if (isProbability)
			{
				ToasterBgStates_ShowMegaToaster();
			}
			else
			{
				ToasterBgStates_ShowDailyToaster();
			}
		}

		/// <summary>
		/// When there are no spins the row is hidden and the old text stays in place; the new text
		/// is written only when the row is about to be shown.
		/// </summary>
		public void SetRemainingSpins(bool hasSpins, string spinsInfo)
		{
			if (!hasSpins)
			{
				_spinsLeft.Hidden = true;
				return;
			}
			_textSpinsLeft.TextRenderer.Text = spinsInfo;
			_spinsLeft.Hidden = false;
		}

		/// <summary>
		/// Swaps the toaster text to the done message and shows the daily-quests button together.
		/// </summary>
		public void SetCompletedData()
		{
			TextStates_DoneMessage();
			ToasterBtnStates_ShowDqBtn();
		}

		/// <summary>
		/// InProgress and Done both show the daily-quests button and Claim shows the claim button;
		/// any other status leaves the buttons as they are. All work is synchronous and an already
		/// completed task is returned.
		/// </summary>
		public Task SetStatusStateAsync(QuestStatusTypes status, CompletionTargetModel target)
		{
			switch (status)
			{
			case QuestStatusTypes.InProgress:
			case QuestStatusTypes.Done:
				ToasterBtnStates_ShowDqBtn();
				break;
			case QuestStatusTypes.Claim:
				ToasterBtnStates_ShowClaimBtn();
				break;
			}
			return Task.CompletedTask;
		}

		public void SetStatusDone()
		{
			ToasterBtnStates_ShowClaimBtn();
		}

		/// <summary>
		/// For 15 s left the timer is recolored, and the expire text plus a toaster intro are sent
		/// only on the first such call, because later calls find MissionExpire already set. For 0.5
		/// s left the timer is hidden and the toaster is closed only if it is open and still shows
		/// that text. For 30 s left the timer is shown normally. The boundaries are inclusive:
		/// exactly 20 s colors the timer and exactly 1 s hides it.
		/// </summary>
		public void ShowExpirationTimer(TimeSpan expirationTime)
		{
			if (expirationTime <= ChangeExpirationColorTime)
			{
				if (expirationTime > HideExpirationNotificationTime)
				{
					TimerStates_Color();
					if (!_textStates.IsInState(States.MissionExpire))
					{
						TextStates_MissionExpire();
						ToasterStates_ToasterIntro();
					}
				}
				else
				{
					TimerStates_Hide();
					if (ToasterIsInOpenState && _textStates.IsInState(States.MissionExpire))
					{
						ToasterStates_ToasterOutro();
					}
				}
			}
			else
			{
				TimerStates_Show();
			}
			// The digits are written in every band. TimeSpan's custom "hh" format gives only the
			// hours component, so 1 day 2 h 3 min is shown as 02:03:00.
			_timertimerTxtHours.ChangeText($"{expirationTime:hh}");
			_timertimerTxtMinute.ChangeText($"{expirationTime:mm}");
			_timertimerTxtSeconds.ChangeText($"{expirationTime:ss}");
		}

		/// <summary>
		/// Always switches the icon machine to the type icon. A null node disposes whatever is in
		/// the placeholder; otherwise the placeholder is set to that node as its single child.
		/// </summary>
		public void SetTypeIcon(WebImageNode imgNode)
		{
			IaconStates_Icon();
			if (imgNode == null)
			{
				_questTypeIconPlaceholder.RemoveAllChildren(ComponentRemoveMode.Dispose);
			}
			else
			{
				_questTypeIconPlaceholder.SetSingleChild(imgNode);
			}
		}

		/// <summary>
		/// A null node falls back to the type icon and empties the machine slot in ClearMaterial
		/// mode, not the Dispose mode that SetTypeIcon uses; a non-null node switches to the
		/// machine icon and becomes its single child.
		/// </summary>
		public void SetMachineIcon(AbstractNode node)
		{
			if (node == null)
			{
				IaconStates_Icon();
				_machineIcon.RemoveAllChildren(ComponentRemoveMode.ClearMaterial);
			}
			else
			{
				IaconStates_IconMachine();
				_machineIcon.SetSingleChild(node);
			}
		}

		public void SetTitle(string description)
		{
			// ToUpper without arguments uses the current culture, and a null description throws
			// here.
			_missionTxt.TextRenderer.Text = description.ToUpper();
		}

		public void SetButtonVisible(bool isVisible)
		{
			(isVisible ? new Action(QuestIconStates_ShowIcon) : new Action(QuestIconStates_HideIcon))();
		}

		public void SetButtonEnabled(bool isEnabled)
		{
			(isEnabled ? new Action(IconStates_EnableIcon) : new Action(IconStates_DisableIcon))();
		}

		/// <summary>
		/// Unlike ShowToasterAsync, this posts the auto intro without checking whether the toaster
		/// is already open.
		/// </summary>
		public Task OpenToasterAsync(CancellationToken token)
		{
			return _toasterStates.PostStateMachineEventAsync(States.ToasterIntroAuto, token);
		}

		/// <summary>
		/// Both try-again methods post to the text machine only; the toaster's open state is left
		/// unchanged.
		/// </summary>
		public Task QuestFailedIntroAsync(CancellationToken token)
		{
			return _textStates.PostStateMachineEventAsync(States.TryAgainIntro, token);
		}

		public Task QuestFailedOutroAsync(CancellationToken token)
		{
			return _textStates.PostStateMachineEventAsync(States.TryAgainOutro, token);
		}

		/// <summary>
		/// Returns an already completed task when the toaster already counts as open, so repeated
		/// calls do not restart the intro.
		/// </summary>
		public Task ShowToasterAsync(CancellationToken token)
		{
			if (ToasterIsInOpenState)
			{
				return Task.CompletedTask;
			}
			return _toasterStates.PostStateMachineEventAsync(States.ToasterIntro, token);
		}

		/// <summary>
		/// Mirrors ShowToasterAsync: does nothing unless the toaster counts as open, so a toaster
		/// already playing its outro is not sent it again.
		/// </summary>
		public Task HideToasterAsync(CancellationToken token)
		{
			if (!ToasterIsInOpenState)
			{
				return Task.CompletedTask;
			}
			return _toasterStates.PostStateMachineEventAsync(States.ToasterOutro, token);
		}

		/// <summary>
		/// Closes the toaster only when it is open and showing the expire message, then pauses for
		/// CrossStateTimeoutMs. Cancellation is swallowed, so the returned task always ends
		/// successfully.
		/// </summary>
		public async Task HideExpirationNotificationAsync(CancellationToken token)
		{
			try
			{
				if (ToasterIsInOpenState && _textStates.IsInState(States.MissionExpire))
				{
					await _toasterStates.PostStateMachineEventAsync(States.ToasterOutro, token);
					await GameTimer.Wait(CrossStateTimeoutMs, base.FramePulse, token);
				}
			}
			catch (OperationCanceledException)
			{
			}
		}

		/// <summary>
		/// Shows the new-mission text, opens the toaster, waits CrossStateTimeoutMs and then
		/// switches the text back to the mission text. If the token is cancelled, the exception is
		/// swallowed before the last step, so the text stays on NewMission.
		/// </summary>
		public async Task NotifyNewQuestsAsync(CancellationToken token)
		{
			try
			{
				TextStates_NewMission();
				await _toasterStates.PostStateMachineEventAsync(States.ToasterIntroAuto, token);
				await GameTimer.Wait(CrossStateTimeoutMs, base.FramePulse, token);
				TextStates_MissionText();
			}
			catch (OperationCanceledException)
			{
			}
		}

		/// <summary>
		/// The synchronous counterpart of ShowToasterAsync/HideToasterAsync: an open toaster gets
		/// its outro and a closed one gets the auto intro.
		/// </summary>
		public void ToggleToaster()
		{
			if (ToasterIsInOpenState)
			{
				ToasterStates_ToasterOutro();
			}
			else
			{
				ToasterStates_ToasterIntroAuto();
			}
		}

		/// <summary>
		/// A hidden indicator is first brought back and its intro awaited, so the toaster opens on
		/// a visible indicator.
		/// </summary>
		public async Task OpenClaimToasterAnimationAsync(CancellationToken cancellationToken)
		{
			if (_isIndicatorSwipeHidden)
			{
				await SwipeIndicatorAsync(hide: false);
			}
			await _toasterStates.PostStateMachineEventAsync(States.ToasterIntroClaim, cancellationToken);
		}

		/// <summary>
		/// Same order as the claim variant, but ends with the auto intro.
		/// </summary>
		public async Task OpenCloseToasterAnimationAsync(CancellationToken cancellationToken)
		{
			if (_isIndicatorSwipeHidden)
			{
				await SwipeIndicatorAsync(hide: false);
			}
			await _toasterStates.PostStateMachineEventAsync(States.ToasterIntroAuto, cancellationToken);
		}

		/// <summary>
		/// The indicator intro and outro post to the quest icon machine, not to the indicator
		/// machine that swiping uses.
		/// </summary>
		public Task ShowIndicatorIntroAnimationAsync(CancellationToken cancellationToken)
		{
			return _questIconStates.PostStateMachineEventAsync(States.IntroIcon, cancellationToken);
		}

		public Task ShowIndicatorOutroAnimationAsync(CancellationToken cancellationToken)
		{
			return _questIconStates.PostStateMachineEventAsync(States.OutroIcon, cancellationToken);
		}

		/// <summary>
		/// The number is written even for zero. A count above zero shows the bubble in its Little
		/// state, and zero or a negative count hides it.
		/// </summary>
		public void SetNotification(int count)
		{
			_dqAmount.TextRenderer.Text = count.ToString();
			(count > 0 ? new Action(DqBubbleAmount_Little) : new Action(DqBubbleAmount_HideBubble))();
		}

		/// <summary>
		/// Removes only the handler added in OnInitialize; after this, clicks raise no
		/// ClaimRewardEvent and no longer hide the button.
		/// </summary>
		public void UnsubscribeClaimBtnClick()
		{
			_claimBtn.Clicked -= OnClaimButtonClicked;
		}

		/// <summary>
		/// From here on, each wrapper sends one named event synchronously through the node's
		/// StateMachine.SendEvent, unlike the awaited PostStateMachineEventAsync calls above.
		/// </summary>
		public void IndicatorStates_Default()
		{
			_indicatorStates.StateMachine.SendEvent(States.Default);
		}

		public void IndicatorStates_Outro()
		{
			_indicatorStates.StateMachine.SendEvent(States.Outro);
		}

		public void IndicatorStates_Intro()
		{
			_indicatorStates.StateMachine.SendEvent(States.Intro);
		}

		public void QuestIconStates_HideIcon()
		{
			_questIconStates.StateMachine.SendEvent(States.HideIcon);
		}

		public void QuestIconStates_ShowIcon()
		{
			_questIconStates.StateMachine.SendEvent(States.ShowIcon);
		}

		public void QuestIconStates_IntroIcon()
		{
			_questIconStates.StateMachine.SendEvent(States.IntroIcon);
		}

		public void QuestIconStates_OutroIcon()
		{
			_questIconStates.StateMachine.SendEvent(States.OutroIcon);
		}

		/// <summary>
		/// The toaster wrappers bypass the ToasterIsInOpenState checks that the async show and hide
		/// methods apply.
		/// </summary>
		public void ToasterStates_HideToaster()
		{
			_toasterStates.StateMachine.SendEvent(States.HideToaster);
		}

		public void ToasterStates_ToasterIntro()
		{
			_toasterStates.StateMachine.SendEvent(States.ToasterIntro);
		}

		public void ToasterStates_ToasterStatic()
		{
			_toasterStates.StateMachine.SendEvent(States.ToasterStatic);
		}

		public void ToasterStates_ToasterOutro()
		{
			_toasterStates.StateMachine.SendEvent(States.ToasterOutro);
		}

		public void ToasterStates_ToasterIntroAuto()
		{
			_toasterStates.StateMachine.SendEvent(States.ToasterIntroAuto);
		}

		public void ToasterStates_ToasterIntroClaim()
		{
			_toasterStates.StateMachine.SendEvent(States.ToasterIntroClaim);
		}

		public void ToasterStates_ToasterIntroProb()
		{
			_toasterStates.StateMachine.SendEvent(States.ToasterIntroProb);
		}

		public void ToasterBgAnimStates_BgHide()
		{
			_toasterBgAnimStates.StateMachine.SendEvent(States.BgHide);
		}

		public void ToasterBgAnimStates_BgStatic()
		{
			_toasterBgAnimStates.StateMachine.SendEvent(States.BgStatic);
		}

		public void ToasterBgAnimStates_BgIntro()
		{
			_toasterBgAnimStates.StateMachine.SendEvent(States.BgIntro);
		}

		public void ToasterBgAnimStates_BgOutro()
		{
			_toasterBgAnimStates.StateMachine.SendEvent(States.BgOutro);
		}

		public void ToasterBgAnimStates_BgChange()
		{
			_toasterBgAnimStates.StateMachine.SendEvent(States.BgChange);
		}

		public void ToasterBgStates_HideToasterBg()
		{
			_toasterBgStates.StateMachine.SendEvent(States.HideToasterBg);
		}

		public void ToasterBgStates_ShowDailyToaster()
		{
			_toasterBgStates.StateMachine.SendEvent(States.ShowDailyToaster);
		}

		public void ToasterBgStates_ShowChaseToaster()
		{
			_toasterBgStates.StateMachine.SendEvent(States.ShowChaseToaster);
		}

		public void ToasterBgStates_ShowMegaToaster()
		{
			_toasterBgStates.StateMachine.SendEvent(States.ShowMegaToaster);
		}

		/// <summary>
		/// Uses the same event names as the _toasterBgStates wrappers, but sends them to the
		/// separate change node under the same background animation machine.
		/// </summary>
		public void ToasterBgStatesChange_HideToasterBg()
		{
			_toasterBgStatesChange.StateMachine.SendEvent(States.HideToasterBg);
		}

		public void ToasterBgStatesChange_ShowDailyToaster()
		{
			_toasterBgStatesChange.StateMachine.SendEvent(States.ShowDailyToaster);
		}

		public void ToasterBgStatesChange_ShowChaseToaster()
		{
			_toasterBgStatesChange.StateMachine.SendEvent(States.ShowChaseToaster);
		}

		public void ToasterBgStatesChange_ShowMegaToaster()
		{
			_toasterBgStatesChange.StateMachine.SendEvent(States.ShowMegaToaster);
		}

		public void NavigationStates_HideNavigation()
		{
			_navigationStates.StateMachine.SendEvent(States.HideNavigation);
		}

		public void NavigationStates_ShowNavigation()
		{
			_navigationStates.StateMachine.SendEvent(States.ShowNavigation);
		}

		public void NavBgStates_NavReg()
		{
			_navBgStates.StateMachine.SendEvent(States.NavReg);
		}

		public void NavBgStates_NavRight()
		{
			_navBgStates.StateMachine.SendEvent(States.NavRight);
		}

		public void NavBgStates_NavLeft()
		{
			_navBgStates.StateMachine.SendEvent(States.NavLeft);
		}

		/// <summary>
		/// The button Up wrappers send the shared "up" name to the button node's own state machine.
		/// </summary>
		public void NavLeftBtn_Up()
		{
			_navLeftBtn.StateMachine.SendEvent(States.Up);
		}

		public void NavRightBtn_Up()
		{
			_navRightBtn.StateMachine.SendEvent(States.Up);
		}

		public void QuestTypeAnimStates_QuestTypeHide()
		{
			_questTypeAnimStates.StateMachine.SendEvent(States.QuestTypeHide);
		}

		public void QuestTypeAnimStates_QuestTypeStatic()
		{
			_questTypeAnimStates.StateMachine.SendEvent(States.QuestTypeStatic);
		}

		public void QuestTypeAnimStates_QuestTypeIntro()
		{
			_questTypeAnimStates.StateMachine.SendEvent(States.QuestTypeIntro);
		}

		public void QuestTypeAnimStates_QuestTypeOutro()
		{
			_questTypeAnimStates.StateMachine.SendEvent(States.QuestTypeOutro);
		}

		public void QuestTypeAnimStates_QuestTypeOutroToIntro()
		{
			_questTypeAnimStates.StateMachine.SendEvent(States.QuestTypeOutroToIntro);
		}

		public void QuestTypeIconStates_ShowIcon()
		{
			_questTypeIconStates.StateMachine.SendEvent(States.ShowIcon);
		}

		public void QuestTypeIconStates_HideIcon()
		{
			_questTypeIconStates.StateMachine.SendEvent(States.HideIcon);
		}

		/// <summary>
		/// Used by SetTypeIcon and SetMachineIcon to choose which of the two placeholders is
		/// displayed.
		/// </summary>
		public void IaconStates_Icon()
		{
			_iaconStates.StateMachine.SendEvent(States.Icon);
		}

		public void IaconStates_IconMachine()
		{
			_iaconStates.StateMachine.SendEvent(States.IconMachine);
		}

		public void TextAnimStates_TextHide()
		{
			_textAnimStates.StateMachine.SendEvent(States.TextHide);
		}

		public void TextAnimStates_TextStatic()
		{
			_textAnimStates.StateMachine.SendEvent(States.TextStatic);
		}

		public void TextAnimStates_TextIntro()
		{
			_textAnimStates.StateMachine.SendEvent(States.TextIntro);
		}

		public void TextAnimStates_TextOutro()
		{
			_textAnimStates.StateMachine.SendEvent(States.TextOutro);
		}

		public void TextStates_MissionText()
		{
			_textStates.StateMachine.SendEvent(States.MissionText);
		}

		public void TextStates_DoneMessage()
		{
			_textStates.StateMachine.SendEvent(States.DoneMessage);
		}

		public void TextStates_MissionExpire()
		{
			_textStates.StateMachine.SendEvent(States.MissionExpire);
		}

		public void TextStates_NewMission()
		{
			_textStates.StateMachine.SendEvent(States.NewMission);
		}

		public void TextStates_TryAgainIntro()
		{
			_textStates.StateMachine.SendEvent(States.TryAgainIntro);
		}

		public void TextStates_TryAgainOutro()
		{
			_textStates.StateMachine.SendEvent(States.TryAgainOutro);
		}

		public void BtnAnimStates_BtnHide()
		{
			_btnAnimStates.StateMachine.SendEvent(States.BtnHide);
		}

		public void BtnAnimStates_BtnStatic()
		{
			_btnAnimStates.StateMachine.SendEvent(States.BtnStatic);
		}

		public void BtnAnimStates_BtnIntro()
		{
			_btnAnimStates.StateMachine.SendEvent(States.BtnIntro);
		}

		public void BtnAnimStates_BtnOutro()
		{
			_btnAnimStates.StateMachine.SendEvent(States.BtnOutro);
		}

		public void BtnAnimStates_BtnAnimSwapOutro()
		{
			_btnAnimStates.StateMachine.SendEvent(States.BtnAnimSwapOutro);
		}

		public void BtnAnimStates_BtnAnimSwapIntro()
		{
			_btnAnimStates.StateMachine.SendEvent(States.BtnAnimSwapIntro);
		}

		public void ToasterBtnStates_HideToasterBtn()
		{
			_toasterBtnStates.StateMachine.SendEvent(States.HideToasterBtn);
		}

		public void ToasterBtnStates_ShowSeePrizesBtn()
		{
			_toasterBtnStates.StateMachine.SendEvent(States.ShowSeePrizesBtn);
		}

		/// <summary>
		/// While the button machine is in this state, IndicatorCanBeSwiped is false and hide swipes
		/// are ignored.
		/// </summary>
		public void ToasterBtnStates_ShowClaimBtn()
		{
			_toasterBtnStates.StateMachine.SendEvent(States.ShowClaimBtn);
		}

		public void ToasterBtnStates_ShowDqBtn()
		{
			_toasterBtnStates.StateMachine.SendEvent(States.ShowDqBtn);
		}

		public void ToasterBtnStates_ShowWtBtn()
		{
			_toasterBtnStates.StateMachine.SendEvent(States.ShowWtBtn);
		}

		public void SeePrizesBtn_Up()
		{
			_seePrizesBtn.StateMachine.SendEvent(States.Up);
		}

		public void ClaimBtn_Up()
		{
			_claimBtn.StateMachine.SendEvent(States.Up);
		}

		public void DqBtn_Up()
		{
			_dqBtn.StateMachine.SendEvent(States.Up);
		}

		public void WtBtn_Up()
		{
			_wtBtn.StateMachine.SendEvent(States.Up);
		}

		public void SpinsLeft_Default()
		{
			_spinsLeft.StateMachine.SendEvent(States.Default);
		}

		public void SpinsLeft_Intro()
		{
			_spinsLeft.StateMachine.SendEvent(States.Intro);
		}

		public void SpinsLeft_Outro()
		{
			_spinsLeft.StateMachine.SendEvent(States.Outro);
		}

		public void SpinsLeft_AnimSpinIntro()
		{
			_spinsLeft.StateMachine.SendEvent(States.AnimSpinIntro);
		}

		public void SpinsLeft_AnimSpinOutro()
		{
			_spinsLeft.StateMachine.SendEvent(States.AnimSpinOutro);
		}

		public void SpinsLeft_Static()
		{
			_spinsLeft.StateMachine.SendEvent(States.Static);
		}

		public void RibbonAnimStates_RibbonHide()
		{
			_ribbonAnimStates.StateMachine.SendEvent(States.RibbonHide);
		}

		public void RibbonAnimStates_RibbonStatic()
		{
			_ribbonAnimStates.StateMachine.SendEvent(States.RibbonStatic);
		}

		public void RibbonAnimStates_RibbonIntro()
		{
			_ribbonAnimStates.StateMachine.SendEvent(States.RibbonIntro);
		}

		public void RibbonAnimStates_RibbonOutro()
		{
			_ribbonAnimStates.StateMachine.SendEvent(States.RibbonOutro);
		}

		public void RibbonDisableStates_HideRibbonMc()
		{
			_ribbonDisableStates.StateMachine.SendEvent(States.HideRibbonMc);
		}

		public void RibbonDisableStates_ShowRibbonMc()
		{
			_ribbonDisableStates.StateMachine.SendEvent(States.ShowRibbonMc);
		}

		public void RibbonStates_HideRibbon()
		{
			_ribbonStates.StateMachine.SendEvent(States.HideRibbon);
		}

		public void RibbonStates_DailyRibbon()
		{
			_ribbonStates.StateMachine.SendEvent(States.DailyRibbon);
		}

		public void RibbonStates_ChaseRibbon()
		{
			_ribbonStates.StateMachine.SendEvent(States.ChaseRibbon);
		}

		public void RibbonStates_BonusRibbon()
		{
			_ribbonStates.StateMachine.SendEvent(States.BonusRibbon);
		}

		public void IconStates_EnableIcon()
		{
			_iconStates.StateMachine.SendEvent(States.EnableIcon);
		}

		public void IconStates_DisableIcon()
		{
			_iconStates.StateMachine.SendEvent(States.DisableIcon);
		}

		/// <summary>
		/// Chooses between the dq and pass icon groups, each of which has its own shine and
		/// walkthrough machines below.
		/// </summary>
		public void IconType_Dq()
		{
			_iconType.StateMachine.SendEvent(States.Dq);
		}

		public void IconType_Pass()
		{
			_iconType.StateMachine.SendEvent(States.Pass);
		}

		public void DqIconStates_IconHide()
		{
			_dqIconStates.StateMachine.SendEvent(States.IconHide);
		}

		public void DqIconStates_IconStatic()
		{
			_dqIconStates.StateMachine.SendEvent(States.IconStatic);
		}

		public void DqIconStates_IconIntro()
		{
			_dqIconStates.StateMachine.SendEvent(States.IconIntro);
		}

		public void DqIconStates_IconOutro()
		{
			_dqIconStates.StateMachine.SendEvent(States.IconOutro);
		}

		public void FxWalkthroughStates_HideFx()
		{
			_fxWalkthroughStates.StateMachine.SendEvent(States.HideFx);
		}

		public void FxWalkthroughStates_ShowFx()
		{
			_fxWalkthroughStates.StateMachine.SendEvent(States.ShowFx);
		}

		public void FxWalkthroughStates_ShowFxPass()
		{
			_fxWalkthroughStates.StateMachine.SendEvent(States.ShowFxPass);
		}

		public void DqIconStatesiconShineVisibilityStates_HideShine()
		{
			_dqIconStatesiconShineVisibilityStates.StateMachine.SendEvent(States.HideShine);
		}

		public void DqIconStatesiconShineVisibilityStates_ShowShine()
		{
			_dqIconStatesiconShineVisibilityStates.StateMachine.SendEvent(States.ShowShine);
		}

		/// <summary>
		/// The dq and pass shine-effect machines take the same three events and differ only in the
		/// node they target.
		/// </summary>
		public void DqIconStatesiconShineVisibilityStatesiconShineFxStates_HideFx()
		{
			_dqIconStatesiconShineVisibilityStatesiconShineFxStates.StateMachine.SendEvent(States.HideFx);
		}

		public void DqIconStatesiconShineVisibilityStatesiconShineFxStates_ShowFx()
		{
			_dqIconStatesiconShineVisibilityStatesiconShineFxStates.StateMachine.SendEvent(States.ShowFx);
		}

		public void DqIconStatesiconShineVisibilityStatesiconShineFxStates_ShowFxPass()
		{
			_dqIconStatesiconShineVisibilityStatesiconShineFxStates.StateMachine.SendEvent(States.ShowFxPass);
		}

		public void PassStates_IconHide()
		{
			_passStates.StateMachine.SendEvent(States.IconHide);
		}

		public void PassStates_IconStatic()
		{
			_passStates.StateMachine.SendEvent(States.IconStatic);
		}

		public void PassStates_IconIntro()
		{
			_passStates.StateMachine.SendEvent(States.IconIntro);
		}

		public void PassStates_IconOutro()
		{
			_passStates.StateMachine.SendEvent(States.IconOutro);
		}

		public void FxPassWalkthroughStates_HideFx()
		{
			_fxPassWalkthroughStates.StateMachine.SendEvent(States.HideFx);
		}

		public void FxPassWalkthroughStates_ShowFx()
		{
			_fxPassWalkthroughStates.StateMachine.SendEvent(States.ShowFx);
		}

		public void FxPassWalkthroughStates_ShowFxPass()
		{
			_fxPassWalkthroughStates.StateMachine.SendEvent(States.ShowFxPass);
		}

		public void PassStatesiconShineVisibilityStates_HideShine()
		{
			_passStatesiconShineVisibilityStates.StateMachine.SendEvent(States.HideShine);
		}

		public void PassStatesiconShineVisibilityStates_ShowShine()
		{
			_passStatesiconShineVisibilityStates.StateMachine.SendEvent(States.ShowShine);
		}

		public void PassStatesiconShineVisibilityStatesiconShineFxStates_HideFx()
		{
			_passStatesiconShineVisibilityStatesiconShineFxStates.StateMachine.SendEvent(States.HideFx);
		}

		public void PassStatesiconShineVisibilityStatesiconShineFxStates_ShowFx()
		{
			_passStatesiconShineVisibilityStatesiconShineFxStates.StateMachine.SendEvent(States.ShowFx);
		}

		public void PassStatesiconShineVisibilityStatesiconShineFxStates_ShowFxPass()
		{
			_passStatesiconShineVisibilityStatesiconShineFxStates.StateMachine.SendEvent(States.ShowFxPass);
		}

		/// <summary>
		/// ChangeProgressBarsAsync calls this directly when the bars are already in Change.
		/// </summary>
		public void BarStates_Default()
		{
			_barStates.StateMachine.SendEvent(States.Default);
		}

		public void BarStates_Change()
		{
			_barStates.StateMachine.SendEvent(States.Change);
		}

		public void TimerStates_Default()
		{
			_timerStates.StateMachine.SendEvent(States.Default);
		}

		public void TimerStates_Show()
		{
			_timerStates.StateMachine.SendEvent(States.Show);
		}

		public void TimerStates_Hide()
		{
			_timerStates.StateMachine.SendEvent(States.Hide);
		}

		/// <summary>
		/// ShowExpirationTimer sends this on every call inside the 20 s band, not only on the first
		/// one.
		/// </summary>
		public void TimerStates_Color()
		{
			_timerStates.StateMachine.SendEvent(States.Color);
		}

		public void DqBubbleAnimStates_BubbleHide()
		{
			_dqBubbleAnimStates.StateMachine.SendEvent(States.BubbleHide);
		}

		public void DqBubbleAnimStates_BubbleIntro()
		{
			_dqBubbleAnimStates.StateMachine.SendEvent(States.BubbleIntro);
		}

		public void DqBubbleAnimStates_BubbleStatic()
		{
			_dqBubbleAnimStates.StateMachine.SendEvent(States.BubbleStatic);
		}

		public void DqBubbleAnimStates_BubbleOutro()
		{
			_dqBubbleAnimStates.StateMachine.SendEvent(States.BubbleOutro);
		}

		/// <summary>
		/// SetNotification uses this for counts of zero or less.
		/// </summary>
		public void DqBubbleAmount_HideBubble()
		{
			_dqBubbleAmount.StateMachine.SendEvent(States.HideBubble);
		}

		public void DqBubbleAmount_Little()
		{
			_dqBubbleAmount.StateMachine.SendEvent(States.Little);
		}

		public void DqBubbleAmount_Medium()
		{
			_dqBubbleAmount.StateMachine.SendEvent(States.Medium);
		}

		public void IconBtnStates_EnableBtn()
		{
			_iconBtnStates.StateMachine.SendEvent(States.EnableBtn);
		}

		public void IconBtnStates_DisableBtn()
		{
			_iconBtnStates.StateMachine.SendEvent(States.DisableBtn);
		}

		public void IconBtn_Up()
		{
			_iconBtn.StateMachine.SendEvent(States.Up);
		}

		public void SwipeButton_Up()
		{
			_swipeButton.StateMachine.SendEvent(States.Up);
		}

		/// <summary>
		/// Sends the swipe button's "dis" event; OnInitialize's click handler stays subscribed.
		/// </summary>
		public void SwipeButton_Dis()
		{
			_swipeButton.StateMachine.SendEvent(States.Dis);
		}

		public void SwipeToolTip_Default()
		{
			_swipeToolTip.StateMachine.SendEvent(States.Default);
		}

		public void SwipeToolTip_Intro()
		{
			_swipeToolTip.StateMachine.SendEvent(States.Intro);
		}

		public void SwipeToolTip_SwipeAnim()
		{
			_swipeToolTip.StateMachine.SendEvent(States.SwipeAnim);
		}

		public void SwipeToolTip_Static()
		{
			_swipeToolTip.StateMachine.SendEvent(States.Static);
		}

		/// <summary>
		/// OnIndicatorClicked sends this whenever the tooltip is not in Default.
		/// </summary>
		public void SwipeToolTip_Outro()
		{
			_swipeToolTip.StateMachine.SendEvent(States.Outro);
		}

		/// <summary>
		/// The lookups are ordered so that each parent field is assigned before it is searched, and
		/// reordering them would dereference null. base.InitializeComponents runs only after every
		/// field is filled.
		/// </summary>
		protected override void InitializeComponents()
		{
			_indicatorStates = _sceneObject.FindById<ControlNode>("indicatorStates");
			_swipeToolTip = _sceneObject.FindById<ControlNode>("swipeToolTip");
			_questIconStates = _indicatorStates.FindById<ControlNode>("questIconStates");
			_swipeButton = _indicatorStates.FindById<ButtonNode>("swipeButton");
			_new_arrow = _swipeToolTip.FindById<ContainerNode>("new_arrow");
			_toasterStates = _questIconStates.FindById<ControlNode>("toasterStates");
			_ribbonAnimStates = _questIconStates.FindById<ControlNode>("ribbonAnimStates");
			_iconStates = _questIconStates.FindById<ControlNode>("iconStates");
			_barStates = _questIconStates.FindById<ControlNode>("barStates");
			_timerStates = _questIconStates.FindById<ControlNode>("timerStates");
			_dqBubbleAnimStates = _questIconStates.FindById<ControlNode>("dqBubbleAnimStates");
			_iconBtnStates = _questIconStates.FindById<ControlNode>("iconBtnStates");
			_toasterBgAnimStates = _toasterStates.FindById<ControlNode>("toasterBgAnimStates");
			_navigationStates = _toasterStates.FindById<ControlNode>("navigationStates");
			_questTypeAnimStates = _toasterStates.FindById<ControlNode>("questTypeAnimStates");
			_textAnimStates = _toasterStates.FindById<ControlNode>("textAnimStates");
			_btnAnimStates = _toasterStates.FindById<ControlNode>("btnAnimStates");
			_spinsLeft = _toasterStates.FindById<ControlNode>("spinsLeft");
			_ribbonDisableStates = _ribbonAnimStates.FindById<ControlNode>("ribbonDisableStates");
			_iconType = _iconStates.FindById<ControlNode>("iconType");
			_chaseProgrssBarHolder = _barStates.FindById<ContainerNode>("chaseProgrssBarHolder");
			_dalyProgrssBarHolder = _barStates.FindById<ContainerNode>("dalyProgrssBarHolder");
			_timer = _timerStates.FindById<ContainerNode>("timer");
			_dqBubbleAmount = _dqBubbleAnimStates.FindById<ControlNode>("dqBubbleAmount");
			_iconBtn = _iconBtnStates.FindById<ButtonNode>("iconBtn");
			_toasterBgStates = _toasterBgAnimStates.FindById<ControlNode>("toasterBgStates");
			_toasterBgStatesChange = _toasterBgAnimStates.FindById<ControlNode>("toasterBgStatesChange");
			_navBgStates = _navigationStates.FindById<ControlNode>("navBgStates");
			_navLeftBtn = _navigationStates.FindById<ButtonNode>("navLeftBtn");
			_navRightBtn = _navigationStates.FindById<ButtonNode>("navRightBtn");
			_questTypeIconStates = _questTypeAnimStates.FindById<ControlNode>("questTypeIconStates");
			_textStates = _textAnimStates.FindById<ControlNode>("textStates");
			_toasterBtnStates = _btnAnimStates.FindById<ControlNode>("toasterBtnStates");
			_textSpinsLeft = _spinsLeft.FindById<BitmapTextNode>("textSpinsLeft");
			_ribbonStates = _ribbonDisableStates.FindById<ControlNode>("ribbonStates");
			_dqIconStates = _iconType.FindById<ControlNode>("dqIconStates");
			_passStates = _iconType.FindById<ControlNode>("passStates");
			// Searches inside the container that is itself called "timer", so the inner node is
			// not confused with its parent.
			_timertimer = _timer.FindById<RenderStatesNode>("timer");
			_dqAmount = _dqBubbleAmount.FindById<BitmapTextNode>("dqAmount");
			_iaconStates = _questTypeIconStates.FindById<ControlNode>("iaconStates");
			_missionTxt = _textStates.FindById<MultilineBitmapTextNode>("missionTxt");
			_seePrizesBtn = _toasterBtnStates.FindById<ButtonNode>("seePrizesBtn");
			_claimBtn = _toasterBtnStates.FindById<ButtonNode>("claimBtn");
			_dqBtn = _toasterBtnStates.FindById<ButtonNode>("dqBtn");
			_wtBtn = _toasterBtnStates.FindById<ButtonNode>("wtBtn");
			_fxWalkthroughStates = _dqIconStates.FindById<ControlNode>("fxWalkthroughStates");
			_fxPassWalkthroughStates = _passStates.FindById<ControlNode>("fxPassWalkthroughStates");
			// The same id is found under the dq and pass nodes separately, so each search is
			// scoped to its parent.
			_dqIconStatesiconShineVisibilityStates = _dqIconStates.FindById<ControlNode>("iconShineVisibilityStates");
			_passStatesiconShineVisibilityStates = _passStates.FindById<ControlNode>("iconShineVisibilityStates");
			// Collects every hours, minutes and seconds text node under the inner timer, and
			// ShowExpirationTimer updates them all at once.
			_timertimerTxtHours = _timertimer.FindAllById<BitmapTextNode>("timerTxtHours");
			_timertimerTxtMinute = _timertimer.FindAllById<BitmapTextNode>("timerTxtMinute");
			_timertimerTxtSeconds = _timertimer.FindAllById<BitmapTextNode>("timerTxtSeconds");
			_questTypeIconPlaceholder = _iaconStates.FindById<ContainerNode>("questTypeIconPlaceholder");
			_machineIcon = _iaconStates.FindById<ContainerNode>("machineIcon");
			// The deepest lookups, each relying on the shine-visibility field set two lines
			// earlier.
			_dqIconStatesiconShineVisibilityStatesiconShineFxStates = _dqIconStatesiconShineVisibilityStates.FindById<ControlNode>("iconShineFxStates");
			_passStatesiconShineVisibilityStatesiconShineFxStates = _passStatesiconShineVisibilityStates.FindById<ControlNode>("iconShineFxStates");
			base.InitializeComponents();
		}
	}
}

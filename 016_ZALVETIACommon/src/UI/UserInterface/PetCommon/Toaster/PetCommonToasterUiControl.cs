/*
 * Drives the pet toaster panel from its scene object. It looks up named child nodes once, then
 * changes their look by sending event names to each node's state machine. The main toaster node
 * moves through empty, minimized, maximized and expanded transitions. ShowAsync and
 * ExpandTooltipPanelAsync open it, and HideAsync reads the current state to pick the closing
 * transition before clearing the per-showing fields. Clicks on the pet icon and the feed button
 * become FirstTimeClicked and CloseClicked, and a 'startAnimation' event from the notification
 * container raises StartUpdateTreatPointsBalance.
 */
using Evtero.Actions.Interval;
using Evtero.Components;
using Evtero.Fsm;
using Evtero.Renderers;
using Evtero.Scene.V3;
using Slots.Common;
using Slots.Common.Scene.Resources;
using Slots.Common.Screen;
using Slots.Common.Utils;
using System;
using System.Threading;
using System.Threading.Tasks;
using Evtero.Ext;
using Evtero.Scene.V3.Layout;
using Evtero.Scene.V3.Widgets;

namespace ZALVETIA.Common.UI.UserInterface.PetCommon.Toaster
{
    [SceneResource("PetCommon/NewToaster/toaster.object")]
    public class PetCommonToasterUiControl : UiControl
    {
        private static readonly XLog.Logger Log = XLog.LogManager.Default.GetLogger("PetCommonToasterUiControl");
        /// <summary>
        /// Duration handed to the digit count animation built in GetUpdateTreatPointsAction.
        /// </summary>
        private const int UpdateTreatPointsAnimationDuration = 1000;

        /// <summary>
        /// Counts pet icon clicks since the last reset: the first click raises FirstTimeClicked and
        /// later ones close the toaster. ShowAsync with expanded set also increments it, and
        /// ResetToasterState sets it back to zero after a hide.
        /// </summary>
        private int _toasterClickCounter;
        /// <summary>
        /// Event name that ShowUpdateTreatsBalanceAnimation posts to the treats animation
        /// container; callers set it, and a hide sets it back to the empty string.
        /// </summary>
        private string _treatsAnimationState;

        /// <summary>
        /// Event names sent to the scene nodes' state machines; one name such as Empty, Up or Off
        /// is shared by several nodes.
        /// </summary>
        public static class States
        {
            public const string Empty = "empty";
            public const string EmptyToMinimized = "emptyToMinimized";
            public const string MinimizedToMaximized = "minimizedToMaximized";
            public const string MaximizedToExpanded = "maximizedToExpanded";
            public const string MaximizedToMinimized = "maximizedToMinimized";
            public const string MinimizedToEmpty = "minimizedToEmpty";
            public const string MaximizedToEmpty = "maximizedToEmpty";
            public const string EmptyToMaximized = "emptyToMaximized";
            public const string ExpandedToMaximized = "expandedToMaximized";
            public const string Up = "up";
            public const string Up2 = "up2";
            public const string GiveTreats = "giveTreats";
            public const string Dis = "dis";
            public const string Play = "play";
            public const string Off = "off";
            public const string On = "on";
            public const string IntroRight = "introRight";
            public const string OutroRight = "outroRight";
            public const string StaticRight = "staticRight";
            public const string TreatAnim = "treatAnim";
            public const string Text = "text";
            public const string TextCentered = "textCentered";
            public const string TimesUp = "timesUp";
            public const string CommonTreatPointsAnim = "commonTreatPointsAnim";
            public const string MachineToasterTreatPointsAnim = "machineToasterTreatPointsAnim";
            public const string Intro = "intro";
            public const string Idle = "idle";
            public const string Outro = "outro";
        }

        /// <summary>
        /// Root of the toaster: InitializeComponents finds every other node below it, either
        /// directly or through an intermediate node.
        /// </summary>
        protected ControlNode _toasterStates;
        protected RenderStatesNode _toasterBgPlaceholder;
        protected ContainerNode _petCharacterContainer;
        protected ButtonNode _feedButton;
        protected ControlNode _spinTreatStates;
        protected ButtonNode _petIconBtn;
        protected ControlNode _betIndexTreatsFX;
        protected ContainerNode _positionB;
        protected ControlNode _timer;
        protected ControlNode _notificationContainer;
        protected RenderStatesNode _bubbleChatHolder;
        protected LinearLayoutGroupNode _rewardContainer;
        protected ControlNode _treatsAnimationContainer;
        protected ControlNode _maxedOutStates;
        protected ContainerNode _petCharacterHolder;
        protected BitmapTextNode _hours;
        protected BitmapTextNode _minutes;
        protected BitmapTextNode _seconds;
        protected BitmapTextNode _treatPointsText;
        protected ContainerNode _notif;
        protected ContainerNode _rewardIconHolder;
        protected ControlNode _rewardTextStates;
        protected RenderStatesNode _max;
        protected BitmapTextNode _countTxt;
        protected BitmapTextNode _rewardText;
        protected MultilineBitmapTextNode _rewardTextCentered;

        /// <summary>
        /// Raised on the first pet icon click of a showing, as long as ShowAsync did not already
        /// count a click.
        /// </summary>
        public event Action FirstTimeClicked;
        /// <summary>
        /// The flag is true when the feed button closes the toaster and false when a repeated pet
        /// icon click does.
        /// </summary>
        public event Action<bool> CloseClicked;
        /// <summary>
        /// Raised when the notification container reports its 'startAnimation' event, so the owner
        /// can start the balance count-up.
        /// </summary>
        public event Action StartUpdateTreatPointsBalance;

        public ContainerNode MilestoneHolder => _rewardIconHolder;

        public ContainerNode BubbleChatHolder => _bubbleChatHolder;

        public ContainerNode CharacterHolder => _petCharacterHolder;

        public ContainerNode BackgroundHolder => _toasterBgPlaceholder;

        /// <summary>
        /// Exposed as the end node for treats animations.
        /// </summary>
        public AbstractNode TreatsAnimationEnd => _positionB;

        /// <summary>
        /// When set, opening starts from the minimized state and closing returns to it, instead of
        /// to empty.
        /// </summary>
        public bool UseMinimizedToaster { get; set; }

        public PetCommonToasterUiControl(AbstractNode rootNode) : base(rootNode)
        {
        }

        /// <summary>
        /// Button handlers are attached here and detached in Dispose. The filter's lambda reads
        /// StartUpdateTreatPointsBalance at the moment the event fires, so handlers added after
        /// initialization are still called.
        /// </summary>
        protected override void OnInitialize()
        {
            base.OnInitialize();

            _feedButton.Clicked += OnCloseClicked;
            _petIconBtn.Clicked += OnToasterClicked;
            _notificationContainer.EventFilters.Add(new EventFilterByEventName("startAnimation", () => StartUpdateTreatPointsBalance?.Invoke()));
        }

        private void OnCloseClicked()
        {
            CloseClicked?.Invoke(true);
        }

        private void OnToasterClicked()
        {
            // Example: after ShowAsync(false) the counter is 0. The first click makes it 1 and
            // raises FirstTimeClicked; the second makes it 2 and raises CloseClicked(false).
            _toasterClickCounter++;

            if (_toasterClickCounter == 1)
            {
                FirstTimeClicked?.Invoke();
                return;
            }

            CloseClicked?.Invoke(false);
        }

        public void SetProgressText(int value)
        {
            // Switches the reward text node to its single-line state before the shortened number
            // is written.
            RewardTextStates_Text();
            _rewardText.TextLineRenderer.Text = value.ToShortenedString();
        }

        public void SetTreatsLimitReachedText(string message)
        {
            // Switches the reward text node to its centered multiline state, so the message goes
            // to the other label.
            RewardTextStates_TextCentered();
            _rewardTextCentered.TextBlockRenderer.Text = message;
        }

        public void SetTreatsAnimationState(string animationState)
        {
            _treatsAnimationState = animationState;
        }

        /// <summary>
        /// Shows the balance before the latest gain, leaving the count-up to
        /// GetUpdateTreatPointsAction. Example: added 20 and total 150 displays 130. A total of
        /// zero or less hides the notification and leaves the text as it was.
        /// </summary>
        public void SetTreatPointsAmount(int addedTreatPoints, int totalTreatPoints)
        {
            if (totalTreatPoints > 0)
            {
                NotificationContainer_On();
                _treatPointsText.TextRenderer.Number = totalTreatPoints - addedTreatPoints;
                return;
            }

            NotificationContainer_Off();
        }

        public AbstractIntervalAction GetUpdateTreatPointsAction(int value)
        {
            // Only builds the action; the caller must run it to count the label up to value.
            return _treatPointsText.GetAnimateTextLabelDigitActionV3(value, UpdateTreatPointsAnimationDuration);
        }

        /// <summary>
        /// Both branches open through the same transition and await it: minimized to maximized when
        /// UseMinimizedToaster is set, otherwise empty to maximized.
        /// </summary>
        public async Task ShowAsync(bool expanded, CancellationToken cancellationToken)
        {
            if (expanded)
            {
                // Counting a click here makes the next pet icon click close the toaster instead of
                // raising FirstTimeClicked.
                _toasterClickCounter++;
                await _toasterStates.PostStateMachineEventAsync(UseMinimizedToaster ? States.MinimizedToMaximized : States.EmptyToMaximized, cancellationToken);
                // Sent only after the maximize transition has been awaited, so the expansion
                // starts from the maximized state.
                ToasterStates_MaximizedToExpanded();
            }
            else
            {
                await _toasterStates.PostStateMachineEventAsync(UseMinimizedToaster ? States.MinimizedToMaximized : States.EmptyToMaximized, cancellationToken);
            }
        }

        /// <summary>
        /// Puts the feed button, reward text and toaster into their restart look and hides the
        /// milestone icon; ResetToasterState shows the icon again after the next completed hide.
        /// </summary>
        public void ShowLevelRestartedState()
        {
            FeedButton_Up2();
            RewardTextStates_TimesUp();
            ToasterStates_MaximizedToExpanded();
            MilestoneHolder.Hidden = true;
        }

        /// <summary>
        /// Callers cannot await this method; it runs to completion on its own and logs failures
        /// itself. An expanded panel is first collapsed back to maximized, and then the state check
        /// picks the closing transition. With UseMinimizedToaster, a maximized toaster goes to
        /// minimized. Without it, a minimized toaster goes to empty, and a maximized one goes to
        /// empty through a separate transition.
        /// </summary>
        public async void HideAsync(CancellationToken cancellationToken)
        {
            try
            {
                if (_toasterStates.IsInState(States.MaximizedToExpanded))
                {
                    await _toasterStates.PostStateMachineEventAsync(States.ExpandedToMaximized, cancellationToken);
                }

                // IsInState is checked again after the possible collapse, so the
                // ExpandedToMaximized checks also catch a toaster that started out expanded.
                if (UseMinimizedToaster)
                {
                    if (_toasterStates.IsInState(States.ExpandedToMaximized) || _toasterStates.IsInState(States.MinimizedToMaximized))
                    {
                        await _toasterStates.PostStateMachineEventAsync(States.MaximizedToMinimized, cancellationToken);
                    }
                }
                else
                {
                    if (_toasterStates.IsInState(States.MaximizedToMinimized) || _toasterStates.IsInState(States.EmptyToMinimized))
                    {
                        await _toasterStates.PostStateMachineEventAsync(States.MinimizedToEmpty, cancellationToken);
                    }
                    else if (_toasterStates.IsInState(States.EmptyToMaximized) || _toasterStates.IsInState(States.MinimizedToMaximized) || _toasterStates.IsInState(States.ExpandedToMaximized))
                    {
                        await _toasterStates.PostStateMachineEventAsync(States.MaximizedToEmpty, cancellationToken);
                    }
                }

                // Reached only when no transition was cancelled or threw; in those cases the click
                // counter, animation state and milestone visibility keep their values.
                ResetToasterState();
            }
            catch (OperationCanceledException)
            {
            }
            catch (Exception ex)
            {
                Log.Error("Failed to hide toaster.", ex);
            }
        }

        public async Task ExpandTooltipPanelAsync(CancellationToken cancellationToken)
        {
            // Already expanded, so the method returns without sending any transition.
            if (_toasterStates.IsInState(States.MaximizedToExpanded))
            {
                return;
            }

            // Only the minimized mode gets a maximize step first; otherwise the expand event is
            // sent from whatever state the toaster is in.
            if (UseMinimizedToaster)
            {
                await _toasterStates.PostStateMachineEventAsync(States.MinimizedToMaximized, cancellationToken);
            }

            ToasterStates_MaximizedToExpanded();
        }

        public void ShowUpdateTreatsBalanceAnimation()
        {
            // Posts the event stored by SetTreatsAnimationState; it is the empty string after a
            // hide until a caller sets it again.
            _treatsAnimationContainer.PostStateMachineEvent(_treatsAnimationState);
        }

        public void ShowTreatsAnimationFromBetIndex()
        {
            SpinTreatStates_GiveTreats();
        }

        public void ShowTreatsGlowFxFromBetIndex()
        {
            BetIndexTreatsFX_Play();
        }

        public void ShowTreatBooster()
        {
            NotificationContainer_IntroRight();
        }

        public void HideTreatBooster()
        {
            NotificationContainer_OutroRight();
        }

        public void MaxedOutStateIntro()
        {
            MaxedOutStates_Intro();
        }

        public void MaxedOutStateOutro()
        {
            // Outro is sent only from intro or idle, so a maxed-out badge that is empty or already
            // leaving does not play it again.
            if (_maxedOutStates.IsInState(States.Intro) || _maxedOutStates.IsInState(States.Idle))
            {
                MaxedOutStates_Outro();
            }
        }

        public void UpdateTimer(TimeSpan timeLeft)
        {
            // A time over 48 hours leaves the timer as it was; this method neither shows nor hides
            // it then.
            if (timeLeft.TotalHours <= 48d)
            {
                Timer_On();
                SetFullFormatTimeLeft(timeLeft);
            }
        }

        public void HideTimer()
        {
            Timer_Off();
        }

        private void ResetToasterState()
        {
            _toasterClickCounter = 0;
            _treatsAnimationState = string.Empty;
            MilestoneHolder.Hidden = false;
        }

        private void SetFullFormatTimeLeft(TimeSpan timeSpan)
        {
            // TotalHours is truncated to an int, so 1 day 3 hours shows 27, and 27.9 hours still
            // shows 27. Minutes and seconds are the TimeSpan components, padded to two digits, for
            // example 27:05:09.
            _hours.TextRenderer.Text = $"{(int)timeSpan.TotalHours:D2}";
            _minutes.TextRenderer.Text = $"{timeSpan.Minutes:D2}";
            _seconds.TextRenderer.Text = $"{timeSpan.Seconds:D2}";
        }

        protected override void Dispose(bool disposing)
        {
            // Detaches the click handlers added in OnInitialize before the base disposal runs.
            _feedButton.Clicked -= OnCloseClicked;
            _petIconBtn.Clicked -= OnToasterClicked;

            base.Dispose(disposing);
        }

        /// <summary>
        /// Each helper from here on sends one fixed event name to one node's state machine and does
        /// not wait for a transition, unlike the awaited PostStateMachineEventAsync calls above.
        /// </summary>
        public void ToasterStates_Empty()
        {
            _toasterStates.StateMachine.SendEvent(States.Empty);
        }

        public void ToasterStates_EmptyToMinimized()
        {
            _toasterStates.StateMachine.SendEvent(States.EmptyToMinimized);
        }

        public void ToasterStates_MinimizedToMaximized()
        {
            _toasterStates.StateMachine.SendEvent(States.MinimizedToMaximized);
        }

        public void ToasterStates_MaximizedToExpanded()
        {
            _toasterStates.StateMachine.SendEvent(States.MaximizedToExpanded);
        }

        public void ToasterStates_MaximizedToMinimized()
        {
            _toasterStates.StateMachine.SendEvent(States.MaximizedToMinimized);
        }

        public void ToasterStates_MinimizedToEmpty()
        {
            _toasterStates.StateMachine.SendEvent(States.MinimizedToEmpty);
        }

        public void ToasterStates_MaximizedToEmpty()
        {
            _toasterStates.StateMachine.SendEvent(States.MaximizedToEmpty);
        }

        public void ToasterStates_EmptyToMaximized()
        {
            _toasterStates.StateMachine.SendEvent(States.EmptyToMaximized);
        }

        public void ToasterStates_ExpandedToMaximized()
        {
            _toasterStates.StateMachine.SendEvent(States.ExpandedToMaximized);
        }

        public void FeedButton_Up()
        {
            _feedButton.StateMachine.SendEvent(States.Up);
        }

        public void FeedButton_Up2()
        {
            _feedButton.StateMachine.SendEvent(States.Up2);
        }

        public void SpinTreatStates_Empty()
        {
            _spinTreatStates.StateMachine.SendEvent(States.Empty);
        }

        public void SpinTreatStates_GiveTreats()
        {
            _spinTreatStates.StateMachine.SendEvent(States.GiveTreats);
        }

        public void PetIconBtn_Up()
        {
            _petIconBtn.StateMachine.SendEvent(States.Up);
        }

        public void PetIconBtn_Dis()
        {
            _petIconBtn.StateMachine.SendEvent(States.Dis);
        }

        public void BetIndexTreatsFX_Empty()
        {
            _betIndexTreatsFX.StateMachine.SendEvent(States.Empty);
        }

        public void BetIndexTreatsFX_Play()
        {
            _betIndexTreatsFX.StateMachine.SendEvent(States.Play);
        }

        public void Timer_Off()
        {
            _timer.StateMachine.SendEvent(States.Off);
        }

        public void Timer_On()
        {
            _timer.StateMachine.SendEvent(States.On);
        }

        public void NotificationContainer_Off()
        {
            _notificationContainer.StateMachine.SendEvent(States.Off);
        }

        public void NotificationContainer_IntroRight()
        {
            _notificationContainer.StateMachine.SendEvent(States.IntroRight);
        }

        public void NotificationContainer_OutroRight()
        {
            _notificationContainer.StateMachine.SendEvent(States.OutroRight);
        }

        public void NotificationContainer_StaticRight()
        {
            _notificationContainer.StateMachine.SendEvent(States.StaticRight);
        }

        public void NotificationContainer_On()
        {
            _notificationContainer.StateMachine.SendEvent(States.On);
        }

        public void NotificationContainer_TreatAnim()
        {
            _notificationContainer.StateMachine.SendEvent(States.TreatAnim);
        }

        public void RewardTextStates_Text()
        {
            _rewardTextStates.StateMachine.SendEvent(States.Text);
        }

        public void RewardTextStates_TextCentered()
        {
            _rewardTextStates.StateMachine.SendEvent(States.TextCentered);
        }

        public void RewardTextStates_TimesUp()
        {
            _rewardTextStates.StateMachine.SendEvent(States.TimesUp);
        }

        public void TreatsAnimationContainer_Off()
        {
            _treatsAnimationContainer.StateMachine.SendEvent(States.Off);
        }

        public void TreatsAnimationContainer_CommonTreatPointsAnim()
        {
            _treatsAnimationContainer.StateMachine.SendEvent(States.CommonTreatPointsAnim);
        }

        public void TreatsAnimationContainer_MachineToasterTreatPointsAnim()
        {
            _treatsAnimationContainer.StateMachine.SendEvent(States.MachineToasterTreatPointsAnim);
        }

        public void MaxedOutStates_Empty()
        {
            _maxedOutStates.StateMachine.SendEvent(States.Empty);
        }

        public void MaxedOutStates_Intro()
        {
            _maxedOutStates.StateMachine.SendEvent(States.Intro);
        }

        public void MaxedOutStates_Idle()
        {
            _maxedOutStates.StateMachine.SendEvent(States.Idle);
        }

        public void MaxedOutStates_Outro()
        {
            _maxedOutStates.StateMachine.SendEvent(States.Outro);
        }

        /// <summary>
        /// Order matters: each lookup searches under a node found earlier, so _toasterStates,
        /// _petCharacterContainer, _timer, _notificationContainer, _rewardContainer, _notif,
        /// _rewardTextStates and _maxedOutStates must be assigned before their children. The base
        /// call comes last, after every field is set.
        /// </summary>
        protected override void InitializeComponents()
        {
            _toasterStates = _sceneObject.FindById<ControlNode>("toasterStates");
            _toasterBgPlaceholder = _toasterStates.FindById<RenderStatesNode>("toasterBgPlaceholder");
            _petCharacterContainer = _toasterStates.FindById<ContainerNode>("petCharacterContainer");
            _feedButton = _toasterStates.FindById<ButtonNode>("feedButton");
            _spinTreatStates = _toasterStates.FindById<ControlNode>("spinTreatStates");
            _petIconBtn = _toasterStates.FindById<ButtonNode>("petIconBtn");
            _betIndexTreatsFX = _toasterStates.FindById<ControlNode>("betIndexTreatsFX");
            _positionB = _toasterStates.FindById<ContainerNode>("PositionB");
            _timer = _toasterStates.FindById<ControlNode>("timer");
            _notificationContainer = _toasterStates.FindById<ControlNode>("notificationContainer");
            _bubbleChatHolder = _toasterStates.FindById<RenderStatesNode>("bubbleChatHolder");
            _rewardContainer = _toasterStates.FindById<LinearLayoutGroupNode>("rewardContainer");
            _treatsAnimationContainer = _toasterStates.FindById<ControlNode>("treatsAnimationContainer");
            _maxedOutStates = _toasterStates.FindById<ControlNode>("maxedOutStates");

            _petCharacterHolder = _petCharacterContainer.FindById<ContainerNode>("petCharacterHolder");

            _hours = _timer.FindById<BitmapTextNode>("hours");
            _minutes = _timer.FindById<BitmapTextNode>("minutes");
            _seconds = _timer.FindById<BitmapTextNode>("seconds");

            _treatPointsText = _notificationContainer.FindById<BitmapTextNode>("treatPointsText");
            _notif = _notificationContainer.FindById<ContainerNode>("notif");

            _rewardIconHolder = _rewardContainer.FindById<ContainerNode>("rewardIconHolder");
            _rewardTextStates = _rewardContainer.FindById<ControlNode>("rewardTextStates");

            _max = _maxedOutStates.FindById<RenderStatesNode>("max");

            _countTxt = _notif.FindById<BitmapTextNode>("countTxt");
            _rewardText = _rewardTextStates.FindById<BitmapTextNode>("rewardText");
            _rewardTextCentered = _rewardTextStates.FindById<MultilineBitmapTextNode>("rewardTextCentered");

            base.InitializeComponents();
        }
    }
}

/*
 * Drives a progress-bar scene object with a countdown timer, a gift box, a logo, a flare and a
 * pass button. It finds its named child nodes once, then offers methods that send events to those
 * nodes' state machines, write the countdown text and move the bar value. The one-line wrapper
 * methods fire a single event through StateMachine.SendEvent and return nothing. The play methods
 * instead return the task from PostStateMachineEventAsync, so callers can await one animation
 * before starting the next. The bar's current numeric value is shared state: SetProgressAnimated
 * reads it to choose both the animation start point and whether the flare plays.
 */
namespace ZALVETIA.Common.UI.UserInterface.Challenges2
{
   using System;
   using System.Threading;
   using System.Threading.Tasks;
   using Evtero.Actions;
   using Evtero.Ext;
   using Evtero.Fsm;
   using Evtero.Renderers;
   using Evtero.Scene.V3;
   using Evtero.Scene.V3.Layout;
   using Evtero.Scene.V3.Widgets;
   using Slots.Common.Scene.Resources;
   using Slots.Common.Screen;

   [NotUniquePerMoment(2)]
   [DynamicSceneResource("DailyQuests/BingeBar/{progressBar}.object")]
   public class Challenges2ProgressBarUiControl
      : UiControl
      , IMilestoneBarUi
      , ILastMilestoneBadgeContainable
   {
      #region animation key and duration constants

      /// <summary>
      /// The duration passed to GetAnimateProgressBarValueAction; SetProgressAnimated is its only
      /// user, and the value is handed over without conversion.
      /// </summary>
      private const int AnimationDuration = 400;

      #endregion

      #region components

      /// <summary>
      /// The ControlNode fields hold nodes whose state machines receive the events below; each one
      /// stays null until InitializeComponents assigns it.
      /// </summary>
      protected ControlNode    _bingeTimerStates;
      protected ControlNode    _progressContentStates;
      protected ControlNode    _primePassBtnStates;
      /// <summary>
      /// Typed as ControlNode but returned through the ContainerNode property
      /// ExpirationTooltipHolder, so ControlNode must convert to ContainerNode for this to compile.
      /// </summary>
      protected ControlNode    _expirationTooltip;

      protected ControlNode    _sounds;
      protected ControlNode    _cTAtxtStates;
      protected ControlNode    _timerAmountStates;
      protected ControlNode    _leftContentStates;

      /// <summary>
      /// The node whose Numeric.Value is the bar fill; SetProgressWithoutAnimation writes it
      /// directly and SetProgressAnimated tweens it.
      /// </summary>
      protected ProgressBarNode _progressBar;
      protected ButtonNode      _passBtn;
      protected ContainerNode   _sound_reset;
      /// <summary>
      /// The three timer fields and _timerDaysTxt belong to the hours/minutes/seconds layout and
      /// the days layout; SetWeeklyCountdown chooses which one to fill.
      /// </summary>
      protected BitmapTextNode  _dqTimerSec;
      protected BitmapTextNode  _dqTimerMin;
      protected BitmapTextNode  _dqTimerHour;
      protected BitmapTextNode  _timerDaysTxt;
      protected ControlNode     _progressBgStates;
      protected ControlNode     _progressFillStates;
      protected ControlNode     _bingeLogoStates;
      protected ControlNode     _flareLightStates;
      protected ControlNode     _primeFrameStates;
      /// <summary>
      /// Used only as the parent through which _checkPointHolder is found.
      /// </summary>
      protected LinearLayoutGroupNode _checkPointContainer;
      protected ControlNode     _weeklyGiftStates;
      protected LinearLayoutGroupNode _checkPointHolder;
      protected LinearLayoutGroupNode _badgeHolder;

      /// <summary>
      /// Returns the layout group found under CheckPointContainer; it is null if read before
      /// InitializeComponents has run.
      /// </summary>
      public LinearLayoutGroupNode CheckPointHolder
      {
         get { return _checkPointHolder; }
      }

      /// <summary>
      /// Returns the layout group found under the weekly gift node; it is null until
      /// InitializeComponents has run.
      /// </summary>
      public LinearLayoutGroupNode BadgesHolder
      {
         get { return _badgeHolder; }
      }

      /// <summary>
      /// Gets the expiration tooltip holder.
      /// </summary>
      /// <value>
      /// The expiration tooltip holder.
      /// </value>
      public ContainerNode ExpirationTooltipHolder
      {
         get { return _expirationTooltip; }
      }

      #endregion

      /// <summary>
      /// Raised once per pass button click; with no subscribers, the null-conditional invoke does
      /// nothing.
      /// </summary>
      public event Action GamePassButtonClickedEvent;

      #region ctor

      public Challenges2ProgressBarUiControl(AbstractNode rootNode) : base(rootNode)
      {
      }

      #endregion

      protected override void OnInitialize()
      {
         // The base call comes first; the subscription below needs _passBtn to be set already,
         // because the lambda captures this instance and reads the button only at subscribe time.
         base.OnInitialize();

         _passBtn.Clicked += () =>
         {
            GamePassButtonClickedEvent?.Invoke();
         };
      }

      /// <summary>
      /// Sets the state of the prime pass button.
      /// </summary>
      /// <param name="isVisible">if set to <c>true</c> [is visible].</param>
      public void SetGamePassButtonState(bool isVisible)
      {
         (isVisible ? (Action)PrimePassBtnStates_Active : PrimePassBtnStates_Hide)();
      }

      /// <summary>
      /// Sets the weekly countdown.
      /// </summary>
      /// <param name="timeSpan">The time span.</param>
      public void SetWeeklyCountdown(TimeSpan timeSpan)
      {
         // The cutoff is strict, so exactly 48 hours stays in the hours branch and shows "48"
         // hours. For example, 2 days 1 hour is 49 hours and goes to the days branch. A negative
         // span also takes the hours branch.
         if (timeSpan.TotalHours > 48)
         {
            // The layout switch event is sent before the text is written, so the visible layout
            // and its text always match the branch taken.
            TimerAmountStates_TimerDays();
            // The cast truncates toward zero. A span of 2 days 23 hours has a TotalDays of about
            // 2.96 and displays 2.
            _timerDaysTxt.TextLineRenderer.Text = ((int)timeSpan.TotalDays).ToString();
         }
         else
         {
            TimerAmountStates_TimerHours();
            // Hours come from TotalHours, not Hours, so whole days fold into this field. A span of
            // 1 day 3 hours 5 minutes 9 seconds gives 27 here, then Minutes 5 and Seconds 9 below,
            // each passed through ToTwoDigitString.
            _dqTimerHour.TextLineRenderer.Text = ((int)timeSpan.TotalHours).ToTwoDigitString();
            _dqTimerMin.TextLineRenderer.Text = timeSpan.Minutes.ToTwoDigitString();
            _dqTimerSec.TextLineRenderer.Text = timeSpan.Seconds.ToTwoDigitString();
         }
      }

      /// <summary>
      /// Plays the intro.
      /// </summary>
      /// <param name="withLogo">if set to <c>true</c> [with logo].</param>
      /// <returns></returns>
      public Task PlayIntroAnimationAsync(bool withLogo, CancellationToken token)
      {
         // The logo intro is sent fire-and-forget and is not part of the returned task, so
         // awaiting this method waits only for the progress content intro.
         if (withLogo)
         {
            BingeLogoStates_BingeLogoIntro();
         }

         // Posts the same "intro" event that ProgressContentStates_Intro sends, but returns a task
         // the caller can await or cancel with token.
         return _progressContentStates.PostStateMachineEventAsync("intro", token);
      }

      /// <summary>
      /// Plays the timer outro.
      /// </summary>
      /// <returns></returns>
      public Task PlayTimerOutroAnimationAsync(CancellationToken token)
      {
         // Async counterpart of BingeTimerStates_TimerOutro on the timer node.
         return _bingeTimerStates.PostStateMachineEventAsync("timerOutro", token);
      }

      /// <summary>
      /// Plays the timer restart.
      /// </summary>
      /// <returns></returns>
      public Task PlayTimerRestartAnimationAsync(CancellationToken token)
      {
         // Async counterpart of BingeTimerStates_TimerRestart on the same timer node.
         return _bingeTimerStates.PostStateMachineEventAsync("timerRestart", token);
      }

      /// <summary>
      /// Sets the progress without animation.
      /// </summary>
      /// <param name="value">The value.</param>
      public void SetProgressWithoutAnimation(float value)
      {
         // Sets the value at once with no tween and no flare; it does not touch the fill state,
         // which ShowProgressWithoutAnimation adds.
         _progressBar.Numeric.Value = value;
      }

      /// <summary>
      /// Plays the flare intro animation.
      /// </summary>
      /// <param name="token">The token.</param>
      /// <returns></returns>
      public Task PlayProgressFlareIntroAnimation(CancellationToken token)
      {
         // Awaited by SetProgressAnimated before the bar starts moving.
         return _flareLightStates.PostStateMachineEventAsync("introFlare", token);
      }

      /// <summary>
      /// Plays the flare outro animation.
      /// </summary>
      /// <param name="token">The token.</param>
      /// <returns></returns>
      public Task PlayProgressFlareOutroAnimation(CancellationToken token)
      {
         // Awaited by SetProgressAnimated after the bar has finished moving.
         return _flareLightStates.PostStateMachineEventAsync("outroFlare", token);
      }

      /// <summary>
      /// Sets the progress animated.
      /// </summary>
      /// <param name="value">The value.</param>
      /// <returns></returns>
      public async Task SetProgressAnimated(float value, CancellationToken token)
      {
         // The flare plays only when the bar grows. An equal or lower value, such as going from
         // 0.7 to 0.3, animates with no flare.
         bool withFlareAnimation = value > _progressBar.Numeric.Value;
         // The start value is read before any await, so the tween runs from the value seen at call
         // time, even if the flare intro takes a while.
         AbstractAction animateValueAction = _progressBar.GetAnimateProgressBarValueAction(_progressBar.Numeric.Value, value, AnimationDuration);

         // The order is flare intro, then the value tween, then flare outro, each awaited in turn
         // with the same token.
         if (withFlareAnimation)
            await PlayProgressFlareIntroAnimation(token);

         // Runs the tween prepared above on the progress bar node and waits for it to end.
         await _progressBar.StartActionAsync(animateValueAction, token);

         if (withFlareAnimation)
            await PlayProgressFlareOutroAnimation(token);
      }

      /// <summary>
      /// Starts the bar completed animation state.
      /// </summary>
      public void StartBarCompletedAnimationState()
      {
         // Puts the fill and the gift box into their idle states for the completed bar;
         // StopBarCompletedAnimationState sends the matching static states.
         ProgressFillStates_ProIdle();
         WeeklyGiftStates_BoxIdle();
         // A hidden logo is left hidden, because the idle event is skipped while the logo machine
         // is in "bingeLogoHide". The check uses a literal string rather than
         // States.BingeLogoHide.
         if (!_bingeLogoStates.IsInState("bingeLogoHide"))
            BingeLogoStates_BingeLogoIdle();
      }

      /// <summary>
      /// Stops the bar completed animation state.
      /// </summary>
      public void StopBarCompletedAnimationState()
      {
         // Mirror of StartBarCompletedAnimationState: the fill, gift box and logo return to static
         // states.
         ProgressFillStates_ProStatic();
         WeeklyGiftStates_BoxStatic();
         // Same guard as in the start method, so stopping never makes a hidden logo visible again.
         if (!_bingeLogoStates.IsInState("bingeLogoHide"))
            BingeLogoStates_BingeLogoStatic();
      }

      /// <summary>
      /// Shows the progress without animation.
      /// </summary>
      /// <param name="value">The value.</param>
      public void ShowProgressWithoutAnimation(float value)
      {
         // Writes the value first, then forces the fill into its static state, so the bar shows
         // the new value without the idle animation.
         SetProgressWithoutAnimation(value);
         ProgressFillStates_ProStatic();
      }

      /// <summary>
      /// Hides the timer.
      /// </summary>
      public void HideTimer()
      {
         // Fire-and-forget form that sends "timerHide" to the timer node.
         BingeTimerStates_TimerHide();
      }

      /// <summary>
      /// Hides the cta.
      /// </summary>
      public void HideCta()
      {
         // Sends "ctaHide" to the CTA text node and does not wait for any transition.
         CTAtxtStates_CtaHide();
      }

      /// <summary>
      /// Hides the logo.
      /// </summary>
      public void HideLogo()
      {
         // After this, the guards in the Start and Stop completed-state methods keep the logo
         // hidden.
         BingeLogoStates_BingeLogoHide();
      }

      /// <summary>
      /// Sets the state of the prime.
      /// </summary>
      /// <param name="isActive">if set to <c>true</c> [is active].</param>
      public void SetPrimeState(bool isActive)
      {
         (isActive ? (Action)PrimeFrameStates_Show : PrimeFrameStates_Empty)();
      }

      /// <summary>
      /// Event and state names for the nodes below. Several values, such as "hide", "show",
      /// "intro", "static" and "empty", are shared by different nodes. The wrapper methods send
      /// their own string literals, not these constants, so changing a value here alone does not
      /// change what they send.
      /// </summary>
      public static class States
      {
         public const string TimerHide = "timerHide";
         public const string TimerIntro = "timerIntro";
         public const string TimerStatic = "timerStatic";
         public const string TimerOutro = "timerOutro";
         public const string TimerRestart = "timerRestart";
         public const string Hide = "hide";
         public const string TimerHours = "timerHours";
         public const string TimerDays = "timerDays";
         public const string Show = "show";
         public const string Intro = "intro";
         public const string Static = "static";
         public const string Outro = "outro";
         public const string ProStatic = "proStatic";
         public const string ProIntro = "proIntro";
         public const string ProIdle = "proIdle";
         public const string BingeLogoHide = "bingeLogoHide";
         public const string BingeLogoIntro = "bingeLogoIntro";
         public const string BingeLogoStatic = "bingeLogoStatic";
         public const string BingeLogoIdle = "bingeLogoIdle";
         public const string HideFlare = "hideFlare";
         public const string IntroFlare = "introFlare";
         public const string OutroFlare = "outroFlare";
         public const string Empty = "empty";
         public const string BoxHide = "boxHide";
         public const string BoxIntro = "boxIntro";
         public const string BoxStatic = "boxStatic";
         public const string BoxUpgrade = "boxUpgrade";
         public const string BoxIdle = "boxIdle";
         public const string Active = "active";
         public const string Inactive = "inactive";
         public const string IntroAnim = "introAnim";
         public const string Up = "up";
         public const string OutroAnim = "outroAnim";
         public const string Default = "default";
         /// <summary>
         /// This is the only value here that starts with a capital letter; Sounds_ProgressReset
         /// sends the same casing.
         /// </summary>
         public const string ProgressReset = "ProgressReset";
         public const string CtaHide = "ctaHide";
         public const string CtaIntro = "ctaIntro";
         public const string CtaStatic = "ctaStatic";
         public const string CtaOutro = "ctaOutro";
      }

      ;
      /// <summary>
      /// Each wrapper below is named NodeField_Event and sends exactly one event to that node's
      /// StateMachine, returning before any transition completes.
      /// </summary>
      public void BingeTimerStates_TimerHide()
      {
         _bingeTimerStates.StateMachine.SendEvent(@"timerHide");
      }

      public void BingeTimerStates_TimerIntro()
      {
         _bingeTimerStates.StateMachine.SendEvent(@"timerIntro");
      }

      public void BingeTimerStates_TimerStatic()
      {
         _bingeTimerStates.StateMachine.SendEvent(@"timerStatic");
      }

      public void BingeTimerStates_TimerOutro()
      {
         _bingeTimerStates.StateMachine.SendEvent(@"timerOutro");
      }

      public void BingeTimerStates_TimerRestart()
      {
         _bingeTimerStates.StateMachine.SendEvent(@"timerRestart");
      }

      /// <summary>
      /// The timer amount node has only a hide event here; SetWeeklyCountdown uses the hours and
      /// days events to switch layouts.
      /// </summary>
      public void TimerAmountStates_Hide()
      {
         _timerAmountStates.StateMachine.SendEvent(@"hide");
      }

      public void TimerAmountStates_TimerHours()
      {
         _timerAmountStates.StateMachine.SendEvent(@"timerHours");
      }

      public void TimerAmountStates_TimerDays()
      {
         _timerAmountStates.StateMachine.SendEvent(@"timerDays");
      }

      public void LeftContentStates_Hide()
      {
         _leftContentStates.StateMachine.SendEvent(@"hide");
      }

      public void LeftContentStates_Show()
      {
         _leftContentStates.StateMachine.SendEvent(@"show");
      }

      public void ProgressContentStates_Hide()
      {
         _progressContentStates.StateMachine.SendEvent(@"hide");
      }

      public void ProgressContentStates_Intro()
      {
         _progressContentStates.StateMachine.SendEvent(@"intro");
      }

      public void ProgressContentStates_Static()
      {
         _progressContentStates.StateMachine.SendEvent(@"static");
      }

      public void ProgressContentStates_Outro()
      {
         _progressContentStates.StateMachine.SendEvent(@"outro");
      }

      /// <summary>
      /// The background, fill, logo, flare, prime frame and weekly gift nodes are all found under
      /// _progressBar in InitializeComponents.
      /// </summary>
      public void ProgressBgStates_Intro()
      {
         _progressBgStates.StateMachine.SendEvent(@"intro");
      }

      public void ProgressBgStates_Static()
      {
         _progressBgStates.StateMachine.SendEvent(@"static");
      }

      public void ProgressFillStates_ProStatic()
      {
         _progressFillStates.StateMachine.SendEvent(@"proStatic");
      }

      public void ProgressFillStates_ProIntro()
      {
         _progressFillStates.StateMachine.SendEvent(@"proIntro");
      }

      public void ProgressFillStates_ProIdle()
      {
         _progressFillStates.StateMachine.SendEvent(@"proIdle");
      }

      public void BingeLogoStates_BingeLogoHide()
      {
         _bingeLogoStates.StateMachine.SendEvent(@"bingeLogoHide");
      }

      public void BingeLogoStates_BingeLogoIntro()
      {
         _bingeLogoStates.StateMachine.SendEvent(@"bingeLogoIntro");
      }

      public void BingeLogoStates_BingeLogoStatic()
      {
         _bingeLogoStates.StateMachine.SendEvent(@"bingeLogoStatic");
      }

      public void BingeLogoStates_BingeLogoIdle()
      {
         _bingeLogoStates.StateMachine.SendEvent(@"bingeLogoIdle");
      }

      public void FlareLightStates_HideFlare()
      {
         _flareLightStates.StateMachine.SendEvent(@"hideFlare");
      }

      public void FlareLightStates_IntroFlare()
      {
         _flareLightStates.StateMachine.SendEvent(@"introFlare");
      }

      public void FlareLightStates_OutroFlare()
      {
         _flareLightStates.StateMachine.SendEvent(@"outroFlare");
      }

      public void PrimeFrameStates_Empty()
      {
         _primeFrameStates.StateMachine.SendEvent(@"empty");
      }

      public void PrimeFrameStates_Show()
      {
         _primeFrameStates.StateMachine.SendEvent(@"show");
      }

      public void WeeklyGiftStates_BoxHide()
      {
         _weeklyGiftStates.StateMachine.SendEvent(@"boxHide");
      }

      public void WeeklyGiftStates_BoxIntro()
      {
         _weeklyGiftStates.StateMachine.SendEvent(@"boxIntro");
      }

      public void WeeklyGiftStates_BoxStatic()
      {
         _weeklyGiftStates.StateMachine.SendEvent(@"boxStatic");
      }

      public void WeeklyGiftStates_BoxUpgrade()
      {
         _weeklyGiftStates.StateMachine.SendEvent(@"boxUpgrade");
      }

      public void WeeklyGiftStates_BoxIdle()
      {
         _weeklyGiftStates.StateMachine.SendEvent(@"boxIdle");
      }

      /// <summary>
      /// SetGamePassButtonState uses this for false and PrimePassBtnStates_Active for true; the
      /// inactive event below is not used by it.
      /// </summary>
      public void PrimePassBtnStates_Hide()
      {
         _primePassBtnStates.StateMachine.SendEvent(@"hide");
      }

      public void PrimePassBtnStates_Active()
      {
         _primePassBtnStates.StateMachine.SendEvent(@"active");
      }

      public void PrimePassBtnStates_Inactive()
      {
         _primePassBtnStates.StateMachine.SendEvent(@"inactive");
      }

      /// <summary>
      /// These events go to the pass button's own state machine, not to the primePassBtnStates node
      /// around it.
      /// </summary>
      public void PassBtn_Empty()
      {
         _passBtn.StateMachine.SendEvent(@"empty");
      }

      public void PassBtn_IntroAnim()
      {
         _passBtn.StateMachine.SendEvent(@"introAnim");
      }

      public void PassBtn_Up()
      {
         _passBtn.StateMachine.SendEvent(@"up");
      }

      public void PassBtn_OutroAnim()
      {
         _passBtn.StateMachine.SendEvent(@"outroAnim");
      }

      public void Sounds_Default()
      {
         _sounds.StateMachine.SendEvent(@"default");
      }

      public void Sounds_ProgressReset()
      {
         _sounds.StateMachine.SendEvent(@"ProgressReset");
      }

      public void CTAtxtStates_CtaHide()
      {
         _cTAtxtStates.StateMachine.SendEvent(@"ctaHide");
      }

      public void CTAtxtStates_CtaIntro()
      {
         _cTAtxtStates.StateMachine.SendEvent(@"ctaIntro");
      }

      public void CTAtxtStates_CtaStatic()
      {
         _cTAtxtStates.StateMachine.SendEvent(@"ctaStatic");
      }

      public void CTAtxtStates_CtaOutro()
      {
         _cTAtxtStates.StateMachine.SendEvent(@"ctaOutro");
      }

      /// <summary>
      /// Lookups follow the scene tree: each child is searched under a parent resolved earlier in
      /// this method, so the order of these lines matters. Moving a child lookup above its parent
      /// would search through a null field.
      /// </summary>
      protected override void InitializeComponents()
      {
         // Top-level nodes are searched on _sceneObject, which is supplied outside this file.
         _bingeTimerStates = _sceneObject.FindById<ControlNode>(@"bingeTimerStates");
         _progressContentStates = _sceneObject.FindById<ControlNode>(@"progressContentStates");
         _primePassBtnStates = _sceneObject.FindById<ControlNode>(@"primePassBtnStates");
         _expirationTooltip = _sceneObject.FindById<ControlNode>(@"expirationTooltip");
         _sounds = _sceneObject.FindById<ControlNode>(@"sounds");
         _cTAtxtStates = _sceneObject.FindById<ControlNode>(@"CTAtxtStates");
         // Searched under the timer node rather than the whole scene, so the id only needs to be
         // unique within that subtree.
         _timerAmountStates = _bingeTimerStates.FindById<ControlNode>(@"timerAmountStates");
         _leftContentStates = _bingeTimerStates.FindById<ControlNode>(@"leftContentStates");
         // The bar is searched under the progress content node. It then serves as the parent for
         // the background, fill, logo, flare, prime frame, checkpoint and gift lookups below.
         _progressBar = _progressContentStates.FindById<ProgressBarNode>(@"progressBar");
         _passBtn = _primePassBtnStates.FindById<ButtonNode>(@"passBtn");
         _sound_reset = _sounds.FindById<ContainerNode>(@"sound_reset");
         _dqTimerSec = _timerAmountStates.FindById<BitmapTextNode>(@"dqTimerSec");
         _dqTimerMin = _timerAmountStates.FindById<BitmapTextNode>(@"dqTimerMin");
         _dqTimerHour = _timerAmountStates.FindById<BitmapTextNode>(@"dqTimerHour");
         _timerDaysTxt = _timerAmountStates.FindById<BitmapTextNode>(@"timerDaysTxt");
         _progressBgStates = _progressBar.FindById<ControlNode>(@"progressBgStates");
         _progressFillStates = _progressBar.FindById<ControlNode>(@"progressFillStates");
         _bingeLogoStates = _progressBar.FindById<ControlNode>(@"bingeLogoStates");
         _flareLightStates = _progressBar.FindById<ControlNode>(@"flareLightStates");
         _primeFrameStates = _progressBar.FindById<ControlNode>(@"primeFrameStates");
         _checkPointContainer = _progressBar.FindById<LinearLayoutGroupNode>(@"CheckPointContainer");
         _weeklyGiftStates = _progressBar.FindById<ControlNode>(@"weeklyGiftStates");
         // Second-level lookups: the checkpoint holder sits under CheckPointContainer and the
         // badge holder sits under the weekly gift node.
         _checkPointHolder = _checkPointContainer.FindById<LinearLayoutGroupNode>(@"CheckPointHolder");
         _badgeHolder = _weeklyGiftStates.FindById<LinearLayoutGroupNode>(@"badgeHolder");
         // The base method is called only after every field has been assigned.
         base.InitializeComponents();
      }
   }
}

/*
 * Drives a popup screen whose layout comes from a scene resource, mostly by sending named events
 * to state machines on nodes in that scene. InitializeComponents resolves each node by id,
 * searching every nested node under its already-resolved parent. OnInitialize then relies on those
 * fields: it forwards the character node's "mainCharacterAppeared" event and the buy-swap button
 * click as public events, and it locates ContentPlaceholder. The public methods translate
 * screen-level requests (visibility, countdown text, logo, loader, swap pass) into events from the
 * nested States class. Some methods check the current state first so that an animation that is
 * already playing or finished is not restarted. The Task-returning methods let callers await
 * transitions posted through PostStateMachineEventAsync.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using ZALVETIA.Common.UI.UserInterface.Popups;
using Evtero;
using Evtero.Ext;
using Evtero.Fsm;
using Evtero.Scene.V3;
using Evtero.Scene.V3.Layout;
using Evtero.Scene.V3.Widgets;
using Slots.Common;
using Slots.Common.Models;
using Slots.Common.Scene.Resources;
using ButtonNode = Evtero.Scene.V3.Widgets.ButtonNode;

namespace ZALVETIA.Common.UI.UserInterface.Challenges2 {
  /// <summary>
  /// Binds the class to the scene object at this path, and every id looked up in
  /// InitializeComponents is searched in that object's tree.
  /// </summary>
  [SceneResource("DailyQuests/MainPage/screen.object")]
  public class Challenges2ScreenUiControl : PopupV3Layout<Unit> {
    /// <summary>
    /// Each field is null until InitializeComponents assigns it; the ControlNode fields named
    /// ...States own the state machines that the wrapper methods further down drive.
    /// </summary>
    protected ControlNode _bgAnimationStates;
    protected ControlNode _characterStates;
    protected ControlNode _specialContainerStates;
    protected ControlNode _dailyContentStates;
    protected ControlNode _amazingStates;
    protected ControlNode _weeklyStates;
    protected ControlNode _timerSpecialStates;
    protected ControlNode _timerDailyStates;
    protected ControlNode _swapButtonIntro;
    protected ControlNode _loaderPositionStates;
    protected ControlNode _closeBtnStates;
    protected ControlNode _infoBtnStates;
    protected ControlNode _logoAnimationStates;
    protected ControlNode _holderPalaceBtn;
    protected ControlNode _coinsAnimationStates;
    /// <summary>
    /// RenderStatesNode fields sit between a states node and an image holder, and their ids are
    /// looked up like any other node.
    /// </summary>
    protected RenderStatesNode _bg_states;
    protected RenderStatesNode _localizationCharacterStates;
    protected ContainerNode _specialContainer;
    protected ControlNode _dailyStates;
    protected ContainerNode _scrollPlaceholder;
    protected ControlNode _amazingContentStates;
    protected ContainerNode _weeklyHolder;
    protected ControlNode _specialTimerStates;
    protected ControlNode _dailyTimerStates;
    protected ControlNode _swapButtonStates;
    protected ControlNode _loaderMcStates;
    protected ButtonNode _closeBtn;
    protected ButtonNode _infoBtn;
    protected ContainerNode _coinsAnimationHolder;
    protected ContainerNode _bgImgHolder;
    protected ContainerNode _characterPlaceholder;
    /// <summary>
    /// The daily quest list is a linear layout group, and GetMissionHeight reads the first quest
    /// item found among its children.
    /// </summary>
    protected LinearLayoutGroupNode _dailyContainer;
    protected ControlNode _amazingBgStates;
    protected ControlNode _vCheckSequenceStates;
    protected ControlNode _vCheckCompleteStates;
    protected ControlNode _newTxt1States;
    protected ControlNode _newTxt2States;
    protected ControlNode _newTxt3States;
    protected ControlNode _missionTimerMcStates;
    protected ContainerNode _vipQuestHolder;
    protected ControlNode _extraMissionArrowStates;
    protected ControlNode _timerSpecialAnimationStates;
    protected ControlNode _timerAnimationStates;
    /// <summary>
    /// Swap pass count text, written by SetSwapPassCounter and located inside the swap button
    /// states node.
    /// </summary>
    protected BitmapTextNode _amounText;
    protected ButtonNode _buySwapButton;
    protected RenderStatesNode _loaderPlaceholder;
    /// <summary>
    /// Countdown text shown only in the completed case of SetDailyQuestsCountdown.
    /// </summary>
    protected BitmapTextNode _newMissionTimer;
    protected ControlNode _amazing_arrowStates;
    protected ControlNode _leftStatesSpecial;
    /// <summary>
    /// Special countdown parts, filled by SetSpecialQuestsCountdown, which takes its hours value
    /// from TotalHours.
    /// </summary>
    protected BitmapTextNode _dqTimerSpecialSec;
    protected BitmapTextNode _dqTimerSpecialMin;
    protected BitmapTextNode _dqTimerSpecialHour;
    protected ControlNode _leftStates;
    /// <summary>
    /// Daily countdown parts, filled by SetDailyQuestsCountdown when the quests are not completed.
    /// </summary>
    protected BitmapTextNode _dqTimerSec;
    protected BitmapTextNode _dqTimerMin;
    protected BitmapTextNode _dqTimerHour;
    protected ControlNode _ribonSale;

    /// <summary>
    /// Raised each time the character states node lets an event named "mainCharacterAppeared"
    /// through the filter added in OnInitialize.
    /// </summary>
    public event Action CharacterAppeared;

    /// <summary>
    /// Set once in OnInitialize to the parent of the daily container; because the code uses an "as"
    /// cast, it is null when that parent is not a ContainerNode.
    /// </summary>
    public ContainerNode ContentPlaceholder { get; private set; }
    
    /// <summary>
    /// Raised on every click of the buy-swap button inside the swap button states node.
    /// </summary>
    public event Action BuySwapClick;

    /// <summary>
    /// These properties expose inner nodes so that other code can add content to them; until
    /// InitializeComponents has run they return null.
    /// </summary>
    public LinearLayoutGroupNode DailyContainer => _dailyContainer;
    public ContainerNode SpecialContainer => _specialContainer;
    public ContainerNode WeeklyContainer => _weeklyHolder;
    public ContainerNode ScrollPlaceholder => _scrollPlaceholder;
    /// <summary>
    /// LoaderContainer and DailyStates return a RenderStatesNode and a ControlNode typed as
    /// ContainerNode, which compiles only because both node types derive from ContainerNode.
    /// </summary>
    public ContainerNode LoaderContainer => _loaderPlaceholder;
    public ContainerNode DailyStates => _dailyStates;
    public ContainerNode ProbabilityQuestContainer => _vipQuestHolder;
    public ContainerNode PalaceButtonHolder => _holderPalaceBtn;
    public ButtonNode InfoBtn => _infoBtn;
    
    /// <summary>
    /// The scene node is handed straight to the base popup layout; no fields are set here.
    /// </summary>
    public Challenges2ScreenUiControl(ContainerNode node) : base(node) { }

    /// <summary>
    /// Calls the base first and then wires handlers. Every field it touches (_characterStates,
    /// _dailyContainer, _buySwapButton) must already be resolved, or the calls here fail with a
    /// null reference.
    /// </summary>
    protected override void OnInitialize() {
      base.OnInitialize();

      // The filter matches by event name only; the null-conditional invoke turns the event into a
      // no-op while nothing is subscribed.
      _characterStates.EventFilters.Add(
          new EventFilterByEventName("mainCharacterAppeared", () => {
            CharacterAppeared?.Invoke();
          }));
      
      // The placeholder is derived from the tree rather than looked up by id, so moving
      // dailyContainer in the scene changes what this property refers to.
      ContentPlaceholder = _dailyContainer.Parent as ContainerNode;
      // The lambda reads BuySwapClick at click time, so handlers subscribed after initialization
      // still receive clicks.
      _buySwapButton.Clicked += () => BuySwapClick?.Invoke();
    }

    /// <summary>
    /// A null image is ignored and the holder keeps whatever it already shows; otherwise
    /// SetSingleChild puts the node into the background holder.
    /// </summary>
    public void SetBackgroundImage(WebImageNode imgNode) {
      if (imgNode == null) {
        return;
      }
      _bgImgHolder.SetSingleChild(imgNode);
    }
    
    /// <summary>
    /// Same null rule as SetBackgroundImage, applied to the character placeholder.
    /// </summary>
    public void SetCharacterImage(WebImageNode imgNode) {
      if (imgNode == null) {
        return;
      }
      _characterPlaceholder.SetSingleChild(imgNode);
    }

    /// <summary>
    /// Selects one of the two weekly wrapper methods as a delegate and invokes it immediately, so
    /// exactly one event is sent per call.
    /// </summary>
    public void SetWeeklyVisibility(bool isVisible) {
      (isVisible ? (Action) WeeklyStates_ShowWeekly : WeeklyStates_HideWeekly)();
    }

    /// <summary>
    /// hasSpecials takes precedence, and needsExtraSpace matters only when there are no specials.
    /// (false, false) sends onlyDaily, (true, false) sends onlyMax3Daily, and (true, true) or
    /// (false, true) both send dailyAndSpecial.
    /// </summary>
    public void ShowQuestContainer(bool needsExtraSpace, bool hasSpecials) {
      // The delegate is built every time, but it is invoked only when hasSpecials is false.
      Action action = needsExtraSpace ? (Action) DailyStates_OnlyMax3Daily : DailyStates_OnlyDaily;
      (
        hasSpecials ? (Action) DailyStates_DailyAndSpecial
        : action
      )();
    }

    /// <summary>
    /// Sends emptyContainer, the fourth daily states event, which ShowQuestContainer never chooses.
    /// </summary>
    public void HideQuestContainer() {
      DailyStates_EmptyContainer();
    }

    /// <summary>
    /// Returns the height of the first Challenges2QuestItemUiControl found among the daily
    /// container's children. The result is 0 when Children is null, when no such item exists, or
    /// when the height call yields null.
    /// </summary>
    public int GetMissionHeight() {
      return DailyContainer.Children?.OfType<Challenges2QuestItemUiControl>().FirstOrDefault()?.GetQuestItemUiHeight() ?? 0;
    }

    /// <summary>
    /// Sends the same pop size (bigPop when true, smallPop when false) to the same seven nodes in
    /// the same order, so those nodes always receive matching sizes.
    /// </summary>
    public void SetProbabilityAmazingState(bool probabilityExists) {
      if (probabilityExists) {
        AmazingBgStates_BigPop();
        MissionTimerMcStates_BigPop();
        NewTxt1States_BigPop();
        NewTxt2States_BigPop();
        NewTxt3States_BigPop();
        VCheckCompleteStates_BigPop();
        VCheckSequenceStates_BigPop();
      }
      else {
        AmazingBgStates_SmallPop();
        MissionTimerMcStates_SmallPop();
        NewTxt1States_SmallPop();
        NewTxt2States_SmallPop();
        NewTxt3States_SmallPop();
        VCheckCompleteStates_SmallPop();
        VCheckSequenceStates_SmallPop();
      }
    }

    /// <summary>
    /// When completed, writes one combined string to the new mission timer; otherwise it writes the
    /// hour, minute and second components to three separate text nodes. In both branches, Hours is
    /// the 0 to 23 component, so whole days are dropped.
    /// </summary>
    public void SetDailyQuestsCountdown(TimeSpan timeSpan, bool isCompleted = false) {
      if (isCompleted) {
        // Shows hours and minutes when the hour component is non-zero, otherwise minutes and
        // seconds. For example, 01:05:30 gives "01h 05m" and 00:05:07 gives "05m 07s". A value of
        // 1 day and 3 minutes also gives "03m 00s", because its hour component is 0.
        _newMissionTimer.TextLineRenderer.Text = timeSpan.Hours > 0
            ? $"{timeSpan.Hours:D2}h {timeSpan.Minutes:D2}m"
            : $"{timeSpan.Minutes:D2}m {timeSpan.Seconds:D2}s";
      }
      else {
        _dqTimerHour.TextLineRenderer.Text = timeSpan.Hours.ToTwoDigitString();
        _dqTimerMin.TextLineRenderer.Text = timeSpan.Minutes.ToTwoDigitString();
        _dqTimerSec.TextLineRenderer.Text = timeSpan.Seconds.ToTwoDigitString();
      }
    }

    /// <summary>
    /// Unlike the daily countdown, the hours come from TotalHours truncated to int, so days are
    /// folded into the hours. For example, 1.03:04:05 gives 27, 4 and 5.
    /// </summary>
    public void SetSpecialQuestsCountdown(TimeSpan timeSpan) {
      _dqTimerSpecialHour.TextLineRenderer.Text = ((int) timeSpan.TotalHours).ToTwoDigitString();
      _dqTimerSpecialMin.TextLineRenderer.Text = timeSpan.Minutes.ToTwoDigitString();
      _dqTimerSpecialSec.TextLineRenderer.Text = timeSpan.Seconds.ToTwoDigitString();
    }

    /// <summary>
    /// Visibility is expressed as the fullTimerDaily or emptyTimerDaily state, not by hiding the
    /// node.
    /// </summary>
    public void SetDailyCountdownVisibility(bool isVisible) {
      (isVisible ? (Action) DailyTimerStates_FullTimerDaily : DailyTimerStates_EmptyTimerDaily)();
    }

    public void SetSpecialCountdownVisibility(bool isVisible) {
      (isVisible ? (Action) SpecialTimerStates_FullTimerSpecial : SpecialTimerStates_EmptyTimerSpecial)();
    }

    /// <summary>
    /// True plays the introPop event and false the outroPop event on the completed quests content.
    /// </summary>
    public void SetDailyQuestsCompletedVisibility(bool isVisible) {
      (isVisible ? (Action) AmazingContentStates_IntroPop : AmazingContentStates_OutroPop)();
    }

    /// <summary>
    /// The string is written exactly as given, with no formatting or null check here.
    /// </summary>
    public void SetSwapPassCounter(string swapsCount) {
      _amounText.TextLineRenderer.Text = swapsCount;
    }

    /// <summary>
    /// If the counter text is already entering or shown (textIntro or staticWithText), the method
    /// returns a completed task and does not restart the intro; otherwise it posts textIntro and
    /// returns that task.
    /// </summary>
    public Task ShowSwapPassCounterAsync() {
      return _swapButtonStates.IsInState(States.TextIntro) || _swapButtonStates.IsInState(States.StaticWithText)
          ? Task.CompletedTask
          : _swapButtonStates.PostStateMachineEventAsync(States.TextIntro);
    } 
    
    /// <summary>
    /// If text is entering or shown, the method posts the TextOutro event. A button that is already
    /// plain (staticButton) or gone (empty) is left as it is, so hiding the counter never brings
    /// back an emptied button. Any other state is moved to staticButton.
    /// </summary>
    public Task HideSwapPassCounterAsync() {
      if (_swapButtonStates.IsInState(States.TextIntro) ||
          _swapButtonStates.IsInState(States.StaticWithText)) {
        return _swapButtonStates.PostStateMachineEventAsync(States.TextOutro);
      } else {
        return _swapButtonStates.IsInState(States.StaticButton) ||
               _swapButtonStates.IsInState(States.Empty)
            ? Task.CompletedTask
            : _swapButtonStates.PostStateMachineEventAsync(States.StaticButton);
      }
    }

    
    
    /// <summary>
    /// Posts empty unless the swap button is already in that state, in which case an
    /// already-completed task is returned.
    /// </summary>
    public Task HideSwapPassButtonAsync() {
      return _swapButtonStates.IsInState(States.Empty)
        ? Task.CompletedTask
        : _swapButtonStates.PostStateMachineEventAsync(States.Empty);
    } 
    
    /// <summary>
    /// Switches the sale ribbon, which is looked up inside the buy-swap button, between its on and
    /// off states.
    /// </summary>
    public void ToggleSwapPassSale(bool saleOn) {
      if (saleOn) {
        RibonSale_On();
      } else {
        RibonSale_Off();
      }
    }

    /// <summary>
    /// From a prime state, posts the PrimeToRegular transition. When the logo is already
    /// RegularStatic or RegularIntro, nothing is sent. Any other state, including Empty and the two
    /// transition states, gets RegularIntro. The posted task is discarded, so this method returns
    /// without waiting for the animation.
    /// </summary>
    public void ShowRegularLogo() {
      if (_logoAnimationStates.IsInState(States.PrimeStatic) ||
          _logoAnimationStates.IsInState(States.PrimeIntro)) {
        _logoAnimationStates.PostStateMachineEventAsync(States.PrimeToRegular);
      } else if (!_logoAnimationStates.IsInState(States.RegularStatic) &&
                 !_logoAnimationStates.IsInState(States.RegularIntro)) {
        _logoAnimationStates.PostStateMachineEventAsync(States.RegularIntro);
      }
    }

    /// <summary>
    /// Mirror of ShowRegularLogo. Regular states transition with RegularToPrime, prime states are
    /// left alone, and anything else gets PrimeIntro, again without awaiting.
    /// </summary>
    public void ShowPrimeLogo() {
      if (_logoAnimationStates.IsInState(States.RegularStatic) ||
          _logoAnimationStates.IsInState(States.RegularIntro)) {
        _logoAnimationStates.PostStateMachineEventAsync(States.RegularToPrime);
      } else if (!_logoAnimationStates.IsInState(States.PrimeStatic) &&
                 !_logoAnimationStates.IsInState(States.PrimeIntro)) {
        _logoAnimationStates.PostStateMachineEventAsync(States.PrimeIntro);
      }
    }

    /// <summary>
    /// Sends showLoader without checking the current state, so a repeated call sends the event
    /// again.
    /// </summary>
    public void ShowDailyQuestsLoading() {
      LoaderMcStates_ShowLoader();
    }

    /// <summary>
    /// Does nothing unless the loader is in showLoader, so calling it before ShowDailyQuestsLoading
    /// or a second time sends no event.
    /// </summary>
    public void HideDailyQuestLoading() {
      if (!_loaderMcStates.IsInState(States.ShowLoader)) {
        return;
      }
      LoaderMcStates_DisapearLoader();
    }

    /// <summary>
    /// Posts the same disapearLoader event as HideDailyQuestLoading but without the showLoader
    /// check, and returns a task that the caller can await.
    /// </summary>
    public Task PlayDailyQuestsLoadingOutroAnimationAsync() {
      return _loaderMcStates.PostStateMachineEventAsync(States.DisapearLoader);
    }

    /// <summary>
    /// Each one-line wrapper sends one States constant to one node's state machine through
    /// SendEvent and returns nothing. Callers that need to wait must use the Task-returning methods
    /// above, which go through PostStateMachineEventAsync.
    /// </summary>
    public void BgAnimationStates_Intro() => _bgAnimationStates.StateMachine.SendEvent(States.Intro);
    public void BgAnimationStates_Outro() => _bgAnimationStates.StateMachine.SendEvent(States.Outro);
    public void CharacterStates_Intro() => _characterStates.StateMachine.SendEvent(States.Intro);
    public void CharacterStates_Outro() => _characterStates.StateMachine.SendEvent(States.Outro);
    public void SpecialContainerStates_UpPosition() => _specialContainerStates.StateMachine.SendEvent(States.UpPosition);
    public void SpecialContainerStates_DownPosition() => _specialContainerStates.StateMachine.SendEvent(States.DownPosition);
    public void DailyContentStates_UpPosition() => _dailyContentStates.StateMachine.SendEvent(States.UpPosition);
    public void DailyContentStates_DownPosition() => _dailyContentStates.StateMachine.SendEvent(States.DownPosition);
    /// <summary>
    /// The four daily states events that ShowQuestContainer and HideQuestContainer choose between.
    /// </summary>
    public void DailyStates_OnlyDaily() => _dailyStates.StateMachine.SendEvent(States.OnlyDaily);
    public void DailyStates_OnlyMax3Daily() => _dailyStates.StateMachine.SendEvent(States.OnlyMax3Daily);
    public void DailyStates_DailyAndSpecial() => _dailyStates.StateMachine.SendEvent(States.DailyAndSpecial);
    public void DailyStates_EmptyContainer() => _dailyStates.StateMachine.SendEvent(States.EmptyContainer);
    public void AmazingStates_DownPosition() => _amazingStates.StateMachine.SendEvent(States.DownPosition);
    public void AmazingStates_UpPosition() => _amazingStates.StateMachine.SendEvent(States.UpPosition);
    public void AmazingContentStates_EmptyPop() => _amazingContentStates.StateMachine.SendEvent(States.EmptyPop);
    public void AmazingContentStates_IntroPop() => _amazingContentStates.StateMachine.SendEvent(States.IntroPop);
    public void AmazingContentStates_StaticPop() => _amazingContentStates.StateMachine.SendEvent(States.StaticPop);
    public void AmazingContentStates_OutroPop() => _amazingContentStates.StateMachine.SendEvent(States.OutroPop);
    /// <summary>
    /// The pop size wrappers from here to MissionTimerMcStates_BigPop are the calls made together
    /// by SetProbabilityAmazingState.
    /// </summary>
    public void AmazingBgStates_SmallPop() => _amazingBgStates.StateMachine.SendEvent(States.SmallPop);
    public void AmazingBgStates_BigPop() => _amazingBgStates.StateMachine.SendEvent(States.BigPop);
    public void VCheckSequenceStates_SmallPop() => _vCheckSequenceStates.StateMachine.SendEvent(States.SmallPop);
    public void VCheckSequenceStates_BigPop() => _vCheckSequenceStates.StateMachine.SendEvent(States.BigPop);
    public void VCheckCompleteStates_SmallPop() => _vCheckCompleteStates.StateMachine.SendEvent(States.SmallPop);
    public void VCheckCompleteStates_BigPop() => _vCheckCompleteStates.StateMachine.SendEvent(States.BigPop);
    public void NewTxt1States_SmallPop() => _newTxt1States.StateMachine.SendEvent(States.SmallPop);
    public void NewTxt1States_BigPop() => _newTxt1States.StateMachine.SendEvent(States.BigPop);
    public void NewTxt2States_SmallPop() => _newTxt2States.StateMachine.SendEvent(States.SmallPop);
    public void NewTxt2States_BigPop() => _newTxt2States.StateMachine.SendEvent(States.BigPop);
    public void NewTxt3States_SmallPop() => _newTxt3States.StateMachine.SendEvent(States.SmallPop);
    public void NewTxt3States_BigPop() => _newTxt3States.StateMachine.SendEvent(States.BigPop);
    public void MissionTimerMcStates_SmallPop() => _missionTimerMcStates.StateMachine.SendEvent(States.SmallPop);
    public void MissionTimerMcStates_BigPop() => _missionTimerMcStates.StateMachine.SendEvent(States.BigPop);
    public void ExtraMissionArrowStates_Hide() => _extraMissionArrowStates.StateMachine.SendEvent(States.Hide);
    public void ExtraMissionArrowStates_Show() => _extraMissionArrowStates.StateMachine.SendEvent(States.Show);
    public void AmazingArrowStates_IntroArrow() => _amazing_arrowStates.StateMachine.SendEvent(States.IntroArrow);
    public void AmazingArrowStates_StaticArrow() => _amazing_arrowStates.StateMachine.SendEvent(States.StaticArrow);
    /// <summary>
    /// Used by SetWeeklyVisibility, and callable directly to send the same events.
    /// </summary>
    public void WeeklyStates_HideWeekly() => _weeklyStates.StateMachine.SendEvent(States.HideWeekly);
    public void WeeklyStates_ShowWeekly() => _weeklyStates.StateMachine.SendEvent(States.ShowWeekly);
    public void TimerSpecialStates_UpPosition() => _timerSpecialStates.StateMachine.SendEvent(States.UpPosition);
    public void TimerSpecialStates_DownPosition() => _timerSpecialStates.StateMachine.SendEvent(States.DownPosition);
    public void SpecialTimerStates_EmptyTimerSpecial() => _specialTimerStates.StateMachine.SendEvent(States.EmptyTimerSpecial);
    public void SpecialTimerStates_FullTimerSpecial() => _specialTimerStates.StateMachine.SendEvent(States.FullTimerSpecial);
    public void TimerSpecialAnimationStates_Intro1() => _timerSpecialAnimationStates.StateMachine.SendEvent(States.Intro1);
    public void TimerSpecialAnimationStates_Intro2() => _timerSpecialAnimationStates.StateMachine.SendEvent(States.Intro2);
    public void TimerSpecialAnimationStates_Intro3() => _timerSpecialAnimationStates.StateMachine.SendEvent(States.Intro3);
    public void TimerSpecialAnimationStates_Intro4() => _timerSpecialAnimationStates.StateMachine.SendEvent(States.Intro4);
    public void TimerSpecialAnimationStates_Outro() => _timerSpecialAnimationStates.StateMachine.SendEvent(States.Outro);
    public void TimerSpecialAnimationStates_Empty() => _timerSpecialAnimationStates.StateMachine.SendEvent(States.Empty);
    public void LeftStatesSpecial_ShowTxt() => _leftStatesSpecial.StateMachine.SendEvent(States.ShowTxt);
    public void LeftStatesSpecial_HideTxt() => _leftStatesSpecial.StateMachine.SendEvent(States.HideTxt);
    public void TimerDailyStates_UpPosition() => _timerDailyStates.StateMachine.SendEvent(States.UpPosition);
    public void TimerDailyStates_DownPosition() => _timerDailyStates.StateMachine.SendEvent(States.DownPosition);
    /// <summary>
    /// Used by SetDailyCountdownVisibility; the special timer pair above serves
    /// SetSpecialCountdownVisibility the same way.
    /// </summary>
    public void DailyTimerStates_EmptyTimerDaily() => _dailyTimerStates.StateMachine.SendEvent(States.EmptyTimerDaily);
    public void DailyTimerStates_FullTimerDaily() => _dailyTimerStates.StateMachine.SendEvent(States.FullTimerDaily);
    public void TimerAnimationStates_Intro() => _timerAnimationStates.StateMachine.SendEvent(States.Intro);
    public void TimerAnimationStates_Outro() => _timerAnimationStates.StateMachine.SendEvent(States.Outro);
    public void LeftStates_ShowTxt() => _leftStates.StateMachine.SendEvent(States.ShowTxt);
    public void LeftStates_HideTxt() => _leftStates.StateMachine.SendEvent(States.HideTxt);
    public void SwapButtonIntro_Intro() => _swapButtonIntro.StateMachine.SendEvent(States.Intro);
    public void SwapButtonIntro_Outro() => _swapButtonIntro.StateMachine.SendEvent(States.Outro);
    /// <summary>
    /// Calling these swap button wrappers directly bypasses the state checks in the async show and
    /// hide methods, so an intro or outro can be restarted.
    /// </summary>
    public void SwapButtonStates_StaticButton() => _swapButtonStates.StateMachine.SendEvent(States.StaticButton);
    public void SwapButtonStates_StaticWithText() => _swapButtonStates.StateMachine.SendEvent(States.StaticWithText);
    public void SwapButtonStates_TextOutro() => _swapButtonStates.StateMachine.SendEvent(States.TextOutro);
    public void SwapButtonStates_TextIntro() => _swapButtonStates.StateMachine.SendEvent(States.TextIntro);
    public void SwapButtonStates_Empty() => _swapButtonStates.StateMachine.SendEvent(States.Empty);

    /// <summary>
    /// The buy-swap ButtonNode carries its own state machine, and these send its up and dis events.
    /// </summary>
    public void BuySwapButton_Up() => _buySwapButton.StateMachine.SendEvent(States.Up);
    public void BuySwapButton_Dis() => _buySwapButton.StateMachine.SendEvent(States.Dis);
    public void RibonSale_Off() => _ribonSale.StateMachine.SendEvent(States.Off);
    public void RibonSale_On() => _ribonSale.StateMachine.SendEvent(States.On);
    public void LoaderPositionStates_UpPosition() => _loaderPositionStates.StateMachine.SendEvent(States.UpPosition);
    public void LoaderPositionStates_DownPosition() => _loaderPositionStates.StateMachine.SendEvent(States.DownPosition);
    public void LoaderMcStates_Hide() => _loaderMcStates.StateMachine.SendEvent(States.Hide);
    public void LoaderMcStates_ShowLoader() => _loaderMcStates.StateMachine.SendEvent(States.ShowLoader);
    /// <summary>
    /// Also sent by HideDailyQuestLoading, but only from the showLoader state.
    /// </summary>
    public void LoaderMcStates_DisapearLoader() => _loaderMcStates.StateMachine.SendEvent(States.DisapearLoader);
    public void CloseBtnStates_Intro() => _closeBtnStates.StateMachine.SendEvent(States.Intro);
    public void CloseBtnStates_Outro() => _closeBtnStates.StateMachine.SendEvent(States.Outro);
    public void CloseBtn_Up() => _closeBtn.StateMachine.SendEvent(States.Up);
    public void InfoBtnStates_Intro() => _infoBtnStates.StateMachine.SendEvent(States.Intro);
    public void InfoBtnStates_Outro() => _infoBtnStates.StateMachine.SendEvent(States.Outro);
    public void InfoBtn_Up() => _infoBtn.StateMachine.SendEvent(States.Up);
    /// <summary>
    /// Direct logo events. Unlike ShowRegularLogo and ShowPrimeLogo, these send without checking
    /// the current logo state.
    /// </summary>
    public void LogoAnimationStates_Empty() => _logoAnimationStates.StateMachine.SendEvent(States.Empty);
    public void LogoAnimationStates_RegularIntro() => _logoAnimationStates.StateMachine.SendEvent(States.RegularIntro);
    public void LogoAnimationStates_RegularStatic() => _logoAnimationStates.StateMachine.SendEvent(States.RegularStatic);
    public void LogoAnimationStates_PrimeIntro() => _logoAnimationStates.StateMachine.SendEvent(States.PrimeIntro);
    public void LogoAnimationStates_RegularToPrime() => _logoAnimationStates.StateMachine.SendEvent(States.RegularToPrime);
    public void LogoAnimationStates_PrimeStatic() => _logoAnimationStates.StateMachine.SendEvent(States.PrimeStatic);
    public void LogoAnimationStates_PrimeToRegular() => _logoAnimationStates.StateMachine.SendEvent(States.PrimeToRegular);
    public void CoinsAnimationStates_HideCoins() => _coinsAnimationStates.StateMachine.SendEvent(States.HideCoins);
    public void CoinsAnimationStates_ShowCoins() => _coinsAnimationStates.StateMachine.SendEvent(States.ShowCoins);

    /// <summary>
    /// The order of lookups matters: every nested node is searched under a field assigned earlier
    /// in this method. For example, _dailyContainer is found under _dailyStates, which is found
    /// under _dailyContentStates. Moving a lookup above its parent's would dereference a null
    /// field. The base implementation runs only after all fields are set.
    /// </summary>
    protected override void InitializeComponents() {
      _bgAnimationStates = _sceneObject.FindById<ControlNode>("bgAnimationStates");
      _characterStates = _sceneObject.FindById<ControlNode>("characterStates");
      _specialContainerStates = _sceneObject.FindById<ControlNode>("specialContainerStates");
      _dailyContentStates = _sceneObject.FindById<ControlNode>("dailyContentStates");
      _amazingStates = _sceneObject.FindById<ControlNode>("amazingStates");
      _weeklyStates = _sceneObject.FindById<ControlNode>("weeklyStates");
      _timerSpecialStates = _sceneObject.FindById<ControlNode>("timerSpecialStates");
      _timerDailyStates = _sceneObject.FindById<ControlNode>("timerDailyStates");
      _swapButtonIntro = _sceneObject.FindById<ControlNode>("swapButtonIntro");
      _loaderPositionStates = _sceneObject.FindById<ControlNode>("loaderPositionStates");
      _closeBtnStates = _sceneObject.FindById<ControlNode>("closeBtnStates");
      _infoBtnStates = _sceneObject.FindById<ControlNode>("infoBtnStates");
      _logoAnimationStates = _sceneObject.FindById<ControlNode>("logoAnimationStates");
      _holderPalaceBtn = _sceneObject.FindById<ControlNode>("holderPalaceBtn");
      _coinsAnimationStates = _sceneObject.FindById<ControlNode>("coinsAnimationStates");
      // From here on, each lookup is scoped to a parent node, so an id only needs to be unique
      // within that subtree.
      _bg_states = _bgAnimationStates.FindById<RenderStatesNode>("bg_states");
      _localizationCharacterStates = _characterStates.FindById<RenderStatesNode>("localizationCharacterStates");
      _specialContainer = _specialContainerStates.FindById<ContainerNode>("specialContainer");
      _dailyStates = _dailyContentStates.FindById<ControlNode>("dailyStates");
      _scrollPlaceholder = _dailyContentStates.FindById<ContainerNode>("scrollPlaceholder");
      _amazingContentStates = _amazingStates.FindById<ControlNode>("amazingContentStates");
      _weeklyHolder = _weeklyStates.FindById<ContainerNode>("weeklyHolder");
      _specialTimerStates = _timerSpecialStates.FindById<ControlNode>("specialTimerStates");
      _dailyTimerStates = _timerDailyStates.FindById<ControlNode>("dailyTimerStates");
      _swapButtonStates = _swapButtonIntro.FindById<ControlNode>("swapButtonStates");
      _loaderMcStates = _loaderPositionStates.FindById<ControlNode>("loaderMcStates");
      // Ids are matched as written, and this one starts with a capital letter, unlike its
      // neighbours.
      _closeBtn = _closeBtnStates.FindById<ButtonNode>("CloseBtn");
      _infoBtn = _infoBtnStates.FindById<ButtonNode>("infoBtn");
      _coinsAnimationHolder = _coinsAnimationStates.FindById<ContainerNode>("coinsAnimationHolder");
      _bgImgHolder = _bg_states.FindById<ContainerNode>("bgImgHolder");
      _characterPlaceholder = _localizationCharacterStates.FindById<ContainerNode>("characterPlaceholder");
      _dailyContainer = _dailyStates.FindById<LinearLayoutGroupNode>("dailyContainer");
      _amazingBgStates = _amazingContentStates.FindById<ControlNode>("amazingBgStates");
      _vCheckSequenceStates = _amazingContentStates.FindById<ControlNode>("vCheckSequenceStates");
      _vCheckCompleteStates = _amazingContentStates.FindById<ControlNode>("vCheckCompleteStates");
      _newTxt1States = _amazingContentStates.FindById<ControlNode>("newTxt1States");
      _newTxt2States = _amazingContentStates.FindById<ControlNode>("newTxt2States");
      _newTxt3States = _amazingContentStates.FindById<ControlNode>("newTxt3States");
      _missionTimerMcStates = _amazingContentStates.FindById<ControlNode>("missionTimerMcStates");
      // The holder exposed as ProbabilityQuestContainer lives inside the amazing content states
      // node, so it moves and hides with that node's states.
      _vipQuestHolder = _amazingContentStates.FindById<ContainerNode>("vipQuestHolder");
      _extraMissionArrowStates = _amazingContentStates.FindById<ControlNode>("extraMissionArrowStates");
      _timerSpecialAnimationStates = _specialTimerStates.FindById<ControlNode>("timerSpecialAnimationStates");
      _timerAnimationStates = _dailyTimerStates.FindById<ControlNode>("timerAnimationStates");
      // The swap count text and the buy button are both children of the swap button states node,
      // so the swap states animations affect both of them.
      _amounText = _swapButtonStates.FindById<BitmapTextNode>("amounText");
      _buySwapButton = _swapButtonStates.FindById<ButtonNode>("buySwapButton");
      _loaderPlaceholder = _loaderMcStates.FindById<RenderStatesNode>("loaderPlaceholder");
      _newMissionTimer = _missionTimerMcStates.FindById<BitmapTextNode>("newMissionTimer");
      _amazing_arrowStates = _extraMissionArrowStates.FindById<ControlNode>("amazing_arrowStates");
      _leftStatesSpecial = _timerSpecialAnimationStates.FindById<ControlNode>("leftStatesSpecial");
      _dqTimerSpecialSec = _timerSpecialAnimationStates.FindById<BitmapTextNode>("dqTimerSpecialSec");
      _dqTimerSpecialMin = _timerSpecialAnimationStates.FindById<BitmapTextNode>("dqTimerSpecialMin");
      _dqTimerSpecialHour = _timerSpecialAnimationStates.FindById<BitmapTextNode>("dqTimerSpecialHour");
      _leftStates = _timerAnimationStates.FindById<ControlNode>("leftStates");
      _dqTimerSec = _timerAnimationStates.FindById<BitmapTextNode>("dqTimerSec");
      _dqTimerMin = _timerAnimationStates.FindById<BitmapTextNode>("dqTimerMin");
      _dqTimerHour = _timerAnimationStates.FindById<BitmapTextNode>("dqTimerHour");
      // The sale ribbon is looked up inside the buy-swap button rather than in the screen root.
      _ribonSale = _buySwapButton.FindById<ControlNode>("ribonSale");
      base.InitializeComponents();
    }

    /// <summary>
    /// The event and state names sent to the scene's state machines. Many machines share one name
    /// (Intro, Outro, UpPosition, DownPosition, Empty). Several names are also used in IsInState
    /// checks, so for those nodes the event name and the state name must be the same string.
    /// </summary>
    public static class States {
      public const string Intro = "intro";
      public const string Outro = "outro";
      public const string UpPosition = "upPosition";
      public const string DownPosition = "downPosition";
      public const string OnlyDaily = "onlyDaily";
      public const string OnlyMax3Daily = "onlyMax3Daily";
      public const string DailyAndSpecial = "dailyAndSpecial";
      public const string EmptyContainer = "emptyContainer";
      public const string EmptyPop = "emptyPop";
      public const string IntroPop = "introPop";
      public const string StaticPop = "staticPop";
      public const string OutroPop = "outroPop";
      public const string SmallPop = "smallPop";
      public const string BigPop = "bigPop";
      public const string Hide = "hide";
      public const string Show = "show";
      public const string IntroArrow = "introArrow";
      public const string StaticArrow = "staticArrow";
      public const string HideWeekly = "hideWeekly";
      public const string ShowWeekly = "showWeekly";
      public const string EmptyTimerSpecial = "emptyTimerSpecial";
      public const string FullTimerSpecial = "fullTimerSpecial";
      public const string Intro1 = "intro1";
      public const string Intro2 = "intro2";
      public const string Intro3 = "intro3";
      public const string Intro4 = "intro4";
      public const string Empty = "empty";
      public const string ShowTxt = "showTxt";
      public const string HideTxt = "hideTxt";
      public const string EmptyTimerDaily = "emptyTimerDaily";
      public const string FullTimerDaily = "fullTimerDaily";
      public const string StaticButton = "staticButton";
      public const string StaticWithText = "staticWithText";
      /// <summary>
      /// Case is preserved in every name, so this value and the logo names below, which start with
      /// a capital letter, must match the scene's spelling exactly.
      /// </summary>
      public const string TextOutro = "TextOutro";
      public const string TextIntro = "textIntro";
      public const string Up = "up";
      public const string Dis = "dis";
      public const string Off = "off";
      public const string On = "on";
      public const string ShowLoader = "showLoader";
      public const string DisapearLoader = "disapearLoader";
      /// <summary>
      /// These six names drive the logo state machine and are tested with IsInState in
      /// ShowRegularLogo and ShowPrimeLogo.
      /// </summary>
      public const string RegularIntro = "RegularIntro";
      public const string RegularStatic = "RegularStatic";
      public const string PrimeIntro = "PrimeIntro";
      public const string RegularToPrime = "RegularToPrime";
      public const string PrimeStatic = "PrimeStatic";
      public const string PrimeToRegular = "PrimeToRegular";
      public const string HideCoins = "hideCoins";
      public const string ShowCoins = "showCoins";
    }
  }
}

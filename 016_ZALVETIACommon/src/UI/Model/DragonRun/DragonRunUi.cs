/*
 * Binds several DragonRun scene resources to typed UI controls: each class's InitializeComponents
 * looks up named nodes in its loaded scene and stores them in fields, and its other methods either
 * write label text or send fixed event strings to those nodes' state machines. The main scene
 * control exposes many of its nodes as holders that other code fills with boards, wheels, panels
 * and inventories, and it drives the background sound and a rewards tooltip. The shield inventory,
 * time reward and top panel controls add Task-returning operations that chain a state machine
 * event with a label update, a fly animation or a progress bar action. Every setter and state
 * method dereferences fields that are only assigned in InitializeComponents, and each override
 * assigns its own fields before calling the base implementation.
 */
using ZALVETIA.Common.UI.Model.DragonRun;
using ZALVETIA.Common.UI.Model.DragonRun.Models;
using ZALVETIA.Common.UI.UserInterface.Popups;
using ZALVETIA.Common.UserInterface;
using ZALVETIA.Common.UserInterface.Popups;
using Evtero;
using Evtero.Actions;
using Evtero.Renderers;
using Evtero.Scene.V3;
using Evtero.Scene.V3.Layout;
using Evtero.Scene.V3.Widgets;
using Slots.Common;
using Slots.Common.Scene.Resources;
using Slots.Common.Screen;
using Slots.Common.Utils;
using System;
using System.Threading.Tasks;
using ZALVETIA.Common.DragonRun;
using Evtero.Ext;
using Evtero.Utils;
using Evtero.Fsm;

namespace ZALVETIA.Common.UI.Model.DragonRun
{
  #region dragonRunExtraWheelInventoryUiControl
  /// <summary>
  /// Counter for extra wheels: a number label plus an icon whose state machine plays the new-wheel
  /// animation or the no-wheels flicker.
  /// </summary>
  [SceneResource("DragonRun/Wheels/extraWheels.object")]
  public class DragonRunExtraWheelInventoryUiControl : UiControl
  {
    #region scene components
    protected ControlNode _iconExtraWheelCtrl;
    protected ContainerNode _flicker;
    /// <summary>
    /// Found inside the flicker container, so the number belongs to the node that flickers.
    /// </summary>
    protected BitmapTextNode _extraWheelsNumber;
    #endregion
  
    public DragonRunExtraWheelInventoryUiControl(AbstractNode rootNode) :
      base(rootNode)
    {}
    
    #region public
    /// <summary>
    /// Writes the count with int.ToString and no clamping, so 12 shows "12" and a negative value
    /// keeps its minus sign.
    /// </summary>
    public void SetExtraWheelCount(int count)
    {
      this._extraWheelsNumber.TextLineRenderer.Text = count.ToString();
    }

    /// <summary>
    /// Only switches the icon's state; the displayed number is unchanged, so callers set the count
    /// with SetExtraWheelCount separately.
    /// </summary>
    public void NewWheelGenerationAnimation()
    {
      IconExtraWheelCtrl_AnimationExtraWheel();
    }

    /// <summary>
    /// Also only sends the flicker event; it leaves the label text as it is.
    /// </summary>
    public void NoWheelsBlinkingState()
    {
      IconExtraWheelCtrl_Flicker();
    }
    #endregion
    
    #region states
    /// <summary>
    /// These constants match the strings the wrapper methods below pass as literals, so renaming a
    /// state means editing both places.
    /// </summary>
    public static class States
    {
      public const string Init = "init";
      public const string AnimationExtraWheel = "animationExtraWheel";
      public const string Flicker = "flicker";
    }
    
    public void IconExtraWheelCtrl_Init()
    {
      _iconExtraWheelCtrl.StateMachine.SendEvent("init");
    }

    public void IconExtraWheelCtrl_AnimationExtraWheel()
    {
      _iconExtraWheelCtrl.StateMachine.SendEvent("animationExtraWheel");
    }

    public void IconExtraWheelCtrl_Flicker()
    {
      _iconExtraWheelCtrl.StateMachine.SendEvent("flicker");
    }

    #endregion
  
    protected override void InitializeComponents()
    {
      // Each lookup starts from the node found just before it, so the label must sit inside
      // flicker, which must sit inside IconExtraWheelCtrl.
      _iconExtraWheelCtrl = _sceneObject.FindById<ControlNode>("IconExtraWheelCtrl");
      _flicker = _iconExtraWheelCtrl.FindById<ContainerNode>("flicker");
      _extraWheelsNumber = _flicker.FindById<BitmapTextNode>("ExtraWheelsNumber");

      // Called after the fields are assigned, so they are already set when the base implementation
      // runs.
      base.InitializeComponents();
    }
  }
  #endregion
}


namespace ZALVETIA.Common.UI.Model.DragonRun
{
  #region dragonRunFlyWheelAnimationItemUiControl
  /// <summary>
  /// Single animated wheel item whose one state machine node is switched between a default look and
  /// an empty look.
  /// </summary>
  [SceneResource("DragonRun/Wheels/extraWheelAnimation.object")]
  public class DragonRunFlyWheelAnimationItemUiControl : UiControl
  {
    #region scene components
    protected ControlNode _flying_shield_wheel;
    #endregion
  
    public DragonRunFlyWheelAnimationItemUiControl(AbstractNode rootNode) :
      base(rootNode)
    {}
    
    #region states
    public static class States
    {
      public const string Default = "default";
      public const string Empty = "empty";
    }
    
    public void FlyingShieldWheel_Default()
    {
      _flying_shield_wheel.StateMachine.SendEvent("default");
    }

    public void FlyingShieldWheel_Empty()
    {
      _flying_shield_wheel.StateMachine.SendEvent("empty");
    }

    #endregion
  
    protected override void InitializeComponents()
    {
      // The only node this control uses; both state methods depend on it.
      _flying_shield_wheel = _sceneObject.FindById<ControlNode>("flying_shield_wheel");

      base.InitializeComponents();
    }
  }
  #endregion
}


namespace ZALVETIA.Common.UI.Model.DragonRun
{
  #region dragonRunMainSceneUiControl
  /// <summary>
  /// Main DragonRun popup layout, closed with a DragonRunScreenCloseResult; it mostly exposes empty
  /// holder nodes for other controls, plus sound, tooltip and tutorial button events.
  /// </summary>
  [SceneResource("DragonRun/TimePressureGame/sceneMain.object")]
  public class DragonRunMainSceneUiControl : PopupV3Layout<DragonRunScreenCloseResult>, IBackgroundSound
  {
    #region scene components
    protected ControlNode _dragonRun;
    /// <summary>
    /// A second node with the id "dragonRun" nested inside the outer one; every component below
    /// except the tooltip coins label is looked up under this inner node.
    /// </summary>
    protected ControlNode _dragonRundragonRun;
    protected ControlNode _backgroundHolder;
    protected ControlNode _mainSound;
    protected ControlNode _shieldsInventory;
    protected ControlNode _shieldAnimationTarget;
    protected ControlNode _extraWheelsInventory;
    protected ControlNode _topPanelHolder;
    protected ControlNode _boardSpotsHolderTop;
    protected ControlNode _rewardsTooltip;
    protected ControlNode _dragonInTheSkyHolder;
    protected ControlNode _holder_wheels;
    protected ControlNode _timeAnimationTarget;
    protected BoundsLayoutElementNode _disStateOverlayHolder;
    protected ButtonNode _tutorialButton;
    protected ControlNode _extraWheelsInventoryAnim;
    protected ControlNode _defenseShieldHolder;
    protected BitmapTextNode _toolTipCoins;
    #endregion
  
    #region holders
    /// <summary>
    /// Holders hand out the found nodes as ContainerNode so callers can attach children without
    /// knowing the concrete node type.
    /// </summary>
    public ContainerNode BoardsHolder { get { return _backgroundHolder; } }
    public ContainerNode BoardsTopLayerHolder { get { return _boardSpotsHolderTop; } }
    public ContainerNode TopPanelHolder { get { return _topPanelHolder; } }
    public ContainerNode WheelHolder { get { return _holder_wheels; } }

    public ContainerNode DragonInSkyHolder => _dragonInTheSkyHolder;

    public ContainerNode ExtraWheelInventoryHolder { get { return _extraWheelsInventory; } }
    public ContainerNode ExtraWheelInventoryAnimHolder => _extraWheelsInventoryAnim;
  
    public ContainerNode ShieldInventoryHolder { get { return _shieldsInventory; } }
    public ContainerNode ShieldsFlyTarget { get { return _shieldAnimationTarget; } }
    public ContainerNode DragonTimeRewardFlyTarget => _timeAnimationTarget;
    /// <summary>
    /// The overlay holder is a BoundsLayoutElementNode but is exposed as a plain ContainerNode like
    /// the others.
    /// </summary>
    public ContainerNode DisabledScreenInfoHolder => _disStateOverlayHolder;
    public ContainerNode DefenseShieldHolder => _defenseShieldHolder;
    public ButtonNode TutorialBtn => _tutorialButton;
    #endregion
    
    public DragonRunMainSceneUiControl(ContainerNode node) : 
      base(node)
    {}
    
    /// <summary>
    /// Returns true whatever the screen's state; the effect of that value is decided by the base
    /// layout.
    /// </summary>
    public override bool OnNavigateBack()
    {
      return true;
    }
    
    #region public
    /// <summary>
    /// Waits the delay, then sets the coin text and only after that sends the tooltip event, so the
    /// tooltip never appears with stale text. The default TimeSpan is zero, so the wait is still
    /// awaited but with 0, and the cast truncates fractions: 1.9 ms waits 1.
    /// </summary>
    public async Task ShowMilestoneTooltipAsync(long coinsAmount, TimeSpan showDelay = new TimeSpan())
    {
      await GameTimer.Wait((int)showDelay.TotalMilliseconds, Game.FramePulse);

      // Uses the same shortened formatting and rounding as the milestone point labels in the top
      // panel, so both show equal amounts alike.
      _toolTipCoins.TextLineRenderer.Text = coinsAmount.ToShortenedString(4, outRounding: Slots.Common.Utils.TypeExtensions.RoundingMode.RoundAway);

      RewardsTooltip_ToolTip();
    }

    #endregion

    #region states
    public static class States
    {
      public const string SoundPlay = "sound_play";
      public const string SoundStop = "sound_stop";
      public const string Default = "default";
      public const string ToolTip = "toolTip";
      public const string Up = "up";
    }
    
    /// <summary>
    /// PlayMusic and StopMusic only forward to the mainSound node's state machine events.
    /// </summary>
    public void PlayMusic()
    {
      MainSound_SoundPlay();
    }

    public void StopMusic()
    {
      MainSound_SoundStop();
    }
    
    public void MainSound_SoundPlay()
    {
      _mainSound.StateMachine.SendEvent("sound_play");
    }

    public void MainSound_SoundStop()
    {
      _mainSound.StateMachine.SendEvent("sound_stop");
    }

    public void RewardsTooltip_Default()
    {
      _rewardsTooltip.StateMachine.SendEvent("default");
    }

    public void RewardsTooltip_ToolTip()
    {
      _rewardsTooltip.StateMachine.SendEvent("toolTip");
    }
    
    /// <summary>
    /// Sends the event to the button's own state machine rather than to a separate control node.
    /// </summary>
    public void TutorialButton_Up()
    {
      _tutorialButton.StateMachine.SendEvent("up");
    }

    #endregion
  
    protected override void InitializeComponents()
    {
      // Root of the lookup chain; if this or the inner node is missing, the lookups that follow it
      // have no parent.
      _dragonRun = _sceneObject.FindById<ControlNode>("dragonRun");
      _dragonRundragonRun = _dragonRun.FindById<ControlNode>("dragonRun");
      _backgroundHolder = _dragonRundragonRun.FindById<ControlNode>("backgroundHolder");
      _mainSound = _dragonRundragonRun.FindById<ControlNode>("mainSound");
      _shieldsInventory = _dragonRundragonRun.FindById<ControlNode>("ShieldsInventory");
      _shieldAnimationTarget = _dragonRundragonRun.FindById<ControlNode>("ShieldAnimationTarget");
      _extraWheelsInventory = _dragonRundragonRun.FindById<ControlNode>("ExtraWheelsInventory");
      _topPanelHolder = _dragonRundragonRun.FindById<ControlNode>("topPanelHolder");
      _boardSpotsHolderTop = _dragonRundragonRun.FindById<ControlNode>("boardSpotsHolderTop");
      _rewardsTooltip = _dragonRundragonRun.FindById<ControlNode>("rewardsTooltip");
      _dragonInTheSkyHolder = _dragonRundragonRun.FindById<ControlNode>("dragonInTheSkyHolder");
      _holder_wheels = _dragonRundragonRun.FindById<ControlNode>("holder_wheels");
      _timeAnimationTarget = _dragonRundragonRun.FindById<ControlNode>("TimeAnimationTarget");
      _disStateOverlayHolder = _dragonRundragonRun.FindById<BoundsLayoutElementNode>("disStateOverlayHolder");
      _tutorialButton = _dragonRundragonRun.FindById<ButtonNode>("tutorialButton");
      _extraWheelsInventoryAnim = _dragonRundragonRun.FindById<ControlNode>("ExtraWheelsInventoryAnim");
      _defenseShieldHolder = _dragonRundragonRun.FindById<ControlNode>("defenseShieldHolder");
      // Looked up under rewardsTooltip rather than the inner dragonRun node, so the coin label
      // must stay a child of the tooltip.
      _toolTipCoins = _rewardsTooltip.FindById<BitmapTextNode>("toolTipCoins");

      base.InitializeComponents();
    }
  }
  #endregion
}


namespace ZALVETIA.Common.UI.Model.DragonRun
{
  #region dragonRunPreloaderUiControl
  /// <summary>
  /// Preloader popup with no named components and a Unit result; it only fixes the orientation and
  /// runs base initialization.
  /// </summary>
  [SceneResource("DragonRun/TimePressureGame/preloader.object")]
  public class DragonRunPreloaderUiControl : PopupV3Layout<Unit>
  {
    #region scene components
    #endregion
  
    /// <summary>
    /// Forces landscape in portrait for this screen instead of using the base value.
    /// </summary>
    public override OrientationInPortrait OrientationInPortrait => OrientationInPortrait.Landscape;

    public DragonRunPreloaderUiControl(ContainerNode node) :
      base(node)
    {}
    
    /// <summary>
    /// No fields to look up, so the override only defers to the base.
    /// </summary>
    protected override void InitializeComponents()
    {

      base.InitializeComponents();
    }
  }
  #endregion
}


namespace ZALVETIA.Common.UI.Model.DragonRun
{
  #region dragonRunShieldInventoryUiControl
  /// <summary>
  /// Shield counter showing a current count and a limit, with an icon animation for additions and a
  /// separate cap tooltip.
  /// </summary>
  [SceneResource("DragonRun/TimePressureGame/shieldInventory.object")]
  public class DragonRunShieldInventoryUiControl : UiControl
  {
    #region scene components
    protected ControlNode _iconShieldStatesCtrl;
    protected ControlNode _shieldTooltip;
    /// <summary>
    /// Receives the limit written by SetLimitShieldsCount.
    /// </summary>
    protected BitmapTextNode _amountShields;
    /// <summary>
    /// Receives the current count written by SetShieldsCount.
    /// </summary>
    protected BitmapTextNode _nuberShields;
    #endregion
  
    public DragonRunShieldInventoryUiControl(AbstractNode rootNode) :
      base(rootNode)
    {}
    
    #region public
    public void SetShieldsCount(long count)
    {
      this._nuberShields.TextLineRenderer.Text = count.ToString();
    }

    public void SetLimitShieldsCount(long count)
    {
      this._amountShields.TextLineRenderer.Text = count.ToString();
    }

    /// <summary>
    /// Registers a one-off filter, then posts "added"; the label changes to count only when the
    /// icon reports OnIncreased during that animation, not when the call is made. The lambda
    /// captures count, and Clear removes every filter on the icon, not just this one. If
    /// OnIncreased never arrives, the label keeps its old value and the filter stays registered.
    /// </summary>
    public Task AnimateShieldsCountChange(long count)
    {
      _iconShieldStatesCtrl.EventFilters.Add(new EventFilterByEventName("OnIncreased", () =>
      {
        SetShieldsCount(count);
        _iconShieldStatesCtrl.EventFilters.Clear();
      }));
      // The filter must be added before posting, so an OnIncreased that fires during this
      // animation is already caught.
      return _iconShieldStatesCtrl.PostStateMachineEventAsync("added");
    }

    /// <summary>
    /// Posts to the tooltip node, which is separate from the icon, so it can run alongside a count
    /// animation.
    /// </summary>
    public Task ShowCapTooltipAsync()
    {
      return _shieldTooltip.PostStateMachineEventAsync("tooltip");
    }
    #endregion
    
    #region states
    public static class States
    {
      public const string Init = "init";
      public const string Added = "added";
      public const string Tooltip = "tooltip";
    }
    
    public void IconShieldStatesCtrl_Init()
    {
      _iconShieldStatesCtrl.StateMachine.SendEvent("init");
    }

    public void IconShieldStatesCtrl_Added()
    {
      _iconShieldStatesCtrl.StateMachine.SendEvent("added");
    }

    public void ShieldTooltip_Init()
    {
      _shieldTooltip.StateMachine.SendEvent("init");
    }

    public void ShieldTooltip_Tooltip()
    {
      _shieldTooltip.StateMachine.SendEvent("tooltip");
    }

    #endregion
  
    protected override void InitializeComponents()
    {
      _iconShieldStatesCtrl = _sceneObject.FindById<ControlNode>("IconShieldStatesCtrl");
      // Looked up from the scene root, so the tooltip is a sibling of the icon, while both labels
      // below are found inside the icon.
      _shieldTooltip = _sceneObject.FindById<ControlNode>("shieldTooltip");
      _amountShields = _iconShieldStatesCtrl.FindById<BitmapTextNode>("amountShields");
      _nuberShields = _iconShieldStatesCtrl.FindById<BitmapTextNode>("NuberShields");

      base.InitializeComponents();
    }
  }
  #endregion
}


namespace ZALVETIA.Common.UI.Model.DragonRun
{
  #region dragonRunTimeRewardUiControl
  /// <summary>
  /// Floating extra-time reward that shows an amount, plays a fly-up state and then flies to a
  /// target node.
  /// </summary>
  [DynamicSceneResource("DragonRun/Boards/time.object")]
  [NotUniquePerMoment(39)]
  public class DragonRunTimeRewardUiControl : UiControl
  {
    #region scene components
    protected ControlNode _additionalTime;
    protected BitmapTextNode _extraTimeDigits;
    protected BitmapTextNode _additionalTimeTxt;
    #endregion
  
    public DragonRunTimeRewardUiControl(AbstractNode rootNode) :
      base(rootNode)
    {}
    
    #region public
    /// <summary>
    /// The amount goes to additionalTimeTxt via double.ToString, which follows the current culture
    /// (1.5 may show as "1,5"). The "s" suffix is appended to whatever extraTimeDigits already
    /// holds: 2 adds one "s", while 1 or 0.5 add nothing.
    /// </summary>
    public void SetMinutes(double additionalMinutes)
    {
      _additionalTimeTxt.TextLineRenderer.Text = additionalMinutes.ToString();
      _extraTimeDigits.TextLineRenderer.Text += additionalMinutes > 1 ? "s" : string.Empty;
    }

    /// <summary>
    /// Waits for the fly-up state to finish posting before moving, so the flight starts only after
    /// it. The animator then moves this control to flyAnimationTarget and receives
    /// targetFinalAnimation.
    /// </summary>
    public async Task AnimateFlyAsync(ContainerNode flyAnimationTarget, Action targetFinalAnimation)
    {
      await _additionalTime.PostStateMachineEventAsync("flyUp");
      // A new animator per call, driven by the game frame pulse, so concurrent rewards animate
      // independently.
      var animator = new DragonRunObjectFlyAnimator(Game.FramePulse, 500);
      await animator.Animate(this, flyAnimationTarget, targetFinalAnimation);
    }

    #endregion
    
    #region states
    public static class States
    {
      public const string Default = "default";
      public const string FlyUp = "flyUp";
      public const string Static = "static";
    }
    
    public void AdditionalTime_Default()
    {
      _additionalTime.StateMachine.SendEvent("default");
    }

    public void AdditionalTime_FlyUp()
    {
      _additionalTime.StateMachine.SendEvent("flyUp");
    }

    public void AdditionalTime_Static()
    {
      _additionalTime.StateMachine.SendEvent("static");
    }

    #endregion
  
    protected override void InitializeComponents()
    {
      _additionalTime = _sceneObject.FindById<ControlNode>("additionalTime");
      _extraTimeDigits = _additionalTime.FindById<BitmapTextNode>("extraTimeDigits");
      _additionalTimeTxt = _additionalTime.FindById<BitmapTextNode>("additionalTimeTxt");

      base.InitializeComponents();
    }
  }
  #endregion
}


namespace ZALVETIA.Common.UI.Model.DragonRun
{
  #region dragonRunTopPanelMilestonePointUiControl
  /// <summary>
  /// One milestone marker on the top panel's progress bar, showing a coin reward and a done,
  /// in-progress or final-reward state.
  /// </summary>
  [NotUniquePerMoment(4)]
  [SceneResource("DragonRun/TimePressureGame/checkPoint.object")]
  public class DragonRunTopPanelMilestonePointUiControl : UiControl
  {
    #region scene components
    protected ControlNode _checkPointControl;
    protected BitmapTextNode _checkPointText;
    #endregion
    /// <summary>
    /// Public field that no method of this class reads or writes; it holds whatever callers assign,
    /// 0 by default.
    /// </summary>
    public int LastMileStoneTileNumber;

    public DragonRunTopPanelMilestonePointUiControl(AbstractNode rootNode) :
      base(rootNode)
    {}
    
    #region public
    /// <summary>
    /// Same shortened formatting and rounding as the main scene's milestone tooltip.
    /// </summary>
    public void SetCoinReward(long coinRewardAmount)
    {
      _checkPointText.TextLineRenderer.Text = coinRewardAmount.ToShortenedString(4, outRounding: Slots.Common.Utils.TypeExtensions.RoundingMode.RoundAway);
    }

    /// <summary>
    /// The three state setters each send one event; nothing here prevents going back from done to
    /// in-progress.
    /// </summary>
    public void SetCompletedState()
    {
      CheckPointControl_Done();
    }

    public void SetNotCompletedState()
    {
      CheckPointControl_Inprogress();
    }

    public void SetFinalRewardState()
    {
      CheckPointControl_FinalReward();
    }
    #endregion

    #region states
    public static class States
    {
      public const string Done = "done";
      public const string Inprogress = "inprogress";
      public const string FinalReward = "finalReward";
    }
    
    public void CheckPointControl_Done()
    {
      _checkPointControl.StateMachine.SendEvent("done");
    }

    public void CheckPointControl_Inprogress()
    {
      _checkPointControl.StateMachine.SendEvent("inprogress");
    }

    public void CheckPointControl_FinalReward()
    {
      _checkPointControl.StateMachine.SendEvent("finalReward");
    }

    #endregion
  
    protected override void InitializeComponents()
    {
      // The text is looked up inside CheckPointControl, so it follows that node's state changes.
      _checkPointControl = _sceneObject.FindById<ControlNode>("CheckPointControl");
      _checkPointText = _checkPointControl.FindById<BitmapTextNode>("CheckPointText");

      base.InitializeComponents();
    }
  }
  #endregion
}


namespace ZALVETIA.Common.UI.Model.DragonRun
{
  #region dragonRunTopPanelUiControl
  /// <summary>
  /// Prize panel with an animated progress bar, milestone markers placed along it, a total coin
  /// label and benefit and chest states.
  /// </summary>
  [SceneResource("DragonRun/TimePressureGame/topPanel.object")]
  public class DragonRunTopPanelUiControl : UiControl
  {
    /// <summary>
    /// Passed as the duration of every animated progress change; its unit is the one
    /// GetAnimateProgressBarValueAction expects.
    /// </summary>
    private readonly int _progressUpdateAnimationDuration = 1000;

    #region scene components
    protected ControlNode _prizePanel;
    protected ProgressBarNode _progressBar;
    protected ContainerNode _boardsTimerRewardTitle;
    protected BitmapTextNode _boardRewardAmount;
    protected BitmapTextNode _grandPrizeAmount;
    protected ControlNode _benefitGrand;
    protected ContainerNode _checkPointContainer;
    protected ControlNode _faceAnim;
    protected ControlNode _phoenixChest;
    protected LinearLayoutGroupNode _checkPointHolder;
    #endregion
  
    public DragonRunTopPanelUiControl(AbstractNode rootNode) :
      base(rootNode) { }
    
    #region public
    /// <summary>
    /// Comma-separated full amount, unlike the shortened strings used for milestone rewards.
    /// </summary>
    public void SetTotalCoinsReward(long reward)
    {
      _boardRewardAmount.TextLineRenderer.Text = reward.ToCommaSeparatedString();
    }

    /// <summary>
    /// Sets the value at once; a later SetProgressAnimated starts from whatever this leaves.
    /// </summary>
    public void SetProgressWithoutAnimation(float value)
    {
      _progressBar.Numeric.Value = value;
    }

    /// <summary>
    /// The start value is read at call time, so a call made during a running animation starts from
    /// the bar's current partial value.
    /// </summary>
    public Task SetProgressAnimated(float value)
    {
      var animation = _progressBar.GetAnimateProgressBarValueAction(_progressBar.Numeric.Value, value, _progressUpdateAnimationDuration);
      return _progressBar.StartActionAsync(animation);
    }

    /// <summary>
    /// Places a marker at a fraction of the holder's width, e.g. width 600 and offset 0.25 give
    /// PositionX 150; offsets outside 0 to 1 fall outside that width. The holder lies inside the
    /// progress bar, so the bar's bounds are recalculated before the holder's BoundingRect is read.
    /// </summary>
    public void AddMilestone(DragonRunTopPanelMilestonePointUiControl milestonePointUiControl, float milestonePositionOffset)
    {
      _progressBar.CalculateBounds(BoundsCalculateOption.ToRoot);
      var pointOffset = _checkPointHolder.BoundingRect.Width * milestonePositionOffset;
      // The transform model is calculated before PositionX is set, and the marker is attached only
      // after it is positioned.
      milestonePointUiControl.CalculateTransformModel();
      milestonePointUiControl.TransformModel.PositionX = pointOffset;
      _checkPointHolder.AddChild(milestonePointUiControl);
    }
    #endregion

    #region states
    /// <summary>
    /// Benefit constants exist only for the listed suffixes; each has its own wrapper below with no
    /// numeric parameter.
    /// </summary>
    public static class States
    {
      public const string Init = "init";
      public const string Anim = "anim";
      public const string Loop = "loop";
      public const string Default = "default";
      public const string Benefit3 = "benefit_3";
      public const string Benefit4 = "benefit_4";
      public const string Benefit5 = "benefit_5";
      public const string Benefit7 = "benefit_7";
      public const string Benefit8 = "benefit_8";
      public const string Benefit21 = "benefit_21";
      public const string Benefit22 = "benefit_22";
      public const string Benefit23 = "benefit_23";
      public const string Benefit24 = "benefit_24";
      public const string BenefitJoker = "benefit_joker";
      public const string WithBadges = "withBadges";
    }
    
    public void PrizePanel_Init()
    {
      _prizePanel.StateMachine.SendEvent("init");
    }

    public void PrizePanel_Anim()
    {
      _prizePanel.StateMachine.SendEvent("anim");
    }

    public void PrizePanel_Loop()
    {
      _prizePanel.StateMachine.SendEvent("loop");
    }

    public void FaceAnim_Default()
    {
      _faceAnim.StateMachine.SendEvent("default");
    }

    public void FaceAnim_Anim()
    {
      _faceAnim.StateMachine.SendEvent("anim");
    }

    /// <summary>
    /// The benefit wrappers all target benefitGrand, so only the latest benefit event sent applies
    /// to that node.
    /// </summary>
    public void BenefitGrand_Benefit3()
    {
      _benefitGrand.StateMachine.SendEvent("benefit_3");
    }

    public void BenefitGrand_Benefit4()
    {
      _benefitGrand.StateMachine.SendEvent("benefit_4");
    }

    public void BenefitGrand_Benefit5()
    {
      _benefitGrand.StateMachine.SendEvent("benefit_5");
    }

    public void BenefitGrand_Benefit7()
    {
      _benefitGrand.StateMachine.SendEvent("benefit_7");
    }

    public void BenefitGrand_Benefit8()
    {
      _benefitGrand.StateMachine.SendEvent("benefit_8");
    }

    public void BenefitGrand_Benefit21()
    {
      _benefitGrand.StateMachine.SendEvent("benefit_21");
    }

    public void BenefitGrand_Benefit22()
    {
      _benefitGrand.StateMachine.SendEvent("benefit_22");
    }

    public void BenefitGrand_Benefit23()
    {
      _benefitGrand.StateMachine.SendEvent("benefit_23");
    }

    public void BenefitGrand_Benefit24()
    {
      _benefitGrand.StateMachine.SendEvent("benefit_24");
    }

    public void BenefitGrand_BenefitJoker()
    {
      _benefitGrand.StateMachine.SendEvent("benefit_joker");
    }

    public void PhoenixChest_Default()
    {
      _phoenixChest.StateMachine.SendEvent("default");
    }

    /// <summary>
    /// phoenixChest is found under benefitGrand, so its state sits inside the benefit display.
    /// </summary>
    public void PhoenixChest_WithBadges()
    {
      _phoenixChest.StateMachine.SendEvent("withBadges");
    }

    #endregion
  
    protected override void InitializeComponents()
    {
      // prizePanel is the root for the bar, labels and benefit node; the checkpoint container and
      // faceAnim hang off the bar, and the holder off the container.
      _prizePanel = _sceneObject.FindById<ControlNode>("prizePanel");
      _progressBar = _prizePanel.FindById<ProgressBarNode>("progressBar");
      _boardsTimerRewardTitle = _prizePanel.FindById<ContainerNode>("boardsTimerRewardTitle");
      _boardRewardAmount = _prizePanel.FindById<BitmapTextNode>("boardRewardAmount");
      _grandPrizeAmount = _prizePanel.FindById<BitmapTextNode>("grandPrizeAmount");
      _benefitGrand = _prizePanel.FindById<ControlNode>("benefitGrand");
      _checkPointContainer = _progressBar.FindById<ContainerNode>("CheckPointContainer");
      _faceAnim = _progressBar.FindById<ControlNode>("faceAnim");
      _phoenixChest = _benefitGrand.FindById<ControlNode>("phoenixChest");
      // Markers added by AddMilestone become children of this layout group.
      _checkPointHolder = _checkPointContainer.FindById<LinearLayoutGroupNode>("CheckPointHolder");

      base.InitializeComponents();
    }
  }
  #endregion
}

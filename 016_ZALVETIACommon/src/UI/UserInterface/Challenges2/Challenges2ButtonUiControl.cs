/*
 * Wraps a scene object in a button control whose visuals are driven by several child state
 * machines. InitializeComponents resolves the child nodes by id. OnInitialize then hooks the inner
 * button's click to BtnClicked, so the lookups must have run first. Each low-level wrapper sends
 * one event name from States to one node's state machine. The Set* methods combine those wrappers
 * and write the timer, notification count and level text straight into text renderers.
 */
using System;
using System.Linq;
using Evtero.Fsm;
using Evtero.Scene.V3;
using Evtero.Scene.V3.Layout;
using Evtero.Scene.V3.Widgets;
using Slots.Common;
using Slots.Common.Scene.Resources;
using Slots.Common.Screen;

namespace ZALVETIA.Common.UI.UserInterface.Challenges2
{
    [SceneResource("UserCenterTabButtons/challenges2Icon/icon.object")]
    public class Challenges2ButtonUiControl : LayoutElementUiControl
    {
        /// <summary>
        /// Event names sent to the child state machines; they must match the events defined in the
        /// scene resource. Some names are shared across nodes, for example Hide goes to both the
        /// timer node and the bubble node.
        /// </summary>
        public static class States
        {
            public const string NoSoundHover = "noSoundHover";
            public const string YesSoundHover = "yesSoundHover";
            public const string Up = "up";
            public const string Dis = "dis";
            public const string Maintenance = "maintenance";
            public const string Loading = "loading";
            public const string Locked = "locked";
            public const string Default = "default";
            public const string Pass = "pass";
            public const string HideFx = "hideFx";
            public const string ShowFx = "showFx";
            public const string Show = "show";
            public const string Hide = "hide";
            public const string Little = "little";
            public const string Medium = "medium";
            public const string Empty = "empty";
            public const string ShowDown = "show_down";
            public const string HideDown = "hide_down";
            public const string DefaultBg = "defaultBg";
            public const string FtueBgDown = "ftueBgDown";
            public const string LevelTxt = "levelTxt";
            public const string BlankTxt = "blankTxt";
        }

        /// <summary>
        /// Raised on every click of the inner button; with no subscriber the click is dropped.
        /// </summary>
        public event Action BtnClicked;
        /// <summary>
        /// All node fields are null until InitializeComponents resolves them.
        /// </summary>
        protected BoundsLayoutElementNode _challenges2;
        protected ButtonNode _challenges2Btn;
        protected ControlNode _icon;
        protected ControlNode _fxWalkthroughStates;
        protected ControlNode _timerStates;
        protected ControlNode _dqBubbleAmount;
        protected ControlNode _dQtooltipStates;
        protected ControlNode _tooltipHolder;
        protected BitmapTextNode _dqTimer;
        protected BitmapTextNode _dqAmount;
        protected ControlNode _bgStates;
        protected ControlNode _txtStates;
        protected MultilineBitmapTextNode _dQLevelOpen;
        protected MultilineBitmapTextNode _freeTxt;
        
        /// <summary>
        /// Exposes the tooltip state node so callers can drive it directly.
        /// </summary>
        public ControlNode Tooltip => _dQtooltipStates;
        public ContainerNode ResetTooltipHolder => _tooltipHolder;

        public Challenges2ButtonUiControl(BoundsLayoutElementNode node) : base(node)
        {
            
        }

        protected override void OnInitialize()
        {
            base.OnInitialize();
            
            // Subscribes once per initialization and re-raises the click without arguments, hiding
            // the button node from subscribers.
            _challenges2Btn.Clicked += () =>
            {
                BtnClicked?.Invoke();
            };
        }
        
        public void SetCountdown(TimeSpan timeSpan)
        {
            // Hours is the hour component (0 to 23), so whole days are not shown: 1 day 2 h 5 m
            // gives "02h 05m". Under an hour, seconds replace hours: 4 m 7 s gives "04m 07s".
            _dqTimer.TextLineRenderer.Text = timeSpan.Hours > 0
                ? $"{timeSpan.Hours:D2}h {timeSpan.Minutes:D2}m"
                : $"{timeSpan.Minutes:D2}m {timeSpan.Seconds:D2}s";
        }
        
        /// <summary>
        /// Maps the flag onto the timer node's show or hide event, and defaults to showing it.
        /// </summary>
        public void SetTimerVisible(bool isVisible = true)
        {
            if (isVisible)
            {
                TimerStates_Show();
            }
            else
            {
                TimerStates_Hide();
            }
        }

        public void SetDefaultIcon()
        {
            Icon_Default();
        }

        public void SetQuestPassIcon()
        {
            Icon_Pass();
        }
        
        public void SetActive()
        {
            Challenges2Btn_Up();
        }
        
        public void SetDisabled()
        {
            Challenges2Btn_Dis();
        }

        public void SetMaintenance()
        {
            Challenges2Btn_Maintenance();
        }
        
        /// <summary>
        /// Sets the button to locked and puts the tooltip's background and text nodes into their
        /// level variants. It then writes the unlock level as plain digits, so 12 gives "12". It
        /// does not show the tooltip itself.
        /// </summary>
        public void SetLocked(int level)
        {
            Challenges2Btn_Locked();
            BgStates_DefaultBg();
            TxtStates_LevelTxt();
            _dQLevelOpen.TextRenderer.Text = level.ToString();
        }
        
        /// <summary>
        /// Unlike SetLocked, this leaves the background state as it is, switches the text to blank
        /// and writes no level.
        /// </summary>
        public void SetLockedWithText()
        {
            Challenges2Btn_Locked();
            TxtStates_BlankTxt();
        }
        
        public void SetLoading()
        {
            Challenges2Btn_Loading();
        }

        /// <summary>
        /// The count is written even when the bubble is about to be hidden. Any positive count
        /// selects the little bubble and zero or a negative count hides it, so this path never
        /// picks the medium bubble.
        /// </summary>
        public void SetNotification(int count)
        {
            _dqAmount.TextRenderer.Text = count.ToString();
    
            if (count > 0)
            {
                DqBubbleAmount_Little();
            }
            else
            {
                DqBubbleAmount_Hide();
            }
        }

        public void HideTooltip()
        {
            // Only the first active state is checked, against the literal that States.ShowDown
            // also holds. If the node, its machine or its active state list is missing or empty,
            // the chain yields null and no event is sent. So hide_down is sent only while the
            // tooltip sits in show_down.
            if (_dQtooltipStates?.StateMachine?.GetActiveStates()?.FirstOrDefault()?.Id == "show_down")
            {
                DQtooltipStates_HideDown();
            }
        }
        
        /// <summary>
        /// Each wrapper sends one event. What changes on screen depends entirely on the transitions
        /// the scene's state machine defines for that event in its current state.
        /// </summary>
        public void Challenges2Btn_NoSoundHover()
        {
            _challenges2Btn.StateMachine.SendEvent(States.NoSoundHover);
        }

        public void Challenges2Btn_YesSoundHover()
        {
            _challenges2Btn.StateMachine.SendEvent(States.YesSoundHover);
        }

        public void Challenges2Btn_Up()
        {
            _challenges2Btn.StateMachine.SendEvent(States.Up);
        }

        public void Challenges2Btn_Dis()
        {
            _challenges2Btn.StateMachine.SendEvent(States.Dis);
        }

        public void Challenges2Btn_Maintenance()
        {
            _challenges2Btn.StateMachine.SendEvent(States.Maintenance);
        }

        public void Challenges2Btn_Loading()
        {
            _challenges2Btn.StateMachine.SendEvent(States.Loading);
        }

        public void Challenges2Btn_Locked()
        {
            _challenges2Btn.StateMachine.SendEvent(States.Locked);
        }

        public void Icon_Default()
        {
            _icon.StateMachine.SendEvent(States.Default);
        }

        public void Icon_Pass()
        {
            _icon.StateMachine.SendEvent(States.Pass);
        }

        public void FxWalkthroughStates_HideFx()
        {
            _fxWalkthroughStates.StateMachine.SendEvent(States.HideFx);
        }

        public void FxWalkthroughStates_ShowFx()
        {
            _fxWalkthroughStates.StateMachine.SendEvent(States.ShowFx);
        }

        public void TimerStates_Show()
        {
            _timerStates.StateMachine.SendEvent(States.Show);
        }

        public void TimerStates_Hide()
        {
            _timerStates.StateMachine.SendEvent(States.Hide);
        }

        public void DqBubbleAmount_Hide()
        {
            _dqBubbleAmount.StateMachine.SendEvent(States.Hide);
        }

        public void DqBubbleAmount_Little()
        {
            _dqBubbleAmount.StateMachine.SendEvent(States.Little);
        }

        public void DqBubbleAmount_Medium()
        {
            _dqBubbleAmount.StateMachine.SendEvent(States.Medium);
        }

        public void DQtooltipStates_Empty()
        {
            _dQtooltipStates.StateMachine.SendEvent(States.Empty);
        }

        public void DQtooltipStates_ShowDown()
        {
            _dQtooltipStates.StateMachine.SendEvent(States.ShowDown);
        }

        public void DQtooltipStates_HideDown()
        {
            _dQtooltipStates.StateMachine.SendEvent(States.HideDown);
        }

        public void BgStates_DefaultBg()
        {
            _bgStates.StateMachine.SendEvent(States.DefaultBg);
        }

        public void BgStates_FtueBgDown()
        {
            _bgStates.StateMachine.SendEvent(States.FtueBgDown);
        }

        public void TxtStates_LevelTxt()
        {
            _txtStates.StateMachine.SendEvent(States.LevelTxt);
        }

        public void TxtStates_BlankTxt()
        {
            _txtStates.StateMachine.SendEvent(States.BlankTxt);
        }
        
        /// <summary>
        /// Each lookup searches under a node resolved just above it, so the order matters. The
        /// button is found under _challenges2, the timer text under _timerStates, and bgStates and
        /// txtStates under the tooltip node. Moving a line above the node it searches would
        /// dereference null.
        /// </summary>
        protected override void InitializeComponents()
        {
            _challenges2 = _sceneObject.FindById<BoundsLayoutElementNode>("challenges2");
            _challenges2Btn = _challenges2.FindById<ButtonNode>("challenges2Btn");
            _icon = _challenges2Btn.FindById<ControlNode>("icon");
            _fxWalkthroughStates = _challenges2Btn.FindById<ControlNode>("fxWalkthroughStates");
            _timerStates = _challenges2Btn.FindById<ControlNode>("timerStates");
            _dqBubbleAmount = _challenges2Btn.FindById<ControlNode>("dqBubbleAmount");
            _dQtooltipStates = _challenges2Btn.FindById<ControlNode>("DQtooltipStates");
            _tooltipHolder = _challenges2Btn.FindById<ControlNode>("tooltipHolder");
            _dqTimer = _timerStates.FindById<BitmapTextNode>("dqTimer");
            _dqAmount = _dqBubbleAmount.FindById<BitmapTextNode>("dqAmount");
            _bgStates = _dQtooltipStates.FindById<ControlNode>("bgStates");
            _txtStates = _dQtooltipStates.FindById<ControlNode>("txtStates");
            _dQLevelOpen = _txtStates.FindById<MultilineBitmapTextNode>("DQLevelOpen");
            _freeTxt = _txtStates.FindById<MultilineBitmapTextNode>("freeTxt");
            // The base call runs last, after every field has been assigned.
            base.InitializeComponents();
        }
    }
}

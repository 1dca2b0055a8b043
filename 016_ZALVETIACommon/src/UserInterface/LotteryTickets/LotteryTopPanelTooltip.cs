/*
 * Shows a lottery tooltip with the player's ticket progress toward a ball tier. InitializeTooltip
 * looks up the ball's visual state in a dictionary filled by OnInitialize, then fills the progress
 * bar, the range text and the ticket value text. SetBallType must run before SetProgress, because
 * SetProgress reads the gold flag that SetBallType sets. ShowAsync starts a linear fill of the bar
 * from zero up to the value SetProgress left on it, then posts the show event to the tooltip's
 * state machine. Each scene node used here is looked up by id in InitializeComponents.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using ZALVETIA.Common.Model.Utils;
using ZALVETIA.Common.UserInterface.LotteryTickets.Models;
using JetBrains.Annotations;
using Evtero;
using Evtero.Ext;
using Evtero.Fsm;
using Evtero.Scene.V3;
using Evtero.Scene.V3.Widgets;
using Evtero.Utils;
using Slots.Common;
using Slots.Common.Scene.Resources;
using Slots.Common.Screen;
using Slots.Common.Utils;

namespace ZALVETIA.Common.UserInterface.LotteryTickets
{
    [SceneResource("Lottery/TopPanelTooltip/Tooltip.object", SceneAspect.None)]
    public class LotteryTopPanelTooltip : UiControl
    {
        #region Constants

        /// <summary>
        /// The first placeholder takes the current ticket count and the second takes the maximum,
        /// each already turned into short notation.
        /// </summary>
        private const string ProgressFormat = "{0}/{1}"; 
        /// <summary>
        /// Length of the progress-bar fill in milliseconds, passed to the animator as
        /// durationMilliseconds.
        /// </summary>
        private const int AnimationTime = 1500;
        #endregion
        
        #region Fields

        /// <summary>
        /// True only when the active ball is Yellow. SetProgress reads it to choose between a full
        /// bar and a computed fraction.
        /// </summary>
        private bool _isInGoldState;
        /// <summary>
        /// Holds one visual-state bundle per ball type, added in OnInitialize for Blue, Red and
        /// Yellow. An id with no entry changes neither the visuals nor the gold flag.
        /// </summary>
        private readonly Dictionary<BallTypes, UiBallState> _uiBallStates;
        /// <summary>
        /// Driven by the game's frame pulse and released in Dispose.
        /// </summary>
        private readonly Animator _animator;
        #endregion
        
        #region SceneObjects
        
        [SceneObjectAutoInit, CanBeNull] protected ControlNode _tooltip;
        [SceneObjectAutoInit, CanBeNull] protected ControlNode _ballTxt;
        [SceneObjectAutoInit, CanBeNull] protected ProgressBarNode _pBar;
        [SceneObjectAutoInit, CanBeNull] protected ControlNode _balls;
        [SceneObjectAutoInit, CanBeNull] protected ButtonNode _btnInfo;
        [SceneObjectAutoInit, CanBeNull] protected BitmapTextNode _value;
        [SceneObjectAutoInit, CanBeNull] protected ContainerNode _timerHolder;
        [SceneObjectAutoInit, CanBeNull] protected ControlNode _skin;
        [SceneObjectAutoInit, CanBeNull] protected ControlNode _txtRange;
        [SceneObjectAutoInit, CanBeNull] protected BitmapTextNode _rangeValue;

        #endregion
        
        #region Auto Properties
        
        /// <summary>
        /// True while the tooltip node's state machine is in the "show" state.
        /// </summary>
        public bool IsOpened => _tooltip.IsInState(States.Show);
        #endregion
        
        
        #region Properties
        public ContainerNode TimerHolder => _timerHolder;
        #endregion
        
        #region Initialization

        public LotteryTopPanelTooltip(AbstractNode rootNode, SlotsGame slotsGame) : base(rootNode)
        {
            _uiBallStates = new Dictionary<BallTypes, UiBallState>();
            _animator = new Animator(slotsGame.FramePulse);
            
        }
        
        /// <summary>
        /// A null dto returns early and leaves every node as it was. Otherwise the ball type is set
        /// first so that SetProgress sees the correct gold flag, and the info button is hidden on
        /// each call.
        /// </summary>
        public void InitializeTooltip(BallTypeDto ballTypeDto, long currentTicketValue)
        {
            if (ballTypeDto == null) return;
            
            SetBallType(ballTypeDto.BallTypeId);
            SetProgress(ballTypeDto.MinTicketsValue, ballTypeDto.MaxTicketsValue, ballTypeDto.CurrentUserTicketsValue);
            SetTicketValue(currentTicketValue);
            _btnInfo.Visible = false;
        }
        
        /// <summary>
        /// Reads the bar's current value once as the target, then writes interpolated values from 0
        /// up to that target into the bar over AnimationTime. For example, a bar set to 0.4 drops
        /// to 0 and climbs back to 0.4 over 1500 ms.
        /// </summary>
        public Task PlayAnimationAsync(CancellationToken token)
        {
            return _animator.InterpolateAsync(
                durationMilliseconds: AnimationTime,
                from: 0,
                to: _pBar.Numeric.Value,
                setter: value =>
                {
                    _pBar.Numeric.Value = value;
                },
                interpolator: MathHelper.LinearInterpolation,
                token: token);
        }

        public Task ShowAsync(CancellationToken token)
        {
            // The animation task is started but not returned, so it runs beside the show
            // transition. The caller's token cancels only the animation, because the state event
            // is posted with a default token.
            PlayAnimationAsync(token);
            return _tooltip.PostStateMachineEventAsync(States.Show, default(CancellationToken));
        }

        private void SetBallType(long ballId)
        {
            // The raw id is cast straight to BallTypes, so it must match a member that
            // OnInitialize registered.
            var ballType = (BallTypes)ballId;
            if (_uiBallStates.ContainsKey(ballType))
            {
                var ballState = _uiBallStates[ballType];
                ballState.Activate();
                _isInGoldState = ballState.Type == BallTypes.Yellow;
            }
        }

        private void SetProgress(long minValue, long maxValue, long currentValue)
        {
            // In the gold state the bar is set to full and the range text is left as it was.
            if (_isInGoldState)
            {
                _pBar.Numeric.Value = 1;                
            }
            else
            {
                // The bar is reset to empty first, so a current value at or below the minimum
                // shows an empty bar.
                _pBar.Numeric.Value = 0;

                if (currentValue > minValue)
                {
                    // The fill is a fraction of the maximum, not of the max minus min span. For
                    // example, min 5, max 20 and current 10 give 0.5. The float cast stops integer
                    // division from truncating that result to 0.
                    var newValue = (float)currentValue / maxValue;
                    _pBar.Numeric.Value = newValue;
                }

                var currentValueFormatted = ToFormattedTicketsValue(currentValue);
                var maxValueFormatted = ToFormattedTicketsValue(maxValue);
                _rangeValue.TextRenderer.Text = String.Format(ProgressFormat, currentValueFormatted, maxValueFormatted);    
            }
        }
        
        private string ToFormattedTicketsValue(long value)
        {
            // Both the progress text and the ticket value text go through this one formatter.
            return value.ToShortNotation();
        }
        
        private void SetTicketValue(long ticketValue)
        {
            _value.TextRenderer.Text = ToFormattedTicketsValue(ticketValue);
        }
        
        /// <summary>
        /// Registers the four state actions for each tier: balls, ball text, skin and range text.
        /// Blue and Red share the default range text, while Yellow uses the gold skin and the gold
        /// range text.
        /// </summary>
        protected override void OnInitialize()
        {
            base.OnInitialize();
            
            _uiBallStates.Add(BallTypes.Blue, new UiBallState(Balls_BallsBlue, BallTxt_BallTxtBlue, Skin_BallBlue, TxtRange_Default, BallTypes.Blue));
            _uiBallStates.Add(BallTypes.Red, new UiBallState(Balls_BallsRed, BallTxt_BallTxtRed, Skin_BallRed, TxtRange_Default, BallTypes.Red));
            _uiBallStates.Add(BallTypes.Yellow, new UiBallState(Balls_BallsYellow, BallTxt_BallTxtYellow, Skin_BallGold, TxtRange_BallGoldTxt, BallTypes.Yellow));
        }

        protected override void Dispose(bool disposing)
        {
            _animator.Dispose();
            base.Dispose(disposing);
        }
        #endregion

        #region Controls


        /// <summary>
        /// Each of these methods sends one event, named in States, synchronously to a single node's
        /// state machine.
        /// </summary>
        public void Tooltip_Default()
        {
            _tooltip.StateMachine.SendEvent(States.Default);
        }

        public void Tooltip_Show()
        {
            _tooltip.StateMachine.SendEvent(States.Show);
        }

        public void Tooltip_Hide()
        {
            _tooltip.StateMachine.SendEvent(States.Hide);
        }

        public void BallTxt_BallTxtBlue()
        {
            _ballTxt.StateMachine.SendEvent(States.BallTxtBlue);
        }

        public void BallTxt_BallTxtRed()
        {
            _ballTxt.StateMachine.SendEvent(States.BallTxtRed);
        }

        public void BallTxt_BallTxtYellow()
        {
            _ballTxt.StateMachine.SendEvent(States.BallTxtYellow);
        }

        public void Skin_BallBlue()
        {
            _skin.StateMachine.SendEvent(States.BallBlue);
        }

        public void Skin_BallRed()
        {
            _skin.StateMachine.SendEvent(States.BallRed);
        }

        public void Skin_BallGold()
        {
            _skin.StateMachine.SendEvent(States.BallGold);
        }

        public void TxtRange_Default()
        {
            _txtRange.StateMachine.SendEvent(States.Default);
        }

        public void TxtRange_BallGoldTxt()
        {
            _txtRange.StateMachine.SendEvent(States.BallGoldTxt);
        }

        public void Balls_BallsReset()
        {
            _balls.StateMachine.SendEvent(States.BallsReset);
        }

        public void Balls_BallsBlue()
        {
            _balls.StateMachine.SendEvent(States.BallsBlue);
        }

        public void Balls_BallsRed()
        {
            _balls.StateMachine.SendEvent(States.BallsRed);
        }

        public void Balls_BallsYellow()
        {
            _balls.StateMachine.SendEvent(States.BallsYellow);
        }

        public void BtnInfo_Up()
        {
            _btnInfo.StateMachine.SendEvent(States.Up);
        }


        /// <summary>
        /// These strings must match the state and event ids defined in the Tooltip.object scene.
        /// </summary>
        public static class States
        {
            public const string Default = "default";
            public const string Show = "show";
            public const string Hide = "hide";
            public const string BallTxtBlue = "ballTxtBlue";
            public const string BallTxtRed = "ballTxtRed";
            public const string BallTxtYellow = "ballTxtYellow";
            public const string BallBlue = "ballBlue";
            public const string BallRed = "ballRed";
            public const string BallGold = "ballGold";
            public const string BallGoldTxt = "ballGoldTxt";
            public const string BallsReset = "ballsReset";
            public const string BallsBlue = "ballsBlue";
            public const string BallsRed = "ballsRed";
            public const string BallsYellow = "ballsYellow";
            public const string Up = "up";
        }
        
        #endregion

        /// <summary>
        /// Nodes are found in parent-to-child order. Most sit under tooltip, while Skin and
        /// txtRange sit under pBar and rangeValue sits under txtRange, so each parent must be found
        /// before its children.
        /// </summary>
        protected override void InitializeComponents()
        {
            _tooltip = _sceneObject.FindById<ControlNode>("tooltip");
            _ballTxt = _tooltip.FindById<ControlNode>("ballTxt");
            _pBar = _tooltip.FindById<ProgressBarNode>("pBar");
            _balls = _tooltip.FindById<ControlNode>("balls");
            _btnInfo = _tooltip.FindById<ButtonNode>("btnInfo");
            _value = _tooltip.FindById<BitmapTextNode>("value");
            _timerHolder = _tooltip.FindById<ContainerNode>("timerHolder");
            _skin = _pBar.FindById<ControlNode>("Skin");
            _txtRange = _pBar.FindById<ControlNode>("txtRange");
            _rangeValue = _txtRange.FindById<BitmapTextNode>("rangeValue");
            
            base.InitializeComponents();
        }
    }
}

/*
 * Drives a countdown display with two layouts: days and hours, or zero-padded hours, minutes and
 * seconds. Each setter writes its numbers, switches the Type node to its layout and posts a colour
 * event only when the colour node is not already in the requested state. HideTimerAsync returns a
 * task that completes with the "hide_timer" transition, while the other control methods send their
 * events synchronously. Nodes are found in parent-to-child order in InitializeComponents.
 */
using Evtero.Ext;
using Evtero.Fsm;
using Evtero.Scene.V3;
using JetBrains.Annotations;
using Slots.Common.Scene.Resources;
using Slots.Common;
using Slots.Common.Screen;
using System.Threading.Tasks;

namespace ZALVETIA.Common.UserInterface.LotteryTickets
{
    [SceneResource("Lottery/TopPanelTooltip/Timer.object", SceneAspect.None)]
    public class LotteryTopPanelTooltipTimer : UiControl
    {
        /// <summary>
        /// Pads a number to at least two digits, so 7 becomes "07" while 123 stays "123".
        /// </summary>
        private const string Format = "D2";

        #region SceneObjects
        [SceneObjectAutoInit, CanBeNull] protected ControlNode _timer;
        [SceneObjectAutoInit, CanBeNull] protected ControlNode _type;
        [SceneObjectAutoInit, CanBeNull] protected ControlNode _hourlyColor;
        [SceneObjectAutoInit, CanBeNull] protected ControlNode _dailyColor;
        [SceneObjectAutoInit, CanBeNull] protected MultilineBitmapTextNode _hourlyHours;
        [SceneObjectAutoInit, CanBeNull] protected MultilineBitmapTextNode _hourlyMinutes;
        [SceneObjectAutoInit, CanBeNull] protected MultilineBitmapTextNode _hourlySeconds;
        [SceneObjectAutoInit, CanBeNull] protected BitmapTextNode _dailyDays;
        [SceneObjectAutoInit, CanBeNull] protected BitmapTextNode _dailyHours;

        #endregion

        #region Initialization

        public LotteryTopPanelTooltipTimer(AbstractNode rootNode) : base(rootNode)
        {
        }
        #endregion

        #region Controls

        /// <summary>
        /// Days and hours are written without padding. The daily layout is selected on every call,
        /// but the colour state is posted only when it differs from the active one, so calling this
        /// on every tick does not re-post the same colour.
        /// </summary>
        public void SetDaysTimer(int days, int hours, string colorState)
        {
            _dailyDays.TextRenderer.Text = days.ToString();
            _dailyHours.TextRenderer.Text = hours.ToString();
            
            Type_Daily();
            if (_dailyColor.GetActiveStateId() != colorState)
            {
                _dailyColor.PostStateMachineEvent(colorState);
            }
        }
        /// <summary>
        /// Each value is padded to two digits, so 1, 5 and 9 show as "01", "05" and "09". Otherwise
        /// this follows the same layout and colour-change rule as SetDaysTimer, applied to the
        /// hourly nodes.
        /// </summary>
        public void SetHoursTimer(int hours, int minutes,int seconds, string colorState)
        {
            _hourlyHours.TextRenderer.Text = hours.ToString(Format);
            _hourlyMinutes.TextRenderer.Text = minutes.ToString(Format);
            _hourlySeconds.TextRenderer.Text = seconds.ToString(Format);
            
            Type_Hourly();
            if (_hourlyColor.GetActiveStateId() != colorState)
            {
                _hourlyColor.PostStateMachineEvent(colorState);
            }
        }
        
        /// <summary>
        /// Lets the caller await the hide transition. It is posted with a default token, so it
        /// cannot be cancelled from here.
        /// </summary>
        public Task HideTimerAsync()
        {
            return _timer.PostStateMachineEventAsync(States.HideTimer, default);
        }
        
        #endregion
        
        #region Controls

        public void Timer_Init()
        {
            _timer.StateMachine.SendEvent(States.Init);
        }
        
        public void Timer_ShowTimer()
        {
            _timer.StateMachine.SendEvent(States.ShowTimer);
        }
        
        public void Timer_HideTimer()
        {
            _timer.StateMachine.SendEvent(States.HideTimer);
        }
        
        public void Timer_EndTimer()
        {
            _timer.StateMachine.SendEvent(States.EndTimer);
        }
        
        public void Type_Hourly()
        {
            _type.StateMachine.SendEvent(States.Hourly);
        }
        
        public void Type_Daily()
        {
            _type.StateMachine.SendEvent(States.Daily);
        }
        
        public void HourlyColor_Green()
        {
            _hourlyColor.StateMachine.SendEvent(States.Green);
        }
        
        public void HourlyColor_Orange()
        {
            _hourlyColor.StateMachine.SendEvent(States.Orange);
        }
        
        public void HourlyColor_Red()
        {
            _hourlyColor.StateMachine.SendEvent(States.Red);
        }
        
        public void DailyColor_Green()
        {
            _dailyColor.StateMachine.SendEvent(States.Green);
        }
        
        public void DailyColor_Orange()
        {
            _dailyColor.StateMachine.SendEvent(States.Orange);
        }
        
        public void DailyColor_Red()
        {
            _dailyColor.StateMachine.SendEvent(States.Red);
        }
        

        #endregion
        
        #region States Classes
        /// <summary>
        /// These strings must match the state and event ids in the Timer.object scene. Green,
        /// Orange and Red are shared by both colour nodes.
        /// </summary>
        public static class States
        {
            public const string Init = "init";
            public const string ShowTimer = "show_timer";
            public const string HideTimer = "hide_timer";
            public const string EndTimer = "end_timer";
            public const string Hourly = "hourly";
            public const string Daily = "daily";
            public const string Green = "green";
            public const string Orange = "orange";
            public const string Red = "red";
            
        }
        #endregion
        
        /// <summary>
        /// Type sits under timer, the colour nodes sit under Type, and the text nodes sit under
        /// their colour node, so the lookups must stay in this order.
        /// </summary>
        protected override void InitializeComponents()
        {
            _timer = _sceneObject.FindById<ControlNode>("timer");
            _type = _timer.FindById<ControlNode>("Type");
            _hourlyColor = _type.FindById<ControlNode>("HourlyColor");
            _dailyColor = _type.FindById<ControlNode>("DailyColor");
            _hourlyHours = _hourlyColor.FindById<MultilineBitmapTextNode>("HourlyHours");
            _hourlyMinutes = _hourlyColor.FindById<MultilineBitmapTextNode>("HourlyMinutes");
            _hourlySeconds = _hourlyColor.FindById<MultilineBitmapTextNode>("HourlySeconds");
            _dailyDays = _dailyColor.FindById<BitmapTextNode>("DailyDays");
            _dailyHours = _dailyColor.FindById<BitmapTextNode>("DailyHours");

            base.InitializeComponents();
        }
    }
}

/*
 * Binds the indicator scene's nodes to the shared chase-indicator behaviour and turns each
 * base-class hook into a state-machine event on one of those nodes. InitializeComponents looks the
 * nodes up, and the property overrides hand the indicator, progress bar, state control and button
 * to the base. Null or false is returned for the text, icon, coin and toaster features this scene
 * does not have. Showing, tooltip, hiding and sliding all go through the _indicatorStates machine.
 * Pressed feedback goes to _indicatorMc, and active or completed status goes to _state.
 */
using System.Threading;
using System.Threading.Tasks;
using Evtero.Ext;
using Evtero.Fsm;
using Evtero.Scene.V3;
using Evtero.Scene.V3.Widgets;
using Slots.Common.Scene.Resources;
using ZALVETIA.Common.UI.UserInterface.Challenges.Chase;

namespace ZALVETIA.Common.UI.UserInterface.Challenges.AutumnChase
{
    [SceneResource("AutumnChase/ChallengeIndicator/sceneIndicators.object")]
    public class AutumnChaseIndicatorScreen : ChallengeChaseIndicatorScreenBase
    {
        #region GeneratedUiSections

        #region GeneratedStateMachine

        /// <summary>
        /// Each helper discards the result of SendEvent, so a caller cannot wait for the
        /// transition; HideAsync and SwipeIndicatorInternalAsync use PostStateMachineEventAsync
        /// when a Task is needed.
        /// </summary>
        public void IndicatorStates_Init() => _indicatorStates.StateMachine.SendEvent("init");

        public void IndicatorStates_Show() => _indicatorStates.StateMachine.SendEvent("show");

        public void IndicatorStates_Pulse() => _indicatorStates.StateMachine.SendEvent("pulse");

        public void IndicatorStates_Hide() => _indicatorStates.StateMachine.SendEvent("hide");

        public void IndicatorStates_Tooltip() => _indicatorStates.StateMachine.SendEvent("tooltip");

        public void IndicatorStates_SlideHide() => _indicatorStates.StateMachine.SendEvent("slide_hide");

        public void IndicatorStates_SlideShow() => _indicatorStates.StateMachine.SendEvent("slide_show");

        public void IndicatorStates_Progress() => _indicatorStates.StateMachine.SendEvent("progress");

        public void IndicatorMc_Regular() => _indicatorMc.StateMachine.SendEvent("regular");

        public void IndicatorMc_Pressed() => _indicatorMc.StateMachine.SendEvent("pressed");

        public void State_Active() => _state.StateMachine.SendEvent("active");

        public void State_Completed() => _state.StateMachine.SendEvent("completed");

        public void ChestIndicator_Off() => _chestIndicator.StateMachine.SendEvent("off");

        public void ChestIndicator_Phoenix() => _chestIndicator.StateMachine.SendEvent("phoenix");

        public void ChestIndicator_Griffin() => _chestIndicator.StateMachine.SendEvent("griffin");

        public void IndicatorButton_Up() => _indicatorButton.StateMachine.SendEvent("up");

        /// <summary>
        /// These constants repeat the event literals but are not used by the helpers above, so
        /// renaming an event in the scene means editing both places.
        /// </summary>
        public static class States
        {
            public const string Init = "init";
            public const string Show = "show";
            public const string Pulse = "pulse";
            public const string Hide = "hide";
            public const string Tooltip = "tooltip";
            public const string SlideHide = "slide_hide";
            public const string SlideShow = "slide_show";
            public const string Progress = "progress";
            public const string Regular = "regular";
            public const string Pressed = "pressed";
            public const string Active = "active";
            public const string Completed = "completed";
            public const string Off = "off";
            public const string Phoenix = "phoenix";
            public const string Griffin = "griffin";
            public const string Up = "up";
        }

        #endregion GeneratedStateMachine

        /// <summary>
        /// All of these stay null until InitializeComponents runs, and every overridden property
        /// below reads them directly.
        /// </summary>
        protected WidgetNode _indicatorStates;
        protected ContainerNode _badges;
        protected ControlNode _indicatorMc;
        protected ControlNode _chestIndicator;
        protected ButtonNode _indicatorButton;
        protected WidgetNode _indicator;
        protected ProgressBarNode _progressBadge;
        protected ControlNode _state;
        protected ContainerNode _indicatorBg;

        #endregion GeneratedUiSections
    
        public AutumnChaseIndicatorScreen(ContainerNode node) : base(node)
        {
        }

        public override WidgetNode Indicator => _indicator;

        protected override ProgressBarNode ProgressBar => _progressBadge;

        /// <summary>
        /// This scene has no mission-complete text, icon holder or coin label, so the base receives
        /// null for all three.
        /// </summary>
        protected override BitmapTextNode TextMissionCompete => null;

        protected override ContainerNode IconHolder => null;

        protected override BitmapTextNode Coins => null;

        /// <summary>
        /// Kept consistent with ShowToasterAsync below, which does nothing.
        /// </summary>
        protected override bool ToastersAvailable => false;

        protected override ControlNode IndicatorStates => _indicatorStates;

        protected override ButtonNode IndicatorShowButton => _indicatorButton;

        /// <summary>
        /// The show event goes to the state machine before the base logic runs. The method is void,
        /// so callers cannot await the show.
        /// </summary>
        public override void ShowAsync(CancellationToken token)
        {
            IndicatorStates_Show();
            base.ShowAsync(token);
        }

        /// <summary>
        /// Always returns true once the tooltip event has been sent.
        /// </summary>
        public override bool ShowTooltip()
        {
            IndicatorStates_Tooltip();
            return true;
        }

        /// <summary>
        /// Does not call the base; the returned task is the one from posting "hide" with the
        /// caller's token.
        /// </summary>
        public override Task HideAsync(CancellationToken token)
        {
            return IndicatorStates.PostStateMachineEventAsync("hide", token);
        }

        protected override Task SwipeIndicatorInternalAsync(bool hide, CancellationToken token)
        {
            // For example, hide = true posts "slide_hide" and hide = false posts "slide_show",
            // both on the same machine as show and hide.
            return IndicatorStates.PostStateMachineEventAsync(hide ? "slide_hide" : "slide_show", token);
        }

        protected override void StateActive()
        {
            State_Active();
        }

        protected override void StateCompleted()
        {
            State_Completed();
        }

        /// <summary>
        /// No event is sent, so _state keeps whatever state it was last put in.
        /// </summary>
        protected override void StateNotAvailable()
        {
        }

        /// <summary>
        /// Pressed-on sends "pressed" and pressed-off sends "regular" to the same IndicatorMc
        /// machine.
        /// </summary>
        protected override void IndicatorPressedOnState()
        {
            IndicatorMc_Pressed();
        }

        protected override void IndicatorPressedOffState()
        {
            IndicatorMc_Regular();
        }

        /// <summary>
        /// Returns an already completed task, so awaiting a toaster never blocks.
        /// </summary>
        protected override Task ShowToasterAsync(CancellationToken token)
        {
            return Task.CompletedTask;
        }

        /// <summary>
        /// The null-conditional covers disposal before InitializeComponents has set
        /// _indicatorStates. The machine is stopped only on explicit disposal, before base disposal
        /// runs.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                IndicatorStates?.StateMachine.Stop();
            }
            base.Dispose(disposing);
        }

        #region GeneratedUiSections

        /// <summary>
        /// The order matters because each lookup searches under a node found just before it: Badges
        /// under indicatorStates, Indicator under IndicatorMc, ProgressBadge under Indicator, and
        /// IndicatorBg under ProgressBadge. base.InitializeComponents runs last, so the base
        /// already sees the filled fields through the overrides.
        /// </summary>
        protected override void InitializeComponents()
        {
            _indicatorStates = _sceneObject.FindById<WidgetNode>("indicatorStates");
            _badges = _indicatorStates.FindById<ContainerNode>("Badges");
            _indicatorMc = _badges.FindById<ControlNode>("IndicatorMc");
            _chestIndicator = _badges.FindById<ControlNode>("chestIndicator");
            _indicatorButton = _badges.FindById<ButtonNode>("IndicatorButton");
            _indicator = _indicatorMc.FindById<WidgetNode>("Indicator");
            _progressBadge = _indicator.FindById<ProgressBarNode>("ProgressBadge");
            _state = _indicator.FindById<ControlNode>("state");
            _indicatorBg = _progressBadge.FindById<ContainerNode>("IndicatorBg");
            base.InitializeComponents();
        }

        #endregion GeneratedUiSections
    }
}

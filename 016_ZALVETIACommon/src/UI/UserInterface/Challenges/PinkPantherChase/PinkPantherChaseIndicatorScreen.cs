/*
 * Binds a chase-challenge indicator overlay scene to the shared indicator base class by looking up
 * named nodes in InitializeComponents and exposing them through the base's overridden properties.
 * Show, hide, slide, tooltip, pressed and active or completed changes are all string events from
 * States, sent to the state machines of those nodes. The async transitions await
 * PostStateMachineEventAsync on the indicatorStates node, while the public helper methods call
 * SendEvent without waiting. Mission text, icon holder, coins and toasters are opted out by
 * returning null, false or a completed task. The fields stay null until InitializeComponents runs,
 * so the helpers dereference null if called earlier.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using ZALVETIA.Common.UI.UserInterface.Challenges.Chase;
using Evtero.Ext;
using Evtero.Fsm;
using Evtero.Scene.V3;
using Evtero.Scene.V3.Widgets;
using Slots.Common.Scene.Resources;

namespace ZALVETIA.Common.UI.UserInterface.Challenges.PinkPantherChase
{
    [DynamicSceneResource("{PinkPantherChase}/Indicator/sceneIndicators.object", SceneAspect.Overlay)]
    public class PinkPantherChaseIndicatorScreen : ChallengeChaseIndicatorScreenBase
    {
        /// <summary>
        /// Event names shared by several nodes' state machines, so which node receives a constant
        /// decides its meaning: Up goes to the button, while Off, Phoenix and Griffin go to the
        /// chest indicator.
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

        protected WidgetNode _indicatorStates;

        protected ContainerNode _badges;

        protected ControlNode _indicatorMc;

        protected ControlNode _chestIndicator;

        protected ButtonNode _indicatorButton;

        protected WidgetNode _indicator;

        protected ProgressBarNode _progressBadge;

        protected ControlNode _state;

        protected ContainerNode _indicatorBg;

        public PinkPantherChaseIndicatorScreen(ContainerNode node) : base(node)
        {
        }

        /// <summary>
        /// Indicator is the inner widget under IndicatorMc, not the outer indicatorStates widget,
        /// which is exposed separately as IndicatorStates.
        /// </summary>
        public override WidgetNode Indicator => _indicator;

        protected override ProgressBarNode ProgressBar => _progressBadge;

        /// <summary>
        /// No nodes are looked up for mission text, icon holder or coins, so the base receives null
        /// for each of them.
        /// </summary>
        protected override BitmapTextNode TextMissionCompete => null;

        protected override ContainerNode IconHolder => null;

        protected override BitmapTextNode Coins => null;

        protected override bool ToastersAvailable => false;

        protected override ControlNode IndicatorStates => _indicatorStates;

        protected override ButtonNode IndicatorShowButton => _indicatorButton;

        /// <summary>
        /// Show is sent and handled before the base show logic starts; since the method returns
        /// void, nothing waits for the animation to finish.
        /// </summary>
        public override void ShowAsync(CancellationToken token)
        {
            IndicatorStates_Show();
            base.ShowAsync(token);
        }

        /// <summary>
        /// The tooltip event is fired without waiting, and true is returned on every call.
        /// </summary>
        public override bool ShowTooltip()
        {
            IndicatorStates_Tooltip();

            return true;
        }

        /// <summary>
        /// Hiding skips the base class and completes when the indicatorStates machine has handled
        /// Hide, or ends with the token's cancellation.
        /// </summary>
        public override Task HideAsync(CancellationToken token)
        {
            return IndicatorStates.PostStateMachineEventAsync(States.Hide, token);
        }

        /// <summary>
        /// For example, hide = true posts slide_hide, and hide = false posts slide_show.
        /// </summary>
        protected override Task SwipeIndicatorInternalAsync(bool hide, CancellationToken token)
        {
            var state = hide ? States.SlideHide : States.SlideShow;

            return IndicatorStates.PostStateMachineEventAsync(state, token);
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
        /// Not-available has no visual of its own here, so the state node keeps whatever event it
        /// last received.
        /// </summary>
        protected override void StateNotAvailable()
        {
        }

        /// <summary>
        /// Pressed and regular visuals go to the IndicatorMc state machine, not to the button node.
        /// </summary>
        protected override void IndicatorPressedOnState()
        {
            IndicatorMc_Pressed();
        }

        protected override void IndicatorPressedOffState()
        {
            IndicatorMc_Regular();
        }

        protected override Task ShowToasterAsync(CancellationToken token)
        {
            return Task.CompletedTask;
        }

        protected override void Dispose(bool disposing)
        {
            // Only on explicit disposal is the indicatorStates machine stopped before base
            // cleanup; the null-conditional covers disposal before InitializeComponents assigned
            // the field.
            if (disposing)
            {
                IndicatorStates?.StateMachine.Stop();
            }

            base.Dispose(disposing);
        }

        public void IndicatorStates_Init()
        {
            _indicatorStates.StateMachine.SendEvent(States.Init);
        }
        public void IndicatorStates_Show()
        {
            _indicatorStates.StateMachine.SendEvent(States.Show);
        }
        public void IndicatorStates_Pulse()
        {
            _indicatorStates.StateMachine.SendEvent(States.Pulse);
        }
        public void IndicatorStates_Hide()
        {
            _indicatorStates.StateMachine.SendEvent(States.Hide);
        }
        public void IndicatorStates_Tooltip()
        {
            _indicatorStates.StateMachine.SendEvent(States.Tooltip);
        }
        public void IndicatorStates_SlideHide()
        {
            _indicatorStates.StateMachine.SendEvent(States.SlideHide);
        }
        public void IndicatorStates_SlideShow()
        {
            _indicatorStates.StateMachine.SendEvent(States.SlideShow);
        }
        public void IndicatorStates_Progress()
        {
            _indicatorStates.StateMachine.SendEvent(States.Progress);
        }
        public void IndicatorMc_Regular()
        {
            _indicatorMc.StateMachine.SendEvent(States.Regular);
        }
        public void IndicatorMc_Pressed()
        {
            _indicatorMc.StateMachine.SendEvent(States.Pressed);
        }
        public void State_Active()
        {
            _state.StateMachine.SendEvent(States.Active);
        }
        public void State_Completed()
        {
            _state.StateMachine.SendEvent(States.Completed);
        }
        public void ChestIndicator_Off()
        {
            _chestIndicator.StateMachine.SendEvent(States.Off);
        }
        public void ChestIndicator_Phoenix()
        {
            _chestIndicator.StateMachine.SendEvent(States.Phoenix);
        }
        public void ChestIndicator_Griffin()
        {
            _chestIndicator.StateMachine.SendEvent(States.Griffin);
        }
        public void IndicatorButton_Up()
        {
            _indicatorButton.StateMachine.SendEvent(States.Up);
        }
        protected override void InitializeComponents()
        {
            // Each lookup searches inside a node found earlier in this chain, so reordering these
            // lines would dereference a null field; the base runs last so it sees the populated
            // properties.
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
    }
}

/*
 * Drives the Aztec Dig chase indicator by sending named state machine events to nodes found in its
 * scene resource. The overridden properties hand the base class the progress bar, indicator states
 * node, show button and special items holder. The mission text, icon holder and coins nodes are
 * reported as null, and toasters as unavailable. Base hooks for the active, completed and pressed
 * states map to events on the state and IndicatorMc nodes. Show, tooltip, hide and swipe go to the
 * indicatorStates node; hide and swipe post through the awaitable call, so the caller gets a task
 * that the token can cancel.
 */
using System.Threading;
using System.Threading.Tasks;
using ZALVETIA.Common.UI.UserInterface.Challenges.Chase;
using JetBrains.Annotations;
using Evtero.Ext;
using Evtero.Fsm;
using Evtero.Scene.V3;
using Evtero.Scene.V3.Layout;
using Evtero.Scene.V3.Widgets;
using Slots.Common.Scene.Resources;

namespace ZALVETIA.Common.UI.UserInterface.Challenges.AztecDigChase
{
    [SceneResource(
        "AztecDig/ChallengeIndicator/sceneIndicators.object",
        SceneAspect.HeroProduction)]
    public class AztecDigChaseIndicatorScreen : ChallengeChaseIndicatorScreenBase
    {
        protected WidgetNode _indicatorStates;
        protected ContainerNode _badges;
        protected ControlNode _indicatorMc;
        protected ContainerNode _chestIndicator;
        protected ButtonNode _indicatorButton;
        protected WidgetNode _indicator;
        protected ControlNode _specialItemStates;
        protected ProgressBarNode _progressBadge;
        protected ControlNode _state;
        protected LinearLayoutGroupNode _itemsPlaceholder;
        protected ControlNode _stars;
        protected ContainerNode _indicatorBg;

        public AztecDigChaseIndicatorScreen(ContainerNode node) : base(node) { }

        /// <summary>
        /// This returns the inner Indicator widget nested inside IndicatorMc, not the outer Badges
        /// container.
        /// </summary>
        public override WidgetNode Indicator => _indicator;

        protected override ProgressBarNode ProgressBar => _progressBadge;
        /// <summary>
        /// These three return null, so this indicator supplies no mission-complete text, icon
        /// holder or coins text node to the base.
        /// </summary>
        protected override BitmapTextNode TextMissionCompete => null;
        protected override ContainerNode IconHolder => null;
        protected override BitmapTextNode Coins => null;
        /// <summary>
        /// This is false here, which matches ShowToasterAsync returning an already finished task.
        /// </summary>
        protected override bool ToastersAvailable => false;
        protected override ControlNode IndicatorStates => _indicatorStates;
        protected override ButtonNode IndicatorShowButton => _indicatorButton;
        protected override LinearLayoutGroupNode SpecialItemsHolder => _itemsPlaceholder;

        /// <summary>
        /// The show event is sent synchronously to indicatorStates before the base show logic runs
        /// with the same token.
        /// </summary>
        public override void ShowAsync([NotNull] CancellationToken token)
        {
            IndicatorStates_Show();
            base.ShowAsync(token);
        }

        /// <summary>
        /// This returns true after sending the tooltip event, without checking whether the state
        /// machine handled it.
        /// </summary>
        public override bool ShowTooltip()
        {
            IndicatorStates_Tooltip();
            return true;
        }

        /// <summary>
        /// Unlike IndicatorStates_Hide, this posts the event through the awaitable call, so the
        /// returned task lets the caller wait for it and cancel through the token.
        /// </summary>
        public override Task HideAsync(CancellationToken token)
        {
            return _indicatorStates.PostStateMachineEventAsync(States.Hide, token);
        }

        protected override Task SwipeIndicatorInternalAsync(bool hide, CancellationToken token)
        {
            // A hide value of true picks slide_hide and false picks slide_show; for example,
            // SwipeIndicatorInternalAsync(false, token) posts slide_show to indicatorStates.
            var hideAnimation = hide ? States.SlideHide : States.SlideShow;
            return _indicatorStates.PostStateMachineEventAsync(hideAnimation, token);
        }

        protected override void StateActive()
        {
            State_Active();
        }

        protected override void StateCompleted()
        {
            State_Completed();
        }

        protected override void StateNotAvailable()
        {}

        /// <summary>
        /// Pressed and released both target the IndicatorMc node rather than the button itself,
        /// sending pressed and regular respectively.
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

        /// <summary>
        /// The indicatorStates state machine is stopped only on explicit disposal, before the base
        /// releases its resources. The null-conditional covers a screen whose components were never
        /// looked up.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                IndicatorStates?.StateMachine.Stop();
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Each public helper below sends one event from States synchronously to a single node's
        /// state machine. The event name must exist in that node's scene states.
        /// </summary>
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

        public void SpecialItemStates_OneItem()
        {
            _specialItemStates.StateMachine.SendEvent(States.OneItem);
        }

        public void SpecialItemStates_OtherItems()
        {
            _specialItemStates.StateMachine.SendEvent(States.OtherItems);
        }

        /// <summary>
        /// The Stars helpers each send one of six events, from default through five, to the stars
        /// node nested in specialItemStates.
        /// </summary>
        public void Stars_Default()
        {
            _stars.StateMachine.SendEvent(States.Default);
        }

        public void Stars_One()
        {
            _stars.StateMachine.SendEvent(States.One);
        }

        public void Stars_Two()
        {
            _stars.StateMachine.SendEvent(States.Two);
        }

        public void Stars_Three()
        {
            _stars.StateMachine.SendEvent(States.Three);
        }

        public void Stars_Four()
        {
            _stars.StateMachine.SendEvent(States.Four);
        }

        public void Stars_Five()
        {
            _stars.StateMachine.SendEvent(States.Five);
        }

        /// <summary>
        /// Only the Up event is sent to the button here; the pressed look comes from IndicatorMc
        /// instead.
        /// </summary>
        public void IndicatorButton_Up()
        {
            _indicatorButton.StateMachine.SendEvent(States.Up);
        }

        protected override void InitializeComponents()
        {
            // These lookups follow the scene nesting, so each parent must be resolved before its
            // children. indicatorStates holds Badges, which holds IndicatorMc, chestIndicator and
            // IndicatorButton. Indicator sits in IndicatorMc and contains ProgressBadge and state.
            // specialItemStates sits in chestIndicator and contains itemsPlaceholder and stars.
            _indicatorStates = _sceneObject.FindById<WidgetNode>("indicatorStates");
            _badges = _indicatorStates.FindById<ContainerNode>("Badges");
            _indicatorMc = _badges.FindById<ControlNode>("IndicatorMc");
            _chestIndicator = _badges.FindById<ContainerNode>("chestIndicator");
            _indicatorButton = _badges.FindById<ButtonNode>("IndicatorButton");
            _indicator = _indicatorMc.FindById<WidgetNode>("Indicator");
            _specialItemStates = _chestIndicator.FindById<ControlNode>("specialItemStates");
            _progressBadge = _indicator.FindById<ProgressBarNode>("ProgressBadge");
            _state = _indicator.FindById<ControlNode>("state");
            _itemsPlaceholder =
                _specialItemStates.FindById<LinearLayoutGroupNode>("itemsPlaceholder");
            _stars = _specialItemStates.FindById<ControlNode>("stars");
            _indicatorBg = _progressBadge.FindById<ContainerNode>("IndicatorBg");
            // The base initialization runs only after every field above is set, since the
            // overridden properties read these fields.
            base.InitializeComponents();
        }

        /// <summary>
        /// The same constant can target different nodes; for example, Up goes to the button and
        /// Hide goes to indicatorStates.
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
            public const string OneItem = "oneItem";
            public const string OtherItems = "otherItems";
            public const string Default = "default";
            public const string One = "one";
            public const string Two = "two";
            public const string Three = "three";
            public const string Four = "four";
            public const string Five = "five";
            public const string Up = "up";
        }
    }
}

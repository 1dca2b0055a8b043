/*
 * Wraps the feature blast scene, finding its container, button, logo and tooltip nodes when the
 * base control initializes its components, and turns each method call into an event on one node's
 * state machine. Load must run after that lookup, since it subscribes to the logo's and button's
 * clicks and re-raises them as LogoClicked and ButtonClicked. The container's start look is
 * awaited and then raises StartActionDone. The active, inactive, up and disabled looks are sent
 * without waiting. The tooltip's show and hide hand back the posted event's task.
 */
using System;
using System.Threading.Tasks;
using Evtero.Ext;
using Evtero.Fsm;
using Evtero.Scene.V3;
using Evtero.Scene.V3.Widgets;
using Slots.Common.Scene.Resources;
using Slots.Common.Screen;

namespace ZALVETIA.Machines.Slot.FeatureBlast
{
    /// <summary>
    /// The feature blast panel's scene: a container whose state machine plays the start, active and inactive looks
    /// (the start look's "done" tells its end), the blast button, the logo and the tooltip.
    /// </summary>
    [SceneResource("Slot/featureBlast.object")]
    public class FeatureBlastUiControl : UiControl, IFeatureBlastItem
    {
        /// <summary>
        /// Event names for the nodes' state machines: Start, Active and Inactive go to the
        /// container, Up and Disable to the button, Show and Hide to the tooltip.
        /// </summary>
        public static class States
        {
            public const string Start = "start";
            public const string Active = "active";
            public const string Inactive = "inactive";
            public const string Up = "up";
            public const string Disable = "disable";
            public const string Show = "show";
            public const string Hide = "hide";
        }

        private ControlNode _container;
        private ButtonNode _button;
        private ButtonNode _logo;
        private ControlNode _tooltip;

        public FeatureBlastUiControl(ContainerNode root)
            : base(root)
        {
        }

        public event Action LogoClicked;

        public event Action ButtonClicked;

        public event Action StartActionDone;

        /// <summary>Finds the panel's nodes and hears its logo and button.</summary>
        public void Load()
        {
            // Each call to Load adds one more handler, so calling it twice raises each event twice
            // per click.
            _logo.Clicked += () => LogoClicked?.Invoke();
            _button.Clicked += () => ButtonClicked?.Invoke();
        }

        /// <summary>
        /// As async void, it gives callers nothing to await, so StartActionDone is their only
        /// signal that the start look has ended.
        /// </summary>
        public async void FeatureBlastContainer_Start()
        {
            await _container.PostStateMachineEventAsync(States.Start);
            StartActionDone?.Invoke();
        }

        public void FeatureBlastContainer_Active()
        {
            // SendEvent returns at once and does not wait for the look to play, unlike the start
            // and tooltip calls.
            _container.StateMachine.SendEvent(States.Active);
        }

        public void FeatureBlastContainer_Inactive()
        {
            _container.StateMachine.SendEvent(States.Inactive);
        }

        public void FeatureBlastButton_Up()
        {
            _button.StateMachine.SendEvent(States.Up);
        }

        public void FeatureBlastButton_Disable()
        {
            _button.StateMachine.SendEvent(States.Disable);
        }

        /// <summary>
        /// Callers can await this to act once the tooltip's show animation has finished.
        /// </summary>
        public Task ShowTooltipAsync()
        {
            return _tooltip.PostStateMachineEventAsync(States.Show);
        }

        public Task HideTooltipAsync()
        {
            return _tooltip.PostStateMachineEventAsync(States.Hide);
        }

        protected override void InitializeComponents()
        {
            _container = _sceneObject.FindById<ControlNode>("featureBlastContainer");
            _button = _sceneObject.FindById<ButtonNode>("featureBlastButton");
            _logo = _sceneObject.FindById<ButtonNode>("featureBlastLogo");
            _tooltip = _sceneObject.FindById<ControlNode>("featureBlastTooltip");
            base.InitializeComponents();
        }
    }
}

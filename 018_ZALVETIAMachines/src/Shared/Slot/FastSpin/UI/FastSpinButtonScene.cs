using System;
using Evtero.Ext;
using Evtero.Scene.V3;
using Evtero.Scene.V3.Widgets;
using Slots.Common.Scene.Resources;
using Slots.Common.Screen;

namespace ZALVETIA.Machines.Shared.Slot.FastSpin.UI
{
    /// <summary>
    /// The fast spin button's scene in the footer's holder (an invented path): its button and the animation that shows
    /// the button's state (idle: fast spins off, active: on, spin: a fast spin runs, disabled).
    /// </summary>
    [SceneResource("FastSpin/sceneFastSpinButton.object")]
    public class FastSpinButtonScene : UiControl
    {
        public const string IdleState = "idle";
        public const string ActiveState = "active";
        public const string SpinState = "spin";
        public const string DisabledState = "disabled";

        private ButtonNode _button;
        private ControlNode _animation;

        public FastSpinButtonScene(AbstractNode root) : base(root)
        {
        }

        /// <summary>While set, the button takes no click (a feature of the slot plays).</summary>
        public bool SpinButtonDisabled { get; set; }

        /// <summary>The state the button shows.</summary>
        public string State { get; private set; } = IdleState;

        public event Action Clicked
        {
            add { if (_button != null) _button.Clicked += value; }
            remove { if (_button != null) _button.Clicked -= value; }
        }

        protected override void InitializeComponents()
        {
            _button = _sceneObject.FindById<ButtonNode>("fast_spin_button");
            _animation = _sceneObject.FindById<ControlNode>("fast_spin_anim");
            base.InitializeComponents();
        }

        public void SetState(string state)
        {
            State = state;
            if (_button != null)
            {
                _button.Disabled = state == DisabledState;
            }
            if (_animation?.StateMachine != null)
            {
                _animation.PostStateMachineEvent(state);
            }
        }
    }
}

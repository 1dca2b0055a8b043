/*
 * Shows and hides the St Patrick chase's double phoenix tooltip by sending named events to one
 * state-machine node in its scene. Show and Hide only send those events, so InitializeComponents
 * must have found the node before either is called.
 */
using Evtero.Fsm;
using Evtero.Scene.V3;
using Slots.Common.Scene.Resources;
using ZALVETIA.Common.UI.UserInterface.Challenges.Chase;

namespace ZALVETIA.Common.UI.UserInterface.Challenges.StPatrickChase
{
    /// <summary>
    /// The St Patrick chase's double phoenix tooltip: shown and hidden through its scene's states.
    /// </summary>
    [SceneResource("StPatrickChase/StPatrickChasePopup/doublePhoenixTooltip.object")]
    public class StPatrickChaseDoublePhoenixTooltipUiControl : ChallengeChaseDoublePhoenixTooltipUiControlBase
    {
        protected ControlNode _tooltipStates;

        public StPatrickChaseDoublePhoenixTooltipUiControl(AbstractNode rootNode) : base(rootNode)
        {
        }

        public override void Show() => _tooltipStates.StateMachine.SendEvent(States.Show);

        public override void Hide() => _tooltipStates.StateMachine.SendEvent(States.Hide);

        protected override void InitializeComponents()
        {
            _tooltipStates = _sceneObject.FindById<ControlNode>("tooltipStates");
            base.InitializeComponents();
        }

        /// <summary>
        /// These are the event names that the tooltip's state machine in the scene answers to. Both
        /// sides must use the same strings for the show and hide transitions to run.
        /// </summary>
        public static class States
        {
            public const string Show = "show";
            public const string Hide = "hide";
        }
    }
}

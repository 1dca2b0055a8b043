using Evtero.Fsm;
using Evtero.Scene.V3;
using Slots.Common.Screen;

namespace ZALVETIA.Common.UI.UserInterface.BenefitIcons.Icons
{
    /// <summary>
    /// The benefit icon of a crafting box; its location states place it where it is shown (in the
    /// benefit icons' tooltip, among others).
    /// </summary>
    public class BoxBenefitIconUiControl : LayoutElementUiControl
    {
        protected ControlNode _locationStates;

        public BoxBenefitIconUiControl(AbstractNode root) : base(root)
        {
        }

        public void LocationStates_BenefitIconsTooltip()
        {
            _locationStates.StateMachine.SendEvent(States.BenefitIconsTooltip);
        }

        protected override void InitializeComponents()
        {
            _locationStates = _sceneObject.FindById<ControlNode>("locationStates");
            base.InitializeComponents();
        }

        /// <summary>
        /// Event names of the location states' machine.
        /// </summary>
        public static class States
        {
            public const string BenefitIconsTooltip = "benefitIconsTooltip";
        }
    }
}

/*
 * Shows and hides an offer tooltip by sending named events to the state machine of one control
 * node found by id. Show and Hide check the current state first and send an event only from states
 * where the change makes sense. Calls to either method from any other state do nothing. The node
 * field is assigned in InitializeComponents, so every method needs that to have run first.
 */
using Evtero.Ext;
using Evtero.Fsm;
using Slots.Common.Scene.Resources;
using Slots.Common.Screen;
using Evtero.Scene.V3;

namespace ZALVETIA.Common.UI.UserInterface.LoyaltyProgram
{
    [SceneResource("LoyaltyProgram/Store/offerTooltip.object")]
    public class LoyaltyProgramRedeemTooltipUiControl : UiControl
    {
        public static class States
        {
            public const string Empty = "empty";
            public const string Intro = "intro";
            public const string Static = "static";
            public const string Outro = "outro";
        }

        /// <inheritdoc cref="ControlNode"/>
        protected ControlNode _offerTokenTooltipStates;

        public LoyaltyProgramRedeemTooltipUiControl(AbstractNode rootNode) : base(rootNode)
        {
        }

        /// <summary>
        /// Starts the intro only from "outro" or "empty". A second Show while the tooltip is in
        /// "intro" or "static" does nothing, so the animation does not restart.
        /// </summary>
        public void Show()
        {
            if (_offerTokenTooltipStates.IsInState(States.Outro) ||
                _offerTokenTooltipStates.IsInState(States.Empty))
            {
                OfferTokenTooltipStates_Intro();
            }
        }

        /// <summary>
        /// Sends "outro" only from "intro" or "static". Calling it when the tooltip is already
        /// hidden or leaving does nothing.
        /// </summary>
        public void Hide()
        {
            if (_offerTokenTooltipStates.IsInState(States.Intro) ||
                _offerTokenTooltipStates.IsInState(States.Static))
            {
                OfferTokenTooltipStates_Outro();
            }
        }

        /// <summary>
        /// These methods send their event with no state check, unlike Show and Hide.
        /// </summary>
        public void OfferTokenTooltipStates_Empty()
        {
            _offerTokenTooltipStates.StateMachine.SendEvent(States.Empty);
        }

        public void OfferTokenTooltipStates_Intro()
        {
            _offerTokenTooltipStates.StateMachine.SendEvent(States.Intro);
        }

        public void OfferTokenTooltipStates_Static()
        {
            _offerTokenTooltipStates.StateMachine.SendEvent(States.Static);
        }

        public void OfferTokenTooltipStates_Outro()
        {
            _offerTokenTooltipStates.StateMachine.SendEvent(States.Outro);
        }

        protected override void InitializeComponents()
        {
            // Searched from the scene root, before the base initialization runs.
            _offerTokenTooltipStates = _sceneObject.FindById<ControlNode>("offerTokenTooltipStates");
            base.InitializeComponents();
        }
    }
}

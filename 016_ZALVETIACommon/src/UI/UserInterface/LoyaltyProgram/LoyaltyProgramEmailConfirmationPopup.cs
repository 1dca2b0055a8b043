/*
 * Shows a popup whose content state machine the caller switches to either its confirmed or its
 * updated state. The popup closes itself with an empty Unit result when the lets-go button is
 * clicked. The button is found inside the states node, so InitializeComponents resolves that node
 * first, and OnInitialize then wires the button's click.
 */
using Evtero;
using Evtero.Content;
using Evtero.Scene.V3;
using Evtero.Scene.V3.Widgets;
using Slots.Common.Scene.Resources;
using ZALVETIA.Common.UI.UserInterface.Popups;
using Evtero.Fsm;

namespace ZALVETIA.Common.UI.UserInterface.LoyaltyProgram
{
    [SceneResource("LoyaltyProgram/Popups/emailConfirmationPopup.object", AsyncStates.Preload)]
    public class LoyaltyProgramEmailConfirmationPopup : PopupV3Layout<Unit>
    {
        public static class States
        {
            public const string Empty = "empty";
            public const string Confirmed = "confirmed";
            public const string Updated = "updated";
            public const string Up = "up";
        }

        protected ControlNode _emailConfirmationPopupStates;
        protected ButtonNode _letsGoBtn;

        public LoyaltyProgramEmailConfirmationPopup(ContainerNode node) : base(node) { }

        /// <summary>
        /// These two methods forward to the one-line state senders below, so the popup has to be
        /// initialized first for the states node to be set.
        /// </summary>
        public void ShowEmailConfirmState()
        {
            EmailConfirmationPopupStates_Confirmed();
        }
        public void ShowEmailUpdateState()
        {
            EmailConfirmationPopupStates_Updated();
        }

        protected override void OnInitialize()
        {
            base.OnInitialize();

            // The result carries no data, so the caller learns only that the popup closed.
            _letsGoBtn.Clicked += () => Close(Unit.Nothing);
        }

        public void EmailConfirmationPopupStates_Empty()
        {
            _emailConfirmationPopupStates.StateMachine.SendEvent(States.Empty);
        }
        public void EmailConfirmationPopupStates_Confirmed()
        {
            _emailConfirmationPopupStates.StateMachine.SendEvent(States.Confirmed);
        }
        public void EmailConfirmationPopupStates_Updated()
        {
            _emailConfirmationPopupStates.StateMachine.SendEvent(States.Updated);
        }
        public void LetsGoBtn_Up()
        {
            _letsGoBtn.StateMachine.SendEvent(States.Up);
        }

        protected override void InitializeComponents()
        {
            _emailConfirmationPopupStates = _sceneObject.FindById<ControlNode>("emailConfirmationPopupStates");
            // The button lookup is scoped to the states node, so it must follow the states node
            // lookup.
            _letsGoBtn = _emailConfirmationPopupStates.FindById<ButtonNode>("letsGoBtn");
            base.InitializeComponents();
        }
    }
}

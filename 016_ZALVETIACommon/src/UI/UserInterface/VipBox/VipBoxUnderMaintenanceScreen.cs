/*
 * A popup loaded from a chat maintenance scene resource, whose close button is driven by sending
 * hover and release events to that button's state machine. InitializeComponents finds the button
 * by id and then runs the base initialization. The handlers use _closeBtn without a null check, so
 * they need InitializeComponents to have run first.
 */
using Slots.Common.Scene.Resources;
using ZALVETIA.Common.UserInterface.Popups;
using Evtero;
using Evtero.Fsm;
using Evtero.Scene.V3;
using Evtero.Scene.V3.Widgets;

namespace ZALVETIA.Common.UI.UserInterface.VipBox
{
    [SceneResource("Chat/UnderMaintenancePopup/scene.object", SceneAspect.Ltr)]
    public class VipBoxUnderMaintenanceScreen : PopupV3<Unit>
    {
        #region States
        /// <summary>
        /// Each value is passed as an event name to the close button's state machine.
        /// </summary>
        public static class States
        {
            public const string NoSoundHover = "noSoundHover";
            public const string YesSoundHover = "yesSoundHover";
            public const string Up = "up";
        }
        #endregion

        #region Properties
        protected ButtonNode _closeBtn;
        #endregion

        #region Constructors
        public VipBoxUnderMaintenanceScreen(ContainerNode node)
            : base(node)
        {
        }
        #endregion

        #region Widget Event Handling
        public void CloseBtn_NoSoundHover()
        {
            _closeBtn.StateMachine.SendEvent(States.NoSoundHover);
        }

        public void CloseBtn_YesSoundHover()
        {
            _closeBtn.StateMachine.SendEvent(States.YesSoundHover);
        }

        public void CloseBtn_Up()
        {
            _closeBtn.StateMachine.SendEvent(States.Up);
        }
        #endregion

        #region Initialization Methods
        protected override void InitializeComponents()
        {
            // The field is set before the base call, so it is assigned once the base
            // initialization runs.
            _closeBtn = _sceneObject.FindById<ButtonNode>("CloseBtn");
            base.InitializeComponents();
        }
        #endregion
    }
}

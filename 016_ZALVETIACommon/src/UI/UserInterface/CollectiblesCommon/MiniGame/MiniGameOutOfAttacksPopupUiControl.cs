/*
 * Backs the out-of-attacks popup, whose only interaction is a back button that closes it.
 * InitializeComponents resolves scaleContainer, then popup inside it, then BackBtn inside popup.
 * OnInitialize attaches Close to the button's click, so the popup and button methods need both to
 * have run.
 */
using ZALVETIA.Common.UI.Model.Reward;
using ZALVETIA.Common.UI.UserInterface.Popups;
using Evtero;
using Evtero.Content;
using Evtero.Scene;
using Evtero.Scene.V3;
using Evtero.Scene.V3.Layout;
using Evtero.Scene.V3.Widgets;
using Slots.Common.Scene.Resources;
using Evtero.Fsm;

namespace ZALVETIA.Common.UI.UserInterface.CollectiblesCommon.MiniGame
{
    [DynamicSceneResource("{FourKingdoms}/MiniGameOutOfAttacksPopup/scene.object")]
    public class MiniGameOutOfAttacksPopupUiControl : PopupV3Layout<Unit>
    {
        /// <summary>
        /// Show and Hide go to the popup node and Up to the back button; no disabled button event
        /// is defined here.
        /// </summary>
        public static class States
        {
            public const string Show = "show";
            public const string Hide = "hide";

            public const string Up = "up";
        }
        
        protected BoundsLayoutElementNode _scaleContainer;
        protected ControlNode _popup;
        protected ButtonNode _backBtn;

        public MiniGameOutOfAttacksPopupUiControl(ContainerNode node) : base(node) {}

        protected override void OnInitialize()
        {
            base.OnInitialize();
            
            _backBtn.Clicked += Close;
        }

        public void Popup_Show()
        {
            _popup.StateMachine.SendEvent(States.Show);
        }

        public void Popup_Hide()
        {
            _popup.StateMachine.SendEvent(States.Hide);
        }

        public void BackBtn_Up()
        {
            _backBtn.StateMachine.SendEvent(States.Up);
        }

        protected override void InitializeComponents()
        {
            // The lookup order follows the nesting, since each search starts from the node found
            // on the line before.
            _scaleContainer = _sceneObject.FindById<BoundsLayoutElementNode>("scaleContainer");
            _popup = _scaleContainer.FindById<ControlNode>("popup");
            _backBtn = _popup.FindById<ButtonNode>("BackBtn");

            base.InitializeComponents();
        }
    }
}

/*
 * Landscape popup with one back button, found under popupsStates, whose click closes the popup
 * through the Close handler attached in OnInitialize. BtnBack_Up only sends the up event to the
 * button's own state machine.
 */
using Evtero;
using Evtero.Fsm;
using Evtero.Scene.V3;
using Evtero.Scene.V3.Widgets;
using Slots.Common.Scene.Resources;
using ZALVETIA.Common.UI.UserInterface.Popups;
using ZALVETIA.Common.UserInterface.Popups;

namespace ZALVETIA.Common.UI.UserInterface.CollectiblesCommon.BenefitPopup
{
    [DynamicSceneResource("{LantavexShow}/BenefitPopup/soClosePopup.object")]
    public class AlbumSoClosePopup : PopupV3Layout<Unit>
    {
        public static class States
        {
            public const string Up = "up";
        }

        protected ControlNode _popupsStates;
        protected ButtonNode _btnBack;

        public override OrientationInPortrait OrientationInPortrait =>
          OrientationInPortrait.Landscape;

        public AlbumSoClosePopup(ContainerNode node) : base(node)
        {
        }

        protected override void OnInitialize()
        {
            base.OnInitialize();

            // Subscribed as a method group, so each click calls Close directly with no wrapper in
            // between.
            _btnBack.Clicked += Close;
        }

        public void BtnBack_Up()
        {
            _btnBack.StateMachine.SendEvent(States.Up);
        }

        protected override void InitializeComponents()
        {
            _popupsStates = _sceneObject.FindById<ControlNode>("popupsStates");
            // Searched inside popupsStates, so that node has to be resolved first.
            _btnBack = _popupsStates.FindById<ButtonNode>("btnBack");

            base.InitializeComponents();
        }
    }
}

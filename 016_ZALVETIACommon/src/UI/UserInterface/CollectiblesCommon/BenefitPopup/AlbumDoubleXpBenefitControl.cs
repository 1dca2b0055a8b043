/*
 * Wraps one benefit tile, built from a layout element node, that shows an hours value as multiline
 * bitmap text and sends init or static events to its animStates machine. InitializeComponents
 * resolves animStates and then hours inside it, so setting Amount or calling the AnimStates_
 * methods requires that step to be done first.
 */
using Evtero.Fsm;
using Evtero.Scene.V3;
using Evtero.Scene.V3.Layout;
using Slots.Common.Scene.Resources;
using Slots.Common.Screen;

namespace ZALVETIA.Common.UI.UserInterface.CollectiblesCommon.BenefitPopup
{
    [DynamicSceneResource("{LantavexShow}/BenefitPopup/doubleXP.object")]
    public class AlbumDoubleXpBenefitControl : LayoutElementUiControl
    {
        public static class States
        {
            public const string Init = "init";
            public const string Static = "static";
        }

        protected ControlNode _animStates;
        protected MultilineBitmapTextNode _hours;

        /// <summary>
        /// Write-only; the caller's string is shown as is, with nothing added or formatted.
        /// </summary>
        public string Amount
        {
            set
            {
                _hours.TextRenderer.Text = value;
            }
        }

        public AlbumDoubleXpBenefitControl(BoundsLayoutElementNode rootNode) : base(rootNode)
        {

        }

        public void AnimStates_Init()
        {
            _animStates.StateMachine.SendEvent(States.Init);
        }

        public void AnimStates_Static()
        {
            _animStates.StateMachine.SendEvent(States.Static);
        }

        protected override void InitializeComponents()
        {
            _animStates = _sceneObject.FindById<ControlNode>("animStates");
            _hours = _animStates.FindById<MultilineBitmapTextNode>("hours");

            base.InitializeComponents();
        }
    }
}

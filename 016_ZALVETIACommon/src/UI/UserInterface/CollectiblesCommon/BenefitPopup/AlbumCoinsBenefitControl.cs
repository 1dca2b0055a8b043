/*
 * Wraps one benefit tile, built from a layout element node, that shows a coin amount in
 * single-line bitmap text and animates through the animStates state machine. InitializeComponents
 * resolves animStates and then coinsTxt beneath it, so Amount and the AnimStates_ calls depend on
 * it having run.
 */
using Evtero.Fsm;
using Evtero.Scene.V3;
using Evtero.Scene.V3.Layout;
using Slots.Common.Scene.Resources;
using Slots.Common.Screen;

namespace ZALVETIA.Common.UI.UserInterface.CollectiblesCommon.BenefitPopup
{
    [DynamicSceneResource("{LantavexShow}/BenefitPopup/coins.object")]
    public class AlbumCoinsBenefitControl : LayoutElementUiControl
    {
        public static class States
        {
            public const string Init = "init";
            public const string Static = "static";
        }

        protected ControlNode _animStates;
        protected BitmapTextNode _coinsTxt;

        /// <summary>
        /// Write-only; the text is set verbatim, so any number formatting must be done by the
        /// caller.
        /// </summary>
        public string Amount
        {
            set
            {
                _coinsTxt.TextRenderer.Text = value;
            }
        }

        public AlbumCoinsBenefitControl(BoundsLayoutElementNode rootNode) : base(rootNode)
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
            _coinsTxt = _animStates.FindById<BitmapTextNode>("coinsTxt");

            base.InitializeComponents();
        }
    }
}

/*
 * Drives a toaster scene through its state machine. InitializeComponents looks up the
 * toasterStates node, and the two public methods send that node the show or hide event. Both
 * methods depend on that node, so InitializeComponents must have run before either one is called.
 */
using Evtero.Ext;
using Evtero.Fsm;
using Evtero.Scene.V3;
using Slots.Common.Scene.Resources;
using Slots.Common.Screen;

namespace ZALVETIA.Common.UI.UserInterface.CollectiblesCommon.Toaster
{
    [DynamicSceneResource("{LantavexShow}/Toaster/toaster.object")]
    public class SpecialItemToasterUiControl : UiControl
    {
        public static class States
        {        
            public const string Show = "show";
            public const string Hide = "hide";
        }

        protected ControlNode _toasterStates;

        public SpecialItemToasterUiControl(AbstractNode rootNode)
            : base(rootNode)
        {
        }

        public void ToasterStates_Show()
        {
            _toasterStates.StateMachine.SendEvent("show");
        }

        public void ToasterStates_Hide()
        {
            _toasterStates.StateMachine.SendEvent("hide");
        }

        protected override void InitializeComponents()
        {
            // This field is assigned before the base call, so the node is already set by the time
            // initialization finishes.
            _toasterStates = _sceneObject.FindById<ControlNode>("toasterStates");

            base.InitializeComponents();
        }
    }
    // class SpecialItemToasterUiControl
}
// namespace ZALVETIA.Common.UI.UserInterface.CollectiblesCommon.Toaster

/*
 * Scene-object control that shows an anticipation background over a reel. It finds its background
 * node once components are initialized, posts "show" to start the effect and "default" to end it,
 * and disposes that node together with itself.
 */
using ZALVETIA.Machines.Shared.Slot.Anticipation;
using Evtero.Ext;
using Evtero.Scene.V3;
using Slots.Common.Scene.Resources;
using Slots.Common.Scene.Resources.Slot;
using Slots.Common.Screen;

namespace ZALVETIA.Machines.Slot.Slot.Slot455.Features.Anticipator.Ui
{
    [NotUniquePerMoment(3)]
    [DynamicSlotResource("slot/anticipators/scene.object")]
    public class Slot455AnticipatorUiControl : UiControl, IReelAnticipator
    {
        private const string AnticipatorControl = "anticipator_bg_0";
        
        private ControlNode _sceneNode;

        public Slot455AnticipatorUiControl(AbstractNode rootNode) : base(rootNode)
        {
        }

        protected override void InitializeComponents()
        {
            base.InitializeComponents();

            // StartAnticipation and EndAnticipation both use this node, so they must not run
            // before initialization. The factory creates the control through
            // CreateAndInitializeAsync.
            _sceneNode = _sceneObject.FindById<ControlNode>(AnticipatorControl);
        }

        public void StartAnticipation()
        {
            _sceneNode.PostStateMachineEvent("show");
        }

        public void EndAnticipation()
        {
            _sceneNode.PostStateMachineEvent("default");
        }
        
        protected override void Dispose(bool disposing)
        {
            _sceneNode?.Dispose();
            
            base.Dispose(disposing);
        }
    }
}

/*
 * UI overlay for one reel that is itself an anticipator. After its components initialise it finds
 * its background node, and starting and ending anticipation post the "show" and "default"
 * state-machine events to that node.
 */
using Evtero.Scene.V3;
using Evtero.Ext;
using Slots.Common.Scene.Resources;
using Slots.Common.Scene.Resources.Slot;
using Slots.Common.Screen;
using ZALVETIA.Machines.Shared.Slot.Anticipation;

namespace ZALVETIA.Machines.Slot.Slot.Slot450.Features.Anticipator.Ui
{
    [DynamicSlotResource("slot/anticipators/scene.object")]
    [NotUniquePerMoment(3)]
    public class Slot450AnticipatorUiControl : UiControl, IReelAnticipator
    {
        private const string AnticipatorControl = "anticipator_bg_0";

        private ControlNode _sceneNode;

        public Slot450AnticipatorUiControl(AbstractNode rootNode) : base(rootNode)
        {
        }

        protected override void InitializeComponents()
        {
            base.InitializeComponents();
            // StartAnticipation and EndAnticipation use this node, so they must run only after
            // initialisation has found it.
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
            // The null check covers disposal before InitializeComponents has run.
            _sceneNode?.Dispose();
            base.Dispose(disposing);
        }
    }
}

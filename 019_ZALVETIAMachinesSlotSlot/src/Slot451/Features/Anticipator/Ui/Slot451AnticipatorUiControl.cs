/*
 * UI overlay for one reel's anticipation. It finds its background node during initialization,
 * switches that node's state machine to "show" on start and to "default" on end, and disposes the
 * node with the control.
 */
using ZALVETIA.Machines.Shared.Slot.Anticipation;
using ZALVETIA.Machines.Slot.Scene;
using Evtero.Ext;
using Evtero.Scene.V3;
using Slots.Common.Scene.Resources;
using Slots.Common.Scene.Resources.Slot;
using Slots.Common.Screen;

namespace ZALVETIA.Machines.Slot.Slot.Slot451.Features.Anticipator.Ui
{
    [DynamicSlotResource("slot/anticipators/scene.object"), NotUniquePerMoment(3)]
    public class Slot451AnticipatorUiControl : UiControl, IReelAnticipator
    {
        private const string AnticipatorControl = "anticipator_bg_0";

        private ControlNode _sceneNode;

        public Slot451AnticipatorUiControl(AbstractNode rootNode) : base(rootNode)
        {
        }

        protected override void InitializeComponents()
        {
            base.InitializeComponents();

            // StartAnticipation and EndAnticipation use this node, so they must run only after
            // InitializeComponents has set it.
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
            // The null-conditional lets disposal proceed when initialization never found the node.
            // The node is disposed before the base control.
            _sceneNode?.Dispose();

            base.Dispose(disposing);
        }
    }
}

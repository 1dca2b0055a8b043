/*
 * Wraps the anticipator scene object for one reel and drives its state machine: StartAnticipation
 * posts show, EndAnticipation posts default. The node it drives is found during
 * InitializeComponents, so both calls need initialization first.
 */
using Evtero.Components;
using Evtero.Ext;
using Evtero.Scene.V3;
using Slots.Common.Scene.Resources;
using Slots.Common.Scene.Resources.Slot;
using Slots.Common.Screen;
using ZALVETIA.Machines.Shared.Slot.Anticipation;

namespace ZALVETIA.Machines.Slot.Slot.Slot409.Features.Anticipation
{
    [NotUniquePerMoment(3)]
    [SlotResource("game409/slot/anticipators/scene.object")]
    public class Slot409AnticipatorUiControl : UiControl, IReelAnticipator
    {
        private ControlNode _sceneNode;

        public Slot409AnticipatorUiControl(AbstractNode rootNode) : base(rootNode)
        {
        }

        protected override void InitializeComponents()
        {
            base.InitializeComponents();
            _sceneNode = _sceneObject.FindById<ControlNode>("anticipator_bg_0_1");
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
            // Null-conditional because disposal can happen before InitializeComponents has found
            // the node.
            _sceneNode?.Dispose();
            base.Dispose(disposing);
        }
    }
}

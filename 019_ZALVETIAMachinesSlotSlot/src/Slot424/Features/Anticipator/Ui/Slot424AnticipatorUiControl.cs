/*
 * A scene-backed UI control that acts as a reel anticipator. It moves one child node's state
 * machine to "show" when anticipation starts and back to "default" when it ends.
 */
using ZALVETIA.Machines.Shared.Slot.Anticipation;
using Slots.Common.Scene.Resources;
using Slots.Common.Scene.Resources.Slot;
using Slots.Common.Screen;
using Evtero.Components;
using Evtero.Ext;
using Evtero.Scene.V3;

namespace ZALVETIA.Machines.Slot.Slot.Slot424.Features.Anticipator.Ui
{
    [DynamicSlotResource("slot/anticipators/scene.object")]
    [NotUniquePerMoment(3)]
    public class Slot424AnticipatorUiControl : UiControl, IReelAnticipator
    {
        private const string AnticipatorControl = "anticipator_bg_0_1";

        private ControlNode _sceneNode;

        public Slot424AnticipatorUiControl(AbstractNode rootNode) : base(rootNode)
        {
        }

        /// <summary>
        /// The child node is found once, after base initialization; StartAnticipation and
        /// EndAnticipation rely on this having run first.
        /// </summary>
        protected override void InitializeComponents()
        {
            base.InitializeComponents();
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
            // The null-conditional covers disposal that happens before InitializeComponents has
            // assigned the node.
            _sceneNode?.Dispose();
            base.Dispose(disposing);
        }
    }
}

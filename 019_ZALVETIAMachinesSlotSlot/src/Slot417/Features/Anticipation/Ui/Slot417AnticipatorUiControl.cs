/*
 * UI control for one anticipation visual, loaded from "slot/anticipators/scene.object". It starts
 * and ends the visual by posting the "show" and "default" state machine events to its child node
 * "anticipator_bg_0".
 */
using ZALVETIA.Machines.Shared.Slot.Anticipation;
using Evtero.Ext;
using Evtero.Scene.V3;
using Slots.Common.Scene.Resources;
using Slots.Common.Scene.Resources.Slot;
using Slots.Common.Screen;

namespace ZALVETIA.Machines.Slot.Slot.Slot417.Features.Anticipation.Ui
{
    [NotUniquePerMoment]
    [DynamicSlotResource("slot/anticipators/scene.object")]
    public class Slot417AnticipatorUiControl : UiControl, IReelAnticipator
    {
        private const string AnticipatorControl = "anticipator_bg_0";

        private ControlNode _sceneNode;

        public Slot417AnticipatorUiControl(AbstractNode rootNode) : base(rootNode)
        {
        }

        /// <summary>
        /// The child lookup runs after base.InitializeComponents; until then _sceneNode is null,
        /// and Start or End would throw.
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

        /// <summary>
        /// The child node is disposed before the base control, and the null check covers disposal
        /// before initialization.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            _sceneNode?.Dispose();
            base.Dispose(disposing);
        }
    }
}

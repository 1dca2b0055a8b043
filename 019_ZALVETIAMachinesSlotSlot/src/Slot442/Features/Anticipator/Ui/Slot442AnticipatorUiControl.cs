/*
 * Scene control for one reel's anticipation background. StartAnticipation posts "show" and
 * EndAnticipation posts "default" to the "anticipator_bg_0" node. That node is found in
 * InitializeComponents, so both calls need initialization to have run first. Disposing releases
 * the node before the base control.
 */
using ZALVETIA.Machines.Shared.Slot.Anticipation;
using Evtero;
using Evtero.Ext;
using Evtero.Scene.V3;
using Slots.Common.Scene.Resources;
using Slots.Common.Scene.Resources.Slot;
using Slots.Common.Screen;

namespace ZALVETIA.Machines.Slot.Slot.Slot442.Features.Anticipator.Ui
{
    [NotUniquePerMoment(3)]
    [DynamicSlotResource("slot/anticipators/scene.object")]
    public class Slot442AnticipatorUiControl : UiControl, IReelAnticipator
    {
        public Slot442AnticipatorUiControl(AbstractNode rootNode)
        : base(rootNode)
        {
        }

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
            _sceneNode?.Dispose();
            base.Dispose(disposing);
        }

        private const string AnticipatorControl = "anticipator_bg_0";
        
        private ControlNode _sceneNode;
    }
}

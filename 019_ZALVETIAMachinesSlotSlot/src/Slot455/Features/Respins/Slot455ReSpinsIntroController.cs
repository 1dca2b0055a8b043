/*
 * Plays the re-spins intro by posting a "show" state-machine event to the scene node with id
 * "intro_RS".
 */
namespace ZALVETIA.Machines.Slot.Slot.Slot455.Features.Respins
{
    using System;
    using System.Threading;
    using System.Threading.Tasks;
    using ZALVETIA.Machines.Slot.Scene;
    using ReelsEngine.V2ToV3Migration;
    using Evtero.Ext;
    using Evtero.Scene.V3;
    using Slots.Common.Helpers;

    public class Slot455ReSpinsIntroController
    {
        private const string IntroNodeId = "intro_RS";
        private readonly Lazy<ControlNode> _introNode;

        public Slot455ReSpinsIntroController(ISlotSceneProvider slotSceneProvider)
        {
            // The node is looked up on the first `ShowIntroAsync` call and then cached, so the
            // scene only has to hold the node by then.
            _introNode = new Lazy<ControlNode>(() => slotSceneProvider.SlotScene.FindById<ControlNode>(IntroNodeId));
        }

        public Task ShowIntroAsync(CancellationToken token)
        {
            var showIntroTask = _introNode.Value.PostStateMachineEventAsync("show", token);
            return showIntroTask.WithCancellation(token);
        }
    }
}

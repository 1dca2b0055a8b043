/*
 * Drives the cart sound node in the sound scene, which is looked up by id on first use. Each move
 * posts a stop event ahead of its move-in or move-out event.
 */
using ZALVETIA.Machines.Slot.Scene;
using ZALVETIA.Machines.Slot.Slot.Slot421.Configs;
using Evtero.Ext;
using Evtero.Scene.V3;
using ReelsEngine.V2ToV3Migration;
using System;

namespace ZALVETIA.Machines.Slot.Slot.Slot421.PrizeBar
{
    public class Slot421CartSoundController
    {
        private const string CartsSoundNodeName = "sound_carts";

        private readonly Lazy<ControlNode> _cartSoundNode;
        
        public Slot421CartSoundController(ISlotSceneProvider sceneProvider)
        {
            _cartSoundNode = new(() => sceneProvider.SoundScene.FindById<ControlNode>(CartsSoundNodeName));
        }
        
        public void MoveOut()
        {
            // When the node is not found, both events are skipped through the null-conditional
            // call. The lookup is not retried, because Lazy caches the null result.
            _cartSoundNode.Value?.PostStateMachineEvent("stop");
            _cartSoundNode.Value?.PostStateMachineEvent("move_out");
        }
        
        public void MoveIn()
        {
            _cartSoundNode.Value?.PostStateMachineEvent("stop");
            _cartSoundNode.Value?.PostStateMachineEvent("move_in");
        }
    }
}

using System;
using Evtero.Ext;
using Evtero.Scene.V3;
using ReelsEngine.V2ToV3Migration;
using ZALVETIA.Machines.Slot.Scene;

namespace ZALVETIA.Machines.Slot.Slot.Slot451.Features.Respins.Background
{
    /// <summary>
    /// The slot's background as the free spins' processors set it: the base game's, the single free spins' or the
    /// double free spins' state of the slot's background node (the node and the base and free spins states the
    /// machine's background component names; the double free spins' state name is invented).
    /// </summary>
    public class Slot451BackgroundController
    {
        private readonly Lazy<ControlNode> _background;

        public Slot451BackgroundController(ISlotSceneProvider sceneProvider)
        {
            _background = new Lazy<ControlNode>(() => sceneProvider.SlotScene.FindById<ControlNode>("slot_ctrl"));
        }

        public void Bg()
        {
            _background.Value.PostStateMachineEvent("bg");
        }

        public void SingleFreeSpins()
        {
            _background.Value.PostStateMachineEvent("fs");
        }

        public void DoubleFreeSpins()
        {
            _background.Value.PostStateMachineEvent("fs_double");
        }
    }
}

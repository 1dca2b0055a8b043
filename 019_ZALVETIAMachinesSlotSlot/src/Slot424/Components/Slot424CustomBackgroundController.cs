/*
 * Drives a background node in the slot scene by posting named state machine events for free spins,
 * the base game or respins.
 */
using ReelsEngine.V2ToV3Migration;
using ZALVETIA.Machines.Slot.Scene;
using Evtero.Ext;
using Evtero.Scene.V3;
using System;

namespace ZALVETIA.Machines.Slot.Slot.Slot424.Components
{
    public class Slot424CustomBackgroundController
    {
        private readonly Lazy<ControlNode> _reelBackgrounds;

        public Slot424CustomBackgroundController(ISlotSceneProvider slotSceneProvider, string bgNodeName)
        {
            // The node lookup runs on the first To… call and its result is reused afterwards, so
            // the scene must be available by then.
            _reelBackgrounds = new Lazy<ControlNode>(() => slotSceneProvider.SlotScene.FindById<ControlNode>(bgNodeName));
        }

        public void ToFreeSpins()
        {
            _reelBackgrounds.Value.PostStateMachineEvent("fs");
        }

        public void ToBaseGame()
        {
            _reelBackgrounds.Value.PostStateMachineEvent("default");
        }

        public void ToReSpins()
        {
            _reelBackgrounds.Value.PostStateMachineEvent("rs");
        }
    }
}

/*
 * Switches the slot scene's "background" node between its base-game and free-spin looks by posting
 * the state machine events "bg" or "fs". The node is looked up once, on first use.
 */
using System;
using ZALVETIA.Machines.Slot.Scene;
using Evtero.Ext;
using Evtero.Scene.V3;
using ReelsEngine.V2ToV3Migration;

namespace ZALVETIA.Machines.Slot.Slot.Slot417.Features.Respins.Background
{
    public class Slot417BackgroundController
    {
        private readonly Lazy<ControlNode> _background;
        
        public Slot417BackgroundController(ISlotSceneProvider sceneProvider)
        {
            _background = new Lazy<ControlNode>(() => sceneProvider.SlotScene.FindById<ControlNode>("background"));
        }
        
        public void ChangeToBaseGameBackground()
        {
            _background.Value.PostStateMachineEvent("bg");
        }

        /// <summary>
        /// The respin workers call this as well, so respins share the free-spin background.
        /// </summary>
        public void ChangeToFreeSpinBackground()
        {
            _background.Value.PostStateMachineEvent("fs");
        }
    }
}

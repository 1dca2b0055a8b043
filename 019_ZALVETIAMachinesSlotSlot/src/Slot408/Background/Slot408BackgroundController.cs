using System;
using ZALVETIA.Machines.Slot.Scene;
using ReelsEngine.V2ToV3Migration;
using Evtero.Ext;
using Evtero.Scene.V3;

namespace ZALVETIA.Machines.Slot.Slot.Slot408.Background
{
    /// <summary>
    /// Switches the slot's background node between its base game and free spins states (its state machine's events).
    /// </summary>
    public class Slot408BackgroundController
    {
        private readonly Lazy<ControlNode> _background;
        private readonly string _baseGameState;
        private readonly string _freeSpinsState;

        public Slot408BackgroundController(ISlotSceneProvider sceneProvider, string backgroundId, string baseGameState, string freeSpinsState)
        {
            // Looked up on first use: the slot's scene is loaded after the container builds this.
            _background = new Lazy<ControlNode>(() => sceneProvider.SlotScene.FindById<ControlNode>(backgroundId));
            _baseGameState = baseGameState;
            _freeSpinsState = freeSpinsState;
        }

        public void ChangeBackground(bool isFreeSpins)
        {
            _background.Value.PostStateMachineEvent(isFreeSpins ? _freeSpinsState : _baseGameState);
        }
    }
}

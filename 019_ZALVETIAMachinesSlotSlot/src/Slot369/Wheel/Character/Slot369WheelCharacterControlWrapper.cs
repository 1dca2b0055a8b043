/*
 * Plays the wheel character by posting state-machine events to its scene node. The node is found
 * by id on first use. The two state names are virtual, so a subclass can post different events.
 */
using System;
using Evtero.Ext;
using Evtero.Scene.V3;
using ReelsEngine.V2ToV3Migration;
using ZALVETIA.Machines.Slot.Scene;

namespace ZALVETIA.Machines.Slot.Slot.Slot369.Wheel.Character
{
    /// <summary>The character beside the wheel: its anticipation while the wheel spins, its idle after (node and state names invented).</summary>
    public class Slot369WheelCharacterControlWrapper
    {
        private readonly Lazy<ControlNode> _characterNode;

        protected virtual string AnticipationState => "anticipation";

        protected virtual string IdleState => "idle";

        public Slot369WheelCharacterControlWrapper(ISlotSceneProvider sceneProvider)
        {
            // Lazy<T> searches the scene only once and caches the result, including a null result
            // when the node is missing.
            _characterNode = new Lazy<ControlNode>(() => sceneProvider.SlotScene.FindById<ControlNode>("wheel_character"));
        }

        public void PlayAnticipation() => Post(AnticipationState);

        public void PlayIdle() => Post(IdleState);

        private void Post(string state)
        {
            // A missing or disposed node makes both calls do nothing.
            if (_characterNode.Value != null && !_characterNode.Value.IsDisposed)
            {
                _characterNode.Value.PostStateMachineEvent(state);
            }
        }
    }
}

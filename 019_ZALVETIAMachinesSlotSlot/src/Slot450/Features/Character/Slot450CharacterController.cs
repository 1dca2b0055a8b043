/*
 * Drives the character node's state machine by posting named events: a random idle event,
 * "anticipation", and an awaited "throw". The node is found by id in the slot scene on first
 * access through a Lazy, and each method returns early once the node is disposed.
 */
using System;
using ReelsEngine.V2ToV3Migration;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using ZALVETIA.Machines.Slot.Scene;
using ZALVETIA.Machines.Slot.Slot.Slot450.Configs;
using Evtero.Scene.V3;
using Evtero.Ext;
using Slots.Common.Helpers;

namespace ZALVETIA.Machines.Slot.Slot.Slot450.Features.Character
{
    public class Slot450CharacterController
    {
        private readonly Slot450MainConfig _config;
        private readonly Lazy<ControlNode> _characterNode;

        public Slot450CharacterController(string characterId,
                                          ISlotSceneProvider sceneProvider,
                                          Slot450MainConfig config)
        {
            _config = config;
            // The lookup is deferred, so the controller can be built before the scene holds the
            // character.
            _characterNode = new Lazy<ControlNode>(() => sceneProvider.SlotScene.FindById<ControlNode>(characterId));
        }

        public void TryStartIdleAnimation()
        {
            if (_characterNode.Value.IsDisposed) return;

            // Idle events are posted only from the "default" state, so no idle event is sent while
            // another animation state is current.
            if (_characterNode.Value.GetCurrentStateId() == "default")
            {
                StartIdleAnimation();
            }
        }

        private void StartIdleAnimation()
        {
            if (_characterNode.Value.IsDisposed) return;

            // Picks one of the "idle_{n}" names at random; nothing is posted when the count is zero.
            var eventName = Enumerable.Range(0, _config.CharacterConfig.CharacterIdleAnimationCount)
                .Select(x => $"idle_{x}").OrderBy(_ => Guid.NewGuid()).FirstOrDefault();
            if (eventName == null) return;

            _characterNode.Value.PostStateMachineEvent(eventName);
        }

        public void StartAnticipationAnimation()
        {
            // Unlike the idle path, this one also returns when the lookup found no node.
            if (_characterNode.Value == null || _characterNode.Value.IsDisposed) return;

            _characterNode.Value.PostStateMachineEvent("anticipation");
        }

        public async Task StartWinWheelAnimationAsync(CancellationToken token)
        {
            if (_characterNode.Value == null || _characterNode.Value.IsDisposed) return;

            // Awaiting the posted event lets the caller wait for the throw animation; cancelling
            // the token ends the wait.
            await _characterNode.Value.PostStateMachineEventAsync("throw", token).WithCancellation(token);
        }
    }
}

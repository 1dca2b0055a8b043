/*
 * Plays and stops the wheel bonus music by posting state-machine events to a sound node, choosing
 * the regular or super-wheel node by a flag. Both nodes are found in the sound scene by their
 * WheelConfig ids on first use and then cached. If a node is missing, play and stop do nothing.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using ZALVETIA.Machines.Slot.Scene;
using ZALVETIA.Machines.Slot.Slot.Slot450.Configs;
using Evtero.Ext;
using Evtero.Scene.V3;
using ReelsEngine.V2ToV3Migration;
using Slots.Common.Helpers;

using TaskHelpers = Slots.Common.Helpers.TaskHelpers;

namespace ZALVETIA.Machines.Slot.Slot.Slot450.Features.Wheel
{
    public class Slot450WheelSoundController
    {
        private readonly Lazy<ControlNode> _regularWheelBackgroundSound;
        private readonly Lazy<ControlNode> _superWheelBackgroundSound;
        private readonly Slot450MainConfig _config;

        public Slot450WheelSoundController(Slot450MainConfig config, ISlotSceneProvider sceneProvider)
        {
            _config = config;
            // The search is deferred to the first access of Value, so the sound scene is not
            // touched during construction.
            _regularWheelBackgroundSound = new Lazy<ControlNode>(() =>
                sceneProvider.SoundScene.BfSearch<ControlNode>(config.WheelConfig.RegularWheelBgSoundId));
            _superWheelBackgroundSound = new Lazy<ControlNode>(() =>
                sceneProvider.SoundScene.BfSearch<ControlNode>(config.WheelConfig.SuperWheelBgSoundId));
        }

        public void PlayBackgroundSound(bool isSuperWheel)
        {
            var soundControlNode = GetSoundByWheelType(isSuperWheel);
            // Lazy caches a null result too, so a node that is missing on first use stays missing
            // for this instance.
            if (soundControlNode == null) return;
            soundControlNode.PostStateMachineEvent(_config.WheelConfig.WheelPlaySoundId);
        }

        public Task StopBackgroundSoundAsync(bool isSuperWheel, CancellationToken token)
        {
            var soundControlNode = GetSoundByWheelType(isSuperWheel);
            if (soundControlNode == null) return Task.CompletedTask;
            // WheelFlowAsync awaits the returned task together with the jackpot popup, so the stop
            // event's completion delays prize collection.
            return soundControlNode.PostStateMachineEventAsync(_config.WheelConfig.WheelStopSoundId, token)
                .WithCancellation(token);
        }

        public ControlNode GetSoundByWheelType(bool isSuperWheel)
        {
            if (isSuperWheel == false)
                return _regularWheelBackgroundSound.Value;
            return _superWheelBackgroundSound.Value;
        }
    }
}

/*
 * Plays the trail sound by posting its event to a node in the sound scene; the node is found by id
 * on the first play and reused afterwards.
 */
using ReelsEngine.V2ToV3Migration;
using System;
using ZALVETIA.Machines.Slot.Scene;
using Evtero.Ext;
using Evtero.Scene.V3;

namespace ZALVETIA.Machines.Slot.Slot.Slot424.Sounds
{
    public class Slot424SoundController
    {
        private const string TrailSoundId = "trail_sound";
        private const string TrailSoundEvent = "trail";
        
        private readonly Lazy<ControlNode> _trailSound;
        
        public Slot424SoundController(ISlotSceneProvider sceneProvider)
        {
            _trailSound = new Lazy<ControlNode>(() => sceneProvider.SoundScene.FindById<ControlNode>(TrailSoundId));
        }

        public void PlayTrailSound()
        {
            _trailSound.Value.PostStateMachineEvent(TrailSoundEvent);
        }
    }
}

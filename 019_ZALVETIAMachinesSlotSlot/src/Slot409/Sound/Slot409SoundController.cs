/*
 * Plays and stops three sound nodes of the slot's sound scene. Each node is looked up by id only
 * on first use through Lazy, so the scene need not be ready at construction, and a failed lookup
 * surfaces at the first call.
 */
using System;
using ZALVETIA.Machines.Slot.Scene;
using Slots.Common.Utils.Machines;
using Evtero.Ext;
using Evtero.Scene.V3;
using ReelsEngine.V2ToV3Migration;

namespace ZALVETIA.Machines.Slot.Slot.Slot409.Sound;

public class Slot409SoundController
{
    private Lazy<SoundPlayerNode> _rsWinSound;
    private Lazy<SoundPlayerNode> _rsReTriggerSound;
    private Lazy<ControlNode> _trailSound;

    public Slot409SoundController(ISlotSceneProvider sceneProvider)
    {
        _rsWinSound = new Lazy<SoundPlayerNode>(() => sceneProvider.SoundScene.FindById<AbstractNode>("scatterWin_sound").GetSound());
        _rsReTriggerSound = new Lazy<SoundPlayerNode>(() => sceneProvider.SoundScene.FindById<AbstractNode>("add_respins_sound").GetSound());
        _trailSound = new Lazy<ControlNode>(() => sceneProvider.SoundScene.FindById<ControlNode>("trail_sound"));
    }

    public void PlayRsWinSound()
    {
        _rsWinSound.Value.Play();
    }

    public void PlayTrailSound()
    {
        // The trail sound is not played directly: it is driven by posting state machine events,
        // "trail" to start and "default" to return.
        _trailSound.Value.PostStateMachineEvent("trail");
    }

    public void StopTrailSound()
    {
        _trailSound.Value.PostStateMachineEvent("default");
    }

    public void StopRsWinSound()
    {
        _rsWinSound.Value.Stop();
    }
   
    public void PlayReTriggerSound()
    {
        _rsReTriggerSound.Value.Play();
    }
    
    public void StopReTriggerSound()
    {
        _rsReTriggerSound.Value.Stop();
    }
}

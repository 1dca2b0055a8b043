/*
 * Plays and stops the wheel's background sound by posting state-machine events to a sound node.
 * The node is looked up by breadth-first search in the sound scene on first use, and the result,
 * found or not, is reused from then on.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using ZALVETIA.Machines.Slot.Scene;
using Evtero.Ext;
using Evtero.Scene.V3;
using ReelsEngine.V2ToV3Migration;
using Slots.Common.Helpers;

namespace ZALVETIA.Machines.Slot.Slot.Slot421.WheelBonus;

public class Slot421WheelSoundController
{
    private const string BonusWheelBgSoundId = "bonus_wheel_bg";
    private const string BonusWheelPlaySoundId = "sound";
    private const string BonusWheelStopSoundId = "stop_sound";
    
    private readonly Lazy<ControlNode> _wheelBgSound;

    public Slot421WheelSoundController(ISlotSceneProvider sceneProvider)
    {
        _wheelBgSound = new Lazy<ControlNode>(() =>
            sceneProvider.SoundScene.BfSearch<ControlNode>(BonusWheelBgSoundId));
    }

    public void PlayBackgroundSound()
    {
        // Does nothing when the sound node was not found.
        _wheelBgSound.Value?.PostStateMachineEvent(BonusWheelPlaySoundId);
    }
    
    /// <summary>
    /// Returns null, not a completed task, when the sound node was not found, so callers must check
    /// before awaiting.
    /// </summary>
    public Task? StopBackgroundSoundAsync(CancellationToken token)
    {
        return _wheelBgSound.Value?.PostStateMachineEventAsync(BonusWheelStopSoundId, token).WithCancellation(token);
    }
}

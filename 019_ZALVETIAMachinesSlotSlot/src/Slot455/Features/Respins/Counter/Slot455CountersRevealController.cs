/*
 * Plays the counters-reveal animation by posting "play" to a node whose id comes from the
 * respin-end flow config. It returns a task the caller can await.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using ZALVETIA.Machines.Slot.Scene;
using ReelsEngine.V2ToV3Migration;
using ZALVETIA.Machines.Slot.Slot.Slot455.Configs;
using Evtero.Ext;
using Evtero.Scene.V3;
using Slots.Common.Helpers;

namespace ZALVETIA.Machines.Slot.Slot.Slot455.Features.Respins.Counter;

public class Slot455CountersRevealController
{
    private readonly Lazy<ControlNode> _countersRevealNode;

    public Slot455CountersRevealController(ISlotSceneProvider sceneProvider, Slot455ReSpinEndFlowConfig config)
    {
        _countersRevealNode = new Lazy<ControlNode>(() =>
            sceneProvider.SlotScene.FindById<ControlNode>(config.CountersRevealStateId));
    }

    public Task ShowAnimationAsync(CancellationToken token)
    {
        // A missing node yields a completed task instead of an exception, so callers can await
        // unconditionally.
        if (_countersRevealNode.Value == null)
        {
            return Task.CompletedTask;
        }
        
        return _countersRevealNode.Value.PostStateMachineEventAsync("play", token).WithCancellation(token);
    }
}

/*
 * Animates a value flying from a start position to one of two counter targets. FlyToCounterAsync
 * creates a fly UI control through the factory and parents it under a holder node. It then sets
 * the control's text and state for the scatter type and runs a move action through the frame
 * pulse. The control is removed from the holder afterwards, whether the move ends, is cancelled or
 * throws. The holder and target nodes are looked up lazily from ids in the fly config.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using ZALVETIA.Machines.Slot.Scene;
using ReelsEngine.V2ToV3Migration;
using ZALVETIA.Machines.Slot.Slot.Slot455.Configs;
using ZALVETIA.Machines.Slot.Slot.Slot455.Model.Respins;
using Evtero;
using Evtero.Actions;
using Evtero.Actions.Interval;
using Evtero.Ext;
using Evtero.Ext.Actions.Move;
using Evtero.Scene.V3;
using Slots.Common.Helpers;
using Slots.Common.Machines.Resources;
using Slots.Common.Screen;

namespace ZALVETIA.Machines.Slot.Slot.Slot455.Features.Respins.EndReSpinsFlyElements;

public class Slot455FlyController
{
    private readonly Slot455FlyConfig _flyConfig;
    private readonly ISlotUiControlFactory _uiControlFactory;

    private readonly Lazy<ControlNode> _holder;
    private readonly Lazy<ControlNode> _fsTargetNode;
    private readonly Lazy<ControlNode> _multiplierTargetNode;
    private readonly IFramePulse _framePulse;

    public Slot455FlyController(ISlotUiControlFactory uiControlFactory, ISlotSceneProvider sceneProvider,
        IFramePulse framePulse,
        Slot455FlyConfig flyConfig)
    {
        _uiControlFactory = uiControlFactory;
        _framePulse = framePulse;
        _flyConfig = flyConfig;

        _holder = new Lazy<ControlNode>(() =>
            sceneProvider.SlotScene.FindById<ControlNode>(_flyConfig.FlyHolderId));

        _multiplierTargetNode = new Lazy<ControlNode>(() =>
            sceneProvider.SlotScene.FindById<ControlNode>(_flyConfig.MultiplierTargetId));

        _fsTargetNode = new Lazy<ControlNode>(() =>
            sceneProvider.SlotScene.FindById<ControlNode>(_flyConfig.FsTargetId));
    }

    public async Task FlyToCounterAsync(string value, Slot455ScatterType scatterType, Vector2D start,
        CancellationToken token)
    {
        Slot455FlyUi flyUi = await _uiControlFactory
            .CreateAndInitializeAsync<Slot455FlyUi>(token)
            .WithCancellation(token);
        // This return happens before the control is added to the holder, so the finally block
        // never removes a child that was never added.
        if (flyUi == null || token.IsCancellationRequested)
        {
            return;
        }

        try
        {
            _holder.Value.AddChild(flyUi);
            flyUi.TransformModel.Position = start;

            ControlNode? targetNode = GetTargetNodeAndShowValue(flyUi, scatterType, value);
            // Scatter types other than Multiplier and FreeSpins give no target; the control is
            // still removed by the finally block.
            if (targetNode == null)
            {
                return;
            }

            await _framePulse.StartActionSafeAsync(FlyToTargetAync(flyUi, targetNode), token);
        }
        finally
        {
            _holder.Value.RemoveChild(flyUi);
        }
    }

    private ControlNode? GetTargetNodeAndShowValue(Slot455FlyUi flyUi, Slot455ScatterType scatterType, string value)
    {
        switch (scatterType)
        {
            case Slot455ScatterType.Multiplier:
                flyUi.ShowMultiplier(value);
                return _multiplierTargetNode.Value;
            case Slot455ScatterType.FreeSpins:
                flyUi.ShowFreeSpins(value);
                return _fsTargetNode.Value;
        }

        return null;
    }

    private AbstractIntervalAction FlyToTargetAync(ControlNode origin, ControlNode destination)
    {
        if (origin == null || destination == null)
        {
            // A zero-length empty action stands in for the move, so the pulse call still gets an
            // action when either node is null.
            return new EmptyIntervalAction(0);
        }

        // FlyDuration is cast to float, and the move interpolates linearly toward the destination
        // node's centre.
        return new MoveToObjectCenter(origin, destination)
            .WithDuration((float)_flyConfig.FlyDuration)
            .WithInterpolateFunction(Vector2D.LinearInterpolation);
    }
}

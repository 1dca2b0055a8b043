/*
 * Drives a counter node whose id comes from the injected config. It can post the node's hide state
 * or write a string into its text child. AddNewValueToCounterAsync combines the two: it updates
 * the text, then returns the task of an animation event.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using ZALVETIA.Machines.Shared.Slot.Components.CustomFreeSpinsIndicator;
using ZALVETIA.Machines.Slot.Scene;
using ReelsEngine.V2ToV3Migration;
using Evtero.Ext;
using Evtero.Scene.V3;
using Slots.Common.Helpers;

namespace ZALVETIA.Machines.Slot.Slot.Slot455.Features.Respins.Counter;

public class Slot455AccumulatorCounterController
{
    protected Lazy<ControlNode> CounterContainerNode { get; set; }

    private readonly ICustomFreeSpinsIndicatorConfig _config;

    public Slot455AccumulatorCounterController(ICustomFreeSpinsIndicatorConfig config,
        ISlotSceneProvider slotSceneProvider)
    {
        _config = config;

        CounterContainerNode = new Lazy<ControlNode>(() =>
            slotSceneProvider.SlotScene.FindById<ControlNode>(config.CounterContainerId));
    }

    public void HideIndicator()
    {
        CounterContainerNode.Value.PostStateMachineEvent(_config.CounterHideState);
    }

    public void UpdateIndicator(string value)
    {
        // The text node is searched inside the container; if it is not found, the update is
        // skipped without error.
        var txtNode = CounterContainerNode.Value.FindById<AbstractTextRendererNode>(_config.CounterTxtId);
        if (txtNode == null)
        {
            return;
        }

        txtNode.TextRenderer.Text = value;
    }

    public Task AddNewValueToCounterAsync(string value, CancellationToken token)
    {
        // The catch only covers a cancellation thrown synchronously while starting the event. A
        // cancellation raised later inside the returned task reaches whoever awaits it.
        try
        {
            UpdateIndicator(value);
            return CounterContainerNode.Value.PostStateMachineEventAsync(_config.CounterAnimState, token)
                .WithCancellation(token);
        }
        catch (OperationCanceledException)
        {
        }

        return Task.CompletedTask;
    }
}

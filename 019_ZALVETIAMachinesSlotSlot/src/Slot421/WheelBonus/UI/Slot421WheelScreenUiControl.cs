/*
 * Gives access to the wheel screen widgets in the slot scene: the holder, the wheel content
 * container, the spin button and a highlight. The holder, content and button are each looked up by
 * id on first use and cached. The highlight is instead looked up inside the holder each time
 * ShowHighlight runs. Showing and hiding the screen post state-machine events to the holder:
 * ShowAsync waits for the result, while ShowWheel does not wait.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using ZALVETIA.Machines.Slot.Scene;
using Evtero.Ext;
using Evtero.Scene.V3;
using ReelsEngine.V2ToV3Migration;
using Evtero.Scene.V3.Widgets;
using Slots.Common.Helpers;

namespace ZALVETIA.Machines.Slot.Slot.Slot421.WheelBonus.UI;

public class Slot421WheelScreenUiControl
{
    private const string SpinButtonId = "spin_button";
    private const string HighlightId = "highlight";
    private const string ActiveStateId = "up";
    private const string DisabledStateId = "dis";
    private const string WheelContentId = "wheel_content";
    private const string WheelContainerHolderId = "wheel_container";

    private readonly Lazy<ControlNode> _holder;
    private Lazy<ButtonNode> _spinButton;
    private ControlNode? _highlight;
    
    private readonly Lazy<ContainerNode> _wheel;

    
    /// <summary>
    /// Adding or removing a handler forces the spin button lookup and attaches the handler straight
    /// to the button's Clicked event.
    /// </summary>
    public event Action? SpinButtonClicked
    {
        add => _spinButton.Value.Clicked += value;
        remove => _spinButton.Value.Clicked -= value;
    }

    public Slot421WheelScreenUiControl(ISlotSceneProvider sceneProvider)
    {
        _holder = new Lazy<ControlNode>(() => sceneProvider.SlotScene.FindById<ControlNode>(WheelContainerHolderId));
        _wheel = new Lazy<ContainerNode>(() => sceneProvider.SlotScene.FindById<ContainerNode>(WheelContentId));
        _spinButton = new Lazy<ButtonNode>(() => sceneProvider.SlotScene.FindById<ButtonNode>(SpinButtonId));
    }
    
    public ContainerNode WheelContainer => _wheel.Value;

    public void ShowHighlight()
    {
        // The highlight found here is the one HideHighlightAsync stops later.
        _highlight = _holder.Value.FindById<ControlNode>(HighlightId);
        _highlight?.PostStateMachineEvent("play");
    }


    public Task HideHighlightAsync(CancellationToken token)
    {
        // Before ShowHighlight has run, or when no highlight was found, this returns a task that
        // has already completed.
        return _highlight != null ? _highlight.PostStateMachineEventAsync("stop", token).WithCancellation(token) : Task.CompletedTask;
    }

    /// <summary>
    /// Sets the visual state ("up" or "dis") and the button's Active flag together, so how it looks
    /// and whether it responds stay in step.
    /// </summary>
    public void ActivateSpinButton(bool isActivate)
    {
        _spinButton.Value.PostStateMachineEvent(isActivate ? ActiveStateId : DisabledStateId);
        _spinButton.Value.Active = isActivate;
    }
    
    public Task ShowAsync(CancellationToken token)
    {
        return _holder.Value.PostStateMachineEventAsync("show", token).WithCancellation(token);
    }

    public void ShowWheel()
    {
        _holder.Value.PostStateMachineEvent("show");
    }
    
    /// <summary>
    /// Hiding is done by posting the holder's "default" state event.
    /// </summary>
    public Task HideAsync(CancellationToken token)
    {
        return _holder.Value.PostStateMachineEventAsync("default", token).WithCancellation(token);
    }
}

/*
 * Base view for the Slot421 wheel popups. It is loaded from a slot resource path that has one
 * placeholder and is wrapped around a scene ContainerNode. ShowAsync, HideAsync and IdleAsync each
 * post a fixed state-machine event ("show", "hide" or "idle") to that node and honour the given
 * token. Closed is virtual, so a subclass can route it to its own widget.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using ZALVETIA.Common.UI.UserInterface.Popups;
using Evtero.Ext;
using Evtero.Scene.V3;
using Slots.Common.Helpers;
using Slots.Common.Scene.Resources.Slot;

namespace ZALVETIA.Machines.Slot.Slot.Slot421.WheelBonus.Popup;

[DynamicSlotResource("slot/popups/bonus_wheel/{0}.object")]
public class Slot421WheelBasePopup : PopupV3Layout<Evtero.Unit>, ISlot421WheelPopup
{
    protected readonly ContainerNode Node;

    public Slot421WheelBasePopup(ContainerNode node) : base(node)
    {
        Node = node;
    }

    public virtual event Action? Closed;

    public Task ShowAsync(CancellationToken token) => Node.PostStateMachineEventAsync("show", token).WithCancellation(token);
    
    public Task HideAsync(CancellationToken token) => Node.PostStateMachineEventAsync("hide", token).WithCancellation(token);
    
    public Task IdleAsync(CancellationToken token) => Node.PostStateMachineEventAsync("idle", token).WithCancellation(token);
}

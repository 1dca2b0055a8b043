using System;
using System.Threading;
using System.Threading.Tasks;
using ZALVETIA.Common.UI.UserInterface.Popups;
using Evtero.Ext;
using Evtero.Scene.V3;
using Slots.Common.Helpers;
using Slots.Common.Scene.Resources.Slot;

namespace ZALVETIA.Machines.Slot.Slot.Slot450.Features.Wheel.Popup
{
    /// <summary>
    /// A wheel bonus's popup: its scene by its id, and its show, idle and hide states. Closed tells nothing here;
    /// a popup with a button to close it tells it.
    /// </summary>
    [DynamicSlotResource("slot/popups/{0}/scene.object")]
    public class Slot450WheelPopupBase : PopupV3Layout<Evtero.Unit>, ISlot450WheelPopup
    {
        private readonly ContainerNode _node;

        public Slot450WheelPopupBase(ContainerNode node) : base(node)
        {
            _node = node;
        }

        public virtual event Action Closed;

        public Task ShowAsync(CancellationToken token) => _node.PostStateMachineEventAsync("show", token).WithCancellation(token);

        public Task IdleAsync(CancellationToken token) => _node.PostStateMachineEventAsync("idle", token).WithCancellation(token);

        public Task HideAsync(CancellationToken token) => _node.PostStateMachineEventAsync("hide", token).WithCancellation(token);
    }
}

/*
 * Wheel popup contract: awaitable show, idle and hide steps, each cancellable, plus a
 * parameterless Closed event.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace ZALVETIA.Machines.Slot.Slot.Slot450.Features.Wheel.Popup
{
    public interface ISlot450WheelPopup
    {
        event Action Closed;
        Task ShowAsync(CancellationToken token);
        Task IdleAsync(CancellationToken token);
        Task HideAsync(CancellationToken token);
    }
}

/*
 * Collect-flow contract: one awaitable call that collects icons for one Slot367ScatPrizeSide value
 * and honours cancellation.
 */
using ZALVETIA.Machines.Slot.Slot.Slot367.Features.Enums;
using System.Threading;
using System.Threading.Tasks;

namespace ZALVETIA.Machines.Slot.Slot.Slot414.ReSpins.Collect
{
    public interface ISlot414CollectFlowController
    {
        Task CollectIconsAsync(Slot367ScatPrizeSide side, CancellationToken token);
    }
}

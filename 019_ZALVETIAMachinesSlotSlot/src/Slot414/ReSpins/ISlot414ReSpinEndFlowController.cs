/*
 * Respin-end contract: one awaitable flow that the caller's token can cancel.
 */
using System.Threading;
using System.Threading.Tasks;

namespace ZALVETIA.Machines.Slot.Slot.Slot414.ReSpins
{
    public interface ISlot414ReSpinEndFlowController
    {
        Task PlayFlowAsync(CancellationToken token);
    }
}

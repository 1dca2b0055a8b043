/*
 * Exposes a cancellation source and its token for cancelling slot work.
 */
using System.Threading;

namespace ZALVETIA.Machines.Shared.Slot.EnvironmentComponents
{
    public interface ISlotCancellation
    {
        CancellationTokenSource TokenSource { get; }

        CancellationToken Token { get; }
    }
}

/*
 * One cancellable sticky pass; the bet-changed and free-spins flags both default to false.
 */
using System.Threading;
using System.Threading.Tasks;

namespace ZALVETIA.Machines.Slot.Slot.Slot450.Features.Frames.Sticky.Processors
{
    public interface ISlot450StickyIconProcessor
    {
        Task ProcessStickyIconsAsync(CancellationToken token, bool isBetChanged = false, bool isFreeSpins = false);
    }
}

/*
 * One awaitable sticky icon pass that the token can cancel, with a required recovery flag.
 */
using System.Threading;
using System.Threading.Tasks;

namespace ZALVETIA.Machines.Slot.Slot.Slot455.Features.Respins.StickyIcons
{
    public interface ISlot455StickyIconProcessor
    {
        Task ProcessStickyIconsAsync(bool isRecovery, CancellationToken token);
    }
}

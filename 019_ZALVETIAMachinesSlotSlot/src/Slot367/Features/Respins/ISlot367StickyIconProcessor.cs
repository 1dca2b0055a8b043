using System.Threading;
using System.Threading.Tasks;

namespace ZALVETIA.Machines.Slot.Slot.Slot367.Features.Respins
{
    /// <summary>
    /// The re-spins' sticky icons (Slot367StickyIconProcessor implements it; Slot414's workers use it):
    /// those a spin lands made sticky, revealed and shown by the lions' sides, and all taken off as the re-spins end.
    /// </summary>
    public interface ISlot367StickyIconProcessor
    {
        Task AddStickyIconsAsync(bool isRespinTrigger, CancellationToken token);

        Task ProcessStickyIconsAsync(bool isRespinTrigger, bool isRecovery, CancellationToken token);

        Task RevealStickyIconsAsync(bool isRecovery, CancellationToken token);

        Task ShowStickyForRightAfterLeftAsync(CancellationToken token);

        Task ShowStickyForLeftAfterRightAsync(CancellationToken token);

        Task ShowStickyForLeftAsync(CancellationToken token);

        Task ShowStickyForRightAsync(CancellationToken token);

        void RemoveIcons();
    }
}

/*
 * Sticky icon processor contract: awaitable, cancellable steps that add, link and upgrade sticky
 * icons, plus a synchronous RemoveIcons.
 */
using System.Threading;
using System.Threading.Tasks;

namespace ZALVETIA.Machines.Slot.Slot.Slot442.Features.Respins.Sticky
{
    public interface ISlot442StickyIconProcessor
    {
        Task AddInitialStickyIconsAsync(bool isRespinRecovery, CancellationToken token);
        /// <summary>
        /// Unlike AddInitialStickyIconsAsync, the recovery flag here is optional, defaults to false
        /// and comes after the token.
        /// </summary>
        Task AddNewStickyIconsAsync(CancellationToken token, bool isRespinRecovery = false);
        Task SetLinkedStickyIconsAsync(bool isRespinRecovery, bool isBeginRespins, CancellationToken token);
        Task UpgradeUnLinkedStickyIconsAsync(CancellationToken token);
        void RemoveIcons();
        Task UpgradeStickyIconsAsync(bool isPlusUpgrade, CancellationToken token);
        Task AddNewPlusStickyIconsAsync(CancellationToken token);
    }
}

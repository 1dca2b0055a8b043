/*
 * Query contract for sticky icons: swaps view reels for sticky icon ids, looks up one icon by reel
 * and line, and lists new, linked, upgradeable and plus icons and credit upgrade checkpoints.
 */
using ZALVETIA.Machines.Core.BaseGame;
using ZALVETIA.Machines.Slot.Slot.Slot442.Model;
using Evtero;
using System.Collections.Generic;

namespace ZALVETIA.Machines.Slot.Slot.Slot442.Features.Respins.Sticky
{
    public interface ISlot442StickyIconProvider
    {
        void ReplaceViewReelsWithStickyIconIds();
        List<IconIndex> GetAllStickyIcons();
        IconIndex GetStickyIcon(int reelIndex, int lineIndex);
        /// <summary>
        /// Yields Point positions, while the other icon list queries yield IconIndex values.
        /// </summary>
        IEnumerable<Point> GetNewStickyIcons(bool isRespinRecovery);
        IEnumerable<IconIndex> GetNewLinkedStickyIcons(bool isRespinRecovery);
        IEnumerable<IconIndex> GetPreviousLinkedStickyIcons(bool isRespinRecovery);
        IEnumerable<IconIndex> GetUpgradeableUnLinkedStickyIcons();
        IEnumerable<Slot442CreditUpgradeCheckpointModel> GetUpgradeCheckpoints(bool isPlusUpgrade);
        IEnumerable<IconIndex> GetNewPlusStickyIcons();
    }
}

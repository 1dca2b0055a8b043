/*
 * Extends ILockItLinkConfig with settable fake reels for the respin bonus game, a maximum win
 * size, a minimum bonus size and a win bonus overlay duration.
 */
using System.Collections.Generic;
using Evtero;

namespace ZALVETIA.Machines.Slot.Components.LockItLink.Config
{
    public interface IRectLockItLinkConfig : ILockItLinkConfig
    {
        IList<RectFakeReelItem> RespinBonusGameFakeReels { get; set; }

        Size MaxWinSize { get; set; }

        Size MinBonusSize { get; set; }

        int WinBonusEffectOverlayDuration { get; set; }
    }
}

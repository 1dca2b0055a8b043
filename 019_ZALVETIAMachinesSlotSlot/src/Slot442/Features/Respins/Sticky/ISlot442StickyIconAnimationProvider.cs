/*
 * Sticky icon animation contract for Slot442StickyIconUiControl: synchronous static and
 * credit-value setters, awaitable link and landing steps, and three methods returning interval
 * actions for upgrade, surrounding upgrade and plus award.
 */
using ZALVETIA.Machines.Core.BaseGame;
using Evtero.Actions.Interval;
using System.Threading;
using System.Threading.Tasks;

namespace ZALVETIA.Machines.Slot.Slot.Slot442.Features.Respins.Sticky
{
    public interface ISlot442StickyIconAnimationProvider
    {
        void SetStatic(Slot442StickyIconUiControl uiControl, IconIndex iconIndex);
        void SetCreditValue(Slot442StickyIconUiControl stickyIconUiControl, long value);
        Task SetLinkedAsync(Slot442StickyIconUiControl stickyIconUiControl, bool isPlayAnimation, CancellationToken token);
        AbstractIntervalAction UpgradeAction(Slot442StickyIconUiControl stickyIconUiControl);
        /// <summary>
        /// Besides the control, takes the upgraded credit icon's index, a direction string and the
        /// upgraded credit value.
        /// </summary>
        AbstractIntervalAction SurroundingUpgradeAction(Slot442StickyIconUiControl stickyIconUiControl,
            IconIndex upgradedCreditIconIndex, string direction, long upgradedCreditValue);
        AbstractIntervalAction PlusAwardAction(Slot442StickyIconUiControl stickyIconUiControl);
        Task LandingAsync(Slot442StickyIconUiControl stickyIconUiControl, IconIndex iconIdex, CancellationToken token);
    }
}

/*
 * Holds a read-write mask balance as a long, plus an interval action for animating balance
 * updates.
 */
using Evtero.Actions.Interval;

namespace ZALVETIA.Common.UI.UserInterface.Palace.UpgradeItemsPanel
{
    public interface IPalaceMasksBalanceUpdater
    {
        long MasksBalance { get; set; }
        AbstractIntervalAction MasksBalanceUpdateAnimation { get; }
    }
}

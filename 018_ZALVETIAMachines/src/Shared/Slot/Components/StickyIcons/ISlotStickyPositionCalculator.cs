using Evtero;

namespace ZALVETIA.Machines.Shared.Slot.Components.StickyIcons
{
    /// <summary>
    /// Where a sticky icon stands in its holder for a cell (reel, line) of the grid.
    /// </summary>
    public interface ISlotStickyPositionCalculator
    {
        Vector2D CalculatePosition(Point iconIndex);
    }
}

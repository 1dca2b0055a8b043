using Evtero;
using ReelsEngine;

namespace ZALVETIA.Machines.Slot.Slot.Slot199.Controllers
{
    /// <summary>
    /// Where an icon that lands over a cell of the reels stands in the reels' holder.
    /// </summary>
    internal interface ILandingPositionsProvider
    {
        /// <summary>The place of the cell, counted line by line, in the reels' holder.</summary>
        Vector2D GetPosition(int position, IReelsConfig reelsConfig);
    }
}

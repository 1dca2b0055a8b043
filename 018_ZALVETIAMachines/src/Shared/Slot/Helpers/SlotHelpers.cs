using System.Collections.Generic;
using Evtero;
using ZALVETIA.Machines.Core.BaseGame;

namespace ZALVETIA.Machines.Shared.Slot.Helpers
{
    /// <summary>
    /// Positions on the field as the MAAS answers write them: "row,reel", as their combinations'
    /// positions are.
    /// </summary>
    public static class SlotHelpers
    {
        /// <summary>
        /// The position as a point: X the reel, Y the row.
        /// </summary>
        public static Point ConvertToPoint(this string position)
        {
            var parts = position.Split(',');
            return new Point(int.Parse(parts[1]), int.Parse(parts[0]));
        }

        /// <summary>
        /// The position as the icon that stands there in the view (a list of reels of icon ids).
        /// </summary>
        public static IconIndex ConvertToIconIndex(this string position, List<List<int>> viewReels)
        {
            var point = position.ConvertToPoint();
            return new IconIndex(point.X, point.Y, viewReels[point.X][point.Y]);
        }
    }
}

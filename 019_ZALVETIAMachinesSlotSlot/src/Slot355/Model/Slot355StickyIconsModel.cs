using System.Collections.Generic;
using Evtero;

namespace ZALVETIA.Machines.Slot.Slot.Slot355.Model
{
    /// <summary>
    /// The sticky icons of an answer: their positions (X the reel, Y the row).
    /// </summary>
    public class Slot355StickyIconsModel
    {
        public List<Point> Positions { get; set; } = new List<Point>();
    }
}

using Evtero;

namespace ZALVETIA.Machines.Slot.Slot.Slot376.Model.MysteryReplacement
{
    /// <summary>An icon replaced in the view: its cell (X the reel, Y the row), the icon there and the one put there.</summary>
    public class Slot376MysteryIconReplacementModel
    {
        public Point Position { get; set; }

        public int FromIconId { get; set; }

        public int ToIconId { get; set; }
    }
}

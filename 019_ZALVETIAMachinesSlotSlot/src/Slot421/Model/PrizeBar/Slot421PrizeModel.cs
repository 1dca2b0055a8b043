/*
 * One prize entry on a belt: its type, a double multiplier and an integer position.
 */
using ZALVETIA.Machines.Slot.Slot.Slot421.WheelBonus.Config;

namespace ZALVETIA.Machines.Slot.Slot.Slot421.Model.PrizeBar
{
    public class Slot421PrizeModel
    {
        public Slot421PrizeTypeEnum PrizeType { get; set; }
        public double Multiplier { get; set; }
        public int Position { get; set; }
    }
}

/*
 * Data class pairing a prize type with a numeric value held as a double.
 */
using ZALVETIA.Machines.Slot.Slot.Slot421.WheelBonus.Config;

namespace ZALVETIA.Machines.Slot.Slot.Slot421.WheelBonus.Models;

public class Slot421WheelPrizeModel
{
    public Slot421PrizeTypeEnum PrizeType { get; set; }
    public double Value { get; set; }
}

/*
 * Data class pairing a wedge id with the prize it holds.
 */
using ZALVETIA.Machines.Slot.Slot.Slot421.WheelBonus.Models;

namespace ZALVETIA.Machines.Slot.Slot.Slot421.WheelBonus;

public class Slot421WheelWedgeModel
{ 
    public int WedgeId { get; set; }
    public Slot421WheelPrizeModel Prize { get; set; }
}

/*
 * Data class for one wheel: its name, two counters, its list of wedges and a bet multiplier held
 * as a long.
 */
using System.Collections.Generic;

namespace ZALVETIA.Machines.Slot.Slot.Slot421.WheelBonus.Models;

public class Slot421WheelModel
{
    public string WheelName { get; set; }
    public int CurrentCounter { get; set; }
    public int TotalCounter { get; set; }
    public IList<Slot421WheelWedgeModel> Wedges { get; set; }
    public long BetMultiplier { get; set; }
}

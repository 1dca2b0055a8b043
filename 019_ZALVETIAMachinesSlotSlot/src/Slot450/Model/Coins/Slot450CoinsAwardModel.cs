using System.Collections.Generic;
using Evtero;

namespace ZALVETIA.Machines.Slot.Slot.Slot450.Model.Coins
{
    /// <summary>A group of coins an answer awards together: its place in the answer, its multiplier and its cells.</summary>
    public class Slot450CoinsAwardModel
    {
        public int GroupId { get; set; }

        public int Multiplier { get; set; }

        public List<Point> Positions { get; set; }
    }
}

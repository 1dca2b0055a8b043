/*
 * Data object holding an integer multiplier and a list of position strings.
 */
using System.Collections.Generic;

namespace ZALVETIA.Machines.Slot.Slot.Slot450.Api.Dto.Coins
{
    public class Slot450CoinsAward
    {
        public int Multiplier { get; set; }

        public List<string> Positions { get; set; }
    }
}

/*
 * State of one named wheel: its current and total counters and its list of wedges, each with an id
 * and a prize.
 */
using System.Collections.Generic;

namespace ZALVETIA.Machines.Slot.Slot.Slot421.Api.Dto.Wheel
{
    public class Slot421WheelStartDto
    {
        public string WheelName { get; set; }
        public int CurrentCounter { get; set; }
        public int TotalCounter { get; set; }
        public IList<Slot421WheelWedgeDto> Wedges { get; set; }
    }
}

/*
 * Wraps the list of wheel start states sent as WheelsStatus at game start.
 */
using System.Collections.Generic;
using ZALVETIA.Machines.Slot.Slot.Slot421.Api.Dto.Wheel;

namespace ZALVETIA.Machines.Slot.Slot.Slot421.Api.Dto.StartGame
{
    public class Slot421WheelStatusDto
    {
        public IList<Slot421WheelStartDto> Wheels { get; set; }
    }
}
